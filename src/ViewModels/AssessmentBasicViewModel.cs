/*
 * Loads student term records from StudentsApiClient, filtered by the selected year, term, class,
 * stream and status, and maps each DTO into an AssessmentBasicModel. It keeps the full result in
 * _allStudentAssessments and shows one page of it at a time through PagedStudentAssessments, which
 * RefreshPaging rebuilds. The same full list feeds SaveDataAsync, which bulk-upserts only dirty
 * rows, and ExportToExcelAsync, which writes every loaded row to an .xlsx file through ClosedXML.
 * Imported rows take a separate path: ApplyImportedRowsAsync upserts those marked NEW or EDITED.
 * Changing StatusFilter starts a reload, and changing PageSize re-pages the data. The view
 * subscribes to DataLoaded and EditStudentRequested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvoTix.Helpers;
using ObvoTix.Models;
using ObvoTix.Services;
using ObvoTix.DTOs;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// Every bound property raises PropertyChanged so the view can follow it; command handlers
    /// report results through StatusMessage, toasts or message boxes.
    /// </summary>
    public class AssessmentBasicViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Holds only the rows of the current page. RefreshPaging replaces the whole collection
        /// instead of editing it, so the view learns of the change through the
        /// PagedStudentAssessments setter.
        /// </summary>
        private ObservableCollection<AssessmentBasicModel> _pagedStudentAssessments = new ObservableCollection<AssessmentBasicModel>();
        /// <summary>
        /// Full result of the last successful load, in API order; each load replaces it. Paging,
        /// saving and export all read from this list, not from the visible page.
        /// </summary>
        private List<AssessmentBasicModel> _allStudentAssessments = new List<AssessmentBasicModel>();
        private string _selectedYear;
        private string _selectedTerm;
        private string _selectedClass;
        private string _selectedStream;
        /// <summary>
        /// Passed to the API on every load, so by default only rows the server treats as "ACTIVE"
        /// are requested.
        /// </summary>
        private string _statusFilter = "ACTIVE";
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties
        public ObservableCollection<AssessmentBasicModel> PagedStudentAssessments
        {
            get => _pagedStudentAssessments;
            // Raises PropertyChanged even when the same instance is assigned again.
            set { _pagedStudentAssessments = value; OnPropertyChanged(nameof(PagedStudentAssessments)); }
        }

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        /// <summary>
        /// The Selected* setters only store the value; the new filters take effect at the next
        /// LoadDataAsync.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); }
        }

        public string SelectedClass
        {
            get => _selectedClass;
            set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); }
        }

        public string SelectedStream
        {
            get => _selectedStream;
            set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); }
        }

        public string StatusFilter
        {
            get => _statusFilter;
            set
            {
                // Assigning the current value again returns here, so it does not trigger another
                // server round trip.
                if (_statusFilter == value) return;
                _statusFilter = value;
                OnPropertyChanged(nameof(StatusFilter));
                // The load is not awaited, so the setter returns before the data arrives; errors
                // are handled inside LoadDataAsync's catch.
                _ = LoadDataAsync();
            }
        }

        // Pagination properties
        public ObservableCollection<int> PageSizeOptions { get; } = new ObservableCollection<int> { 10, 25, 50, 100, 200, 0 };
        private int _pageSize = 50;
        /// <summary>
        /// A value of 0 means all records on one page; RefreshPaging turns it into the record
        /// count.
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set
            {
                if (_pageSize == value) return;
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
                // Returns to the first page before re-paging, so the first visible record is
                // record 1 under the new size.
                CurrentPage = 1;
                RefreshPaging();
            }
        }

        private int _currentPage = 1;
        /// <summary>
        /// Setting this only stores the number; PagedStudentAssessments changes only when
        /// RefreshPaging runs afterwards.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage == value) return;
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        private int _totalPages = 1;
        /// <summary>
        /// Set by RefreshPaging and never less than 1, even when there are no records.
        /// </summary>
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                if (_totalPages == value) return;
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        private int _totalRecords = 0;
        public int TotalRecords
        {
            get => _totalRecords;
            set
            {
                if (_totalRecords == value) return;
                _totalRecords = value;
                OnPropertyChanged(nameof(TotalRecords));
            }
        }

        private int _pageStartRecord = 0;
        /// <summary>
        /// PageStartRecord and PageEndRecord are 1-based, inclusive bounds for display, and both
        /// are 0 when there are no records.
        /// </summary>
        public int PageStartRecord
        {
            get => _pageStartRecord;
            set
            {
                if (_pageStartRecord == value) return;
                _pageStartRecord = value;
                OnPropertyChanged(nameof(PageStartRecord));
            }
        }

        private int _pageEndRecord = 0;
        public int PageEndRecord
        {
            get => _pageEndRecord;
            set
            {
                if (_pageEndRecord == value) return;
                _pageEndRecord = value;
                OnPropertyChanged(nameof(PageEndRecord));
            }
        }

        // Toast properties
        private string _toastMessage = "";
        public string ToastMessage
        {
            get => _toastMessage;
            set { _toastMessage = value; OnPropertyChanged(nameof(ToastMessage)); }
        }

        private bool _isToastVisible = false;
        /// <summary>
        /// ShowToast sets it to true, and ShowToast's delay or CloseToastCommand sets it back to
        /// false.
        /// </summary>
        public bool IsToastVisible
        {
            get => _isToastVisible;
            set { _isToastVisible = value; OnPropertyChanged(nameof(IsToastVisible)); }
        }

        private string _toastType = "info";
        /// <summary>
        /// Callers in this class pass "info", "warning", "success" or "error".
        /// </summary>
        public string ToastType
        {
            get => _toastType;
            set { _toastType = value; OnPropertyChanged(nameof(ToastType)); }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Raises PropertyChanged only on a real change, so repeated false assignments in
                // LoadDataAsync cause no extra notifications.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }
        #endregion

        #region Commands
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
        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ViewDetailsCommand { get; }
        public ICommand CloseToastCommand { get; }
        public ICommand ExportExcelCommand { get; }
        #endregion

        public PickerDataService PickerDataService { get; } = new PickerDataService();
        /// <summary>
        /// Raised only after a successful load, once paging has been rebuilt.
        /// </summary>
        public event System.Action DataLoaded;
        /// <summary>
        /// Lets the view run the edit UI for a row; Edit raises it.
        /// </summary>
        public event Action<AssessmentBasicModel> EditStudentRequested;
        /// <summary>
        /// Only ApplyImportedRowsAsync uses this shared client; the other API calls create a new
        /// client through CreateDefault each time.
        /// </summary>
        private readonly StudentsApiClient _studentsApi = StudentsApiClient.CreateDefault();


        #region Constructor
        public AssessmentBasicViewModel()
        {
            #region === Ensure loader hidden on startup ===
            // Writes the field directly, so no PropertyChanged is raised during construction.
            _isLoading = false;
            #endregion

            #region === Default picker values from PickerDataService ===
            // The year, term and class start from PickerDataService defaults, while the stream
            // stays null and is passed to the API as null. The constructor does not load data;
            // LoadCommand or RefreshCommand must be run.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedClass = PickerDataService.DefaultClass;
            #endregion

            // LoadCommand and RefreshCommand both run LoadDataAsync, so they behave the same.
            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            AddCommand = new RelayCommand(AddNew);
            CutCommand = new RelayCommand(Cut);
            CopyCommand = new RelayCommand(Copy);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            // These commands take the row as their parameter, which the view supplies.
            EditCommand = new RelayCommand<AssessmentBasicModel>(Edit);
            DeleteCommand = new RelayCommand<AssessmentBasicModel>(Delete);
            ViewDetailsCommand = new RelayCommand<AssessmentBasicModel>(ViewDetails);
            CloseToastCommand = new RelayCommand(() => { IsToastVisible = false; });
            ExportExcelCommand = new RelayCommand(async () => await ExportToExcelAsync());
        }
        #endregion

        #region Toast Helper
        /// <summary>
        /// Shows the toast, waits durationMs, then hides it. Callers that await this do not finish
        /// until the toast is hidden. Each call hides the toast when its own delay ends, even if
        /// another call showed a new message in the meantime.
        /// </summary>
        public async Task ShowToast(string message, string type = "info", int durationMs = 3000)
        {
            ToastMessage = message;
            ToastType = type;
            IsToastVisible = true;
            await Task.Delay(durationMs);
            IsToastVisible = false;
        }
        #endregion

        #region Pagination Helper
        /// <summary>
        /// Rebuilds the paging values and the visible page from the full list. Example: 130 records
        /// with PageSize 50 gives TotalPages = ceil(2.6) = 3. On page 3, PageStartRecord is 101 and
        /// PageEndRecord is 130, and Skip(100).Take(50) returns 30 rows. With PageSize 0, the page
        /// size becomes 130 and there is one page.
        /// </summary>
        private void RefreshPaging()
        {
            TotalRecords = _allStudentAssessments.Count;
            // Page size 0 means all records on one page
            var pageSize = PageSize > 0 ? PageSize : Math.Max(TotalRecords, 1);
            TotalPages = (int)Math.Ceiling((double)TotalRecords / pageSize);
            // With no records the division gives 0 pages, so TotalPages is clamped to 1. Example:
            // 0 records gives a page size of Math.Max(0, 1) = 1, 0 pages clamped to 1,
            // PageStartRecord 0 and PageEndRecord Math.Min(1, 0) = 0.
            if (TotalPages < 1) TotalPages = 1;
            if (CurrentPage < 1) CurrentPage = 1;
            // Pulls CurrentPage back into range when the list has shrunk or the page size has
            // grown; for example, page 5 becomes page 3 when only 3 pages remain.
            if (CurrentPage > TotalPages) CurrentPage = TotalPages;
            PageStartRecord = TotalRecords == 0 ? 0 : (CurrentPage - 1) * pageSize + 1;
            PageEndRecord = Math.Min(CurrentPage * pageSize, TotalRecords);

            // Uses the same effective page size as the counters above, so with page size 0 all
            // rows are taken.
            var pagedItems = _allStudentAssessments.Skip((CurrentPage - 1) * pageSize).Take(pageSize).ToList();
            PagedStudentAssessments = new ObservableCollection<AssessmentBasicModel>(pagedItems);
        }
        #endregion

        #region Data Loading via API
        /// <summary>
        /// Fetches rows for the current filters, replaces the full list, resets to page 1,
        /// re-pages, and then raises DataLoaded. Any exception clears the loading flag, writes the
        /// error to StatusMessage and shows an error dialog. Rows loaded earlier stay in place on
        /// failure, because the list is replaced only after mapping succeeds.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading data...";

                var api = StudentsApiClient.CreateDefault();

                var data = await api.LoadStudentsAsync(
                    SelectedYear,
                    SelectedTerm,
                    SelectedClass,
                    SelectedStream,
                    StatusFilter);

                // Null strings from the DTO become "", so the grid, export and save payloads get
                // empty text instead of null for these fields; the id and dates are copied
                // unchanged.
                _allStudentAssessments = data.Select(dto => new AssessmentBasicModel
                {
                    StudentTermId = dto.StudentTermId,
                    EntryDate = dto.EntryDate,
                    ModifiedDate = dto.ModifiedDate,
                    StudentNumber = dto.StudentNumber ?? "",
                    FirstName = dto.FirstName ?? "",
                    LastName = dto.LastName ?? "",
                    OtherName = dto.OtherName ?? "",
                    Year = dto.AcademicYear ?? "",
                    Term = dto.Term ?? "",
                    Class = dto.Class ?? "",
                    Stream = dto.Stream ?? "",
                    Section = dto.Section ?? "",
                    House = dto.DefaultHouse ?? "",
                    Username = dto.Username ?? "",
                    Status = dto.Status ?? "",
                    PaymentCode = dto.PaymentCode ?? "",
                    Gender = dto.Gender ?? "",
                    LIN = dto.LIN ?? "",
                    Category = dto.Category ?? ""
                }).ToList();

                // A new result always starts on the first page, whichever page was shown before.
                CurrentPage = 1;
                RefreshPaging();
                StatusMessage = $"Loaded {TotalRecords} students";
                // IsLoading is cleared on both the success path and the error path instead of in a
                // finally block.
                IsLoading = false;
                DataLoaded?.Invoke();
            }
            catch (Exception ex)
            {
                StatusMessage = "Error loading data: " + ex.Message;
                IsLoading = false;
                System.Windows.MessageBox.Show("Failed to load data: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Collects dirty rows from the full list, not just the visible page, and sends only
        /// StudentTermId, Stream, Section, DefaultHouse and Status in a single bulk upsert. When
        /// nothing is dirty, no API call is made.
        /// </summary>
        public async Task SaveDataAsync()
        {
            // Save ONLY dirty rows — edits in place + bulk UPSERT
            var dirtyRows = _allStudentAssessments
                .Where(s => s.IsDirty)
                .Select(s => new StudentAssessmentEditDto
                {
                    StudentTermId = s.StudentTermId,
                    Stream = s.Stream,
                    Section = s.Section,
                    DefaultHouse = s.House,
                    Status = s.Status
                })
                .ToList();

            if (dirtyRows.Count == 0)
            {
                StatusMessage = "No changes to save";
                return;
            }

            var ok = await StudentsApiClient.CreateDefault().BulkUpsertStudentTermAsync(dirtyRows);
            // On failure the dirty flags are left set, so the next save sends the same rows again.
            if (!ok)
            {
                StatusMessage = "Save failed: changes were not saved";
                return;
            }

            // Clear dirty flags after successful save
            foreach (var s in _allStudentAssessments)
                s.IsDirty = false;

            // The count comes from the payload, which equals the number of rows that were dirty
            // when the save began.
            StatusMessage = $"Saved {dirtyRows.Count} record(s)";
        }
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

        private async Task TestConnectionAsync()
        {
            try
            {
                StatusMessage = "Testing connection...";
                // Simulate connection test
                var api = StudentsApiClient.CreateDefault();
                await Task.Delay(500); // Simulated delay
                StatusMessage = "Connection successful";
            }
            catch (Exception ex)
            {
                StatusMessage = "Connection failed: " + ex.Message;
            }
        }

        /// <summary>
        /// The event handler runs synchronously before the status text is updated.
        /// </summary>
        private void Edit(AssessmentBasicModel student)
        {
            // Delegate edit flow to the view
            EditStudentRequested?.Invoke(student);
            StatusMessage = $"Editing {student.FirstName} {student.LastName}";
        }

        private void Delete(AssessmentBasicModel student)
        {
            StatusMessage = $"Deleting {student.FirstName} {student.LastName}";
        }

        private void ViewDetails(AssessmentBasicModel student)
        {
            StatusMessage = $"Viewing details for {student.FirstName} {student.LastName}";
        }

        /// <summary>
        /// Exports every loaded row, not just the current page, to a user-chosen .xlsx file with 13
        /// columns. A cancelled dialog stops the export with no file written. Any failure during
        /// building or saving is reported through StatusMessage and an error toast.
        /// </summary>
        private async Task ExportToExcelAsync()
        {
            try
            {
                System.Windows.MessageBox.Show($"Export command called. Data count: {_allStudentAssessments.Count}", "Debug", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                StatusMessage = "Exporting to Excel...";
                
                // Exits early when nothing is loaded, before the file dialog opens, and waits for
                // the warning toast to finish.
                if (_allStudentAssessments.Count == 0)
                {
                    StatusMessage = "No data to export";
                    System.Windows.MessageBox.Show("No data available to export. Please load data first.", "No Data", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    await ShowToast("No data available to export", "warning", 3000);
                    return;
                }

                // The default file name carries a local timestamp, for example
                // StudentAssessments_20240131_154500.xlsx.
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    DefaultExt = ".xlsx",
                    FileName = $"StudentAssessments_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx"
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (saveFileDialog.ShowDialog() != true)
                {
                    StatusMessage = "Export cancelled";
                    return;
                }

                // The using block disposes the workbook after it is saved and after the success
                // toast has finished.
                using (var workbook = new ClosedXML.Excel.XLWorkbook())
                {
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
                    worksheet.Cell(1, 9).Value = "House";
                    worksheet.Cell(1, 10).Value = "LIN";
                    worksheet.Cell(1, 11).Value = "Entry Date";
                    worksheet.Cell(1, 12).Value = "Year";
                    worksheet.Cell(1, 13).Value = "Term";

                    // Row 1, columns 1 to 13, which matches the headers written above.
                    var headerRange = worksheet.Range(1, 1, 1, 13);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.LightBlue;
                    headerRange.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;

                    // Data
                    for (int i = 0; i < _allStudentAssessments.Count; i++)
                    {
                        var student = _allStudentAssessments[i];
                        // Row 1 holds the headers, so the student at index 0 goes in row 2 and
                        // index 9 goes in row 11.
                        int row = i + 2;
                        worksheet.Cell(row, 1).Value = student.StudentTermId;
                        worksheet.Cell(row, 2).Value = student.StudentNumber;
                        worksheet.Cell(row, 3).Value = student.FirstName;
                        worksheet.Cell(row, 4).Value = student.LastName;
                        worksheet.Cell(row, 5).Value = student.OtherName;
                        worksheet.Cell(row, 6).Value = student.Gender;
                        worksheet.Cell(row, 7).Value = student.Class;
                        worksheet.Cell(row, 8).Value = student.Stream;
                        worksheet.Cell(row, 9).Value = student.House;
                        worksheet.Cell(row, 10).Value = student.LIN;
                        // A missing EntryDate gives a null value for that cell; otherwise the date
                        // is written as yyyy-MM-dd text.
                        worksheet.Cell(row, 11).Value = student.EntryDate?.ToString("yyyy-MM-dd");
                        worksheet.Cell(row, 12).Value = student.Year;
                        worksheet.Cell(row, 13).Value = student.Term;
                    }

                    // Sizes each column to its widest cell after all rows are written.
                    worksheet.Columns().AdjustToContents();
                    workbook.SaveAs(saveFileDialog.FileName);

                    StatusMessage = $"Exported {_allStudentAssessments.Count} records to Excel";
                    await ShowToast($"Successfully exported {_allStudentAssessments.Count} records to Excel", "success", 3000);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Export failed: {ex.Message}";
                await ShowToast($"Export failed: {ex.Message}", "error", 3000);
            }
        }

        /// <summary>
        /// Upserts only imported rows that ImportStatusStore marks "NEW" or "EDITED" and reports
        /// the result in a message box and StatusMessage. It does not change _allStudentAssessments
        /// or any dirty flags, and it does not reload. It returns silently on null input, an empty
        /// list, or when no row is marked.
        /// </summary>
        public async Task ApplyImportedRowsAsync(List<AssessmentBasicModel> rows)
        {
            if (rows == null || rows.Count == 0)
                return;

            // ✅ Save only NEW/EDITED change
            var changed = rows
                .Where(r =>
                {
                    var st = ImportStatusStore.GetStatus(r);
                    return st == "NEW" || st == "EDITED";
                })
                .ToList();

            if (changed.Count == 0)
                return;

            // Unlike SaveDataAsync, a blank or whitespace Section falls back to DefaultSection
            // here; the other fields are sent as they are.
            var payload = changed.Select(s => new StudentAssessmentEditDto
            {
                StudentTermId = s.StudentTermId,
                Stream = s.Stream,
                Section = string.IsNullOrWhiteSpace(s.Section) ? s.DefaultSection : s.Section,
                DefaultHouse = s.House,
                Status = s.Status
            }).ToList();

            try
            {
                // A false result and a thrown exception are both reported as a failed import save,
                // but in different messages.
                var ok = await _studentsApi.BulkUpsertStudentTermAsync(payload);

                if (ok)
                {
                    System.Windows.MessageBox.Show(
                        "All imported rows saved successfully ✅",
                        "Import Apply Report",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Information);

                    StatusMessage = $"✓ Import saved successfully ({changed.Count} rows)";
                }
                else
                {
                    var msg = "Bulk save failed.";
                    System.Windows.MessageBox.Show(
                        msg,
                        "Import Apply Report",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);

                    StatusMessage = $"⚠ Import save failed: {msg}";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes into the dialog and into StatusMessage.
                System.Windows.MessageBox.Show(
                    "Import save failed:\n\n" + ex.Message,
                    "Import Apply Report",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);

                StatusMessage = $"⚠ Import save failed: {ex.Message}";
            }
        }
    }
}
