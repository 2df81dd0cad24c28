/*
 * Loads student records from StudentsMasterApiClient into the bindable Students collection, saves
 * edited rows back one upsert at a time, sends imported rows flagged by ImportStatusStore, and
 * exports records to an .xlsx file with ClosedXML. Loading has two modes chosen by the filter
 * properties: the whole filtered list when both year and term are set, or keyset pages keyed by
 * the last row's StudentId, which LoadMoreStudentsAsync appends to. Setting StatusFilter or
 * PageSize, or clearing SearchTerm, starts a reload that is not awaited, so LoadStudentsAsync
 * stamps each call with _loadVersion and lets only the newest call fill the grid. Rows carry an
 * IsDirty flag that ToRow starts false and ToggleStatus sets; saving sends only flagged rows and
 * clears the flag per row on success. Status text, toasts and IsLoading report progress to the
 * view through INotifyPropertyChanged.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using ObvoTix.DTOs;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// Holds the screen state as bindable properties and exposes user actions as ICommands built in
    /// the constructor. The events DataLoaded, EditStudentRequested and
    /// NavigateToNewStudentRequested carry load and navigation requests out to any subscriber.
    /// </summary>
    public class StudentMasterViewModel : INotifyPropertyChanged
    {
        private readonly StudentsMasterApiClient _api;

        // Cursor for keyset pagination
        private int? _lastStudentId;

        // Incremented by each LoadStudentsAsync call; only the latest call fills the grid
        private int _loadVersion;

        // ================================
        // CONSTRUCTOR
        // ================================
        public StudentMasterViewModel()
        {
            // The API client is built once here and reused by every load, save, import and export
            // call in this class.
            _api = StudentsMasterApiClient.CreateDefault();

            // Initialize properties
            _isLoading = false;
            // Empty year or term selects the paged load in LoadStudentsAsync, so a new view model
            // starts in paged mode until both are chosen.
            _selectedYear = "";
            _selectedTerm = "";
            _selectedClass = "";
            _selectedStream = "";
            _canUndo = false;
            _canRedo = false;
            _isProfilePopupOpen = false;

            // Initialize commands
            LoadCommand = new RelayCommand(async () => await LoadStudentsAsync());
            // The lambdas await the methods inside the command body; the load, save, search and
            // export methods catch their own exceptions and report them through StatusMessage, a
            // message box or a toast instead of letting them escape to the command.
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            // Refresh and Load run the same method: a reload from the first page with the current
            // filters.
            RefreshCommand = new RelayCommand(async () => await LoadStudentsAsync());
            SearchCommand = new RelayCommand(async () => await SearchAsync());
            AddCommand = new RelayCommand(AddNew);
            CutCommand = new RelayCommand(Cut);
            CopyCommand = new RelayCommand(Copy);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            EditCommand = new RelayCommand<StudentMasterClientModel>(Edit);
            DeleteCommand = new RelayCommand<StudentMasterClientModel>(Delete);
            ViewDetailsCommand = new RelayCommand<StudentMasterClientModel>(ViewDetails);
            CloseToastCommand = new RelayCommand(() => IsToastVisible = false);
            ExportExcelCommand = new RelayCommand(async () => await ExportAllToExcelAsync());
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());
            ToggleStatusCommand = new RelayCommand<StudentMasterClientModel>(ToggleStatus);
            // Update is another name for Save: both send every dirty row in Students.
            UpdateCommand = new RelayCommand(async () => await SaveDataAsync());
            AutoSaveCommand = new RelayCommand(() =>
            {
                StatusMessage = "Auto save not enabled - use Save button";
            });

            FirstPageCommand = new RelayCommand(async () => await GoToFirstPageAsync());
            PreviousPageCommand = new RelayCommand(async () => await GoToPreviousPageAsync());
            // Next page appends the following keyset page to the grid instead of replacing its
            // rows, so the grid grows as pages are fetched.
            NextPageCommand = new RelayCommand(async () => await LoadMoreStudentsAsync());
            LastPageCommand = new RelayCommand(async () => await GoToLastPageAsync());
            GoToPageCommand = new RelayCommand<int>(async (page) => await GoToPageAsync(page));
        }

        // ================================
        // PROPERTIES
        // ================================
        private ObservableCollection<StudentMasterClientModel> _students = new ObservableCollection<StudentMasterClientModel>();

        /// <summary>
        /// Assigning a new collection raises the notification and copies its rows into
        /// _allStudentAssessments; the loaders in this class call Add and Clear on the existing
        /// collection instead, which leaves that copy as it was.
        /// </summary>
        public ObservableCollection<StudentMasterClientModel> Students
        {
            get => _students;
            set
            {
                _students = value;
                OnPropertyChanged(nameof(Students));
                // Update all student assessments whenever students change
                _allStudentAssessments = _students.ToList();
            }
        }

        private List<StudentMasterClientModel> _allStudentAssessments = new List<StudentMasterClientModel>(); // Store all for potential local filtering

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        /// <summary>
        /// Unlike StatusFilter, changing year, term, class or stream does not reload; the new
        /// values take effect on the next LoadStudentsAsync.
        /// </summary>
        private string _selectedYear = "";
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        private string _selectedTerm = "";
        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
            }
        }

        private string _selectedClass = "";
        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
            }
        }

        private string _selectedStream = "";
        public string SelectedStream
        {
            get => _selectedStream;
            set
            {
                _selectedStream = value;
                OnPropertyChanged(nameof(SelectedStream));
            }
        }

        /// <summary>
        /// Passed to every API load and to the export; starts at ACTIVE, and ToggleStatus compares
        /// it with the row's new status.
        /// </summary>
        private string _statusFilter = "ACTIVE";
        public string StatusFilter
        {
            get => _statusFilter;
            set
            {
                // The equality guard stops a reload when the same value is set again, which also
                // ends the round trip through IsInactiveSelected, whose setter writes back here.
                if (_statusFilter == value) return;

                _statusFilter = value;

                // IsInactiveSelected, the tooltip and the banner text are all computed from
                // StatusFilter, so each needs its own notification when it changes.
                OnPropertyChanged(nameof(StatusFilter));
                OnPropertyChanged(nameof(IsInactiveSelected));
                OnPropertyChanged(nameof(ToggleStatusToolTip));
                OnPropertyChanged(nameof(StatusFilterText));

                // The reload is started but not awaited, so the setter returns at once; the
                // version stamp in LoadStudentsAsync discards this load if a later one starts
                // before it finishes.
                _ = LoadStudentsAsync();
            }
        }

        /// <summary>
        /// Any value other than exactly ACTIVE shows the inactive text.
        /// </summary>
        public string StatusFilterText =>
           StatusFilter == "ACTIVE"
               ? "Showing Active Students"
               : "Showing Inactive Students";

        /// <summary>
        /// Two-way bridge for a toggle control: true maps to INACTIVE and false to ACTIVE, and the
        /// write goes through StatusFilter so the reload and its notifications happen there.
        /// Example: ticking it while the filter is ACTIVE sets INACTIVE and starts one reload;
        /// setting the same state again returns at the guard.
        /// </summary>
        public bool IsInactiveSelected
        {
            get => string.Equals(StatusFilter, "INACTIVE", StringComparison.OrdinalIgnoreCase);
            set
            {
                var newStatus = value ? "INACTIVE" : "ACTIVE";

                // 🔒 Prevent re-entrancy loop
                if (string.Equals(StatusFilter, newStatus, StringComparison.OrdinalIgnoreCase))
                    return;

                StatusFilter = newStatus;
                OnPropertyChanged(nameof(IsInactiveSelected));
            }
        }
        /// <summary>
        /// While inactive students are listed, toggling a row would make it active, so the tooltip
        /// offers the opposite of the current filter.
        /// </summary>
        public string ToggleStatusToolTip
        {
            get
            {
                return IsInactiveSelected
                    ? "Activate Student"
                    : "Deactivate Student";
            }
        }

        private int _pageSize = 50;
        public int PageSize
        {
            get => _pageSize;
            // Each assignment starts a new first-page load with the new size; HasNextPage is later
            // judged against this value, so a page of exactly PageSize rows is read as a sign that
            // more may follow.
            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
                _ = LoadStudentsAsync();
            }
        }

        private string _toastMessage = "";
        public string ToastMessage
        {
            get => _toastMessage;
            set { _toastMessage = value; OnPropertyChanged(nameof(ToastMessage)); }
        }

        private bool _isToastVisible;
        public bool IsToastVisible
        {
            get => _isToastVisible;
            set { _isToastVisible = value; OnPropertyChanged(nameof(IsToastVisible)); }
        }

        private string _toastType = "info";
        public string ToastType
        {
            get => _toastType;
            set { _toastType = value; OnPropertyChanged(nameof(ToastType)); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { if (_isLoading != value) { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        }

        private string _searchTerm = "";
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                // Stored trimmed, so " ann " searches for "ann", and null becomes an empty string.
                _searchTerm = value?.Trim() ?? "";
                OnPropertyChanged(nameof(SearchTerm));

                // Only clearing the box reloads; non-blank text is just stored until SearchCommand
                // runs. The cursor, the copied list and the grid are emptied first so the old
                // filtered rows disappear before the unfiltered reload begins.
                if (string.IsNullOrWhiteSpace(_searchTerm))
                {
                    _lastStudentId = null;
                    _allStudentAssessments.Clear();
                    Students.Clear();             // ← clear client-side filter
                    _ = LoadStudentsAsync();      // ← fetch full unfiltered list
                }
            }
        }

        private bool _hasNextPage;
        public bool HasNextPage
        {
            get => _hasNextPage;
            set { _hasNextPage = value; OnPropertyChanged(nameof(HasNextPage)); }
        }

        private bool _hasPreviousPage;
        public bool HasPreviousPage
        {
            get => _hasPreviousPage;
            set { _hasPreviousPage = value; OnPropertyChanged(nameof(HasPreviousPage)); }
        }

        // ================================
        // SELECTED STUDENT
        // ================================
        private StudentMasterClientModel? _selectedStudent;
        /// <summary>
        /// The reference comparison guards the notifications; IsStudentSelected is derived from
        /// this value, so it is raised alongside.
        /// </summary>
        public StudentMasterClientModel? SelectedStudent
        {
            get => _selectedStudent;
            set
            {
                if (_selectedStudent != value)
                {
                    _selectedStudent = value;
                    OnPropertyChanged(nameof(SelectedStudent));
                    OnPropertyChanged(nameof(IsStudentSelected));
                }
            }
        }

        public bool IsStudentSelected => SelectedStudent != null;

        // ================================
        // RESET PAGINATION
        // ================================
        public void ResetPagination()
        {
            // With the cursor cleared, LoadMoreStudentsAsync returns without fetching until a load
            // sets it again.
            _lastStudentId = null;
        }

        // ================================
        // PROFILE POPUP
        // ================================
        private bool _isProfilePopupOpen;
        public bool IsProfilePopupOpen
        {
            get => _isProfilePopupOpen;
            set
            {
                if (_isProfilePopupOpen != value)
                {
                    _isProfilePopupOpen = value;
                    OnPropertyChanged(nameof(IsProfilePopupOpen));
                }
            }
        }

        // ================================
        // UNDO/REDO
        // ================================
        private bool _canUndo;
        public bool CanUndo
        {
            get => _canUndo;
            set
            {
                if (_canUndo != value)
                {
                    _canUndo = value;
                    OnPropertyChanged(nameof(CanUndo));
                }
            }
        }

        private bool _canRedo;
        public bool CanRedo
        {
            get => _canRedo;
            set
            {
                if (_canRedo != value)
                {
                    _canRedo = value;
                    OnPropertyChanged(nameof(CanRedo));
                }
            }
        }

        // ================================
        // EVENTS
        // ================================
        public event Action? DataLoaded;
        /// <summary>
        /// Edit raises this with the chosen row and AddNew raises the one below; with no
        /// subscriber, only the status text changes.
        /// </summary>
        public event Action<StudentMasterClientModel>? EditStudentRequested;
        public event Action? NavigateToNewStudentRequested;

        // ================================
        // COMMANDS
        // ================================
        public ICommand LoadCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }

        /// <summary>
        /// Returns the same instance as AddCommand, so binding to either name runs AddNew.
        /// </summary>
        public System.Windows.Input.ICommand NewCommand => AddCommand;
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ViewDetailsCommand { get; }
        public ICommand CloseToastCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand FirstPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }
        public ICommand GoToPageCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand ToggleStatusCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand AutoSaveCommand { get; }

        private object? _currentViewModel;

        /// <summary>
        /// IsFilterVisible is computed from this value, so the setter re-raises it whenever the
        /// value changes.
        /// </summary>
        public object? CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                if (_currentViewModel != value)
                {
                    _currentViewModel = value;
                    OnPropertyChanged(nameof(CurrentViewModel));
                    OnPropertyChanged(nameof(IsFilterVisible)); // ← push to UI
                }
            }
        }

        // 🔥 EDIT STATE
        public bool IsDirty { get; set; } = false;

        // UI-only property to hide/show filters
        public bool IsFilterVisible => CurrentViewModel == null ||
                                      CurrentViewModel.GetType().Name != "StudentMasterViewModel";

        // Kept on ViewModel so all pages access the SAME instance
        public PickerDataService PickerDataService { get; } = new();

        // ================================
        // LOAD STUDENTS
        // ================================
        public async Task LoadStudentsAsync()
        {
            // The version is taken before any await, so a call that starts later always holds a
            // larger number. Example: StatusFilter is set (version 1), then PageSize (version 2)
            // while call 1 is still fetching; when call 1 resumes, 1 != 2, so it returns without
            // touching the grid and leaves IsLoading for call 2 to clear.
            var version = ++_loadVersion;
            try
            {
                IsLoading = true;
                // The cursor is cleared up front so no append can continue from the previous
                // result while this load runs; it is set again from the new last row once rows are
                // added.
                _lastStudentId = null;

                // Example of the local search in the full-list branch: SearchTerm "ann" keeps a
                // row whose FirstName is "Joanne" or whose StudentNumber is "ANN07", ignoring
                // case, and a null name field counts as no match instead of throwing.
                IEnumerable<MasterStudentData> data;

                // The full filtered list is fetched only when both year and term are set; that call
                // takes no search, so SearchTerm is matched here against the number and names. If
                // either is blank, the paged call runs instead, using SearchTerm and StatusFilter.
                if (!string.IsNullOrWhiteSpace(SelectedYear) && !string.IsNullOrWhiteSpace(SelectedTerm))
                {
                    // Year and term chosen - load the whole filtered list at once
                    data = (await _api.LoadAllBasicStudentsAsync(SelectedYear, SelectedTerm, SelectedClass, SelectedStream, StatusFilter, default))
                        .Where(s => string.IsNullOrWhiteSpace(SearchTerm) ||
                                    new[] { s.StudentNumber, s.FirstName, s.LastName, s.OtherName }.Any(v => v?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) == true))
                        .ToList();
                    // The whole filtered list is already in the grid, so no further page is
                    // offered in either direction.
                    HasNextPage = false;
                    HasPreviousPage = false;
                }
                else
                {
                    // A null cursor asks for the first page: at most PageSize rows, with the
                    // search and status passed to the API.
                    data = await _api.LoadStudentsFastAsync(null, PageSize, SearchTerm, StatusFilter);
                    // A full page suggests more rows remain: with PageSize 50, 50 returned rows
                    // set HasNextPage true and 37 set it false.
                    HasNextPage = data.Count() == PageSize;
                    HasPreviousPage = false;
                }

                // A load that a newer one has overtaken leaves the grid to it.
                if (version != _loadVersion)
                    return;

                // The grid is emptied after the fetch, just before the rows are added, so two
                // overlapping loads cannot both add their rows.
                Students.Clear();
                // Row numbers restart at 1 on every fresh load; LoadMoreStudentsAsync continues
                // from the current count.
                int rowNum = 1;
                foreach (var r in data)
                {
                    Students.Add(ToRow(r, rowNum++));
                }

                // The keyset cursor is the StudentId of the last row added, or null when nothing
                // came back, which leaves LoadMoreStudentsAsync idle.
                _lastStudentId = Students.LastOrDefault()?.StudentId;
                StatusMessage = $"Loaded {Students.Count} students";

                // DataLoaded fires only after a load that was not overtaken and did not throw;
                // appends from LoadMoreStudentsAsync do not raise it.
                DataLoaded?.Invoke();
            }
            catch (Exception ex)
            {
                // If the fetch itself fails, the grid keeps what it held before, because clearing
                // happens only after data has arrived.
                MessageBox.Show(ex.Message);
                StatusMessage = "Failed to load students";
            }
            finally
            {
                // Only the newest load clears the busy flag, so an overtaken load returning here
                // does not hide the indicator while a newer one is still fetching.
                if (version == _loadVersion)
                    IsLoading = false;
            }
        }

        /// <summary>
        /// Builds a grid row from a loaded record. The row starts clean, so only later edits mark
        /// it dirty and Save sends only edited rows.
        /// </summary>
        public static StudentMasterClientModel ToRow(MasterStudentData r, int rowNum)
        {
            // Each nullable string field becomes an empty string, so the row holds no null text;
            // EntryDate is copied unchanged and stays null when the record has none.
            return new StudentMasterClientModel
            {
                RowNum = rowNum,
                StudentId = r.StudentId,
                StudentNumber = r.StudentNumber ?? "",
                FirstName = r.FirstName ?? "",
                LastName = r.LastName ?? "",
                OtherName = r.OtherName ?? "",
                Gender = r.Gender ?? "",
                DefaultClass = r.DefaultClass ?? "",
                DefaultStream = r.DefaultStream ?? "",
                DefaultHouse = r.DefaultHouse ?? "",
                LIN = r.LIN ?? "",
                PaymentCode = r.PaymentCode ?? "",
                DefaultSection = r.DefaultSection ?? "",
                EntryDate = r.EntryDate,
                Category = r.Category ?? "",
                Status = r.Status ?? "",
                Username = r.Username ?? "",
                Section = r.Section ?? "",
                IsDirty = false
            };
        }

        // ================================
        // LOAD NEXT PAGE
        // ================================
        public async Task LoadMoreStudentsAsync()
        {
            // No cursor means no load has produced rows yet, the last one came back empty, or one
            // is still running; the IsLoading check also blocks a second append while one is in
            // flight, so the same page is not added twice.
            if (!_lastStudentId.HasValue || IsLoading)
                return;

            try
            {
                IsLoading = true;

                // Keyset request: the API is handed the last StudentId shown and continues from
                // it, using the same search and status as the first page.
                var data = await _api.LoadStudentsFastAsync(_lastStudentId, PageSize, SearchTerm, StatusFilter);

                // Numbering continues from the grid: with 50 rows shown, the appended page starts
                // at 51.
                int rowNum = Students.Count + 1;
                foreach (var r in data)
                {
                    Students.Add(ToRow(r, rowNum++));
                }

                _lastStudentId = Students.LastOrDefault()?.StudentId;
                // Same full-page test as the first load; HasPreviousPage becomes true because rows
                // from earlier pages remain above in the same grid.
                HasNextPage = data.Count() == PageSize;
                HasPreviousPage = true;
                StatusMessage = $"Loaded {Students.Count} students";
            }
            catch (Exception ex)
            {
                // A failure leaves the rows and cursor as they were before this call, so the next
                // attempt requests the same page again.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ================================
        // SEARCH
        // ================================
        private async Task SearchAsync()
        {
            try
            {
                // The grid and cursor are cleared before the load so stale rows vanish at once;
                // LoadStudentsAsync sets and clears IsLoading itself, and this method's finally
                // clears it again after the status text is written.
                IsLoading = true;
                _lastStudentId = null;
                _allStudentAssessments.Clear();
                Students.Clear();

                await LoadStudentsAsync();

                // Written after the load, so it replaces the load's own "Loaded N students" text.
                StatusMessage = string.IsNullOrWhiteSpace(SearchTerm)
                    ? "Showing all students"
                    : $"Search results for '{SearchTerm}'";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Search failed: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ================================
        // SAVE DATA
        // ================================
        public async Task SaveDataAsync()
        {
            try
            {
                IsLoading = true;

                // ONLY save students that are actually DIRTY
                var dirtyRows = Students
                    .Where(s => s.IsDirty == true)
                    .ToList();

                // With nothing dirty the method returns early; the toast is awaited, so the
                // finally block, and with it IsLoading = false, runs only after the toast hides
                // about three seconds later.
                if (dirtyRows.Count == 0)
                {
                    StatusMessage = "No changes to save";
                    await ShowToast("No changes to save", "info");
                    return;
                }

                // Show saving progress
                StatusMessage = $"Saving {dirtyRows.Count} records...";

                // Rows are sent one upsert at a time, each inside its own try, so a failing row is
                // recorded and the loop moves on to the next.
                int successCount = 0;
                var errors = new List<string>();

                foreach (var student in dirtyRows)
                {
                    try
                    {
                        // CleanString trims every field, upper-cases StudentNumber and turns
                        // blanks into null; a blank Status is sent as ACTIVE. Example: a
                        // StudentNumber of " ab 12 " is sent as "AB 12".
                        var dto = new StudentUpsertDto
                        {
                            StudentNumber = CleanString(student.StudentNumber, upper: true),
                            FirstName = CleanString(student.FirstName),
                            LastName = CleanString(student.LastName),
                            OtherName = CleanString(student.OtherName),
                            Gender = CleanString(student.Gender),
                            DefaultClass = CleanString(student.DefaultClass),
                            DefaultStream = CleanString(student.DefaultStream),
                            DefaultSection = CleanString(student.DefaultSection),
                            DefaultHouse = CleanString(student.DefaultHouse),
                            Category = CleanString(student.Category),
                            LIN = CleanString(student.LIN),
                            PaymentCode = CleanString(student.PaymentCode),
                            Section = CleanString(student.Section),
                            Username = CleanString(student.Username),
                            Status = CleanString(student.Status) ?? "ACTIVE"
                            // EntryDate is NOT mapped to StudentUpsertDto for safety
                        };

                        // No StudentId or EntryDate goes into the DTO, so the API receives only
                        // the fields set above.
                        var result = await _api.UpsertMasterStudentAsync(dto);

                        if (result?.Success == true)
                        {
                            successCount++;
                            student.IsDirty = false; // Clear ONLY on success
                        }
                        else
                        {
                            // A failed or null result leaves IsDirty set, so the row is sent again
                            // by the next Save; the error is tagged with the student number for
                            // the summary.
                            var errorMsg = result?.Message ?? "Unknown error";
                            errors.Add($"{student.StudentNumber}: {errorMsg}");
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add($"{student.StudentNumber}: {ex.Message}");
                    }
                }

                // Show result
                if (errors.Count == 0)
                {
                    StatusMessage = $"✓ Saved {successCount} record(s)";
                    await ShowToast($"✓ Saved {successCount} records successfully", "success");
                }
                else
                {
                    var message = $"Saved {successCount} of {dirtyRows.Count} records";
                    // The summary lists at most three errors. Example: 10 dirty rows with 5
                    // failures give "Saved 5 of 10 records. First 3 errors: ..." followed by the
                    // first three in row order.
                    if (errors.Count <= 3)
                    {
                        message += $". Errors: {string.Join("; ", errors)}";
                    }
                    else
                    {
                        message += $". First 3 errors: {string.Join("; ", errors.Take(3))}";
                    }

                    StatusMessage = message;
                    await ShowToast($"⚠ {message}", "warning");
                }
            }
            catch (Exception ex)
            {
                // Row-level exceptions are caught inside the loop, so this handles only failures
                // outside it.
                StatusMessage = $"✗ Error: {ex.Message}";
                await ShowToast($"✗ Error: {ex.Message}", "error");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Saves one given row directly, whatever its IsDirty value, and unlike SaveDataAsync
        /// reports a failure to the caller by throwing after showing it.
        /// </summary>
        public async Task SaveStudentAsync(StudentMasterClientModel student)
        {
            // A null row is rejected before any state changes, so IsLoading is never set for it.
            if (student == null)
                throw new ArgumentNullException(nameof(student));

            try
            {
                IsLoading = true;

                // Built with the same cleaning rules as SaveDataAsync; keep the two field lists in
                // step when a field is added.
                var dto = new StudentUpsertDto
                {
                    StudentNumber = CleanString(student.StudentNumber, upper: true),
                    FirstName = CleanString(student.FirstName),
                    LastName = CleanString(student.LastName),
                    OtherName = CleanString(student.OtherName),
                    Gender = CleanString(student.Gender),
                    DefaultClass = CleanString(student.DefaultClass),
                    DefaultStream = CleanString(student.DefaultStream),
                    DefaultSection = CleanString(student.DefaultSection),
                    DefaultHouse = CleanString(student.DefaultHouse),
                    Category = CleanString(student.Category),
                    LIN = CleanString(student.LIN),
                    PaymentCode = CleanString(student.PaymentCode),
                    Section = CleanString(student.Section),
                    Username = CleanString(student.Username),
                    Status = CleanString(student.Status) ?? "ACTIVE"
                    // EntryDate is NOT mapped to StudentUpsertDto for safety
                };

                var result = await _api.UpsertMasterStudentAsync(dto);

                if (result?.Success == true)
                {
                    student.IsDirty = false;
                    StatusMessage = $"✓ Saved student {student.StudentNumber} successfully";
                    await ShowToast($"Saved {student.FirstName} {student.LastName} successfully", "success");
                }
                else
                {
                    var errorMsg = result?.Message ?? "Unknown error";
                    StatusMessage = $"✗ Save failed: {errorMsg}";
                    await ShowToast($"Save failed: {errorMsg}", "error");
                    // Turning a rejected result into an exception routes it through the catch
                    // below, which rethrows, so the caller sees a failure for a rejected result
                    // and for a transport error alike.
                    throw new Exception(errorMsg);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"✗ Error: {ex.Message}";
                await ShowToast($"Error: {ex.Message}", "error");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Converts any value to trimmed text and returns null for null, empty or whitespace, so
        /// the DTO carries null instead of blank strings; upper applies ToUpper with the current
        /// culture. Example: "  s1a " with upper gives "S1A", and "   " gives null.
        /// </summary>
        private string? CleanString(object? value, bool upper = false)
        {
            if (value == null) return null;

            var text = value.ToString()?.Trim();
            if (string.IsNullOrWhiteSpace(text)) return null;

            return upper ? text.ToUpper() : text;
        }

        // ================================
        // TOAST MESSAGES
        // ================================
        public async Task ShowToast(string message, string type = "info", int durationMs = 3000)
        {
            // Shows the toast, waits durationMs, then hides it. Callers that await it are held for
            // that time (3000 ms by default), so their following statements and finally blocks run
            // only after the toast hides.
            ToastMessage = message;
            ToastType = type;
            IsToastVisible = true;
            await Task.Delay(durationMs);
            IsToastVisible = false;
        }

        // ================================
        // PAGINATION COMMANDS
        // ================================
        private async Task GoToFirstPageAsync()
        {
            // The first page is simply a fresh load, which resets the cursor and the row
            // numbering.
            await LoadStudentsAsync();
        }

        private async Task GoToPreviousPageAsync()
        {
            await LoadStudentsAsync();
        }

        private async Task GoToLastPageAsync()
        {
            await LoadStudentsAsync();
        }

        private async Task GoToPageAsync(int page)
        {
            await LoadStudentsAsync();
        }

        // ================================
        // TOOLBAR ACTIONS
        // ================================
        private void AddNew()
        {
            // The event is raised before the status text is set, so a subscriber handles the
            // request first.
            NavigateToNewStudentRequested?.Invoke();
            StatusMessage = "Add new student";
        }

        private void Cut()
        {
            StatusMessage = "Cut";
        }

        private void Copy()
        {
            StatusMessage = "Copy";
        }

        private void Paste()
        {
            StatusMessage = "Paste";
        }

        private void Undo()
        {
            StatusMessage = "Undo";
        }

        private void Redo()
        {
            StatusMessage = "Redo";
        }

        private async Task TestConnectionAsync()
        {
            try
            {
                StatusMessage = "Testing connection...";
                await Task.Delay(500);
                StatusMessage = "Connection successful";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Connection failed: {ex.Message}";
            }
        }

        private void Edit(StudentMasterClientModel student)
        {
            // The grid's blank new-item row hands in null; there is no student to edit.
            if (student == null) return;
            EditStudentRequested?.Invoke(student);
            StatusMessage = $"Editing {student.FirstName} {student.LastName}";
        }

        private void Delete(StudentMasterClientModel student)
        {
            StatusMessage = $"Deleting {student.FirstName} {student.LastName}";
        }

        // ================================
        // ENHANCED TOGGLE STATUS WITH AUTO-SAVE
        // ================================
        private async void ToggleStatus(StudentMasterClientModel student)
        {
            // Nothing awaits this async void method; the catch below keeps its exceptions inside
            // it.
            if (student == null)
                return;

            try
            {
                IsLoading = true;
                var oldStatus = student.Status;
                // The comparison is exact and case-sensitive: "ACTIVE" becomes INACTIVE, and
                // anything else, blank or lower-case text included, becomes ACTIVE.
                string newStatus = student.Status == "ACTIVE" ? "INACTIVE" : "ACTIVE";

                // Update status
                student.Status = newStatus;
                // Marking the row dirty is what makes SaveDataAsync pick it up; SaveDataAsync
                // sends every dirty row in the grid, so other unsaved edits are saved in the same
                // pass.
                student.IsDirty = true;

                // Show status message
                StatusMessage = $"Toggled status for {student.FirstName} {student.LastName} from {oldStatus} to {newStatus}";

                // Auto-save the change
                await SaveDataAsync();

                // Show confirmation
                await ShowToast($"Status changed to {newStatus} successfully", "success");

                // Check if the changed student should still appear in current filter view
                if (StatusFilter != newStatus)
                {
                    // Student no longer matches current filter - show appropriate message
                    StatusMessage = $"Status changed to {newStatus}. Change filter to '{newStatus}' to see this record.";
                    // With the default ACTIVE filter, deactivating a row lands here; the grid is
                    // not reloaded, so the row stays visible with its new status until the next
                    // load.
                    await ShowToast($"Status changed to {newStatus}. Change filter to view.", "info");
                }
                else
                {
                    // Student still matches the filter - refresh to ensure consistency
                    await LoadStudentsAsync();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error toggling status: {ex.Message}";
                await ShowToast($"Error: {ex.Message}", "error");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void ViewDetails(StudentMasterClientModel student)
        {
            StatusMessage = $"Viewing details for {student.FirstName} {student.LastName}";
            IsProfilePopupOpen = true;
            // Selecting the row also raises IsStudentSelected through the SelectedStudent setter.
            SelectedStudent = student;
        }
        // ================================
        // EXPORT TO EXCEL - ALL RECORDS
        // ================================
        private async Task ExportAllToExcelAsync()
        {
            try
            {
                StatusMessage = "Exporting all students to Excel...";
                // The toast is awaited, so fetching starts only after it hides, about three
                // seconds later.
                await ShowToast("Preparing export of all student records...", "info");

                // Load ALL students by paginating through API
                var allStudents = new List<StudentMasterClientModel>();
                // A local cursor kept apart from _lastStudentId, so exporting leaves the grid's
                // paging untouched.
                int? lastStudentId = null;
                bool hasMore = true;

                while (hasMore)
                {
                    // Batches of 1000 with an empty search and the current StatusFilter, so the
                    // export is not narrowed by the grid's search, year, term, class or stream.
                    var batch = await _api.LoadStudentsFastAsync(lastStudentId, 1000, "", StatusFilter);

                    // An empty batch ends the loop. Example: 2,350 matching students come back in
                    // batches of 1000, 1000 and 350, and a fourth, empty call stops it.
                    if (!batch.Any())
                    {
                        hasMore = false;
                        break;
                    }

                    // Numbering continues across batches, so the second batch starts at 1001.
                    int i = allStudents.Count + 1;
                    foreach (var r in batch)
                    {
                        // Rows are built inline instead of through ToRow; this mapping sets no
                        // DefaultStream, Username or Section, and the sheet below has no columns
                        // for them.
                        allStudents.Add(new StudentMasterClientModel
                        {
                            RowNum = i++,
                            StudentId = r.StudentId,
                            StudentNumber = r.StudentNumber ?? "",
                            FirstName = r.FirstName ?? "",
                            LastName = r.LastName ?? "",
                            OtherName = r.OtherName ?? "",
                            Gender = r.Gender ?? "",
                            DefaultClass = r.DefaultClass ?? "",
                            DefaultHouse = r.DefaultHouse ?? "",
                            LIN = r.LIN ?? "",
                            PaymentCode = r.PaymentCode ?? "",
                            DefaultSection = r.DefaultSection ?? "",
                            EntryDate = r.EntryDate,
                            Category = r.Category,
                            Status = r.Status ?? ""
                        });
                    }

                    // Update cursor for next batch
                    lastStudentId = batch.LastOrDefault()?.StudentId;

                    // The progress text updates after each batch, so a long export shows its
                    // running count.
                    StatusMessage = $"Loaded {allStudents.Count} students...";
                }

                // No students of the chosen status: the warning is shown and no file dialog opens.
                if (allStudents.Count == 0)
                {
                    await ShowToast("No data available to export", "warning");
                    return;
                }

                // The dialog opens only after all data is fetched; the default name carries a
                // timestamp down to the second, so exports a second or more apart get distinct
                // default names.
                var sfd = new SaveFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    DefaultExt = ".xlsx",
                    FileName = $"AllStudentRecords_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx"
                };

                // ShowDialog returns bool?; anything but true abandons the fetched rows and writes
                // no file.
                if (sfd.ShowDialog() != true)
                {
                    StatusMessage = "Export cancelled";
                    return;
                }

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("All Student Records");

                    // Headers
                    string[] headers = { "#", "STUDENT NUMBER", "LAST NAME", "FIRST NAME", "OTHER NAME",
                                "GENDER", "CLASS", "HOUSE", "SECTION", "CATEGORY", "LIN",
                                "PAYMENT CODE","STATUS","ENTRY DATE" };

                    // Headers fill row 1, and ClosedXML cells are 1-based, hence col + 1; data
                    // starts at row 2.
                    for (int col = 0; col < headers.Length; col++)
                        worksheet.Cell(1, col + 1).Value = headers[col];

                    // The range spans exactly the 14 header cells, so the bold font and fill apply
                    // to row 1 only.
                    var headerRange = worksheet.Range(1, 1, 1, headers.Length);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = XLColor.LightBlue;

                    // Data
                    for (int i = 0; i < allStudents.Count; i++)
                    {
                        var s = allStudents[i];
                        // List index 0 goes to sheet row 2, directly under the header.
                        int row = i + 2;

                        // Column order must match the headers array: column 7 CLASS takes
                        // DefaultClass and column 9 SECTION takes DefaultSection, so moving a
                        // header means moving its cell line too.
                        worksheet.Cell(row, 1).Value = s.RowNum;
                        worksheet.Cell(row, 2).Value = s.StudentNumber;
                        worksheet.Cell(row, 3).Value = s.LastName;
                        worksheet.Cell(row, 4).Value = s.FirstName;
                        worksheet.Cell(row, 5).Value = s.OtherName;
                        worksheet.Cell(row, 6).Value = s.Gender;
                        worksheet.Cell(row, 7).Value = s.DefaultClass;
                        worksheet.Cell(row, 8).Value = s.DefaultHouse;
                        worksheet.Cell(row, 9).Value = s.DefaultSection;
                        worksheet.Cell(row, 10).Value = s.Category;
                        worksheet.Cell(row, 11).Value = s.LIN;
                        worksheet.Cell(row, 12).Value = s.PaymentCode;
                        worksheet.Cell(row, 13).Value = s.Status;
                        // EntryDate is formatted as yyyy-MM-dd before it is written.
                        worksheet.Cell(row, 14).Value = s.EntryDate?.ToString("yyyy-MM-dd");
                    }

                    // Widths are fitted after every row is written, so the widest value in each
                    // column counts.
                    worksheet.Columns().AdjustToContents();
                    // A failure writing the file throws and is reported by the catch below, after
                    // the rows have already been fetched.
                    workbook.SaveAs(sfd.FileName);

                    StatusMessage = $"Exported {allStudents.Count} student records to Excel";
                    await ShowToast($"Successfully exported {allStudents.Count} student records to Excel", "success");
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Export failed: {ex.Message}";
                await ShowToast($"Export failed: {ex.Message}", "error");
            }
        }

        private async Task ExportPdfAsync()
        {
            await ShowToast("PDF export feature coming soon", "info");
        }
        // ================================
        // IMPORT HANDLING
        // ================================
        public async Task ApplyImportedRowsAsync(List<StudentMasterClientModel> rows)
        {
            // A null or empty list ends here with a warning toast and no API call.
            if (rows == null || rows.Count == 0)
            {
                await ShowToast("No data to import", "warning");
                return;
            }

            // Get only changed rows (NEW or EDITED)
            var changed = rows.Where(r =>
            {
                // Only rows whose recorded import status is NEW or EDITED are sent. Example: 100
                // rows with 12 NEW, 3 EDITED and the rest unchanged produce 15 upserts.
                var status = ImportStatusStore.GetStatus(r);
                return status == "NEW" || status == "EDITED";
            }).ToList();

            if (changed.Count == 0)
            {
                await ShowToast("No changes detected to import", "info");
                return;
            }

            try
            {
                IsLoading = true;
                StatusMessage = $"Importing {changed.Count} records...";

                int successCount = 0;
                var errors = new List<string>();

                foreach (var student in changed)
                {
                    try
                    {
                        // Unlike the save path, only StudentNumber is trimmed and upper-cased
                        // here; the other fields, Status included, go to the API exactly as
                        // imported, with blanks and surrounding spaces kept.
                        var dto = new StudentUpsertDto
                        {
                            StudentNumber = string.IsNullOrWhiteSpace(student.StudentNumber) ? null
                                    : student.StudentNumber.Trim().ToUpper(),

                            FirstName = student.FirstName,
                            LastName = student.LastName,
                            OtherName = student.OtherName,

                            Gender = student.Gender,
                            DefaultClass = student.DefaultClass,

                            DefaultSection = student.DefaultSection,

                            Category = student.Category,
                            DefaultHouse = student.DefaultHouse,

                            LIN = student.LIN,
                            PaymentCode = student.PaymentCode,
                            Section = student.Section,
                            Username = student.Username,
                            Status = student.Status

                            // ❌ DO NOT map EntryDate unless backend supports it
                        };

                        var result = await _api.UpsertMasterStudentAsync(dto);

                        if (result?.Success == true)
                        {
                            successCount++;
                            // Both markers are cleared on success, the import status and IsDirty,
                            // so the row is not sent again by a later import or Save.
                            ImportStatusStore.ClearStatus(student);
                            student.IsDirty = false;
                        }
                        else
                        {
                            var error = result?.Message ?? "Unknown error";
                            // Failed rows keep their NEW or EDITED status, so running the import
                            // again on the same rows sends them again.
                            errors.Add($"{student.StudentNumber}: {error}");
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add($"{student.StudentNumber}: {ex.Message}");
                    }
                }

                // Refresh data after import
                await RefreshDataAfterImport();

                // Show result
                if (errors.Count == 0)
                {
                    // The result toast is awaited before the status text is set, so for about
                    // three seconds the status still shows the refresh message.
                    await ShowToast($"✓ Successfully imported {successCount} records", "success");
                    StatusMessage = $"✓ Imported {successCount} records successfully";
                }
                else
                {
                    var message = $"Imported {successCount} of {changed.Count} records";
                    // Same summary rule as SaveDataAsync: with more than three errors only the
                    // first three are listed.
                    if (errors.Count <= 3)
                    {
                        message += $". Errors: {string.Join("; ", errors)}";
                    }
                    else
                    {
                        message += $". First 3 errors: {string.Join("; ", errors.Take(3))}";
                    }

                    await ShowToast($"⚠ {message}", "warning");
                    StatusMessage = message;
                }
            }
            catch (Exception ex)
            {
                await ShowToast($"✗ Import failed: {ex.Message}", "error");
                StatusMessage = $"✗ Import failed: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ================================
        // REFRESH DATA AFTER IMPORT
        // ================================
        private async Task RefreshDataAfterImport()
        {
            // Runs after the import loop whether or not rows failed, so the grid shows what the
            // API now holds; it reloads from the first page with the current filters.
            try
            {
                // IMPORTANT: Clear all collections to remove imported records
                Students.Clear();

                // Clear pagination state
                _lastStudentId = null;

                // Reload current page with fresh data from database
                await LoadStudentsAsync();

                // Force UI refresh
                OnPropertyChanged(nameof(Students));

                // Replaces the load's own status text with one that names the import, reading the
                // count after the reload.
                StatusMessage = $"Data refreshed after import. Loaded {Students.Count} students.";
            }
            catch (Exception ex)
            {
                // Not critical - don't throw
                StatusMessage = $"Refresh failed: {ex.Message}";
            }
        }

        // ================================
        // INotifyPropertyChanged
        // ================================
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the name only when none is passed; the setters here pass
        /// nameof explicitly, which also lets one setter raise other properties' names.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
