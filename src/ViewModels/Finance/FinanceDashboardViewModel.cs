/*
 * Builds a WPF finance dashboard for one academic year and term by loading each class's fee
 * ledger, turning it into per-class summaries and summing those into term totals, shares, card
 * breakdowns and status bars. LoadAsync drives the main path: it checks the year and term, clears
 * old figures, filters the picker's classes by school level and class group, then fetches one
 * ledger per class. The term totals must be set before the percentages, BuildCardBreakdowns and
 * BuildStatusBars run, because all three read them. Separately, a DispatcherTimer started in the
 * constructor refreshes LatestPayments every ten seconds and flags receipts this instance has not
 * seen before. Navigation opens other finance pages as modal windows, looked up by type name.
 */
using ObvoTix.ViewModels.Assessment;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using ObvoTix.DTOs.Finance;
using System.Windows.Threading;

namespace ObvoTix.ViewModels.Finance
{
    public class FinanceDashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Both start empty and are given the picker service's defaults in the constructor before
        /// any load can run.
        /// </summary>
        private string _selectedYear = "";
        private string _selectedTerm = "";

        /// <summary>
        /// The filter in LoadAsync compares these with ==, so they must match the option strings
        /// exactly. The level default limits the first load to classes that GetSchoolLevel maps to
        /// SECONDARY.
        /// </summary>
        private string _selectedSchoolLevel = "SECONDARY";
        private string _selectedClassGroup = "ALL CLASSES";

        private bool _isLoading;
        private string _statusMessage = "Ready";
        private DateTime _lastUpdated = DateTime.Now;

        private decimal _termExpectedTotal;
        private decimal _termCollectedTotal;
        private decimal _termOutstandingTotal;
        private decimal _termExpensesTotal;

        private int _termTotalStudents;
        private int _termPaidStudents;
        private int _termPartialStudents;
        private int _termUnpaidStudents;
        private int _termOverdueStudents;

        /// <summary>
        /// This one service instance serves the ledger loads, the latest-payment polls and the
        /// receipt lookups.
        /// </summary>
        private readonly IFeeService _feeService = new FeeService();
        private readonly DispatcherTimer _latestPaymentsTimer;
        /// <summary>
        /// Receipt numbers seen across every poll for the lifetime of this view model, with none
        /// removed. A receipt is flagged new only on the first poll that returns it, and a number
        /// repeated within one batch is flagged only on its first row.
        /// </summary>
        private readonly HashSet<string> _knownReceipts = new();

        public PickerDataService PickerDataService { get; } = new();

        /// <summary>
        /// The year and term lists are the picker service's own collections, exposed directly for
        /// binding.
        /// </summary>
        public ObservableCollection<string> AcademicYears => PickerDataService.Years;
        public ObservableCollection<string> Terms => PickerDataService.Terms;

