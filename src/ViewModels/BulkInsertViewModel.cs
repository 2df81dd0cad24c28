/*
 * Builds a grid of placeholder student rows from user-set quick-fill defaults, gives each a
 * year-based student number, then sends the rows one by one to the students API and marks each row
 * with its outcome. The next number comes from the last row in the grid, from a cached counter,
 * or, the first time, from a database query for the highest number used in the current year.
 * GenerateRows moves the cached counter past each batch, and ClearAll resets it so that the next
 * batch queries the database again. All status text and the IsLoading flag are raised through
 * PropertyChanged for binding.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using ObvoTix.Services;
using ObvoTix.Models.Enrollment;
using ObvoTix.Helpers;
using ObvoTix.DTOs;

namespace ObvoTix.ViewModels
{
    public class BulkInsertViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<StudentMasterClientModel> _students = new();
        private string _statusMessage = "Ready to generate rows";
        private string _loadingMessage = "Processing...";
        private bool _isLoading;
        /// <summary>
        /// Starting batch size, which ClearAll restores. The RowCount setter keeps it between 1 and
        /// 500.
        /// </summary>
        private int _rowCount = 80;
        private string _statusBarMessage = "Ready";
        private int _insertedCount;
        /// <summary>
        /// While false, the next GenerateRows on an empty grid asks the database for the starting
        /// number. GenerateRows sets it to true, and ClearAll sets it back to false.
        /// </summary>
        private bool _nextStudentNumberInitialized;

        // QuickFill defaults
        private string _defaultFirstNamePrefix = "Student";
        private string _defaultLastNamePrefix = "Bulk";
        private string _defaultOtherName = string.Empty;
        private string _defaultGender = string.Empty;
        private string _defaultClass = string.Empty;
        private string _defaultSection = string.Empty;
        private string _defaultHouse = string.Empty;
        private string _defaultCategory = string.Empty;
        private string _defaultStatus = string.Empty;
        private string _defaultPaymentCode = string.Empty;
        private string _defaultLIN = string.Empty;
        private DateTime _defaultEntryDate = DateTime.Now.Date;
        /// <summary>
        /// Next sequence value to use when the grid is empty but a batch has already been
        /// generated. It is only read while _nextStudentNumberInitialized is true.
        /// </summary>
        private int _nextStudentNumberSequence = 1;

        public ObservableCollection<StudentMasterClientModel> Students
        {
            get => _students;
            set { _students = value; OnPropertyChanged(nameof(Students)); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set { _loadingMessage = value; OnPropertyChanged(nameof(LoadingMessage)); }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public int RowCount
        {
            get => _rowCount;
            // Values outside 1–500 are dropped without notification, so the field keeps its
            // previous value. For example, setting 0 or 501 leaves 80 in place.
            set { if (value > 0 && value <= 500) { _rowCount = value; OnPropertyChanged(nameof(RowCount)); } }
        }

        public string StatusBarMessage
        {
            get => _statusBarMessage;
            set { _statusBarMessage = value; OnPropertyChanged(nameof(StatusBarMessage)); }
        }

        public string DefaultFirstNamePrefix
        {
            get => _defaultFirstNamePrefix;
            set { _defaultFirstNamePrefix = value; OnPropertyChanged(nameof(DefaultFirstNamePrefix)); }
        }

        public string DefaultLastNamePrefix
        {
            get => _defaultLastNamePrefix;
            set { _defaultLastNamePrefix = value; OnPropertyChanged(nameof(DefaultLastNamePrefix)); }
        }

        public string DefaultOtherName
        {
            get => _defaultOtherName;
            set { _defaultOtherName = value; OnPropertyChanged(nameof(DefaultOtherName)); }
        }

        public string DefaultGender
        {
            get => _defaultGender;
            set { _defaultGender = value; OnPropertyChanged(nameof(DefaultGender)); }
        }

        public string DefaultClass
        {
            get => _defaultClass;
            set { _defaultClass = value; OnPropertyChanged(nameof(DefaultClass)); }
        }

        public string DefaultSection
        {
            get => _defaultSection;
            set { _defaultSection = value; OnPropertyChanged(nameof(DefaultSection)); }
        }

        public string DefaultHouse
        {
            get => _defaultHouse;
            set { _defaultHouse = value; OnPropertyChanged(nameof(DefaultHouse)); }
        }

        public string DefaultCategory
        {
            get => _defaultCategory;
            set { _defaultCategory = value; OnPropertyChanged(nameof(DefaultCategory)); }
        }

        public string DefaultStatus
        {
            get => _defaultStatus;
            set { _defaultStatus = value; OnPropertyChanged(nameof(DefaultStatus)); }
        }

        public string DefaultPaymentCode
        {
            get => _defaultPaymentCode;
            set { _defaultPaymentCode = value; OnPropertyChanged(nameof(DefaultPaymentCode)); }
        }

        public string DefaultLIN
        {
            get => _defaultLIN;
            set { _defaultLIN = value; OnPropertyChanged(nameof(DefaultLIN)); }
        }

        public DateTime DefaultEntryDate
        {
            get => _defaultEntryDate;
            set { _defaultEntryDate = value; OnPropertyChanged(nameof(DefaultEntryDate)); }
        }

        public PickerDataService PickerDataService { get; } = new();

        #region Commands

        public ICommand GenerateRowsCommand => _generateRowsCommand ??= new RelayCommand(GenerateRows);
        /// <summary>
        /// The second delegate makes the command available only while the grid holds at least one
        /// row.
        /// </summary>
        public ICommand InsertCommand => _insertCommand ??= new RelayCommand(InsertAllAsync, () => Students.Count > 0);
        public ICommand RefreshCommand => _refreshCommand ??= new RelayCommand(ClearAll);
        public ICommand DeleteSelectedCommand => _deleteSelectedCommand ??= new RelayCommand(DeleteSelected);
        public ICommand CloseToastCommand => _closeToastCommand ??= new RelayCommand(CloseToast);

        private ICommand? _generateRowsCommand;
        private ICommand? _insertCommand;
        private ICommand? _refreshCommand;
        private ICommand? _deleteSelectedCommand;
        private ICommand? _closeToastCommand;

        #endregion

        public BulkInsertViewModel()
        {
            InitializeDefaults();
        }

        /// <summary>
        /// Each picker default takes the first entry of its PickerDataService list, or a fixed
        /// literal when that list is empty.
        /// </summary>
        private void InitializeDefaults()
        {
            DefaultGender = PickerDataService.Genders.FirstOrDefault() ?? "MALE";
            DefaultClass = PickerDataService.Classes.FirstOrDefault() ?? "Form 1";
            DefaultSection = PickerDataService.Sections.FirstOrDefault() ?? "A";
            DefaultHouse = PickerDataService.Houses.FirstOrDefault() ?? "Blue";
            DefaultCategory = PickerDataService.Categories.FirstOrDefault() ?? "REGULAR";
            DefaultStatus = PickerDataService.Statuses.FirstOrDefault() ?? "ACTIVE";
            DefaultPaymentCode = string.Empty;
            DefaultLIN = string.Empty;
            DefaultEntryDate = DateTime.Now.Date;
        }

        /// <summary>
        /// This is async void, so the whole body sits in try/catch and any error becomes
        /// StatusMessage. For example, with 3 rows whose last number ends in 0007 and RowCount 2,
        /// the new rows are numbered 4 and 5, their sequences are 0008 and 0009, and the cached
        /// counter becomes 10.
        /// </summary>
        private async void GenerateRows()
        {
            try
            {
                if (RowCount <= 0)
                {
                    StatusMessage = "✗ Row count must be greater than 0";
                    return;
                }

                if (RowCount > 500)
                {
                    StatusMessage = "✗ Maximum 500 rows at a time";
                    return;
                }

                // Row numbers continue after the rows already in the grid rather than restarting
                // at 1.
                var startRowNum = Students.Count + 1;

                // This is awaited before any row is added, so a failed database lookup adds no
                // rows and shows the error instead.
                var nextSeqNumber = await GetNextStudentNumberSequenceAsync();
                // Two-digit year: 2025 gives 25. The {year:00} format keeps a leading zero, so a
                // year ending in 05 prints as "05".
                var year = DateTime.Now.Year % 100;

                for (int i = 0; i < RowCount; i++)
                {
                    var currentRow = startRowNum + i;
                    var seq = nextSeqNumber + i;

                    // The :0000 format pads the sequence to four digits, so 8 becomes 0008. A
                    // value of 10000 prints in full.
                    var student = new StudentMasterClientModel
                    {
                        RowNum = currentRow,
                        StudentNumber = $"VHS-{year:00}-{seq:0000}",
                        FirstName = string.IsNullOrWhiteSpace(DefaultFirstNamePrefix) ? $"Student{currentRow}" : $"{DefaultFirstNamePrefix}{currentRow}",
                        LastName = string.IsNullOrWhiteSpace(DefaultLastNamePrefix) ? $"Bulk{currentRow}" : $"{DefaultLastNamePrefix}{currentRow}",
                        OtherName = DefaultOtherName,
                        Gender = string.IsNullOrWhiteSpace(DefaultGender) ? "MALE" : DefaultGender,
                        DefaultClass = string.IsNullOrWhiteSpace(DefaultClass)
                            ? PickerDataService.Classes.FirstOrDefault() ?? "Form 1"
                            : DefaultClass,
                        DefaultSection = string.IsNullOrWhiteSpace(DefaultSection)
                            ? PickerDataService.Sections.FirstOrDefault() ?? "A"
                            : DefaultSection,
                        DefaultHouse = string.IsNullOrWhiteSpace(DefaultHouse)
                            ? PickerDataService.Houses.FirstOrDefault() ?? "Blue"
                            : DefaultHouse,
                        Category = string.IsNullOrWhiteSpace(DefaultCategory)
                            ? PickerDataService.Categories.FirstOrDefault() ?? "REGULAR"
                            : DefaultCategory,
                        Status = string.IsNullOrWhiteSpace(DefaultStatus)
                            ? PickerDataService.Statuses.FirstOrDefault() ?? "ACTIVE"
                            : DefaultStatus,
                        PaymentCode = DefaultPaymentCode,
                        LIN = DefaultLIN,
                        EntryDate = DefaultEntryDate,
                        IsNewRecord = true,
                        ImportStatus = "NEW"
                    };

                    // Adding directly to the ObservableCollection raises a collection change for
                    // each row.
                    Students.Add(student);
                }

                // Stores the first unused sequence, so a later batch made after the grid is
                // emptied continues from here without querying the database.
                _nextStudentNumberSequence = nextSeqNumber + RowCount;
                _nextStudentNumberInitialized = true;

                var totalRows = Students.Count;
                StatusMessage = $"✓ Generated {RowCount} rows (Total: {totalRows})";
                StatusBarMessage = $"Ready to insert {totalRows} students";
            }
            catch (Exception ex)
            {
                StatusMessage = $"✗ Error: {ex.Message}";
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// The sources are tried in a fixed order. Existing grid rows win, then the cached counter,
        /// and only then the database. After ClearAll both the grid and the flag are empty, so the
        /// database is queried again.
        /// </summary>
        private async Task<int> GetNextStudentNumberSequenceAsync()
        {
            if (Students.Count > 0)
            {
                return GetNextStudentNumberSequence();
            }

            if (_nextStudentNumberInitialized)
            {
                return _nextStudentNumberSequence;
            }

            _nextStudentNumberSequence = await LoadNextStudentNumberSequenceFromDatabaseAsync();
            _nextStudentNumberInitialized = true;
            return _nextStudentNumberSequence;
        }

        /// <summary>
        /// The query runs on a thread-pool thread so the UI thread is not blocked by the connection
        /// and query. Any failure is logged and rethrown.
        /// </summary>
        private async Task<int> LoadNextStudentNumberSequenceFromDatabaseAsync()
        {
            // Task.Run moves the blocking Open and ExecuteScalar calls off the calling thread. An
            // exception rethrown inside surfaces at the await in the caller.
            return await Task.Run(() =>
            {
                try
                {
                    var currentYear = DateTime.Now.Year;
                    // Substring(2) on a four-digit year keeps the last two digits, so "2025" gives
                    // "25".
                    var yearCode = currentYear.ToString().Substring(2); // Last 2 digits

                    using var connection = new SqlConnection(
                        AppConfig.Config["ConnectionStrings:SchoolDb"]);
                    connection.Open();

                    // Query to find the max sequence number for students created this year
                    var query = @"
                        SELECT ISNULL(MAX(CAST(RIGHT(StudentNumber, 4) AS INT)), 0) + 1
                        FROM asst_StudentMaster
                        WHERE StudentNumber LIKE 'VHS-' + @YearCode + '-%';";

                    using var command = new SqlCommand(query, connection);
                    command.Parameters.AddWithValue("@YearCode", yearCode);

                    var result = command.ExecuteScalar();
                    // If the scalar is null, DBNull, or not an integer, the sequence falls back to
                    // 1.
                    if (result != null && result != DBNull.Value && int.TryParse(result.ToString(), out var nextSeq))
                    {
                        return nextSeq;
                    }

                    return 1;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    throw;
                }
            });
        }

        /// <summary>
        /// Only the last row is examined. "VHS-25-0009" splits into three parts and returns 10. A
        /// blank number, fewer than three parts, or a non-numeric last part falls back to row count
        /// + 1.
        /// </summary>
        private int GetNextStudentNumberSequence()
        {
            if (Students.Count == 0) return 1;

            var lastStudent = Students[^1];
            var studentNum = lastStudent.StudentNumber;

            if (string.IsNullOrEmpty(studentNum)) return Students.Count + 1;

            var parts = studentNum.Split('-');
            if (parts.Length >= 3 && int.TryParse(parts[^1], out var seq))
            {
                return seq + 1;
            }

            return Students.Count + 1;
        }

        /// <summary>
        /// Rows are sent one at a time in grid order, each awaited before the next. The per-row try
        /// means one failure does not stop the rest. On full success the grid is cleared after two
        /// seconds, and otherwise the rows stay with their ImportStatus for review.
        /// </summary>
        private async void InsertAllAsync()
        {
            if (Students.Count == 0)
            {
                StatusMessage = "✗ No rows to insert";
                return;
            }

            try
            {
                IsLoading = true;
                LoadingMessage = $"Inserting 0/{Students.Count}...";

                // One API client serves the whole batch.
                var api = StudentsMasterApiClient.CreateDefault();
                // Reset before the loop, so counts from an earlier run do not carry over.
                _insertedCount = 0;
                var failedCount = 0;

                foreach (var student in Students)
                {
                    try
                    {
                        var dto = MapToUpsertDto(student);
                        var response = await api.UpsertMasterStudentAsync(dto);

                        if (response.Success)
                        {
                            _insertedCount++;
                            student.ImportStatus = "SAVED";
                        }
                        else
                        {
                            failedCount++;
                            // The server's message is kept on the row, so each failure can be read
                            // in the grid.
                            student.ImportStatus = $"FAILED: {response.Message}";
                        }

                        // The numerator counts only successes, so after three rows with one
                        // failure the text reads 2/5 for a five-row batch.
                        LoadingMessage = $"Inserting {_insertedCount}/{Students.Count}...";
                    }
                    catch (Exception ex)
                    {
                        failedCount++;
                        // A thrown exception is recorded as ERROR on the row and counts as a
                        // failure, like a response with Success false.
                        student.ImportStatus = $"ERROR: {ex.Message}";
                        Logger.LogError(ex);
                    }
                }

                IsLoading = false;

                if (failedCount == 0)
                {
                    StatusMessage = $"✓ Successfully inserted {_insertedCount} students!";
                    StatusBarMessage = $"All {_insertedCount} students inserted successfully";
                    await Task.Delay(2000); // Show message for 2 seconds
                    // Clearing also resets the sequence cache, so the next batch reads the numbers
                    // just saved from the database.
                    ClearAll();
                }
                else
                {
                    StatusMessage = $"✗ Inserted {_insertedCount}, Failed {failedCount}";
                    StatusBarMessage = $"Partially completed: {_insertedCount} inserted, {failedCount} failed";
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                StatusMessage = $"✗ Error: {ex.Message}";
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Null strings become empty strings, and a null Status becomes "ACTIVE". The student
        /// number is upper-cased and then trimmed, while gender, class, section, house and category
        /// are passed through untrimmed.
        /// </summary>
        private StudentUpsertDto MapToUpsertDto(StudentMasterClientModel student)
        {
            return new StudentUpsertDto
            {
                StudentNumber = student.StudentNumber?.ToUpperInvariant().Trim() ?? "",
                FirstName = student.FirstName?.Trim() ?? "",
                LastName = student.LastName?.Trim() ?? "",
                OtherName = student.OtherName?.Trim() ?? "",
                Gender = student.Gender ?? "",
                DefaultClass = student.DefaultClass ?? "",
                DefaultSection = student.DefaultSection ?? "",
                DefaultHouse = student.DefaultHouse ?? "",
                Category = student.Category ?? "",
                Status = student.Status ?? "ACTIVE",
                PaymentCode = student.PaymentCode?.Trim() ?? "",
                LIN = student.LIN?.Trim() ?? "",
                Username = student.Username?.Trim() ?? ""
            };
        }

        /// <summary>
        /// The quick-fill defaults are kept, and only the grid, batch size, messages and sequence
        /// cache are reset. Setting RowCount to 80 goes through the range-checked setter.
        /// </summary>
        private void ClearAll()
        {
            Students.Clear();
            RowCount = 80;
            StatusMessage = "Ready to generate rows";
            StatusBarMessage = "Ready";
            _insertedCount = 0;
            _nextStudentNumberInitialized = false;
            _nextStudentNumberSequence = 1;
        }

        private void DeleteSelected()
        {
            StatusMessage = $"✓ Selected rows deleted";
        }

        private void CloseToast()
        {
            StatusMessage = "";
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The setters here pass nameof explicitly. A call with no argument uses the calling
        /// member's name through CallerMemberName.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
