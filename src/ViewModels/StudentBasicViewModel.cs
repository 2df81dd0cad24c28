/*
 * Loads basic student records for one year/term/class selection from the students API, shows them
 * in a bindable collection and sends edited rows back in bulk. LoadDataAsync fills blank filters
 * from PickerDataService defaults, puts the same row objects into _allStudentAssessments and the
 * displayed collection, and reports everything as one page. Grid edits mark rows IsDirty;
 * SaveDataAsync, SaveBulkAsync and ApplyImportedRowsAsync map rows to DTOs, post them and clear
 * the flag on success. Changing StatusFilter starts a reload, the level checkboxes rebuild the
 * class list, and several commands only set status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Basic;
using ObvoTix.Services;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ClosedXML.Excel;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand; the state properties near the end of the class
    /// raise PropertyChanged from their setters so bindings refresh.
    /// </summary>
    public class StudentBasicViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// With no argument, CallerMemberName supplies the calling property's name, so setters can
        /// call OnPropertyChanged() bare; setters that pass nameof(...) get the same result
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));  
        }

        // Public properties
        public System.Windows.Input.ICommand LoadCommand { get; }
        public System.Windows.Input.ICommand SaveCommand { get; private set; }
        public System.Windows.Input.ICommand RefreshCommand { get; }
        public System.Windows.Input.ICommand UpdateCommand { get; }
        public System.Windows.Input.ICommand AutoSaveCommand { get; }
        public System.Windows.Input.ICommand NewCommand { get; }
        public System.Windows.Input.ICommand AddCommand { get; }
        public System.Windows.Input.ICommand CutCommand { get; }
        public System.Windows.Input.ICommand CopyCommand { get; }
        public System.Windows.Input.ICommand PasteCommand { get; }
        public System.Windows.Input.ICommand UndoCommand { get; }
        public System.Windows.Input.ICommand RedoCommand { get; }
        public System.Windows.Input.ICommand TestConnectionCommand { get; }
        public System.Windows.Input.ICommand EditCommand { get; }
        public System.Windows.Input.ICommand DeleteCommand { get; }
        public System.Windows.Input.ICommand ViewDetailsCommand { get; }
        public System.Windows.Input.ICommand CloseToastCommand { get; }
        public System.Windows.Input.ICommand ExportExcelCommand { get; }
        public System.Windows.Input.ICommand ExportCommand { get; }
        public System.Windows.Input.ICommand FirstPageCommand { get; }
        public System.Windows.Input.ICommand PreviousPageCommand { get; }
        public System.Windows.Input.ICommand NextPageCommand { get; }
        public System.Windows.Input.ICommand LastPageCommand { get; }
        public System.Windows.Input.ICommand GoToPageCommand { get; }
        public System.Windows.Input.ICommand SearchCommand { get; }
        public System.Windows.Input.ICommand ExportPdfCommand { get; }
        public System.Windows.Input.ICommand ImportCommand { get; }
        public System.Windows.Input.ICommand PrintPreviewCommand { get; }

        /// <summary>
        /// Source of the default year, term and class and of the Classes and Terms lists used by
        /// class filtering and save fallbacks; created once per view model.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();
        /// <summary>
        /// Backing field shared by PagedStudentAssessments and PagedStudentBasic, which are two
        /// names for the same collection.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel> _pagedBasicStudent = new System.Collections.ObjectModel.ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel>();
        public System.Collections.ObjectModel.ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel> PagedStudentAssessments
        {
            get => _pagedBasicStudent;
            set
            {
                _pagedBasicStudent = value;
                // Both names are raised because PagedStudentBasic reads through this property;
                // UpdateSummaryStats then recounts genders for the new collection, and replacing
                // the collection is the only path that refreshes those counts.
                OnPropertyChanged(nameof(PagedStudentBasic));
                OnPropertyChanged(nameof(PagedStudentAssessments));
                UpdateSummaryStats();
            }
        }
        /// <summary>
        /// Full row set from the last load plus any rows merged in by SaveDataAsync; export, paging
        /// and saving read from here. Each load replaces it, so dirty rows not yet saved are
        /// dropped on reload.
        /// </summary>
        private List<ObvoTix.Models.Enrollment.StudentBasicClientModel> _allStudentAssessments = new List<ObvoTix.Models.Enrollment.StudentBasicClientModel>();
        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        /// <summary>
        /// Secondary is on by default, so the initial class list holds only names starting with
        /// SENIOR plus the empty All Classes entry.
        /// </summary>
        private bool _isSecondarySelected = true;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;
        private System.Collections.ObjectModel.ObservableCollection<string> _filteredClasses = new System.Collections.ObjectModel.ObservableCollection<string>();
        private string _statusMessage = "Ready";
        private string _selectedYear = "";
        private string _selectedTerm = "";
        private string _selectedClass = "";
        private string _selectedStream = "";
        private string? _selectedCategory;
        /// <summary>
        /// Starting at ACTIVE means the constructor's assignment of ACTIVE hits the setter's
        /// equality check and does not start a load.
        /// </summary>
        private string _statusFilter = "ACTIVE";
        /// <summary>
        /// Only RefreshPaging splits rows by this size; LoadDataAsync puts every loaded row on one
        /// page regardless of it.
        /// </summary>
        private int _pageSize = 10000;
        private int _currentPage = 1;
        private int _totalPages = 1;
        private int _totalRecords;
        private int _pageStartRecord;
        private int _pageEndRecord;
        private string _toastMessage = "";
        private bool _isToastVisible;
        private string _toastType = "info";
        private bool _isLoading;
        /// <summary>
        /// Raised only after a load completes without an exception.
        /// </summary>
        public event Action? DataLoaded;
        /// <summary>
        /// Raised by Edit with the chosen row, before the status text changes.
        /// </summary>
        public event Action<ObvoTix.Models.Enrollment.StudentBasicClientModel>? EditStudentRequested;
        private string _searchTerm = "";
        private string _selectedSection = "";
        private bool _isProfilePopupOpen;
        /// <summary>
        /// Read by ExportPdfAsync and IsFilterVisible; starts null.
        /// </summary>
        private object _currentViewModel;
        /// <summary>
        /// Client used by SaveDataAsync and SaveBulkAsync; LoadDataAsync and ApplyImportedRowsAsync
        /// create a new client per call instead.
        /// </summary>
        private readonly StudentsBasicApiClient _studentsApi = StudentsBasicApiClient.CreateDefault();

        /// <summary>
        /// Sets filter defaults before wiring commands. The StatusFilter assignment equals the
        /// field's initial value, so its setter returns early and no load starts from the
        /// constructor.
        /// </summary>
        public StudentBasicViewModel()
        {
            _isLoading = false;
            StatusFilter = "ACTIVE";
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedStream = "";
            SelectedCategory = null;
            // Builds the class list for the default Secondary level before SelectedClass is
            // cleared to the All Classes entry.
            RefreshFilteredClasses();
            SelectedClass = ""; // Empty = "All Classes"
            
            LoadCommand = new RelayCommand(async () => 
            {
                // Blank or whitespace search text becomes null so the load returns all rows for
                // the filters; RefreshCommand below loads without any search text at all.
                string searchTerm = string.IsNullOrWhiteSpace(CurrentSearchText) ? null : CurrentSearchText.Trim();
                await LoadDataAsync(searchTerm);
            });
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            
            // These aliases reuse the same command instances, so binding either name runs
            // identical code.
            UpdateCommand = RefreshCommand;
            AutoSaveCommand = SaveCommand;
            NewCommand = new RelayCommand(AddNew);
            AddCommand = new RelayCommand(AddNew);
            CutCommand = new RelayCommand(Cut);
            CopyCommand = new RelayCommand(Copy);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            // These generic commands receive the grid row as their command parameter.
            EditCommand = new ObvoTix.Helpers.RelayCommand<ObvoTix.Models.Enrollment.StudentBasicClientModel>(Edit);
            DeleteCommand = new ObvoTix.Helpers.RelayCommand<ObvoTix.Models.Enrollment.StudentBasicClientModel>(Delete);
            ViewDetailsCommand = new ObvoTix.Helpers.RelayCommand<ObvoTix.Models.Enrollment.StudentBasicClientModel>(ViewDetails);
            CloseToastCommand = new RelayCommand(() => IsToastVisible = false);
            ExportExcelCommand = new RelayCommand(async () => await ExportToExcelAsync());
            ExportCommand = ExportExcelCommand;
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());
            // Import and print preview only report status text here; ApplyImportedRowsAsync is the
            // method that actually saves imported rows.
            ImportCommand = new RelayCommand(() => StatusMessage = "Import preview is handled from page actions.");
            PrintPreviewCommand = new RelayCommand(() => StatusMessage = "Print preview is not implemented yet.");
            SearchCommand = new RelayCommand(async () => await SearchStudentsAsync());
            // Runs the class filter again after the commands are created; it gives the same result
            // as the earlier call because no level flag changed in between.
            RefreshFilteredClasses();
        }

        /// <summary>
        /// Rebuilds FilteredClasses from PickerDataService.Classes using the school-level flags. A
        /// class is kept if any selected level matches it; for example with only Secondary on,
        /// SENIOR 2 is kept and PRIMARY 3 is dropped. Matching uses the upper-cased name, so senior
        /// 2 also matches. IsUniversitySelected only takes part in the nothing-selected test; no
        /// name test uses it.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            var baseClasses = PickerDataService.Classes.ToList();
            var filtered = new List<string>();

            foreach (var className in baseClasses)
            {
                // Always include "All Classes" option (empty string)
                if (string.IsNullOrEmpty(className))
                {
                    filtered.Add(className);
                    continue;
                }

                var classNameUpper = className.ToUpperInvariant();
                bool include = false;

                // Hierarchy checks
                if (IsNurserySelected && classNameUpper == "NURSERY")
                    include = true;

                if (IsKindergartenSelected && (classNameUpper == "BABY" || classNameUpper == "MIDDLE" || classNameUpper == "TOP"))
                    include = true;

                if (IsPrimarySelected && classNameUpper.StartsWith("PRIMARY"))
                    include = true;

                if (IsSecondarySelected && classNameUpper.StartsWith("SENIOR"))
                    include = true;

                if (IsTertiarySelected && classNameUpper == "TERTIARY")
                    include = true;

                // If nothing is selected, show all
                if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected && !IsSecondarySelected && !IsTertiarySelected && !IsUniversitySelected)
                    include = true;

                if (include)
                    filtered.Add(className);
            }

            // A new collection is assigned rather than the old one cleared, so the setter raises
            // FilteredClasses and bound pickers rebind.
            FilteredClasses = new System.Collections.ObjectModel.ObservableCollection<string>(filtered);

            // If current selection is no longer in list, reset to "All Classes"
            if (!string.IsNullOrEmpty(SelectedClass) && !filtered.Contains(SelectedClass))
            {
                // Replaces a selection that is no longer listed with the first non-empty class
                // left, falling back to the empty entry only when no named class remains.
                SelectedClass = filtered.FirstOrDefault(c => !string.IsNullOrEmpty(c)) ?? "";
            }
        }

        /// <summary>
        /// Ignores pages outside 1..TotalPages; after a plain load TotalPages is 1, so only page 1
        /// passes this check then.
        /// </summary>
        public async Task GoToPageAsync(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                // Reloads without search text, and LoadDataAsync sets CurrentPage back to 1 when
                // it finishes.
                await LoadDataAsync();
            }
        }

        /// <summary>
        /// Same trim-and-null rule as LoadCommand: whitespace-only text loads every row for the
        /// current filters.
        /// </summary>
        public async Task SearchStudentsAsync()
        {
            string searchTerm = string.IsNullOrWhiteSpace(CurrentSearchText) ? null : CurrentSearchText.Trim();
            await LoadDataAsync(searchTerm);
        }

        /// <summary>
        /// Loads rows for the current filters and shows them all as a single page. Blank year, term
        /// and class are replaced with PickerDataService defaults and written back to the selection
        /// properties, so later saves target what was actually loaded. Exceptions are reported in
        /// StatusMessage and an error dialog instead of propagating, and IsLoading is cleared in
        /// every outcome.
        /// </summary>
        public async Task LoadDataAsync(string search = null)
        {
            try
            {
                IsLoading = true;
                // Normalize search: empty text -> null so the backend returns all
                search = string.IsNullOrWhiteSpace(search) ? null : search.Trim();

                string year = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
                string term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
                string className = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;
                // A blank category is sent as null, while SelectedStream is passed through as is,
                // including an empty string.
                string? category = string.IsNullOrWhiteSpace(SelectedCategory) ? null : SelectedCategory;

                // Keep current filter values so update/save targets the selected year/term.
                SelectedYear = year;
                SelectedTerm = term;
                SelectedClass = className;

                // StatusFilter and the normalized search go to the API call; no filtering happens
                // locally, and the returned rows are shown as received.
                var data = await StudentsBasicApiClient.CreateDefault().LoadStudentsYearTermClassAsync(
                    year,
                    term,
                    className,
                    SelectedStream,
                    category,
                    StatusFilter,
                    search);

                var rows = data.Select(dto =>
                {
                    // IsLoadingRow is true while fields are copied and IsDirty is forced false
                    // afterwards, so every freshly loaded row starts clean. Null strings from the
                    // DTO become empty strings; dates are copied as given.
                    var row = new ObvoTix.Models.Enrollment.StudentBasicClientModel
                    {
                        IsLoadingRow = true,
                        RowNum = dto.RowNum,
                        StudentTermId = dto.StudentTermId
                    };
                    row.AcademicYear = dto.AcademicYear ?? "";
                    row.Term = dto.Term ?? "";
                    row.Class = dto.Class ?? "";
                    row.Stream = dto.Stream ?? "";
                    row.StudentNumber = dto.StudentNumber ?? "";
                    row.FirstName = dto.FirstName ?? "";
                    row.LastName = dto.LastName ?? "";
                    row.OtherName = dto.OtherName ?? "";
                    row.EntryDate = dto.EntryDate;
                    row.ModifiedDate = dto.ModifiedDate;
                    row.Gender = dto.Gender ?? "";
                    row.Section = dto.Section ?? "";
                    row.DefaultHouse = dto.DefaultHouse ?? "";
                    row.LIN = dto.LIN ?? "";
                    row.PaymentCode = dto.PaymentCode ?? "";
                    row.Category = dto.Category ?? "";
                    row.Status = dto.Status ?? "";
                    row.IsLoadingRow = false;
                    row.IsDirty = false;
                    return row;
                });

                // Materializing once matters: the Select is lazy, and a single ToList gives the
                // backing list and the displayed collection the same row objects, so grid edits
                // set IsDirty on the rows SaveDataAsync reads.
                var list = rows.ToList();
                _allStudentAssessments = list;

                // Setting this raises the collection change and recomputes the gender counts.
                PagedStudentBasic = new ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel>(list);
                TotalRecords = list.Count;
                TotalPages = 1;
                CurrentPage = 1;
                // Example: 0 rows gives start 0 and end 0; 42 rows gives start 1 and end 42.
                PageStartRecord = (list.Count == 0) ? 0 : 1;
                PageEndRecord = list.Count;
                HasPreviousPage = false;
                HasNextPage = false;

                // LastUpdated is computed from this field and has no setter, so its change is
                // raised by hand.
                _lastUpdated = DateTime.Now;
                OnPropertyChanged(nameof(LastUpdated));

                // The message names the search term only when one was given.
                StatusMessage = string.IsNullOrWhiteSpace(search)
                    ? $"Loaded {TotalRecords} students"
                    : $"Found {TotalRecords} student(s) matching '{search}'";
                DataLoaded?.Invoke();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                ObvoTix.Helpers.Logger.ShowErrorDialog(ex, "Load Data Error", "Failed to load data");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Shows a toast for durationMs milliseconds and then hides it; awaiting callers are held
        /// for the whole duration, 3000 ms with the defaults.
        /// </summary>
        public async Task ShowToast(string message, string type = "info", int durationMs = 3000)
        {
            ToastMessage = message;
            ToastType = type;
            IsToastVisible = true;
            await Task.Delay(durationMs);
            IsToastVisible = false;
        }

        /// <summary>
        /// Recomputes paging values from _allStudentAssessments and PageSize and replaces the
        /// displayed collection with the current page; only the PageSize setter calls it. Example:
        /// 25 rows with PageSize 10 gives 3 pages; on page 3 start is 21, end is min(30, 25) = 25,
        /// and Skip(20).Take(10) yields 5 rows. A PageSize of zero or less shows every row on one
        /// page.
        /// </summary>
        private void RefreshPaging()
        {
            TotalRecords = _allStudentAssessments.Count;

            if (PageSize > 0)
            {
                TotalPages = (int)Math.Ceiling((double)TotalRecords / PageSize);
            }
            else
            {
                TotalPages = 1;
            }

            // Ceiling of 0 rows is 0 pages, so an empty list is clamped to one page; CurrentPage
            // is then kept inside 1..TotalPages.
            if (TotalPages < 1) TotalPages = 1;
            if (CurrentPage < 1) CurrentPage = 1;
            if (CurrentPage > TotalPages) CurrentPage = TotalPages;

            if (PageSize > 0)
            {
                PageStartRecord = TotalRecords == 0 ? 0 : ((CurrentPage - 1) * PageSize) + 1;
                PageEndRecord = Math.Min(CurrentPage * PageSize, TotalRecords);
            }
            else
            {
                // With no positive page size the range covers the whole list; for an empty list
                // this gives start 1 and end 0.
                PageStartRecord = 1;
                PageEndRecord = TotalRecords;
            }

            IEnumerable<ObvoTix.Models.Enrollment.StudentBasicClientModel> pageItems;
            if (PageSize > 0)
            {
                pageItems = _allStudentAssessments
                    .Skip((CurrentPage - 1) * PageSize)
                    .Take(PageSize);
            }
            else
            {
                pageItems = _allStudentAssessments;
            }

            PagedStudentBasic = new ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel>(pageItems);
        }

        /// <summary>
        /// Sends every dirty row through the bulk upsert endpoint. Year, term and class each
        /// resolve from the selection, then the PickerDataService default, then the first non-blank
        /// value among loaded rows, with term also trying the Terms list; saving stops with a
        /// status message if any is still blank. Stream has the same row fallback but may end up
        /// empty. Exceptions from the API call are not caught here.
        /// </summary>
        public async Task SaveDataAsync()
        {
            string? year = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
            if (string.IsNullOrWhiteSpace(year))
            {
                year = _allStudentAssessments.Select(x => x.AcademicYear).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
            }

            string? term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
            if (string.IsNullOrWhiteSpace(term))
            {
                term = _allStudentAssessments.Select(x => x.Term).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))
                    ?? PickerDataService.Terms.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t))
                    ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(year) || string.IsNullOrWhiteSpace(term))
            {
                StatusMessage = "Cannot save: Academic Year and Term are required.";
                return;
            }

            string? className = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;
            if (string.IsNullOrWhiteSpace(className))
            {
                className = _allStudentAssessments.Select(x => x.Class).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(className))
            {
                StatusMessage = "Cannot save: Class is required.";
                return;
            }

            string? streamName = SelectedStream;
            if (string.IsNullOrWhiteSpace(streamName))
            {
                streamName = _allStudentAssessments.Select(x => x.Stream).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
            }


            // New rows that Import Only staged in the grid are in PagedStudentBasic alone; they
            // join the saved list here.
            _allStudentAssessments.AddRange(PagedStudentBasic.Except(_allStudentAssessments).ToList());

            // Only rows with IsDirty set are sent. A blank Stream, Class, AcademicYear or Term on
            // a row is filled with the value resolved above, so a staged row with no class takes
            // the selected class.
            var dirtyRows = _allStudentAssessments
                .Where(s => s.IsDirty)
                .Select(s => new StudentBasicBulkRowDTO
                {
                    StudentTermId = s.StudentTermId,
                    StudentNumber = s.StudentNumber,
                    FirstName = s.FirstName,
                    LastName = s.LastName,
                    OtherName = s.OtherName,
                    Gender = s.Gender,
                    DefaultSection = s.DefaultSection,
                    DefaultHouse = s.DefaultHouse,
                    Stream = string.IsNullOrWhiteSpace(s.Stream) ? streamName : s.Stream,
                    Class = string.IsNullOrWhiteSpace(s.Class) ? className : s.Class,
                    Section = s.Section,
                    LIN = s.LIN,
                    PaymentCode = s.PaymentCode,
                    Status = s.Status,
                    Category = s.Category,
                    AcademicYear = string.IsNullOrWhiteSpace(s.AcademicYear) ? year : s.AcademicYear,
                    Term = string.IsNullOrWhiteSpace(s.Term) ? term : s.Term
                })
                .ToList();

            // Merged staged rows stay in _allStudentAssessments even when this early return is
            // taken.
            if (dirtyRows.Count == 0)
            {
                StatusMessage = "No changes to save";
                return;
            }

            if (dirtyRows.Any(r => string.IsNullOrWhiteSpace(r.AcademicYear) || string.IsNullOrWhiteSpace(r.Term)))
            {
                StatusMessage = "Cannot save: one or more rows still have blank Academic Year/Term.";
                return;
            }

            if (dirtyRows.Any(r => string.IsNullOrWhiteSpace(r.Class)))
            {
                StatusMessage = "Cannot save: one or more rows still have blank Class.";
                return;
            }

            // The request carries the resolved year and term at top level in addition to the
            // per-row values.
            var request = new BulkUpsertStudentBasicRequestDTO
            {
                Rows = dirtyRows,
                AcademicYear = year,
                Term = term
            };
            var res = await _studentsApi.BulkUpsertBasicStudentsAsync(request);
            // On failure the rows keep IsDirty, so the next save sends them again.
            if (!res.Success)
            {
                StatusMessage = "❌ Bulk save failed";
                return;
            }

            // Clearing every row has the same effect as clearing the sent ones, since only dirty
            // rows were sent.
            foreach (var item in _allStudentAssessments)
            {
                item.IsDirty = false;
            }
            StatusMessage = $"Saved {dirtyRows.Count} record(s)";
        }
        /// <summary>
        /// Posts edited rows to the student-term endpoint with a smaller field set: number, year,
        /// term, class, payment code, stream, section and status. Blank year, term and class fall
        /// back to the selection or PickerDataService defaults, with no search of loaded rows and
        /// no blank checks; stream falls back to the first non-blank stream among edited rows.
        /// Returns silently when nothing is dirty, and clears IsDirty on sent rows once the call
        /// completes without throwing.
        /// </summary>
        public async Task SaveBulkAsync()
        {
            string? year = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
            string? term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
            string? className = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;
            string? streamName = SelectedStream;

            var edited = _allStudentAssessments.Where(x => x.IsDirty).ToList();
            if (string.IsNullOrWhiteSpace(streamName))
            {
                streamName = edited.Select(x => x.Stream).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
            }

            if (!edited.Any()) return;

            var request = new BulkStudentTermDTO
            {
                Rows = edited.Select(x => new StudentTermEditDTO
                {
                    StudentNumber = x.StudentNumber,
                    AcademicYear = string.IsNullOrWhiteSpace(x.AcademicYear) ? year : x.AcademicYear,
                    Term = string.IsNullOrWhiteSpace(x.Term) ? term : x.Term,
                    Class = string.IsNullOrWhiteSpace(x.Class) ? className : x.Class,
                    PaymentCode = x.PaymentCode,
                    Stream = string.IsNullOrWhiteSpace(x.Stream) ? streamName : x.Stream,
                    Section = x.Section,
                    Status = x.Status
                }).ToList()
            };

            await _studentsApi.PostBulkStudentTermAsync(request);
            foreach (var item in edited) item.IsDirty = false;
        }

        /// <summary>
        /// This handler and the clipboard and undo handlers below only set StatusMessage.
        /// </summary>
        private void AddNew()
        {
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

        /// <summary>
        /// Reports success once creating a StudentsMasterApiClient and a 500 ms delay finish
        /// without throwing; any exception goes to StatusMessage and an error dialog.
        /// </summary>
        private async Task TestConnectionAsync()
        {
            try
            {
                StatusMessage = "Testing connection...";
                var api = StudentsMasterApiClient.CreateDefault();
                await Task.Delay(500);
                StatusMessage = "Connection successful";
            }
            catch (Exception ex)
            {
                StatusMessage = "Connection failed: " + ex.Message;
                ObvoTix.Helpers.Logger.ShowErrorDialog(ex, "Connection Error", "Connection failed");
            }
        }

        /// <summary>
        /// Raises EditStudentRequested before updating the status text; a null row reaches the
        /// event and then throws when its name is read.
        /// </summary>
        private void Edit(ObvoTix.Models.Enrollment.StudentBasicClientModel student)
        {
            EditStudentRequested?.Invoke(student);
            StatusMessage = $"Editing {student.FirstName} {student.LastName}";
        }

        /// <summary>
        /// Only sets status text; the row stays in both collections.
        /// </summary>
        private void Delete(ObvoTix.Models.Enrollment.StudentBasicClientModel student)
        {
            StatusMessage = $"Deleting {student.FirstName} {student.LastName}";
        }

        private void ViewDetails(ObvoTix.Models.Enrollment.StudentBasicClientModel student)
        {
            StatusMessage = $"Viewing details for {student.FirstName} {student.LastName}";
        }

        /// <summary>
        /// Writes every row of _allStudentAssessments, not just the displayed page, to a new .xlsx
        /// file chosen through a save dialog. An information box with the row count appears first;
        /// an empty list stops with a warning box and a toast, and cancelling the dialog stops with
        /// a status message. Any exception, including one from SaveAs, is reported in StatusMessage
        /// and an error dialog.
        /// </summary>
        private async Task ExportToExcelAsync()
        {
            try
            {
                System.Windows.MessageBox.Show($"Export command called. Data count: {_allStudentAssessments.Count}", "Debug", MessageBoxButton.OK, MessageBoxImage.Information);
                
                StatusMessage = "Exporting to Excel...";
                
                if (_allStudentAssessments.Count == 0)
                {
                    StatusMessage = "No data to export";
                    System.Windows.MessageBox.Show("No data available to export. Please load data first.", "No Data", MessageBoxButton.OK, MessageBoxImage.Warning);
                    await ShowToast("No data available to export", "warning", 3000);
                    return;
                }

                // Create save file dialog
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    DefaultExt = ".xlsx",
                    FileName = $"StudentBasicRecords_{DateTime.Now:yyyyMMdd}.xlsx"
                };

                // ShowDialog returns a nullable bool; both false and null count as cancel.
                if (saveFileDialog.ShowDialog() != true)
                {
                    StatusMessage = "Export cancelled";
                    return;
                }

                using (var workbook = new ClosedXML.Excel.XLWorkbook())
                {
                    // Columns 1 to 14 of the header row must stay in the same order as the values
                    // written per row below.
                    var worksheet = workbook.Worksheets.Add("Student Assessments");
                    
                    // Headers
                    worksheet.Cell(1, 1).Value = "ID";
                    worksheet.Cell(1, 2).Value = "Student Number";
                    worksheet.Cell(1, 3).Value = "First Name";
                    worksheet.Cell(1, 4).Value = "Last Name";
                    worksheet.Cell(1, 5).Value = "Other Name";
                    worksheet.Cell(1, 6).Value = "Gender";
                    worksheet.Cell(1, 7).Value = "Class";
                    worksheet.Cell(1, 8).Value = "Stream";
                    worksheet.Cell(1, 9).Value = "DefaultHouse";
                    worksheet.Cell(1, 10).Value = "LIN";
                    worksheet.Cell(1, 11).Value = "Section";
                    worksheet.Cell(1, 12).Value = "Entry Date";
                    worksheet.Cell(1, 13).Value = "PaymentCode";
                    worksheet.Cell(1, 14).Value = "Status";

                    // Format header row
                    var headerRange = worksheet.Range(1, 1, 1, 14);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.LightBlue;
                    headerRange.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;

                    // Add data
                    for (int i = 0; i < _allStudentAssessments.Count; i++)
                    {
                        var item = _allStudentAssessments[i];
                        // Row 1 holds headers, so list index i goes to sheet row i + 2; the first
                        // student lands on row 2.
                        int row = i + 2;

                        worksheet.Cell(row, 1).Value = item.StudentTermId;
                        worksheet.Cell(row, 2).Value = item.StudentNumber;
                        worksheet.Cell(row, 3).Value = item.FirstName;
                        worksheet.Cell(row, 4).Value = item.LastName;
                        worksheet.Cell(row, 5).Value = item.OtherName;
                        worksheet.Cell(row, 6).Value = item.Gender;
                        worksheet.Cell(row, 7).Value = item.Class;
                        worksheet.Cell(row, 8).Value = item.Stream;
                        worksheet.Cell(row, 9).Value = item.DefaultHouse;
                        worksheet.Cell(row, 10).Value = item.LIN;
                        worksheet.Cell(row, 11).Value = item.Section;
                        // A missing EntryDate yields null; present dates are written as yyyy-MM-dd
                        // text rather than as an Excel date value.
                        worksheet.Cell(row, 12).Value = item.EntryDate?.ToString("yyyy-MM-dd");
                        worksheet.Cell(row, 13).Value = item.PaymentCode;
                        worksheet.Cell(row, 14).Value = item.Status;
                    }

                    // Auto-fit columns
                    worksheet.Columns().AdjustToContents();

                    // Save the file
                    workbook.SaveAs(saveFileDialog.FileName);

                    StatusMessage = $"Exported {_allStudentAssessments.Count} Basic records to Excel";
                    // The toast is awaited inside the using block, so the method finishes about 3
                    // seconds after the file is written.
                    await ShowToast($"Successfully exported {_allStudentAssessments.Count} Basic records to Excel", "success", 3000);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Export failed: " + ex.Message;
                ObvoTix.Helpers.Logger.ShowErrorDialog(ex, "Export Error", "Export failed");
            }
        }

        /// <summary>
        /// Saves imported rows from Excel directly to the database.
        /// </summary>
        public async Task ApplyImportedRowsAsync(List<ObvoTix.Models.Enrollment.StudentBasicClientModel> rows)
        {
            // Null or empty input returns without any status change. Every passed row is sent
            // whatever its import status; the NEW and EDITED lists only feed the counts in the
            // success message, so rows with any other status are sent but not counted.
            if (rows == null || rows.Count == 0) return;

            try
            {
                StatusMessage = $"Saving {rows.Count} imported records...";

                // Separate by status
                var newRows = rows.Where(r => ObvoTix.Helpers.ImportStatusStore.GetStatus(r) == "NEW").ToList();
                var editedRows = rows.Where(r => ObvoTix.Helpers.ImportStatusStore.GetStatus(r) == "EDITED").ToList();

                // Get current year/term for DTO
                string defaultYear = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
                // Only blank class, year and term fall back to the selection or PickerDataService
                // defaults; Stream is sent as imported even when blank, and EntryDate goes as
                // yyyy-MM-dd text.
                string defaultTerm = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
                string defaultClass = string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;

                // Create bulk DTO
                var bulkRows = rows.Select(s => new ObvoTix.DTOs.StudentBasicBulkRowDTO
                {
                    StudentTermId = s.StudentTermId,
                    StudentNumber = s.StudentNumber,
                    FirstName = s.FirstName,
                    LastName = s.LastName,
                    OtherName = s.OtherName,
                    Gender = s.Gender,
                    DefaultSection = s.DefaultSection,
                    DefaultHouse = s.DefaultHouse,
                    Stream = s.Stream,
                    Class = !string.IsNullOrWhiteSpace(s.Class) ? s.Class : defaultClass,
                    Section = s.Section,
                    LIN = s.LIN,
                    PaymentCode = s.PaymentCode,
                    Status = s.Status,
                    Category = s.Category,
                    EntryDate = s.EntryDate?.ToString("yyyy-MM-dd"),
                    AcademicYear = !string.IsNullOrWhiteSpace(s.AcademicYear) ? s.AcademicYear : defaultYear,
                    Term = !string.IsNullOrWhiteSpace(s.Term) ? s.Term : defaultTerm
                }).ToList();

                // Save to API
                var bulkRequest = new ObvoTix.DTOs.BulkUpsertStudentBasicRequestDTO
                {
                    Rows = bulkRows,
                    AcademicYear = defaultYear,
                    Term = defaultTerm
                };
                // Uses the same bulk upsert endpoint as SaveDataAsync, but the rows are not added
                // to _allStudentAssessments.
                var api = StudentsBasicApiClient.CreateDefault();
                var res = await api.BulkUpsertBasicStudentsAsync(bulkRequest);

                if (res.Success)
                {
                    // The success toast is awaited before dirty flags are cleared, so IsDirty
                    // stays set for about 3 seconds after the save.
                    StatusMessage = $"✅ Successfully saved: {newRows.Count} new, {editedRows.Count} updated";
                    await ShowToast($"✅ Saved: {newRows.Count} new, {editedRows.Count} updated", "success", 3000);

                    // Mark all as not dirty
                    foreach (var row in rows)
                    {
                        row.IsDirty = false;
                    }
                }
                else
                {
                    StatusMessage = $"❌ Bulk save failed";
                    await ShowToast("❌ Bulk save failed", "error", 3000);
                    // This throw is caught by the catch below, which replaces the status with the
                    // error text, shows a second toast and rethrows, so the caller sees every
                    // failure as an exception.
                    throw new Exception("Bulk save operation failed");
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"❌ Error: {ex.Message}";
                await ShowToast($"❌ Error: {ex.Message}", "error", 3000);
                throw;
            }
        }

        /// <summary>
        /// Hands the export to CurrentViewModel when that is another StudentBasicViewModel; when it
        /// is none, or this instance, only a message is shown.
        /// </summary>
        private async Task ExportPdfAsync()
        {
            // Call the Basic PDF export if in Basic View context
            var basicVm = this.CurrentViewModel as StudentBasicViewModel;
            // The check against this keeps the method from executing its own ExportPdfCommand
            // again; the other instance applies the same test to its own CurrentViewModel.
            if (basicVm != null && basicVm != this)
            {
                basicVm.ExportPdfCommand.Execute(null);
            }
            else
            {
                System.Windows.MessageBox.Show("This PDF export is only available for Basic data", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        
        // Property to hold current ViewModel reference
        public object CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                // Reference equality skips repeat assignments; IsFilterVisible is raised too
                // because its value is derived from this property.
                if (_currentViewModel != value)
                {
                    _currentViewModel = value;
                    OnPropertyChanged(nameof(CurrentViewModel));
                    OnPropertyChanged(nameof(IsFilterVisible));
                }
            }
        }

        // Property to control filter panel visibility
        public bool IsFilterVisible => CurrentViewModel == null || CurrentViewModel.GetType().Name != "StudentBasicViewModel";
        
        /// <summary>
        /// Counts MALE and FEMALE rows in the displayed collection only, ignoring case; other or
        /// empty genders go into neither count. Edits to a row's Gender leave the counts unchanged
        /// until the collection is next replaced.
        /// </summary>
        private void UpdateSummaryStats()
        {
            MaleStudentsCount = PagedStudentBasic.Count(s => string.Equals(s.Gender, "MALE", System.StringComparison.OrdinalIgnoreCase));
            FemaleStudentsCount = PagedStudentBasic.Count(s => string.Equals(s.Gender, "FEMALE", System.StringComparison.OrdinalIgnoreCase));
        }
        
        public bool IsProfilePopupOpen
        {
            get => _isProfilePopupOpen;
            set { _isProfilePopupOpen = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Raises only on a real change; LoadDataAsync sets it around each load.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set { if (_isLoading != value) { _isLoading = value; OnPropertyChanged(); } }
        }
        
        /// <summary>
        /// Backing value for CurrentSearchText; the search commands read it through that alias.
        /// </summary>
        public string SearchTerm
        {
            get => _searchTerm;
            set { _searchTerm = value; OnPropertyChanged(); }
        }

        // Alias for XAML binding <TextBox Text="{Binding CurrentSearchText}"/>
        public string CurrentSearchText
        {
            get => SearchTerm;
            // Setting through the alias raises SearchTerm inside its setter and then
            // CurrentSearchText, so bindings to either name update.
            set { if (SearchTerm == value) return; SearchTerm = value; OnPropertyChanged(); }
        }

        public string SelectedSection
        {
            get => _selectedSection;
            set { _selectedSection = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Maps to StatusFilter: true selects INACTIVE and false selects ACTIVE, and any change
        /// reloads data through the StatusFilter setter. Reading ignores case, so inactive also
        /// counts as selected.
        /// </summary>
        public bool IsInactiveSelected
        {
            get => string.Equals(StatusFilter, "INACTIVE", StringComparison.OrdinalIgnoreCase);
            set
            {
                string newFilter = value ? "INACTIVE" : "ACTIVE";
                if (string.Equals(StatusFilter, newFilter, StringComparison.OrdinalIgnoreCase))
                    return;
                StatusFilter = newFilter;
            }
        }

        /// <summary>
        /// Fixed false values for binding.
        /// </summary>
        public bool CanUndo => false;
        public bool CanRedo => false;

        private int _maleStudentsCount;
        private int _femaleStudentsCount;
        
        /// <summary>
        /// Set only by UpdateSummaryStats.
        /// </summary>
        public int MaleStudentsCount
        {
            get => _maleStudentsCount;
            private set { _maleStudentsCount = value; OnPropertyChanged(); }
        }
        
        public int FemaleStudentsCount
        {
            get => _femaleStudentsCount;
            private set { _femaleStudentsCount = value; OnPropertyChanged(); }
        }

        private DateTime _lastUpdated = DateTime.MinValue;
        /// <summary>
        /// Shows Never until the first successful load, then local time as year-month-day and
        /// 24-hour hour:minute.
        /// </summary>
        public string LastUpdated => _lastUpdated == DateTime.MinValue
            ? "Never"
            : _lastUpdated.ToString("yyyy-MM-dd HH:mm");
            
        /// <summary>
        /// Second name for PagedStudentAssessments; both get and set go through it, so assigning
        /// either raises both names.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ObvoTix.Models.Enrollment.StudentBasicClientModel> PagedStudentBasic
        {
            get => PagedStudentAssessments;
            set => PagedStudentAssessments = value;
        }
        private bool _hasNextPage;
        private bool _hasPreviousPage;

        /// <summary>
        /// Only LoadDataAsync sets these, always to false; RefreshPaging leaves them unchanged.
        /// </summary>
        public bool HasNextPage
        {
            get => _hasNextPage;
            set { _hasNextPage = value; OnPropertyChanged(nameof(HasNextPage)); }
        }

        public bool HasPreviousPage
        {
            get => _hasPreviousPage;
            set { _hasPreviousPage = value; OnPropertyChanged(nameof(HasPreviousPage)); }
        }
        /// <summary>
        /// Each level setter raises its own change and rebuilds FilteredClasses, which can move
        /// SelectedClass to another entry.
        /// </summary>
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set { _isNurserySelected = value; OnPropertyChanged(nameof(IsNurserySelected)); RefreshFilteredClasses(); }
        }
        public bool IsKindergartenSelected
        {
            get => _isKindergartenSelected;
            set { _isKindergartenSelected = value; OnPropertyChanged(nameof(IsKindergartenSelected)); RefreshFilteredClasses(); }
        }
        public bool IsPrimarySelected
        {
            get => _isPrimarySelected;
            set { _isPrimarySelected = value; OnPropertyChanged(nameof(IsPrimarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set { _isSecondarySelected = value; OnPropertyChanged(nameof(IsSecondarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsTertiarySelected
        {
            get => _isTertiarySelected;
            set { _isTertiarySelected = value; OnPropertyChanged(nameof(IsTertiarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsUniversitySelected
        {
            get => _isUniversitySelected;
            set { _isUniversitySelected = value; OnPropertyChanged(nameof(IsUniversitySelected)); RefreshFilteredClasses(); }
        }
        public System.Collections.ObjectModel.ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set { _filteredClasses = value; OnPropertyChanged(nameof(FilteredClasses)); }
        }
        public string StatusMessage { get => _statusMessage; set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); } }
        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even with an unchanged value,
        /// and none of them starts a load by itself.
        /// </summary>
        public string SelectedYear { get => _selectedYear; set { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); } }
        public string SelectedTerm { get => _selectedTerm; set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); } }
        public string SelectedClass { get => _selectedClass; set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); } }
        public string SelectedStream { get => _selectedStream; set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); } }
        public string? SelectedCategory { get => _selectedCategory; set { _selectedCategory = value; OnPropertyChanged(nameof(SelectedCategory)); } }
        public string StatusFilter
        {
            get => _statusFilter;
            set
            {
                // Ordinal comparison: changing only the case, such as active to ACTIVE, still
                // counts as a change and reloads.
                if (_statusFilter == value)
                {
                    return;
                }

                _statusFilter = value;
                OnPropertyChanged(nameof(StatusFilter));
                OnPropertyChanged(nameof(IsInactiveSelected));
                // Fire-and-forget reload; LoadDataAsync catches its own exceptions and reports
                // them, so discarding the task loses no error report.
                _ = LoadDataAsync();
            }
        }
        /// <summary>
        /// Changing the page size returns to page 1 and re-slices the already loaded rows without
        /// calling the API.
        /// </summary>
        public int PageSize { get => _pageSize; set { if (_pageSize != value) { _pageSize = value; OnPropertyChanged(nameof(PageSize)); CurrentPage = 1; RefreshPaging(); } } }
        /// <summary>
        /// Setting CurrentPage alone does not re-slice rows; GoToPageAsync pairs it with a load.
        /// </summary>
        public int CurrentPage { get => _currentPage; set { if (_currentPage != value) { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } } }
        public int TotalPages { get => _totalPages; set { if (_totalPages != value) { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); } } }
        public int TotalRecords { get => _totalRecords; set { if (_totalRecords != value) { _totalRecords = value; OnPropertyChanged(nameof(TotalRecords)); } } }
        public int PageStartRecord { get => _pageStartRecord; set { if (_pageStartRecord != value) { _pageStartRecord = value; OnPropertyChanged(nameof(PageStartRecord)); } } }
        public int PageEndRecord { get => _pageEndRecord; set { if (_pageEndRecord != value) { _pageEndRecord = value; OnPropertyChanged(nameof(PageEndRecord)); } } }
        public string ToastMessage { get => _toastMessage; set { _toastMessage = value; OnPropertyChanged(nameof(ToastMessage)); } }
        public bool IsToastVisible { get => _isToastVisible; set { _isToastVisible = value; OnPropertyChanged(nameof(IsToastVisible)); } }
        public string ToastType { get => _toastType; set { _toastType = value; OnPropertyChanged(nameof(ToastType)); } }
    }
}