        /// <summary>
        /// Setting a filter only raises a change notification and does not reload anything. The
        /// figures change only when LoadAsync runs again, for example through LoadCommand.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
            }
        }

        public string SelectedSchoolLevel
        {
            get => _selectedSchoolLevel;
            set
            {
                _selectedSchoolLevel = value;
                OnPropertyChanged(nameof(SelectedSchoolLevel));
            }
        }

        public string SelectedClassGroup
        {
            get => _selectedClassGroup;
            set
            {
                _selectedClassGroup = value;
                OnPropertyChanged(nameof(SelectedClassGroup));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public DateTime LastUpdated
        {
            get => _lastUpdated;
            set
            {
                _lastUpdated = value;
                OnPropertyChanged(nameof(LastUpdated));
            }
        }

        /// <summary>
        /// CollectionRate is derived from this value, so its change is raised here as well.
        /// </summary>
        public decimal TermExpectedTotal
        {
            get => _termExpectedTotal;
            set
            {
                _termExpectedTotal = value;
                OnPropertyChanged(nameof(TermExpectedTotal));
                OnPropertyChanged(nameof(CollectionRate));
            }
        }

        /// <summary>
        /// Both the collection rate and the net balance depend on the collected total, so all three
        /// notifications are raised.
        /// </summary>
        public decimal TermCollectedTotal
        {
            get => _termCollectedTotal;
            set
            {
                _termCollectedTotal = value;
                OnPropertyChanged(nameof(TermCollectedTotal));
                OnPropertyChanged(nameof(CollectionRate));
                OnPropertyChanged(nameof(TermNetBalance));
            }
        }

        public decimal TermOutstandingTotal
        {
            get => _termOutstandingTotal;
            set
            {
                _termOutstandingTotal = value;
                OnPropertyChanged(nameof(TermOutstandingTotal));
            }
        }

        public decimal TermExpensesTotal
        {
            get => _termExpensesTotal;
            set
            {
                _termExpensesTotal = value;
                OnPropertyChanged(nameof(TermExpensesTotal));
                OnPropertyChanged(nameof(TermNetBalance));
            }
        }

        /// <summary>
        /// For example, 500,000 collected and 0 expenses gives 500,000. LoadAsync sets expenses to
        /// 0, so after a load this equals the collected total.
        /// </summary>
        public decimal TermNetBalance => TermCollectedTotal - TermExpensesTotal;

        public int TermTotalStudents
        {
            get => _termTotalStudents;
            set
            {
                _termTotalStudents = value;
                OnPropertyChanged(nameof(TermTotalStudents));
            }
        }

        public int TermPaidStudents
        {
            get => _termPaidStudents;
            set
            {
                _termPaidStudents = value;
                OnPropertyChanged(nameof(TermPaidStudents));
            }
        }

        public int TermPartialStudents
        {
            get => _termPartialStudents;
            set
            {
                _termPartialStudents = value;
                OnPropertyChanged(nameof(TermPartialStudents));
            }
        }

        public int TermUnpaidStudents
        {
            get => _termUnpaidStudents;
            set
            {
                _termUnpaidStudents = value;
                OnPropertyChanged(nameof(TermUnpaidStudents));
            }
        }

        public int TermOverdueStudents
        {
            get => _termOverdueStudents;
            set
            {
                _termOverdueStudents = value;
                OnPropertyChanged(nameof(TermOverdueStudents));
            }
        }

        /// <summary>
        /// Decimal division is cast to double and rounded to one place. For example, 900,000
        /// collected of 1,200,000 expected gives 0.75, shown as 75.0. An expected total of zero or
        /// less returns 0 instead of dividing.
        /// </summary>
        public double CollectionRate => TermExpectedTotal <= 0
            ? 0
            : Math.Round((double)(TermCollectedTotal / TermExpectedTotal) * 100, 1);

        /// <summary>
        /// A plain auto-property that raises no change notification.
        /// </summary>
        public LatestPaymentDto? SelectedPayment { get; set; }

        public ICommand LoadCommand { get; }
        public ICommand NavigateCommand { get; }

        /// <summary>
        /// Compared with GetSchoolLevel's result. That method can also return OTHER, which has no
        /// entry here, so such classes appear only under ALL.
        /// </summary>
        public ObservableCollection<string> SchoolLevelOptions { get; } = new()
        {
            "ALL",
            "PRIMARY",
            "SECONDARY"
        };

        /// <summary>
        /// ALL CLASSES lets every class through. Each other entry is compared with GetClassGroup's
        /// result.
        /// </summary>
        public ObservableCollection<string> ClassGroupOptions { get; } = new()
        {
            "ALL CLASSES",
            "NURSERY",
            "PRIMARY",
            "O LEVEL",
            "A LEVEL",
            "OTHER"
        };

        public ObservableCollection<FinanceNavItem> FinancePages { get; } = new();
        public ObservableCollection<ClassFinanceSummaryItem> ClassSummaries { get; } = new();
        public ObservableCollection<DashboardBarItem> StatusBars { get; } = new();

        public ObservableCollection<CardBreakdownItem> ExpectedBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> CollectedBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> OutstandingBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> NetBalanceBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> StudentsBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> PaidBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> PartialBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> UnpaidBreakdown { get; } = new();
        public ObservableCollection<CardBreakdownItem> OverdueBreakdown { get; } = new();

        public ObservableCollection<LatestPaymentDto> LatestPayments { get; } = new();

        public FinanceDashboardViewModel()
        {
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;

            // The can-execute check returns false while IsLoading is true, so the command refuses
            // to start a second load during one.
            LoadCommand = new RelayCommand(
                async _ => await LoadAsync(),
                _ => !IsLoading);

            // The command parameter is turned into a page name with ToString. A null parameter
            // gives null, which OpenFinancePage ignores.
            NavigateCommand = new RelayCommand(x => OpenFinancePage(x?.ToString()));

            LoadLatestPaymentsCommand = new RelayCommand(
    async _ => await LoadLatestPaymentsAsync());

            _latestPaymentsTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(10)
            };

            // The handler is an async lambda, so any exception from the poll is caught here and
            // shown in StatusMessage rather than escaping the event handler.
            _latestPaymentsTimer.Tick += async (_, _) =>
            {
                try { await LoadLatestPaymentsAsync(); }
                catch (Exception ex) { StatusMessage = "Latest payments: " + ex.Message; }
            };

            // The first tick fires only after the ten-second interval. Until then LatestPayments
            // stays empty unless LoadLatestPaymentsCommand runs.
            _latestPaymentsTimer.Start();

            BuildNavigation();
        }
        /// <summary>
        /// Calls the service with 10 and then replaces the whole LatestPayments list rather than
        /// merging it, so the shown order follows the service's result.
        /// </summary>
        private async Task LoadLatestPaymentsAsync()
        {
            var payments =
                await _feeService.GetLatestPaymentsAsync(10);

            // detect new rows
            foreach (var p in payments)
            {
                if (!_knownReceipts.Contains(p.ReceiptNumber))
                {
                    p.IsNew = true;
                    _knownReceipts.Add(p.ReceiptNumber);
                }
            }

            // refresh UI collection
            LatestPayments.Clear();

            foreach (var p in payments)
                LatestPayments.Add(p);
        }

        /// <summary>
        /// Each PageName must equal a class name under ObvoTix.Pages.Finance for OpenFinancePage to
        /// find it. The dashboard entry is skipped there because it is this window.
        /// </summary>
        private void BuildNavigation()
        {
            FinancePages.Clear();
            FinancePages.Add(new FinanceNavItem("Dashboard", "FinanceDashboardWindow", "📊"));
            FinancePages.Add(new FinanceNavItem("Fees Management", "FeesManagementPage", "💰"));
            FinancePages.Add(new FinanceNavItem("Fee Structure", "FeesStructurePage", "🧾"));
            FinancePages.Add(new FinanceNavItem("Fee Types", "FeeTypePage", "🏷"));
            FinancePages.Add(new FinanceNavItem("Expenses", "ExpensePage", "📉"));
            FinancePages.Add(new FinanceNavItem("Payments Import", "PaymentImportPage", "⬆"));
            FinancePages.Add(new FinanceNavItem("Student Statement", "StudentStatementPage", "📄"));
            FinancePages.Add(new FinanceNavItem("Finance Reports", "FinanceReportsPage", "📈"));
            FinancePages.Add(new FinanceNavItem("Finance Admin", "FinanceAdminPage", "⚙"));
        }


        /// <summary>
        /// If the year or term is blank, the method returns before clearing anything, so the
        /// previous figures stay on screen. The finally block still resets IsLoading on that path.
        /// </summary>
        public async Task LoadAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SelectedYear) ||
                    string.IsNullOrWhiteSpace(SelectedTerm))
                {
                    StatusMessage = "Select academic year and term.";
                    return;
                }

                IsLoading = true;
                StatusMessage = "Loading finance dashboard...";

                // Clearing before the first await keeps rows from the previous selection from
                // mixing with the new ones.
                ClearDashboard();

                // Blank names are dropped, and case-insensitive Distinct keeps only the first
                // spelling, so S1 and s1 are loaded once. With SECONDARY selected, P.5 maps to
                // PRIMARY and is filtered out while S3 is kept.
                var classNames = PickerDataService.Classes
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(x => SelectedSchoolLevel == "ALL" ||
                                GetSchoolLevel(x) == SelectedSchoolLevel)
                    .Where(x => SelectedClassGroup == "ALL CLASSES" ||
                                GetClassGroup(x) == SelectedClassGroup)
                    .ToList();

                // Each ledger call is awaited in turn, so N classes mean N calls made one after
                // another. If any call throws, the remaining classes are skipped, the summaries
                // added so far stay, and the totals stay at the zeros ClearDashboard set.
                foreach (var className in classNames)
                {
                    var rows = (await _feeService.GetStudentFeeLedgerAsync(
                        SelectedYear,
                        SelectedTerm,
                        className,
                        null,
                        null,
                        null,
                        "ACTIVE")).ToList();

                    // Status names match without regard to case. A row with any other status
                    // counts in TotalStudents but in none of the four status counts, so those four
                    // can add up to less than the total.
                    ClassSummaries.Add(new ClassFinanceSummaryItem
                    {
                        ClassName = className,
                        SchoolLevel = GetSchoolLevel(className),
                        ClassGroup = GetClassGroup(className),
                        TotalStudents = rows.Count,
                        ExpectedFees = rows.Sum(x => x.TotalExpected),
                        CollectedFees = rows.Sum(x => x.TotalPaid),
                        OutstandingFees = rows.Sum(x => x.OutstandingBalance),

                        PaidStudents = rows.Count(x => IsStatus(x.PaymentStatus, "PAID")),
                        PartialStudents = rows.Count(x => IsStatus(x.PaymentStatus, "PARTIAL")),
                        UnpaidStudents = rows.Count(x => IsStatus(x.PaymentStatus, "UNPAID")),
                        OverdueStudents = rows.Count(x => IsStatus(x.PaymentStatus, "OVERDUE"))
                    });
                }

                // The term figures are sums of the class summaries, so they cover only the classes
                // that passed the filters. Each setter also raises the notifications for its
                // derived values.
                TermExpectedTotal = ClassSummaries.Sum(x => x.ExpectedFees);
                TermCollectedTotal = ClassSummaries.Sum(x => x.CollectedFees);
                TermOutstandingTotal = ClassSummaries.Sum(x => x.OutstandingFees);
                TermTotalStudents = ClassSummaries.Sum(x => x.TotalStudents);
                TermPaidStudents = ClassSummaries.Sum(x => x.PaidStudents);
                TermPartialStudents = ClassSummaries.Sum(x => x.PartialStudents);
                TermUnpaidStudents = ClassSummaries.Sum(x => x.UnpaidStudents);
                TermOverdueStudents = ClassSummaries.Sum(x => x.OverdueStudents);
                TermExpensesTotal = 0;

                // These four percentages are computed properties with no setters, so they are
                // announced by hand once the counts are set.
                OnPropertyChanged(nameof(PaidPercent));
                OnPropertyChanged(nameof(PartialPercent));
                OnPropertyChanged(nameof(UnpaidPercent));
                OnPropertyChanged(nameof(OverduePercent));

                // Each class's share of each term total. For example, 300,000 expected out of a
                // 1,200,000 term total gives 25.0. Each share is rounded on its own, so the shares
                // need not add up to exactly 100.
                foreach (var summary in ClassSummaries)
                {
                    summary.ExpectedPercent = TermExpectedTotal <= 0 ? 0 :
                        Math.Round((double)(summary.ExpectedFees / TermExpectedTotal) * 100, 1);

                    summary.CollectedPercent = TermCollectedTotal <= 0 ? 0 :
                        Math.Round((double)(summary.CollectedFees / TermCollectedTotal) * 100, 1);

                    summary.OutstandingPercent = TermOutstandingTotal <= 0 ? 0 :
                        Math.Round((double)(summary.OutstandingFees / TermOutstandingTotal) * 100, 1);
                }
                // The rows raise no change of their own, so the grid is redrawn to show the shares.
                System.Windows.Data.CollectionViewSource.GetDefaultView(ClassSummaries).Refresh();

                // Both builders read the shares and totals computed above, so they must run after
                // them.
                BuildCardBreakdowns();
                BuildStatusBars();

                LastUpdated = DateTime.Now;
                // Raised once more now that every total is in place.
                OnPropertyChanged(nameof(CollectionRate));
                OnPropertyChanged(nameof(TermNetBalance));
                StatusMessage = $"Loaded {ClassSummaries.Count} class summaries for {SelectedYear} - {SelectedTerm}.";
            }
            catch (Exception ex)
            {
                // Errors are shown both in the status line and in a modal error box. IsLoading is
                // then reset by the finally block.
                StatusMessage = "Dashboard error: " + ex.Message;
                MessageBox.Show(StatusMessage, "Finance Dashboard", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Resets every class-based collection and total to empty and zero. LatestPayments and
        /// FinancePages are left untouched.
        /// </summary>
        private void ClearDashboard()
        {
            ClassSummaries.Clear();
            StatusBars.Clear();

            ExpectedBreakdown.Clear();
            CollectedBreakdown.Clear();
            OutstandingBreakdown.Clear();
            NetBalanceBreakdown.Clear();
            StudentsBreakdown.Clear();
            PaidBreakdown.Clear();
            PartialBreakdown.Clear();
            UnpaidBreakdown.Clear();
            OverdueBreakdown.Clear();

            TermExpectedTotal = 0;
            TermCollectedTotal = 0;
            TermOutstandingTotal = 0;
            TermExpensesTotal = 0;
            TermTotalStudents = 0;
            TermPaidStudents = 0;
            TermPartialStudents = 0;
            TermUnpaidStudents = 0;
            TermOverdueStudents = 0;
        }

        /// <summary>
        /// Produces one item per class for each card, in ClassSummaries order. The money cards
        /// reuse the shares LoadAsync stored on each summary. The count cards compute their share
        /// here, so 40 of 200 students gives 20.0. The method clears the cards itself, so it does
        /// not depend on ClearDashboard having run.
        /// </summary>
        private void BuildCardBreakdowns()
        {
            ExpectedBreakdown.Clear();
            CollectedBreakdown.Clear();
            OutstandingBreakdown.Clear();
            NetBalanceBreakdown.Clear();
            StudentsBreakdown.Clear();
            PaidBreakdown.Clear();
            PartialBreakdown.Clear();
            UnpaidBreakdown.Clear();
            OverdueBreakdown.Clear();

            foreach (var item in ClassSummaries)
            {
                ExpectedBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Amount = item.ExpectedFees,
                    Percent = item.ExpectedPercent
                });

                CollectedBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Amount = item.CollectedFees,
                    Percent = item.CollectedPercent
                });

                OutstandingBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Amount = item.OutstandingFees,
                    Percent = item.OutstandingPercent
                });

                NetBalanceBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Amount = item.CollectedFees,
                    Percent = item.CollectedPercent
                });

                StudentsBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Count = item.TotalStudents,
                    Percent = TermTotalStudents <= 0 ? 0 : Math.Round((double)item.TotalStudents / TermTotalStudents * 100, 1)
                });

                PaidBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Count = item.PaidStudents,
                    Percent = TermPaidStudents <= 0 ? 0 : Math.Round((double)item.PaidStudents / TermPaidStudents * 100, 1)
                });

                PartialBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Count = item.PartialStudents,
                    Percent = TermPartialStudents <= 0 ? 0 : Math.Round((double)item.PartialStudents / TermPartialStudents * 100, 1)
                });

                UnpaidBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Count = item.UnpaidStudents,
                    Percent = TermUnpaidStudents <= 0 ? 0 : Math.Round((double)item.UnpaidStudents / TermUnpaidStudents * 100, 1)
                });

                OverdueBreakdown.Add(new CardBreakdownItem
                {
                    ClassName = item.ClassName,
                    Count = item.OverdueStudents,
                    Percent = TermOverdueStudents <= 0 ? 0 : Math.Round((double)item.OverdueStudents / TermOverdueStudents * 100, 1)
                });
            }
        }



        private void BuildStatusChart()
        {
            StatusBars.Clear();

            int maxCount = Math.Max(
                1,
                Math.Max(
                    TermPaidStudents,
                    Math.Max(
                        TermPartialStudents,
                        Math.Max(TermUnpaidStudents, TermOverdueStudents))));

            StatusBars.Add(new DashboardBarItem("Paid", TermPaidStudents, maxCount, "#16A34A"));
            StatusBars.Add(new DashboardBarItem("Partial", TermPartialStudents, maxCount, "#F97316"));
            StatusBars.Add(new DashboardBarItem("Unpaid", TermUnpaidStudents, maxCount, "#64748B"));
            StatusBars.Add(new DashboardBarItem("Overdue", TermOverdueStudents, maxCount, "#DC2626"));
        }

        /// <summary>
        /// Blank names and the dashboard's own name are ignored, so choosing the current page does
        /// nothing.
        /// </summary>
        private void OpenFinancePage(string? pageName)
        {
            if (string.IsNullOrWhiteSpace(pageName) ||
                pageName == "FinanceDashboardWindow")
                return;

            // The page is found by its name under ObvoTix.Pages.Finance. Type.GetType with a name
            // that is not assembly-qualified searches only the calling assembly and the core
            // library, so pages elsewhere come back null.
            var type = Type.GetType("ObvoTix.Pages.Finance." + pageName);

            if (type == null)
            {
                MessageBox.Show(
                    pageName + " was not found.",
                    "Navigation",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // CreateInstance requires a public parameterless constructor. A found type that is not
            // a Window is silently ignored.
            var window = Activator.CreateInstance(type) as Window;

            if (window != null)
            {
                // The owner is the open window whose DataContext is this view model, or null if
                // none matches. ShowDialog blocks until the page closes.
                window.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Ordinal, case-insensitive comparison, so paid matches PAID. A null status matches none
        /// of the expected strings.
        /// </summary>
        private static bool IsStatus(string? value, string expected)
        {
            return string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The checks run in order on the trimmed, upper-cased name. Primary Four, P.7 and P 3 give
        /// PRIMARY. Senior Two and exactly S1 to S6 give SECONDARY. S.1 or Baby Class give OTHER.
        /// </summary>
        private static string GetSchoolLevel(string className)
        {
            var n = className.Trim().ToUpper();

            if (n.Contains("PRIMARY") || n.StartsWith("P.") || n.StartsWith("P "))
                return "PRIMARY";

            if (n.Contains("SENIOR") ||
                n == "S1" || n == "S2" || n == "S3" ||
                n == "S4" || n == "S5" || n == "S6")
                return "SECONDARY";

            return "OTHER";
        }

        /// <summary>
        /// Order matters: the nursery words are tested first, so any name containing TOP, MIDDLE or
        /// BABY is NURSERY before the other tests run. Senior Three or S3 gives O LEVEL, Senior Six
        /// or S6 gives A LEVEL, and names matching none of the tests give OTHER.
        /// </summary>
        private static string GetClassGroup(string className)
        {
            var n = className.Trim().ToUpper();

            if (n.Contains("BABY") || n.Contains("MIDDLE") || n.Contains("TOP"))
                return "NURSERY";

            if (n.Contains("PRIMARY") || n.StartsWith("P."))
                return "PRIMARY";

            if (n.Contains("SENIOR ONE") || n.Contains("SENIOR TWO") ||
                n.Contains("SENIOR THREE") || n.Contains("SENIOR FOUR") ||
                n == "S1" || n == "S2" || n == "S3" || n == "S4")
                return "O LEVEL";

            if (n.Contains("SENIOR FIVE") || n.Contains("SENIOR SIX") ||
                n == "S5" || n == "S6")
                return "A LEVEL";

            return "OTHER";
        }
        public ICommand LoadLatestPaymentsCommand { get; }
        /// <summary>
        /// Passes the receipt number to the fee service and returns its result unchanged.
        /// </summary>
        public async Task<ReceiptDTO?> GetReceiptByNumberAsync(
    string receiptNumber)
        {
            return await _feeService.GetReceiptByNumberAsync(receiptNumber);
        }
        /// <summary>
        /// These are shares of all students and are not rounded, unlike CollectionRate. For
        /// example, 37 paid of 120 gives about 30.83. With no students, each share is 0.
        /// </summary>
        public double PaidPercent => GetPercent(TermPaidStudents);
        public double PartialPercent => GetPercent(TermPartialStudents);
        public double UnpaidPercent => GetPercent(TermUnpaidStudents);
        public double OverduePercent => GetPercent(TermOverdueStudents);

        private double GetPercent(int value)
        {
            if (TermTotalStudents <= 0)
                return 0;

            return (value * 100.0) / TermTotalStudents;
        }

        /// <summary>
        /// Every bar is scaled against the total student count, so a bar's length shows that
        /// status's share of all students. For example, 50 paid of 200 gives 0.25 × 260 = 65.
        /// Because max is at least 1, a status with zero students still gets the minimum width.
        /// </summary>
        private void BuildStatusBars()
        {
            StatusBars.Clear();

            var max = Math.Max(1, TermTotalStudents);

            StatusBars.Add(new DashboardBarItem("✔ Paid", TermPaidStudents, max, "#059669"));
            StatusBars.Add(new DashboardBarItem("⚠ Partial", TermPartialStudents, max, "#EA580C"));
            StatusBars.Add(new DashboardBarItem("⏳ Unpaid", TermUnpaidStudents, max, "#475569"));
            StatusBars.Add(new DashboardBarItem("● Overdue", TermOverdueStudents, max, "#DC2626"));
        }
    }

    /// <summary>
    /// PageName serves both as the navigation command parameter and as the class name
    /// OpenFinancePage looks up.
    /// </summary>
    public class FinanceNavItem
    {
        public string Title { get; set; } = "";
        public string PageName { get; set; } = "";
        public string Icon { get; set; } = "";

        public FinanceNavItem(string title, string pageName, string icon)
        {
            Title = title;
            PageName = pageName;
            Icon = icon;
        }
    }

    /// <summary>
    /// One bar of the status chart, with its width computed once when it is created.
    /// </summary>
    public class DashboardBarItem
    {
        public string Label { get; set; } = "";
        public decimal Value { get; set; }
        public double BarWidth { get; set; }
        public Brush BarBrush { get; set; } = Brushes.Gray;

        public DashboardBarItem(string label, decimal value, decimal maxValue, string color)
        {
            Label = label;
            Value = value;
            // Bars are at most 260 wide when value equals maxValue and at least 14 otherwise, so
            // zero counts stay visible. For example, 10 of 40 gives 65. A maxValue of zero or less
            // gives a width of 0.
            BarWidth = maxValue <= 0 ? 0 : Math.Max(14, (double)(value / maxValue) * 260);
            // The colour string is parsed by BrushConverter, so a string it cannot parse throws
            // here.
            BarBrush = (Brush)new BrushConverter().ConvertFromString(color)!;
        }
    }
    /// <summary>
    /// Money cards fill Amount and count cards fill Count. The field a card does not use stays 0.
    /// </summary>
    public class CardBreakdownItem
    {
        public string ClassName { get; set; } = "";
        public decimal Amount { get; set; }
        public int Count { get; set; }
        public double Percent { get; set; }
    }


    /// <summary>
    /// Holds plain properties that raise no change notifications. LoadAsync fills the shares after
    /// adding the item, which is why it refreshes the collection view.
    /// </summary>
    public class ClassFinanceSummaryItem
    {
        public string ClassName { get; set; } = "";
        public string SchoolLevel { get; set; } = "";
        public string ClassGroup { get; set; } = "";

        public int TotalStudents { get; set; }

        public decimal ExpectedFees { get; set; }
        public decimal CollectedFees { get; set; }
        public decimal OutstandingFees { get; set; }

        public double ExpectedPercent { get; set; }
        public double CollectedPercent { get; set; }
        public double OutstandingPercent { get; set; }

        public int PaidStudents { get; set; }
        public int PartialStudents { get; set; }
        public int UnpaidStudents { get; set; }
        public int OverdueStudents { get; set; }

        /// <summary>
        /// For example, 100,000 collected of 400,000 expected gives 25.0. Expected fees of zero or
        /// less give 0.
        /// </summary>
        public double CollectionRate =>
            ExpectedFees <= 0
                ? 0
                : Math.Round((double)(CollectedFees / ExpectedFees) * 100, 1);
    }
}
