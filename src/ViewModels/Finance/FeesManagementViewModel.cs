/*
 * Backs a fee ledger screen. Year, term, class, section and payment code define a server query;
 * changing any of them clears the grid and waits for an explicit Load. Payment status and search
 * text filter the loaded rows at once. LoadDataAsync fetches the ledger rows and then each
 * student's charges into _allStudents. ApplyLocalFilters copies the matching rows into the bound
 * Students list, numbers them and recomputes the summary totals. Selecting a row fetches that
 * student's payments in the background. Writes such as payments, discounts and balance posting go
 * through the fee service and then reload the ledger, so IsLoading must be false before that
 * reload or LoadDataAsync returns early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using ObvoTix.Services.Finance.PdfReports;
using ObvoTix.ViewModels.Assessment;

namespace ObvoTix.ViewModels.Finance
{
    /// <summary>
    /// Holds the picker state, the loaded and filtered ledger rows, the summary totals and the
    /// commands for one fees screen. All dialogs and message boxes are opened from here, so the
    /// methods expect to run on the UI thread.
    /// </summary>
    public class FeesManagementViewModel : BaseViewModel
    {
        /// <summary>
        /// The services are created here rather than passed in, so each view model instance talks
        /// to its own service objects.
        /// </summary>
        private readonly IFeeService _feeService = new FeeService();
        private readonly IReceiptService _receiptService = new ReceiptService();

        /// <summary>
        /// Public so the view can bind the year, term and class lists; the constructor reads its
        /// defaults and its Classes list.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();

        /// <summary>
        /// _allStudents keeps every row of the last load, and Students is the subset that passes
        /// the local filters. Students is rebuilt from _allStudents by ApplyLocalFilters and is
        /// otherwise only cleared, so the grid can never show a row that was not loaded.
        /// </summary>
        private readonly ObservableCollection<StudentFeeLedgerDTO> _allStudents = new();
        public ObservableCollection<StudentFeeLedgerDTO> Students { get; } = new();

        private StudentFeeLedgerDTO _selectedStudent;

        /// <summary>
        /// There is no equality check, so assigning the same row again refetches its payments.
        /// Assigning null updates only the property and leaves StatusMessage and the previous
        /// student's payments as they were.
        /// </summary>
        public StudentFeeLedgerDTO SelectedStudent
        {
            get => _selectedStudent;
            set
            {
                _selectedStudent = value;
                OnPropertyChanged(nameof(SelectedStudent));

                if (value != null)
                {
                    StatusMessage = $"Selected: {value.StudentName} - Balance: {value.OutstandingBalance:N2}";

                    // The fetch is not awaited, so the setter returns at once and the payment list
                    // fills in when the call completes; errors are caught inside and reported
                    // through StatusMessage.
                    _ = LoadStudentPaymentsAsync(value);
                }
            }
        }

        /// <summary>
        /// Empty picker values mean "not chosen". Section and payment code are sent to the service
        /// as null when empty, and "All" turns off the status filter.
        /// </summary>
        private string _selectedYear = "";
        private string _selectedTerm = "";
        private string _selectedClass = "";
        private string _selectedSection = "";
        private string _selectedPaymentCode = "";
        private string _selectedPaymentStatus = "All";
        private string _currentSearchText = "";

        /// <summary>
        /// The equality guard stops a picker that re-sends its current value from wiping the grid;
        /// the readiness flag is raised because it reads this value.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear == value) return;
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                OnPropertyChanged(nameof(IsYearTermClassSelected));
                HandleFilterChanged();
            }
        }

        /// <summary>
        /// Same pattern as SelectedYear: a real change clears the loaded rows and updates the Load
        /// readiness.
        /// </summary>
        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                if (_selectedTerm == value) return;
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
                OnPropertyChanged(nameof(IsYearTermClassSelected));
                HandleFilterChanged();
            }
        }

        /// <summary>
        /// Set by the view and also by RefreshFilteredClasses. Either way, a changed value clears
        /// the grid.
        /// </summary>
        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                if (_selectedClass == value) return;
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
                OnPropertyChanged(nameof(IsYearTermClassSelected));
                HandleFilterChanged();
            }
        }

        /// <summary>
        /// Section is optional and is not part of IsYearTermClassSelected. An empty section is sent
        /// as null, so the load covers the whole class.
        /// </summary>
        public string SelectedSection
        {
            get => _selectedSection;
            set
            {
                if (_selectedSection == value) return;
                _selectedSection = value;
                OnPropertyChanged(nameof(SelectedSection));
                OnPropertyChanged(nameof(IsYearTermClassSelected));
                HandleFilterChanged();
            }
        }

        /// <summary>
        /// Unlike SelectedPaymentStatus, this value is sent to the server, so changing it clears
        /// the grid rather than refiltering the rows already loaded.
        /// </summary>
        public string SelectedPaymentCode
        {
            get => _selectedPaymentCode;
            set
            {
                if (_selectedPaymentCode == value) return;
                _selectedPaymentCode = value;
                OnPropertyChanged(nameof(SelectedPaymentCode));
                HandleFilterChanged();
            }
        }

        /// <summary>
        /// "All" is a sentinel that ApplyLocalFilters skips. The other entries are compared with
        /// each row's PaymentStatus without regard to case.
        /// </summary>
        public ObservableCollection<string> PaymentStatusOptions { get; } = new()
{
    "All",
    "PAID",
    "PARTIAL",
    "UNPAID",
    "OVERDUE"
};

        /// <summary>
        /// The blank first entry means no payment code filter; LoadDataAsync turns it into null.
        /// </summary>
        public ObservableCollection<string> PaymentCodeOptions { get; } = new()
{
    "",
    "FULL",
    "HALF",
    "BURSARY",
    "STAFF",
    "SPECIAL"
};

        /// <summary>
        /// Only refilters rows already in memory, with no service call, so switching status is
        /// instant and keeps the current load.
        /// </summary>
        public string SelectedPaymentStatus
        {
            get => _selectedPaymentStatus;
            set
            {
                if (_selectedPaymentStatus == value) return;
                _selectedPaymentStatus = value;
                OnPropertyChanged(nameof(SelectedPaymentStatus));
                ApplyLocalFilters();
            }
        }

        /// <summary>
        /// Filters the loaded rows on every change. The text is also passed to the ledger query on
        /// the next load, so what a later Load fetches can depend on it.
        /// </summary>
        public string CurrentSearchText
        {
            get => _currentSearchText;
            set
            {
                if (_currentSearchText == value) return;
                _currentSearchText = value;
                OnPropertyChanged(nameof(CurrentSearchText));
                ApplyLocalFilters();
            }
        }

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        private bool _isSecondarySelected = true;

        /// <summary>
        /// The whole collection is replaced rather than edited, which is why the setter raises a
        /// change notification.
        /// </summary>
        private ObservableCollection<string> _filteredClasses = new();
        public ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set { _filteredClasses = value; OnPropertyChanged(nameof(FilteredClasses)); }
        }

        // === FLATTENED FEE SUMMARY TOTALS ===
        private decimal _totalExpectedFees;
        /// <summary>
        /// These totals are recomputed by CalculateFeeSummaries from Students, not _allStudents.
        /// They therefore follow the search and status filters and drop to zero when the grid is
        /// cleared.
        /// </summary>
        public decimal TotalExpectedFees { get => _totalExpectedFees; set { _totalExpectedFees = value; OnPropertyChanged(nameof(TotalExpectedFees)); } }

        private decimal _totalCollectedFees;
        public decimal TotalCollectedFees { get => _totalCollectedFees; set { _totalCollectedFees = value; OnPropertyChanged(nameof(TotalCollectedFees)); } }

        private decimal _totalOutstandingFees;
        public decimal TotalOutstandingFees { get => _totalOutstandingFees; set { _totalOutstandingFees = value; OnPropertyChanged(nameof(TotalOutstandingFees)); } }

        private decimal _totalOverdueFees;
        public decimal TotalOverdueFees { get => _totalOverdueFees; set { _totalOverdueFees = value; OnPropertyChanged(nameof(TotalOverdueFees)); } }

        /// <summary>
        /// No equality guard: every assignment rebuilds FilteredClasses, which can also reset
        /// SelectedClass and so clear the grid.
        /// </summary>
        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set
            {
                _isSecondarySelected = value;
                OnPropertyChanged(nameof(IsSecondarySelected));
                RefreshFilteredClasses();
            }
        }

        private decimal _totalCarriedForward;
        /// <summary>
        /// Sum of CarriedForwardAmount over the visible rows, set by CalculateFeeSummaries.
        /// </summary>
        public decimal TotalCarriedForward
        {
            get => _totalCarriedForward;
            set { _totalCarriedForward = value; OnPropertyChanged(nameof(TotalCarriedForward)); }
        }

        private decimal _totalDiscounts;
        /// <summary>
        /// Sum of DiscountAmount over the visible rows, set by CalculateFeeSummaries.
        /// </summary>
        public decimal TotalDiscounts
        {
            get => _totalDiscounts;
            set { _totalDiscounts = value; OnPropertyChanged(nameof(TotalDiscounts)); }
        }

        private decimal _grossOutstandingFees;
        public decimal GrossOutstandingFees
        {
            get => _grossOutstandingFees;
            set { _grossOutstandingFees = value; OnPropertyChanged(nameof(GrossOutstandingFees)); }
        }

        private bool _isHeaderVisible = true;
        public bool IsHeaderVisible
        {
            get => _isHeaderVisible;
            set
            {
                // SetProperty raises the change itself; the arrow glyph follows the flag.
                if (SetProperty(ref _isHeaderVisible, value))
                    OnPropertyChanged(nameof(HeaderArrowGlyph));
            }
        }

        private bool _isFilterBarVisible = true;
        public bool IsFilterBarVisible
        {
            get => _isFilterBarVisible;
            set
            {
                // The glyph notification is raised only when SetProperty reports a real change.
                if (SetProperty(ref _isFilterBarVisible, value))
                    OnPropertyChanged(nameof(FilterArrowGlyph));
            }
        }

        public ICommand ToggleHeaderCommand { get; }
        public ICommand ToggleFilterBarCommand { get; }

        /// <summary>
        /// Computed from the visibility flags, so the flag setters raise its change; each switches
        /// between the same two glyph strings.
        /// </summary>
        public string HeaderArrowGlyph => IsHeaderVisible ? "\uE70D" : "\uE70E";
        public string FilterArrowGlyph => IsFilterBarVisible ? "\uE70D" : "\uE70E";

        /// <summary>
        /// Gates Load and Refresh. Year, term and class must be non-blank; section and payment code
        /// are not required.
        /// </summary>
        public bool IsYearTermClassSelected =>
            !string.IsNullOrWhiteSpace(SelectedYear) &&
            !string.IsNullOrWhiteSpace(SelectedTerm) &&
            !string.IsNullOrWhiteSpace(SelectedClass);

        public ICommand LoadCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand CollectFeeCommand { get; }
        public ICommand GenerateReceiptCommand { get; }
        public ICommand GenerateLedgerCommand { get; }
        public ICommand UpdateFeeCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand PrintCommand { get; }
        public ICommand AddDiscountCommand { get; }
        public ICommand PostPreviousBalancesCommand { get; }
        public ICommand ExportPaymentsLedgerPdfCommand { get; }
        public ICommand ExportChargesLedgerPdfCommand { get; }

        public FeesManagementViewModel()
        {
            // Setting the defaults runs HandleFilterChanged, which only touches field-initialized
            // lists. RefreshFilteredClasses then picks a class, and nothing is loaded until the
            // user clicks Load.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            RefreshFilteredClasses();

            // Load and Refresh run the same method. Search is always enabled, but LoadDataAsync
            // still checks CanLoad itself and only posts a hint when the pickers are incomplete.
            LoadCommand = new RelayCommand(async _ => await LoadDataAsync(), _ => CanLoad());
            RefreshCommand = new RelayCommand(async _ => await LoadDataAsync(), _ => CanLoad());
            SearchCommand = new RelayCommand(async _ => await LoadDataAsync(), _ => true);

            // Collect, Update and Add Discount all act on SelectedStudent and are disabled while a
            // load or write is running.
            CollectFeeCommand = new RelayCommand(async _ => await CollectFeeAsync(), _ => SelectedStudent != null && !IsLoading);

            // The button may pass its own row as the parameter; without one, the check and the
            // action fall back to SelectedStudent. The check needs TotalPaid above zero, and the
            // action also needs a loaded payment.
            GenerateReceiptCommand = new RelayCommand(async student =>
                await GenerateReceiptAsync(student as StudentFeeLedgerDTO),
                student =>
                {
                    var ledger = student as StudentFeeLedgerDTO ?? SelectedStudent;
                    return ledger != null && ledger.TotalPaid > 0 && !IsLoading;
                });

            // No fallback here: the command works only when a ledger row is passed as the
            // parameter.
            GenerateLedgerCommand = new RelayCommand(async student =>
                await GenerateStudentLedgerAsync(student as StudentFeeLedgerDTO),
                student => student is StudentFeeLedgerDTO);

            UpdateFeeCommand = new RelayCommand(async _ => await UpdateFeeAsync(), _ => SelectedStudent != null && !IsLoading);

            ExportCommand = new RelayCommand(_ => { }, _ => Students.Any());
            ImportCommand = new RelayCommand(_ => { }, _ => !IsLoading);
            PrintCommand = new RelayCommand(_ => { }, _ => Students.Any());

            AddDiscountCommand = new RelayCommand(async _ => await AddDiscountAsync(), _ => SelectedStudent != null && !IsLoading);
            PostPreviousBalancesCommand = new RelayCommand(async _ => await PostPreviousBalancesAsync(), _ => !IsLoading);

            ToggleHeaderCommand = new RelayCommand(_ => IsHeaderVisible = !IsHeaderVisible, null);
            ToggleFilterBarCommand = new RelayCommand(_ => IsFilterBarVisible = !IsFilterBarVisible, null);

            // No enable check is given; both export methods test Students themselves and post a
            // message when it is empty.
            ExportPaymentsLedgerPdfCommand = new RelayCommand(_ => ExportPaymentsLedgerPdf(), null);
            ExportChargesLedgerPdfCommand = new RelayCommand(_ => ExportChargesLedgerPdf(), null);
        }

        private bool CanLoad()
        {
            // Also blocks reentry: any method that calls LoadDataAsync while IsLoading is true
            // gets the early return.
            return IsYearTermClassSelected && !IsLoading;
        }

        /// <summary>
        /// Replaces all loaded data for the current pickers: ledger rows first, then each row's
        /// charges, then the local filters. Any exception is shown to the user and does not
        /// propagate.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                if (!CanLoad())
                {
                    StatusMessage = "Select Year, Term, Class and Section, then click Load.";
                    return;
                }

                IsLoading = true;
                StatusMessage = "Loading student fee records...";
                // The short await gives the dispatcher a chance to render the busy flag and
                // message before the service calls start.
                await Task.Delay(50);

                // Old rows are cleared before the fetch, so a failed load leaves an empty grid
                // instead of rows from a previous filter. Nulling the selection does not trigger a
                // payment fetch.
                _allStudents.Clear();
                Students.Clear();
                SelectedStudent = null;

                // Optional filters go to the service as null when blank, and the last argument is
                // always the fixed "ACTIVE" value.
                var ledger = await _feeService.GetStudentFeeLedgerAsync(
                    SelectedYear,
                    SelectedTerm,
                    SelectedClass,
                    string.IsNullOrWhiteSpace(SelectedSection)
                        ? null
                        : SelectedSection,
                    string.IsNullOrWhiteSpace(SelectedPaymentCode)
                        ? null
                        : SelectedPaymentCode,
                    string.IsNullOrWhiteSpace(CurrentSearchText)
                        ? null
                        : CurrentSearchText,
                    "ACTIVE");

                await _feeService.GetStudentFeeChargesAsync(
                    SelectedYear,
                    SelectedTerm,
                    SelectedClass,
                    string.IsNullOrWhiteSpace(SelectedSection)
                        ? null
                        : SelectedSection
                );

                // Charges are fetched one student at a time with awaited calls, so a class of 40
                // rows makes 40 charge calls after the ledger call. Each call uses that student's
                // own section and StudentTermId.
                foreach (var student in ledger)
                {
                    // Load charges per student, filtered by both class and section
                    var studentChargesList = await _feeService.GetStudentFeeChargesAsync(
                        SelectedYear,
                        SelectedTerm,
                        SelectedClass,
                        string.IsNullOrWhiteSpace(student.Section) ? null : student.Section,
                        student.StudentTermId
                    );

                    // A new collection is assigned rather than the old one edited; any view bound
                    // to the previous Charges instance keeps the old list.
                    student.Charges = new ObservableCollection<StudentFeeChargeDTO>(studentChargesList);

                    _allStudents.Add(student);
                }

                // Filtering runs once after all rows are collected, so the grid fills in a single
                // pass. The count in the message is the filtered count, which can be lower than
                // the number fetched.
                ApplyLocalFilters();

                StatusMessage = $"Loaded {Students.Count} student fee records.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Error loading fees: " + ex.Message;
                MessageBox.Show(StatusMessage, "Fees",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }



        /// <summary>
        /// Rebuilds Students from _allStudents with the current search and status filters,
        /// renumbers the rows and refreshes the totals. Called after loads and whenever status or
        /// search text changes.
        /// </summary>
        private void ApplyLocalFilters()
        {
            IEnumerable<StudentFeeLedgerDTO> query = _allStudents;

            if (!string.IsNullOrWhiteSpace(CurrentSearchText))
            {
                // Trimmed text is matched as a case-insensitive substring. Fields that are null or
                // blank never match, so a row with no payment code is found only through its other
                // fields.
                var search = CurrentSearchText.Trim();

                query = query.Where(s =>
                    Contains(s.StudentNumber, search) ||
                    Contains(s.StudentName, search) ||
                    Contains(s.PaymentCode, search) ||
                    Contains(s.ClassName, search) ||
                    Contains(s.PaymentCode ?? "", search));
            }

            // An empty status or the "All" sentinel leaves the status unfiltered; any other value
            // must equal PaymentStatus, ignoring case.
            if (!string.IsNullOrWhiteSpace(SelectedPaymentStatus) && SelectedPaymentStatus != "All")
            {
                query = query.Where(s =>
                    string.Equals(s.PaymentStatus, SelectedPaymentStatus, StringComparison.OrdinalIgnoreCase));
            }

            // Materialized once, so the LINQ filter is not re-evaluated while Students is being
            // rebuilt.
            var filtered = query.ToList();

            Students.Clear();

            // RowNum is written onto the shared DTOs and follows the filtered order. For example,
            // if 3 of 10 loaded rows match, they get 1, 2 and 3, and the hidden rows keep whatever
            // number they last had.
            for (int i = 0; i < filtered.Count; i++)
            {
                filtered[i].RowNum = i + 1;
                Students.Add(filtered[i]);
            }

            CalculateFeeSummaries();
        }


        /// <summary>
        /// Prompts for an amount and a reason, saves a discount for the selected student, then
        /// reloads and re-selects that student.
        /// </summary>
        private async Task AddDiscountAsync()
        {
            if (SelectedStudent == null)
                return;

            var amountText = Microsoft.VisualBasic.Interaction.InputBox(
                $"Enter discount amount for {SelectedStudent.StudentName}",
                "Student Discount",
                "0");

            // The amount must be a positive decimal in the current culture. A cancelled InputBox
            // returns an empty string, which fails parsing and shows this warning.
            if (!decimal.TryParse(amountText, out var amount) || amount <= 0)
            {
                MessageBox.Show("Enter a valid discount amount.", "Discount", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var reason = Microsoft.VisualBasic.Interaction.InputBox(
                "Enter discount reason",
                "Discount Reason",
                "Approved discount");

            try
            {
                IsLoading = true;

                // Year, term and class come from the pickers, while section, number and
                // StudentTermId come from the selected row.
                var request = new StudentFeeDiscountRequestDTO
                {
                    StudentTermId = SelectedStudent.StudentTermId,
                    StudentNumber = SelectedStudent.StudentNumber,
                    AcademicYear = SelectedYear,
                    Term = SelectedTerm,
                    Class = SelectedClass,
                    Section = SelectedStudent.Section,
                    Amount = amount,
                    Reason = reason,
                    Username = Environment.UserName
                };

                var ok = await _feeService.SaveStudentFeeDiscountAsync(request);

                if (ok)
                {
                    StatusMessage = "Discount saved successfully.";
                    // Reloads the whole ledger so totals and balances reflect the saved discount,
                    // then re-selects the same student. The busy flag is cleared first, or the
                    // reload would stop at CanLoad.
                    IsLoading = false;
                    await RefreshStudentData(SelectedStudent.StudentTermId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Discount Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Asks for a source and a target term and posts the outstanding balances of the current
        /// year and class between them, then reloads the grid.
        /// </summary>
        private async Task PostPreviousBalancesAsync()
        {
            try
            {
                // The source term defaults to "TERM ONE" and the target to the current term; both
                // are free text passed to the service as entered.
                var fromTerm = Microsoft.VisualBasic.Interaction.InputBox(
                    "From term",
                    "Post Previous Balances",
                    "TERM ONE");

                var toTerm = Microsoft.VisualBasic.Interaction.InputBox(
                    "To term",
                    "Post Previous Balances",
                    SelectedTerm);

                // A cancelled or blank answer in either box stops here, before the busy flag is
                // set and before anything is sent.
                if (string.IsNullOrWhiteSpace(fromTerm) || string.IsNullOrWhiteSpace(toTerm))
                    return;

                IsLoading = true;
                StatusMessage = "Posting previous balances to new term...";

                var request = new PostPreviousTermBalancesRequestDTO
                {
                    AcademicYear = SelectedYear,
                    FromTerm = fromTerm,
                    ToTerm = toTerm,
                    Class = SelectedClass,
                    Section = string.IsNullOrWhiteSpace(SelectedSection) ? null : SelectedSection,
                    ApprovedBy = Environment.UserName
                };

                var ok = await _feeService.PostPreviousTermBalancesToNewTermAsync(request);

                if (ok)
                {
                    StatusMessage = "Previous balances posted successfully.";
                    // LoadDataAsync returns early while IsLoading is true, so the flag is cleared
                    // before the reload.
                    IsLoading = false;
                    await LoadDataAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    "Previous Balance Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Helper for the search filter. Blank values never match, and the comparison ignores case.
        /// </summary>
        private static bool Contains(string value, string search)
        {
            return !string.IsNullOrWhiteSpace(value) &&
                   value.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Refills the student's own Payments collection in place so views bound to it update. The
        /// query uses the current picker year and term, not values stored on the row. Failures only
        /// change StatusMessage.
        /// </summary>
        private async Task LoadStudentPaymentsAsync(StudentFeeLedgerDTO student)
        {
            try
            {
                var payments = await _feeService.GetStudentPaymentsAsync(SelectedYear, SelectedTerm, student.StudentNumber);
                student.Payments.Clear();
                foreach (var p in payments)
                    student.Payments.Add(p);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to load payments for {student.StudentNumber}: {ex.Message}";
            }
        }

        /// <summary>
        /// All totals are sums over the visible rows, and an empty grid gives zeros. Overdue counts
        /// only rows whose status is OVERDUE, ignoring case. For example, rows A (OVERDUE, 500
        /// outstanding) and B (PARTIAL, 300) give outstanding 800 and overdue 500.
        /// </summary>
        private void CalculateFeeSummaries()
        {
            TotalExpectedFees = Students.Sum(x => x.TotalExpected);
            TotalCollectedFees = Students.Sum(x => x.TotalPaid);
            TotalOutstandingFees = Students.Sum(x => x.OutstandingBalance);
            TotalDiscounts = Students.Sum(x => x.DiscountAmount);
            TotalCarriedForward = Students.Sum(x => x.CarriedForwardAmount);

            TotalOverdueFees = Students
                .Where(x => string.Equals(x.PaymentStatus, "OVERDUE", StringComparison.OrdinalIgnoreCase))
                .Sum(x => x.OutstandingBalance);
        }

        /// <summary>
        /// Runs on each change to the server-side pickers. It never loads; it clears the old rows
        /// so they cannot be read against the new filter values, then posts a hint.
        /// </summary>
        private void HandleFilterChanged()
        {
            ClearGrid();

            if (!IsYearTermClassSelected)
            {
                StatusMessage = "Select Year, Term and Class, then click Load.";
                return;
            }

            StatusMessage = "Filter changed. Click Load to fetch matching fee records.";
        }

        /// <summary>
        /// Clears the rows and the selection, then recomputes the totals so the summary panel drops
        /// to zero together with the grid.
        /// </summary>
        private void ClearGrid()
        {
            _allStudents.Clear();
            Students.Clear();
            SelectedStudent = null;
            CalculateFeeSummaries();
        }

        /// <summary>
        /// Drops blank class names. The current class is kept if it is still listed; otherwise the
        /// first class is chosen, or "" if none remain. A changed value clears the grid through the
        /// SelectedClass setter.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            FilteredClasses = new ObservableCollection<string>(
                PickerDataService.Classes.Where(x => !string.IsNullOrWhiteSpace(x))
            );

            if (string.IsNullOrWhiteSpace(SelectedClass) || !FilteredClasses.Contains(SelectedClass))
                SelectedClass = FilteredClasses.FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Projects the ledger row onto the DTO that the payment dialog expects.
        /// </summary>
        private ObvoTix.DTOs.Finance.StudentFeeDTO MapLedgerToStudentFee(StudentFeeLedgerDTO ledger)
        {
            // Nullable OtherName and PaymentCode become empty strings, and the ledger totals map
            // onto the expected, paid and outstanding fields.
            return new ObvoTix.DTOs.Finance.StudentFeeDTO
            {
                StudentTermId = ledger.StudentTermId,
                StudentNumber = ledger.StudentNumber,
                FirstName = ledger.FirstName,
                LastName = ledger.LastName,
                OtherName = ledger.OtherName ?? "",
                ClassName = ledger.ClassName,
                Section = ledger.Section,
                PaymentCode = ledger.PaymentCode ?? "",
                ExpectedFee = ledger.TotalExpected,
                PaidAmount = ledger.TotalPaid,
                OutstandingBalance = ledger.OutstandingBalance,
                PaymentStatus = ledger.PaymentStatus
            };
        }

        /// <summary>
        /// Opens the payment dialog modally and records the payment only when the dialog returns
        /// true.
        /// </summary>
        private async Task CollectFeeAsync()
        {
            if (SelectedStudent == null) return;

            var dialog = new Pages.Finance.PaymentDialog(MapLedgerToStudentFee(SelectedStudent));
            if (dialog.ShowDialog() == true)
                await RecordPaymentAsync(dialog.PaymentData);
        }

        /// <summary>
        /// Posts a payment collected by PaymentDialog, whichever path opened it, then reloads and
        /// re-selects the student.
        /// </summary>
        public async Task RecordPaymentAsync(ObvoTix.DTOs.Finance.PaymentDTO payment)
        {
            // Year and term are stamped from the pickers, overwriting any values the dialog set.
            // Exceptions thrown by the service are not caught here and pass to the caller.
            payment.AcademicYear = SelectedYear;
            payment.Term = SelectedTerm;
            var result = await _feeService.ProcessPaymentAsync(payment);
            if (result.Success)
            {
                StatusMessage = "Payment recorded successfully.";
                // IsLoading is not set in this method, so the reload in RefreshStudentData is not
                // blocked by CanLoad.
                await RefreshStudentData(payment.StudentTermId);
            }
            else
            {
                StatusMessage = "Payment failed: " + result.ErrorMessage;
                MessageBox.Show(result.ErrorMessage, "Payment Failed",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only shows an information message. The awaited completed task keeps the async signature
        /// that the command lambda expects.
        /// </summary>
        private async Task UpdateFeeAsync()
        {
            MessageBox.Show(
                "Update fee amounts from the Fee Structure page. This ledger screen is for viewing balances and collecting payments.",
                "Update Fee",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            await Task.CompletedTask;
        }

        // Opens the receipt viewer for the student's latest payment.
        private async Task GenerateReceiptAsync(StudentFeeLedgerDTO student = null)
        {
            // The button's row parameter wins; SelectedStudent is used only when no row was
            // passed.
            student ??= SelectedStudent;

            if (student == null)
            {
                MessageBox.Show("Please select a student first.", "Receipt",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Payments come from LoadStudentPaymentsAsync, so a row whose payments have not been
            // fetched yet reports none.
            if (student.Payments == null || !student.Payments.Any())
            {
                MessageBox.Show("No payments found for this student.", "Receipt",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The latest payment is chosen by PaymentDate. OrderByDescending is stable, so among
            // equal dates the one earliest in the list wins.
            var latestPayment = student.Payments.OrderByDescending(p => p.PaymentDate).First();

            var receiptData = new ObvoTix.DTOs.Finance.ReceiptDTO
            {
                ReceiptNumber = latestPayment.ReceiptNumber,
                IssueDate = latestPayment.PaymentDate,
                StudentNumber = student.StudentNumber,
                StudentFullName = !string.IsNullOrWhiteSpace(student.StudentName)
                                  ? student.StudentName
                                  : $"{student.LastName} {student.FirstName}".Trim(),
                ClassName = student.ClassName,
                PaymentCode = student.PaymentCode ?? "",
                AmountPaid = latestPayment.Amount,
                PreviousBalance = student.OutstandingBalance + latestPayment.Amount,
                NewBalance = student.OutstandingBalance,
                PaymentMethod = latestPayment.PaymentMethod ?? "N/A",
                ReferenceNumber = latestPayment.ReferenceNumber ?? "-",
                ReceivedBy = latestPayment.ReceivedBy ?? "Finance Officer",
                VerificationCode = ""
            };

            // Owned by the main window and centred on it, so the receipt opens over the
            // application.
            var receiptWindow = new Pages.Finance.ReceiptViewerDialog(receiptData)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            receiptWindow.ShowDialog();
            await Task.CompletedTask;
        }

        // Generates a PDF ledger for the student and opens it after saving.
        private async Task GenerateStudentLedgerAsync(StudentFeeLedgerDTO student)
        {
            if (student == null)
            {
                MessageBox.Show("No student selected.", "Ledger",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The busy flag stays set while the save dialog is open and is cleared in finally,
                // including when the user cancels the save.
                IsLoading = true;
                StatusMessage = $"Generating ledger for {student.StudentName}...";

                // Ensure payments are loaded
                if (student.Payments == null || !student.Payments.Any())
                    await LoadStudentPaymentsAsync(student);

                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Save Student Ledger PDF",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    FileName = $"Ledger_{SelectedYear}_{SelectedTerm}_{student.StudentNumber}_{DateTime.Now:yyyyMMdd_HHmmss}",
                    DefaultExt = ".pdf",
                    Filter = "PDF (*.pdf)|*.pdf"
                };

                if (dlg.ShowDialog() != true) return;

                var dto = BuildLedgerPrintDto(student);

                // The PDF is written synchronously on the UI thread before the file is opened.
                IndividualStudentLedgerPdfService.Generate(dlg.FileName, dto);

                // UseShellExecute hands the path to the shell, which opens it in the default PDF
                // viewer; Process.Start cannot launch a document without it.
                Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true });

                StatusMessage = $"Ledger generated for {student.StudentName}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Ledger failed: {ex.Message}";
                MessageBox.Show(ex.Message, "Ledger Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The single-student statement printed by the ledger PDF: the row's totals with its
        /// charges and loaded payments, for the selected year and term.
        /// </summary>
        public IndividualStudentLedgerPrintDTO BuildLedgerPrintDto(StudentFeeLedgerDTO student)
        {
            // Null strings become empty strings for printing, and every payment line gets the same
            // "Payment - term" description from the current picker term. student.Charges and
            // student.Payments must be non-null, because both are enumerated.
            return new IndividualStudentLedgerPrintDTO
            {
                AcademicYear = SelectedYear,
                Term = SelectedTerm,
                ClassName = student.ClassName ?? "",
                Section = student.Section ?? "",
                PaymentCode = student.PaymentCode ?? "",
                StudentNumber = student.StudentNumber ?? "",
                StudentName = student.StudentName ?? "",
                TotalExpected = student.TotalExpected,
                TotalPaid = student.TotalPaid,
                OutstandingBalance = student.OutstandingBalance,
                Status = student.PaymentStatus ?? "",
                GeneratedBy = Environment.UserName,
                Charges = student.Charges.Select(c => new StudentFeeChargePrintDTO
                {
                    FeeName = c.FeeName ?? "",
                    Description = c.Description ?? "",
                    Amount = c.Amount
                }).ToList(),
                Payments = student.Payments.Select(p => new StudentLedgerPaymentPrintDTO
                {
                    ReceiptNumber = p.ReceiptNumber ?? "",
                    PaymentDate = p.PaymentDate,
                    Description = $"Payment - {SelectedTerm}",
                    PaymentMethod = p.PaymentMethod ?? "",
                    Amount = p.Amount
                }).ToList()
            };
        }

        /// <summary>
        /// Reloads the whole ledger and re-selects the row with the same StudentTermId, which
        /// starts its payment fetch. If the row no longer passes the filters, the selection becomes
        /// null.
        /// </summary>
        public async Task RefreshStudentData(int studentTermId)
        {
            await LoadDataAsync();
            SelectedStudent = Students.FirstOrDefault(x => x.StudentTermId == studentTermId);
        }

        /// <summary>
        /// Public wrapper that runs the same full reload as the Load command.
        /// </summary>
        public async Task RefreshDataAsync()
            => await LoadDataAsync();

        /// <summary>
        /// Records one imported payment; the caller awaits each in turn and reloads once after
        /// all of them. Failures are shown here through StatusMessage and a message box, and the
        /// result says whether the payment was recorded.
        /// </summary>
        public async Task<bool> ProcessPayment(ObvoTix.DTOs.Finance.PaymentImportDTO payment)
        {
            try
            {
                // The busy flag is cleared in finally on every path, so the caller's single reload
                // after the last payment is not blocked by CanLoad.
                IsLoading = true;
                StatusMessage = "Processing imported payment...";

                // Uses the bulk payment call, and unlike RecordPaymentAsync it does not reload or
                // re-select anything.
                var result = await _feeService.ProcessBulkPaymentAsync(payment);

                if (!result.Success)
                {
                    StatusMessage = "Payment import failed: " + result.ErrorMessage;
                    MessageBox.Show(result.ErrorMessage, "Payment Import Failed",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                StatusMessage = "Imported payment processed successfully.";
                return true;
            }
            catch (Exception ex)
            {
                StatusMessage = "Error processing imported payment: " + ex.Message;
                MessageBox.Show(ex.Message, "Payment Import Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }


        /// <summary>
        /// Exports exactly the rows in the grid, so the PDF follows the current search and status
        /// filters.
        /// </summary>
        private void ExportPaymentsLedgerPdf()
        {
            if (!Students.Any())
            {
                MessageBox.Show("No payment ledger records to export.", "Export PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Payments Ledger PDF",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                FileName = $"PaymentsLedger_{SelectedYear}_{SelectedTerm}_{SelectedClass}_{SelectedSection}",
                DefaultExt = ".pdf",
                Filter = "PDF Document (*.pdf)|*.pdf",
                AddExtension = true,
                OverwritePrompt = true
            };

            if (dlg.ShowDialog() != true)
                return;

            // A list copy of Students is passed, so the PDF is built from the rows as they were
            // when the save was confirmed.
            PaymentsLedgerPdfService.Generate(
                dlg.FileName,
                Students.ToList(),
                SelectedYear,
                SelectedTerm,
                SelectedClass,
                SelectedSection);

            Process.Start(new ProcessStartInfo(dlg.FileName)
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Exports the visible rows grouped by student with their charge lines. Students without
        /// charges are left out.
        /// </summary>
        private void ExportChargesLedgerPdf()
        {
            if (!Students.Any())
            {
                MessageBox.Show("No charge ledger records to export.", "Export PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // RowNum is copied from the grid, so the numbering can have gaps: if row 2 of rows 1–3
            // has no charges, the PDF lists 1 and 3.
            var chargeStudents = Students
                .Where(s => s.Charges != null && s.Charges.Any())
                .Select(student => new StudentGroupedChargesPrintDTO
                {
                    RowNum = student.RowNum,
                    StudentNumber = student.StudentNumber ?? "",
                    StudentName = student.StudentName ?? "",
                    ClassName = student.ClassName ?? "",
                    Section = student.Section ?? "",
                    PaymentCode = student.PaymentCode ?? "",
                    TotalExpected = student.TotalExpected,
                    Charges = student.Charges.Select(c => new StudentFeeChargePrintDTO
                    {
                        FeeName = c.FeeName ?? "",
                        Description = c.Description ?? "",
                        Amount = c.Amount
                    }).ToList()
                })
                .ToList();

            // A second check covers a grid whose rows all lack charges, which the first check does
            // not catch.
            if (!chargeStudents.Any())
            {
                MessageBox.Show("No charges found for the selected ledger.", "Export PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Charges Ledger PDF",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                FileName = $"ChargesLedger_{SelectedYear}_{SelectedTerm}_{SelectedClass}_{SelectedSection}_{DateTime.Now:yyyyMMdd_HHmmss}",
                DefaultExt = ".pdf",
                Filter = "PDF Document (*.pdf)|*.pdf",
                AddExtension = true,
                OverwritePrompt = true
            };

            if (dlg.ShowDialog() != true)
                return;

            // The grouped generator gets the built print rows along with the picker values for its
            // header.
            ChargesLedgerPdfService.GenerateGrouped(
                dlg.FileName,
                chargeStudents,
                SelectedYear,
                SelectedTerm,
                SelectedClass,
                SelectedSection);

            // Opens the saved file in the default viewer, as the payments export does.
            Process.Start(new ProcessStartInfo(dlg.FileName)
            {
                UseShellExecute = true
            });
        }
    }
}
