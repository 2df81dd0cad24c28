/*
 * Loads a class's students from the students API for the chosen year, term, class, stream and
 * active or inactive status, and keeps only those matching the search text. It then fetches each
 * student's optional subjects and turns the subject codes into boolean flags on one grid row per
 * student. All rows live in a master list, and RefreshPaging copies the current page out of it
 * into the bound collection whenever the page, the page size or the row set changes. SaveDataAsync
 * sends every row with IsDirty set in one bulk request carrying all sixteen subject codes per
 * student. The education-level toggles rebuild the class picker list, and ApplyImportedRowsAsync
 * upserts imported basic student records one at a time. Many commands only set status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvoTix.DTOs;
using ObvoTix.Helpers;
using ObvoTix.Models;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;

namespace ObvoTix.ViewModels
{
    public class StudentSubjectsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the default year, term and class and the class list. Those defaults replace any
        /// blank selection when loading or saving.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new();

        /// <summary>
        /// Handles loading students, fetching and bulk-saving optional subjects, and the connection
        /// test. The basic client below is used only for imported rows.
        /// </summary>
        private readonly StudentsApiClient _subjectsApi = StudentsApiClient.CreateDefault();
        private readonly StudentsBasicApiClient _basicApi = StudentsBasicApiClient.CreateDefault();

        /// <summary>
        /// Master list of every loaded row that passed the search filter. Paging, delete and save
        /// all work on this list, never on the visible page.
        /// </summary>
        private readonly List<AssessmentSubjectsModel> _allStudentAssessments = new List<AssessmentSubjectsModel>();
        /// <summary>
        /// The rows for the current page. RefreshPaging replaces it with a new collection each
        /// time, so the setter's change notification reaches the view.
        /// </summary>
        private ObservableCollection<AssessmentSubjectsModel> _pagedStudentAssessments =
            new ObservableCollection<AssessmentSubjectsModel>();
        private string _statusMessage = "Ready";

        private string _selectedYear = string.Empty;
        private string _selectedTerm = string.Empty;
        private string _selectedClass = string.Empty;

        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        /// <summary>
        /// Secondary starts on, so the constructor's first RefreshFilteredClasses keeps only
        /// classes that begin with SENIOR.
        /// </summary>
        private bool _isSecondarySelected = true;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;
        private bool _isInactiveSelected;
        private bool _isProfilePopupOpen;

        private ObservableCollection<string> _filteredClasses =
            new ObservableCollection<string>();

        private string _selectedStream = string.Empty;
        private string _selectedSection = string.Empty;
        private string _searchTerm = string.Empty;

        /// <summary>
        /// Paging state with 1-based pages. Totals, record range and the next and previous flags
        /// are all recomputed by RefreshPaging.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        private int _totalPages = 1;
        private int _totalRecords;
        private int _pageStartRecord;
        private int _pageEndRecord;
        private bool _hasNextPage;
        private bool _hasPreviousPage;

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Raised only after a load finishes without an exception.
        /// </summary>
        public event Action? DataLoaded;

        /// <summary>
        /// Carries a basic student record built from the grid row. If nothing is subscribed,
        /// editing only changes the status text.
        /// </summary>
        public event Action<StudentBasicClientModel>? EditStudentRequested;

        public ObservableCollection<AssessmentSubjectsModel> PagedStudentAssessments
        {
            get => _pagedStudentAssessments;
            set { _pagedStudentAssessments = value; OnPropertyChanged(nameof(PagedStudentAssessments)); }
        }

        public string StatusMessage { get => _statusMessage; set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); } }
        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public bool IsFilterVisible => true;

        public string SelectedYear { get => _selectedYear; set { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); } }
        public string SelectedTerm { get => _selectedTerm; set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); } }
        public string SelectedClass { get => _selectedClass; set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); } }

        /// <summary>
        /// Each level toggle ignores a repeated value, notifies, and rebuilds the class list. That
        /// rebuild may also change SelectedClass.
        /// </summary>
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set
            {
                if (_isNurserySelected == value) return;
                _isNurserySelected = value;
                OnPropertyChanged(nameof(IsNurserySelected));
                RefreshFilteredClasses();
            }
        }

        public bool IsKindergartenSelected
        {
            get => _isKindergartenSelected;
            set
            {
                if (_isKindergartenSelected == value) return;
                _isKindergartenSelected = value;
                OnPropertyChanged(nameof(IsKindergartenSelected));
                RefreshFilteredClasses();
            }
        }

        public bool IsPrimarySelected
        {
            get => _isPrimarySelected;
            set
            {
                if (_isPrimarySelected == value) return;
                _isPrimarySelected = value;
                OnPropertyChanged(nameof(IsPrimarySelected));
                RefreshFilteredClasses();
            }
        }

        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set
            {
                if (_isSecondarySelected == value) return;
                _isSecondarySelected = value;
                OnPropertyChanged(nameof(IsSecondarySelected));
                RefreshFilteredClasses();
            }
        }

        public bool IsTertiarySelected
        {
            get => _isTertiarySelected;
            set
            {
                if (_isTertiarySelected == value) return;
                _isTertiarySelected = value;
                OnPropertyChanged(nameof(IsTertiarySelected));
                RefreshFilteredClasses();
            }
        }

        public bool IsUniversitySelected
        {
            get => _isUniversitySelected;
            set
            {
                if (_isUniversitySelected == value) return;
                _isUniversitySelected = value;
                OnPropertyChanged(nameof(IsUniversitySelected));
                RefreshFilteredClasses();
            }
        }

        public ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set { _filteredClasses = value; OnPropertyChanged(nameof(FilteredClasses)); }
        }

        public string SelectedStream { get => _selectedStream; set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); } }
        public string SelectedSection { get => _selectedSection; set { _selectedSection = value; OnPropertyChanged(nameof(SelectedSection)); } }
        /// <summary>
        /// Also notifies CurrentSearchText because it is an alias of this value. The search is
        /// applied only on the next load, not when the text changes.
        /// </summary>
        public string SearchTerm { get => _searchTerm; set { _searchTerm = value; OnPropertyChanged(nameof(SearchTerm)); OnPropertyChanged(nameof(CurrentSearchText)); } }
        public string CurrentSearchText { get => SearchTerm; set => SearchTerm = value; }

        /// <summary>
        /// Decides whether the next load asks for INACTIVE or ACTIVE students and which tooltip is
        /// shown. Changing it does not reload by itself.
        /// </summary>
        public bool IsInactiveSelected
        {
            get => _isInactiveSelected;
            set
            {
                if (_isInactiveSelected == value) return;
                _isInactiveSelected = value;
                OnPropertyChanged(nameof(IsInactiveSelected));
                OnPropertyChanged(nameof(ToggleStatusToolTip));
            }
        }

        public string ToggleStatusToolTip => IsInactiveSelected ? "Activate Student" : "Deactivate Student";

        public bool IsProfilePopupOpen { get => _isProfilePopupOpen; set { _isProfilePopupOpen = value; OnPropertyChanged(nameof(IsProfilePopupOpen)); } }

        /// <summary>
        /// Setting a new page re-slices at once through RefreshPaging. RefreshPaging may clamp
        /// CurrentPage back through this setter; that nested call finishes before the outer one
        /// continues, and the equality check ends the chain.
        /// </summary>
        public int CurrentPage { get => _currentPage; set { if (_currentPage == value) return; _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); RefreshPaging(); } }
        /// <summary>
        /// Resets to page 1 on a size change. If the page is already 1, the CurrentPage setter
        /// returns early, so the explicit RefreshPaging call is what re-slices.
        /// </summary>
        public int PageSize { get => _pageSize; set { if (_pageSize == value) return; _pageSize = value; OnPropertyChanged(nameof(PageSize)); CurrentPage = 1; RefreshPaging(); } }
        public int TotalPages { get => _totalPages; set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); } }
        public int TotalRecords { get => _totalRecords; set { _totalRecords = value; OnPropertyChanged(nameof(TotalRecords)); } }
        public int PageStartRecord { get => _pageStartRecord; set { _pageStartRecord = value; OnPropertyChanged(nameof(PageStartRecord)); } }
        public int PageEndRecord { get => _pageEndRecord; set { _pageEndRecord = value; OnPropertyChanged(nameof(PageEndRecord)); } }
        public bool HasNextPage { get => _hasNextPage; set { _hasNextPage = value; OnPropertyChanged(nameof(HasNextPage)); } }
        public bool HasPreviousPage { get => _hasPreviousPage; set { _hasPreviousPage = value; OnPropertyChanged(nameof(HasPreviousPage)); } }

        /// <summary>
        /// Undo and redo are always reported as unavailable.
        /// </summary>
        public bool CanUndo => false;
        public bool CanRedo => false;

        public ICommand LoadCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand FirstPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }
        public ICommand CloseToastCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand AutoSaveCommand { get; }
        public ICommand NewCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand PrintPreviewCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand ViewDetailsCommand { get; }
        public ICommand ToggleStatusCommand { get; }

        /// <summary>
        /// No data is loaded here; a load happens only when LoadCommand, RefreshCommand or
        /// SearchCommand runs or LoadDataAsync is called.
        /// </summary>
        public StudentSubjectsViewModel()
        {
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedClass = "";
            SelectedStream = "";
            SelectedSection = "";

            // SelectedClass is blank at this point, so the rebuild picks the first non-blank
            // filtered class. The next line keeps that choice and falls back to SENIOR ONE only
            // when the filtered list has no non-blank entry.
            RefreshFilteredClasses();
            SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "SENIOR ONE";

            // Load and Refresh do the same thing: a full reload from the API.
            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            // These commands only set status text and change no data.
            AddCommand = new RelayCommand(() => StatusMessage = "Add new row");
            CutCommand = new RelayCommand(() => StatusMessage = "Cut");
            CopyCommand = new RelayCommand(() => StatusMessage = "Copy");
            PasteCommand = new RelayCommand(() => StatusMessage = "Paste");
            UndoCommand = new RelayCommand(() => StatusMessage = "Undo not available");
            RedoCommand = new RelayCommand(() => StatusMessage = "Redo not available");
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            // Returns to page 1 before reloading. The page change first re-slices the old rows,
            // and the load then replaces them.
            SearchCommand = new RelayCommand(async () => { CurrentPage = 1; await LoadDataAsync(); });
            // The paging commands check their bounds here; the CurrentPage setter does the actual
            // slicing.
            FirstPageCommand = new RelayCommand(() => { if (CurrentPage > 1) CurrentPage = 1; });
            PreviousPageCommand = new RelayCommand(() => { if (CurrentPage > 1) CurrentPage--; });
            NextPageCommand = new RelayCommand(() => { if (CurrentPage < TotalPages) CurrentPage++; });
            LastPageCommand = new RelayCommand(() => { if (TotalPages > 0) CurrentPage = TotalPages; });
            CloseToastCommand = new RelayCommand(() => StatusMessage = "");
            ExportExcelCommand = new RelayCommand(() => StatusMessage = "Exporting to Excel...");
            ExportPdfCommand = new RelayCommand(() => StatusMessage = "Exporting to PDF...");
            // Update runs the same bulk save as Save.
            UpdateCommand = new RelayCommand(async () => await SaveDataAsync());
            AutoSaveCommand = new RelayCommand(() => StatusMessage = "Auto save not enabled");
            NewCommand = new RelayCommand(() => StatusMessage = "New row");
            ExportCommand = new RelayCommand(() => StatusMessage = "Export");
            ImportCommand = new RelayCommand(() => StatusMessage = "Import");
            PrintPreviewCommand = new RelayCommand(() => StatusMessage = "Print preview");
            // The parameter is cast with as, so anything that is not a grid row arrives as null.
            // Each handler treats null as a no-op; delete still sets a status message.
            DeleteCommand = new RelayCommand<object>(obj => DeleteRow(obj as AssessmentSubjectsModel));
            EditCommand = new RelayCommand<object>(obj => EditRow(obj as AssessmentSubjectsModel));
            ViewDetailsCommand = new RelayCommand<object>(obj => ViewDetails(obj as AssessmentSubjectsModel));
            ToggleStatusCommand = new RelayCommand<object>(obj => ToggleStatus(obj as AssessmentSubjectsModel));
        }

        /// <summary>
        /// Matching is case-insensitive because it compares upper-cased names. Blank entries are
        /// always kept, and when no level is on, every class is kept. For example, with only
        /// Secondary on, "Senior Two" becomes "SENIOR TWO" and is kept, while "Primary 3" is
        /// dropped.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            var source = PickerDataService.Classes.ToList();
            var filtered = new List<string>();

            foreach (var c in source)
            {
                if (string.IsNullOrWhiteSpace(c)) { filtered.Add(c); continue; }
                var u = c.ToUpperInvariant();
                bool add = false;

                if (IsNurserySelected && u == "NURSERY") add = true;
                else if (IsKindergartenSelected && (u == "BABY" || u == "MIDDLE" || u == "TOP")) add = true;
                else if (IsPrimarySelected && u.StartsWith("PRIMARY")) add = true;
                else if (IsSecondarySelected && u.StartsWith("SENIOR")) add = true;
                else if (IsTertiarySelected && u == "TERTIARY") add = true;
                else if (IsUniversitySelected && u.StartsWith("UNIVERSITY")) add = true;

                if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected &&
                    !IsSecondarySelected && !IsTertiarySelected && !IsUniversitySelected)
                    add = true;

                if (add) filtered.Add(c);
            }

            // Replaced rather than cleared, so the binding gets a property change notification.
            FilteredClasses = new ObservableCollection<string>(filtered);

            // Keeps the current class if it is still in the list; the match is exact and
            // case-sensitive. Otherwise it picks the first non-blank class, or an empty string if
            // there is none.
            if (string.IsNullOrWhiteSpace(SelectedClass) || !filtered.Contains(SelectedClass))
                SelectedClass = filtered.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "";
        }

        /// <summary>
        /// A page outside 1..TotalPages is ignored without a message. No asynchronous work happens
        /// here.
        /// </summary>
        public async Task GoToPageAsync(int page)
        {
            if (page >= 1 && page <= TotalPages) { CurrentPage = page; await Task.CompletedTask; }
        }

        /// <summary>
        /// Blank year, term and class fall back to the service defaults. A blank stream is sent as
        /// null, and the status filter comes from IsInactiveSelected.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading subjects data...";

                var year = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
                var term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
                var className = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;
                var status = IsInactiveSelected ? "INACTIVE" : "ACTIVE";
                var stream = string.IsNullOrWhiteSpace(SelectedStream) ? null : SelectedStream;

                // The search below runs on the client after this fetch, so the server always
                // returns the whole class.
                var students = await _subjectsApi.LoadStudentsAsync(year, term, className, stream, status);

                // Cleared before the rows are rebuilt. If an exception stops the loop, the list
                // keeps only the rows added so far.
                _allStudentAssessments.Clear();
                int rowNo = 1;

                foreach (var dto in students)
                {
                    // Substring match on "number first last" in upper case. For example, a search
                    // of "ab12" matches student number "AB123" anywhere in that text.
                    if (!string.IsNullOrWhiteSpace(SearchTerm))
                    {
                        var search = SearchTerm.Trim();
                        var haystack = $"{dto.StudentNumber} {dto.FirstName} {dto.LastName}".ToUpperInvariant();
                        if (!haystack.Contains(search.ToUpperInvariant())) continue;
                    }

                    // The server's RowNum is used when it is positive. Otherwise a local counter
                    // is used, and it advances only when used, so kept rows get 1, 2, 3 in order.
                    // Null fields fall back to the query values or to empty strings.
                    var row = new AssessmentSubjectsModel
                    {
                        RowNum = dto.RowNum > 0 ? dto.RowNum : rowNo++,
                        StudentTermId = dto.StudentTermId,
                        StudentNumber = dto.StudentNumber ?? "",
                        AcademicYear = dto.AcademicYear ?? year,
                        Term = dto.Term ?? term,
                        Class = dto.Class ?? className,
                        Stream = dto.Stream ?? "",
                        FirstName = dto.FirstName ?? "",
                        LastName = dto.LastName ?? "",
                        OtherName = dto.OtherName ?? "",
                        ModifiedDate = dto.ModifiedDate
                    };

                    // Rows without a student number skip the subject lookup and keep the model's
                    // default flags.
                    if (!string.IsNullOrWhiteSpace(row.StudentNumber))
                    {
                        // One request per student, each awaited in turn, so load time grows with
                        // the number of rows. The lookup uses the query's year, term and class,
                        // but the row's own stream.
                        var subjects = await _subjectsApi.GetOptionalSubjectsAsync(
                            row.StudentNumber,
                            year, term, className,
                            string.IsNullOrWhiteSpace(row.Stream) ? null : row.Stream);
                        ApplySubjectFlags(row, subjects);
                    }

                    // Cleared after the flags are applied, so a freshly loaded row never counts as
                    // changed on save.
                    row.IsDirty = false;
                    _allStudentAssessments.Add(row);
                }

                // Clamps the current page to the new page count and fills the visible page.
                // TotalRecords therefore counts only rows that passed the search.
                RefreshPaging();
                StatusMessage = $"Loaded {TotalRecords} subject rows";
                DataLoaded?.Invoke();
            }
            catch (Exception ex) { StatusMessage = "Error loading data: " + ex.Message; }
            finally { IsLoading = false; }
        }

        // Maps subject codes to the subject flags on the model
        private static void ApplySubjectFlags(
            AssessmentSubjectsModel row,
            IReadOnlyList<StudentSubjectSelectionDto> subjects)
        {
            // Codes are trimmed and upper-cased, and a null code counts as empty. Unknown codes
            // are ignored, and a repeated code overwrites the earlier value.
            foreach (var s in subjects)
            {
                switch ((s.SubjectCode ?? "").Trim().ToUpperInvariant())
                {
                    case "ENT":  row.Entrepreneurship           = s.IsSelected; break;
                    case "PE":   row.PhysicalEducation          = s.IsSelected; break;
                    case "KIS":  row.Kiswahili                  = s.IsSelected; break;
                    case "CRE":  row.ChristianReligiousEducation = s.IsSelected; break;
                    case "IRE":  row.IslamicReligiousEducation  = s.IsSelected; break;
                    case "ICT":  row.ComputerStudies            = s.IsSelected; break;
                    case "LUG":  row.Luganda                    = s.IsSelected; break;
                    case "LIT":  row.LiteratureInEnglish        = s.IsSelected; break;
                    case "ART":  row.ArtAndDesign               = s.IsSelected; break;
                    case "AGR":  row.Agriculture                = s.IsSelected; break;
                    case "ECO":  row.Economics                  = s.IsSelected; break;
                    case "SMAT": row.SubsidiaryMath             = s.IsSelected; break;
                    case "SICT": row.SubsidiaryIct              = s.IsSelected; break;
                    case "FRE":  row.French                     = s.IsSelected; break;
                    case "ARA":  row.Arabic                     = s.IsSelected; break;
                    case "MUS":  row.Music                      = s.IsSelected; break;
                }
            }
        }

        // Collects dirty rows and saves them in one bulk request (16 codes per student)
        public async Task SaveDataAsync()
        {
            try
            {
                // Reads only the master list, so rows removed with DeleteRow are never sent.
                var changed = _allStudentAssessments.Where(r => r.IsDirty).ToList();
                if (changed.Count == 0) { StatusMessage = "No changes to save"; return; }

                // The request context comes from the current selections with the same default
                // fallbacks as loading, not from each row's own year, term or class.
                var request = new BulkUpdateOptionalSubjectsPerStudentRequest
                {
                    AcademicYear = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear,
                    Term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm,
                    Class = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass,
                    Stream = string.IsNullOrWhiteSpace(SelectedStream) ? null : SelectedStream,
                };
                int payloadRows = 0;

                foreach (var st in changed)
                {
                    // Each student adds a fixed 16 rows. For example, 3 changed students give a
                    // payloadRows of 48.
                    payloadRows += AddSubjectRows(request.Rows, st);
                }

                var result = await _subjectsApi.BulkUpsertOptionalSubjectsPerStudentAsync(request);
                // Dirty flags are cleared only on success. After a failed result or an exception
                // the rows stay dirty, and the next save sends them again.
                if (result.Success)
                    foreach (var st in changed) st.IsDirty = false;

                StatusMessage = result.Success
                    ? $"Bulk save successful: {changed.Count} student(s), {payloadRows} row(s)."
                    : "Bulk save failed: " + result.Message;
            }
            catch (Exception ex) { StatusMessage = "Error saving subjects: " + ex.Message; }
        }

        /// <summary>
        /// Sends every code with its current value, selected or not, so each student's full set of
        /// optional subjects is written. The code list must match the switch in ApplySubjectFlags,
        /// and a new subject needs an entry in both places.
        /// </summary>
        private static int AddSubjectRows(List<StudentOptionalSubjectRow> rows, AssessmentSubjectsModel st)
        {
            // A null student number is sent as an empty string; otherwise it is trimmed.
            void Add(string code, bool selected) => rows.Add(new StudentOptionalSubjectRow
            {
                StudentNumber = st.StudentNumber?.Trim() ?? "",
                SubjectCode   = code,
                IsSelected    = selected
            });

            Add("ENT",  st.Entrepreneurship);
            Add("PE",   st.PhysicalEducation);
            Add("KIS",  st.Kiswahili);
            Add("CRE",  st.ChristianReligiousEducation);
            Add("IRE",  st.IslamicReligiousEducation);
            Add("ICT",  st.ComputerStudies);
            Add("LUG",  st.Luganda);
            Add("LIT",  st.LiteratureInEnglish);
            Add("ART",  st.ArtAndDesign);
            Add("AGR",  st.Agriculture);
            Add("ECO",  st.Economics);
            Add("SMAT", st.SubsidiaryMath);
            Add("SICT", st.SubsidiaryIct);
            Add("FRE",  st.French);
            Add("ARA",  st.Arabic);
            Add("MUS",  st.Music);

            // This literal must equal the number of Add calls above, or the saved-row count shown
            // in the status message will be wrong.
            return 16;
        }


        /// <summary>
        /// Only rows whose ImportStatusStore status is NEW or EDITED are sent. The grid is not
        /// reloaded afterwards.
        /// </summary>
        public async Task ApplyImportedRowsAsync(List<StudentBasicClientModel> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                StatusMessage = "No imported rows to apply";
                return;
            }

            var changed = rows.Where(r =>
            {
                var status = ImportStatusStore.GetStatus(r);
                return status == "NEW" || status == "EDITED";
            }).ToList();

            if (changed.Count == 0)
            {
                StatusMessage = "No NEW or EDITED rows to apply";
                return;
            }

            int success = 0;
            // Each row is upserted in its own awaited request. A null response, an unsuccessful
            // response or an exception simply leaves that row uncounted, and the loop goes on.
            foreach (var c in changed)
            {
                try
                {
                    var payload = new StudentUpsertDto
                    {
                        StudentNumber  = c.StudentNumber,
                        EntryDate      = c.EntryDate?.ToString("yyyy-MM-dd"),
                        FirstName      = c.FirstName,
                        LastName       = c.LastName,
                        OtherName      = c.OtherName,
                        DefaultClass   = c.Class,
                        DefaultStream  = c.Stream,
                        DefaultHouse   = c.DefaultHouse,
                        PaymentCode    = c.PaymentCode,
                        Gender         = c.Gender,
                        LIN            = c.LIN,
                        Section        = c.DefaultSection
                    };
                    var resp = await _basicApi.UpsertBasicStudentAsync(payload);
                    if (resp != null && resp.Success) success++;
                }
                catch { }
            }
            // For example, "Applied 7/9 imported rows" means two of the nine upserts were not
            // counted as successful.
            StatusMessage = $"Applied {success}/{changed.Count} imported rows";
        }

        /// <summary>
        /// Unlike load and save, this method has no try/catch, so an exception from the test call
        /// does not become a status message here.
        /// </summary>
        private async Task TestConnectionAsync()
        {
            StatusMessage = "Testing connection...";
            var ok = await _subjectsApi.TestConnectionAsync();
            StatusMessage = ok ? "Connection successful" : "Connection failed";
        }

        /// <summary>
        /// Example: 53 records with a page size of 25 give Ceiling(2.12) = 3 pages, and page 3
        /// shows records 51 to 53. With zero records there is still one page and the range is 0 to
        /// 0. A page size of zero or less shows every row on one page.
        /// </summary>
        private void RefreshPaging()
        {
            TotalRecords = _allStudentAssessments.Count;
            TotalPages = PageSize <= 0 ? 1 : (int)Math.Ceiling(TotalRecords / (double)PageSize);
            if (TotalPages < 1) TotalPages = 1;
            // These clamps go through the CurrentPage setter, which calls RefreshPaging again.
            // That nested call finishes before this one goes on to compute the same slice.
            if (CurrentPage < 1) CurrentPage = 1;
            if (CurrentPage > TotalPages) CurrentPage = TotalPages;

            if (TotalRecords == 0)
            {
                PageStartRecord = 0; PageEndRecord = 0;
                PagedStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>();
            }
            else if (PageSize <= 0)
            {
                PageStartRecord = 1; PageEndRecord = TotalRecords;
                PagedStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>(_allStudentAssessments);
            }
            else
            {
                PageStartRecord = (CurrentPage - 1) * PageSize + 1;
                PageEndRecord = Math.Min(CurrentPage * PageSize, TotalRecords);
                var page = _allStudentAssessments.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
                PagedStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>(page);
            }

            // Drives the enabled state of the first, previous, next and last buttons.
            HasPreviousPage = CurrentPage > 1;
            HasNextPage = CurrentPage < TotalPages;
        }

        /// <summary>
        /// Removes the row only from the local list, by reference; no API call is made. Re-paging
        /// may move to the new last page if the current page becomes empty.
        /// </summary>
        private void DeleteRow(AssessmentSubjectsModel row)
        {
            if (row == null) { StatusMessage = "Delete command"; return; }
            _allStudentAssessments.Remove(row);
            RefreshPaging();
            StatusMessage = "Deleted " + row.StudentNumber;
        }

        /// <summary>
        /// Copies only identity and name fields into the basic model. The subject flags are not
        /// passed on.
        /// </summary>
        private void EditRow(AssessmentSubjectsModel row)
        {
            if (row == null) return;

            var basicStudent = new StudentBasicClientModel
            {
                StudentTermId = row.StudentTermId,
                StudentNumber = row.StudentNumber,
                AcademicYear = row.AcademicYear,
                Term = row.Term,
                Class = row.Class,
                Stream = row.Stream,
                FirstName = row.FirstName,
                LastName = row.LastName,
                OtherName = row.OtherName,
            };

            EditStudentRequested?.Invoke(basicStudent);
            StatusMessage = "Editing " + row.StudentNumber;
        }

        /// <summary>
        /// Only reports the student number in the status text.
        /// </summary>
        private void ViewDetails(AssessmentSubjectsModel row)
        {
            if (row == null) return;
            StatusMessage = "Viewing details for " + row.StudentNumber;
        }

        /// <summary>
        /// The wording depends on the current inactive filter, not on the row. The row's status is
        /// neither changed nor sent anywhere.
        /// </summary>
        private void ToggleStatus(AssessmentSubjectsModel row)
        {
            if (row == null) return;
            StatusMessage = IsInactiveSelected
                ? "Activated " + row.StudentNumber
                : "Deactivated " + row.StudentNumber;
        }
    }
}
