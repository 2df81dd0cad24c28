/*
 * Drives a WPF screen that loads one class's unpaid balances from the term before a chosen new
 * term. The user picks students and one balance action, and the screen sends that action, or a
 * bulk post, through FinanceApiClient. Choosing a year or a new term works out the source term and
 * year, and TERM ONE reaches back to TERM THREE of the year before. Each loaded row is hooked so
 * that ticking IsSelected re-raises the selection totals, preview figures and warning text, all of
 * which are computed on demand from StudentBalances. The three async commands set IsLoading while
 * they run, and a successful save or post reloads the list from the server.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services;
using ObvoTix.Services.Finance;

namespace ObvoTix.ViewModels.Finance
{
    public class PreviousTermBalanceActionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and shared by the load, apply and post calls.
        /// </summary>
        private readonly FinanceApiClient _api;

        public PickerDataService PickerDataService { get; } = new PickerDataService();

        private string _SelectedYear = "";
        private string _selectedPreviousTerm = "";
        private string _selectedNewTerm = "";
        private string _selectedClass = "";
        /// <summary>
        /// Starts as "ACTIVE" to match the StatusOptions entry of the same text.
        /// </summary>
        private string _selectedStatus = "ACTIVE";

        private string _searchText = "";
        private string _actionReason = "";
        private bool _isLoading;
        private bool _isAllSelected;

        /// <summary>
        /// These five flags work as one choice of action, but setting one never clears another, so
        /// GetSelectedActionCode settles overlaps by testing them in a fixed order. After
        /// construction both IsCarryForwardAll and IsCarrySelectedOnly are true, and in that case
        /// CARRY_FORWARD wins.
        /// </summary>
        private bool _isCarryForwardAll = true;
        private bool _isDoNotCarryForward;
        private bool _isCarrySelectedOnly;
        private bool _isWriteOff;
        private bool _isLeftSchoolWithBalance;

        public ObservableCollection<string> AcademicYears { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Terms { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Classes { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The leading empty entry is passed to the API as an empty status, like any other choice.
        /// </summary>
        public ObservableCollection<string> StatusOptions { get; } = new ObservableCollection<string>
        {
            "",
            "ACTIVE",
            "INACTIVE",
            "LEFT"
        };

        public ObservableCollection<PreviousTermBalanceClientDto> StudentBalances { get; } =
            new ObservableCollection<PreviousTermBalanceClientDto>();

        public System.Windows.Input.ICommand LoadCommand { get; }
        public System.Windows.Input.ICommand ApplyActionCommand { get; }
        public System.Windows.Input.ICommand ClearSelectionCommand { get; }
        public System.Windows.Input.ICommand PostSelectedBalancesCommand { get; }

        private string _selectedPreviousYear = "";
        private string _message = "";

        /// <summary>
        /// After each load this holds exactly one row, rebuilt by RefreshAllTotals.
        /// </summary>
        public ObservableCollection<PreviousTermBalanceTotalRowDto> TotalRows { get; }
            = new ObservableCollection<PreviousTermBalanceTotalRowDto>();

        /// <summary>
        /// SelectedYear is assigned before SelectedNewTerm, so when the term setter derives the
        /// previous year it reads the new year and not an empty one.
        /// </summary>
        public PreviousTermBalanceActionViewModel()
        {
            _api = FinanceApiClient.CreateDefault();
            SelectedYear = PickerDataService.DefaultYear;
            SelectedNewTerm = PickerDataService.DefaultTerm;

            // Called explicitly because the setters above return early when a value is unchanged,
            // and then no derivation would run.
            UpdatePreviousTermAndYear();

            SelectedClass = PickerDataService.Classes
                .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";

            // Each async command's can-execute test reads IsLoading, so a load, apply or post is
            // refused while another one is running.
            LoadCommand = new RelayCommand(async _ => await LoadBalancesAsync(), _ => !IsLoading);
            ApplyActionCommand = new RelayCommand(async _ => await ApplyActionAsync(), _ => !IsLoading);
            ClearSelectionCommand = new RelayCommand(_ => ClearSelection());
            PostSelectedBalancesCommand = new RelayCommand(async _ => await PostSelectedBalancesAsync(),_ => !IsLoading);

             IsCarrySelectedOnly = true;
        }

        /// <summary>
        /// Maps the new term to the term before it. For example, new term TERM ONE in year "2025"
        /// gives previous term TERM THREE in "2024", while TERM TWO in "2025" gives TERM ONE in
        /// "2025". An unrecognised term gives an empty previous term, which makes LoadBalancesAsync
        /// refuse to run.
        /// </summary>
        private void UpdatePreviousTermAndYear()
        {
            if (string.IsNullOrWhiteSpace(SelectedNewTerm))
                return;

            SelectedPreviousTerm = SelectedNewTerm switch
            {
                "TERM ONE" => "TERM THREE",
                "TERM TWO" => "TERM ONE",
                "TERM THREE" => "TERM TWO",
                _ => ""
            };

            SelectedPreviousYear = SelectedNewTerm == "TERM ONE"
                ? GetPreviousYear(SelectedYear)
                : SelectedYear;

            OnPropertyChanged(nameof(ShowPreviousYearIndicator));
            OnPropertyChanged(nameof(WarningMessage));
        }

        /// <summary>
        /// A year that does not parse as an integer comes back unchanged, so
        /// ShowPreviousYearIndicator stays false for it.
        /// </summary>
        private static string GetPreviousYear(string year)
        {
            if (int.TryParse(year, out var y))
                return (y - 1).ToString();

            return year;
        }

        /// <summary>
        /// True only when the source year differs from the target year, which in practice happens
        /// only when the new term is TERM ONE.
        /// </summary>
        public bool ShowPreviousYearIndicator =>
            !string.Equals(SelectedPreviousYear, SelectedYear, StringComparison.OrdinalIgnoreCase);

        public string SelectedYear
        {
            get => _SelectedYear;
            set
            {
                // The guard stops a repeated assignment from deriving the previous term and year
                // again.
                if (_SelectedYear == value) return;
                _SelectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                UpdatePreviousTermAndYear();
                OnPropertyChanged(nameof(ShowPreviousYearIndicator));
            }
        }

        public string SelectedPreviousTerm
        {
            get => _selectedPreviousTerm;
            set
            {
                if (_selectedPreviousTerm == value) return;
                _selectedPreviousTerm = value;
                OnPropertyChanged(nameof(SelectedPreviousTerm));
            }
        }

        public string SelectedNewTerm
        {
            get => _selectedNewTerm;
            set
            {
                if (_selectedNewTerm == value) return;
                _selectedNewTerm = value;
                OnPropertyChanged(nameof(SelectedNewTerm));
                UpdatePreviousTermAndYear();
                OnPropertyChanged(nameof(ShowPreviousYearIndicator));
            }
        }


        /// <summary>
        /// Unlike the year and term setters, this one has no equality guard and raises a change on
        /// every assignment.
        /// </summary>
        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
            }
        }

        public string SelectedPreviousYear
        {
            get => _selectedPreviousYear;
            set
            {
                if (_selectedPreviousYear == value) return;
                _selectedPreviousYear = value;
                OnPropertyChanged(nameof(SelectedPreviousYear));
            }
        }

        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                _selectedStatus = value;
                OnPropertyChanged(nameof(SelectedStatus));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public string ActionReason
        {
            get => _actionReason;
            set
            {
                _actionReason = value;
                OnPropertyChanged(nameof(ActionReason));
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

        public bool IsCarryForwardAll
        {
            get => _isCarryForwardAll;
            set
            {
                _isCarryForwardAll = value;
                OnPropertyChanged(nameof(IsCarryForwardAll));
                OnPropertyChanged(nameof(PreviewTotal));
                OnPropertyChanged(nameof(PreviewStudents));
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool IsDoNotCarryForward
        {
            get => _isDoNotCarryForward;
            set
            {
                _isDoNotCarryForward = value;
                OnPropertyChanged(nameof(IsDoNotCarryForward));
                OnPropertyChanged(nameof(PreviewTotal));
                OnPropertyChanged(nameof(PreviewStudents));
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool IsCarrySelectedOnly
        {
            get => _isCarrySelectedOnly;
            set
            {
                _isCarrySelectedOnly = value;
                OnPropertyChanged(nameof(IsCarrySelectedOnly));
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool IsWriteOff
        {
            get => _isWriteOff;
            set
            {
                _isWriteOff = value;
                OnPropertyChanged(nameof(IsWriteOff));
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool IsLeftSchoolWithBalance
        {
            get => _isLeftSchoolWithBalance;
            set
            {
                _isLeftSchoolWithBalance = value;
                OnPropertyChanged(nameof(IsLeftSchoolWithBalance));
            }
        }

        /// <summary>
        /// Pushes the value onto every loaded row. The final refresh is still needed when the list
        /// is empty, because then no row handler fires.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (_isAllSelected == value) return;
                _isAllSelected = value;
                OnPropertyChanged(nameof(IsAllSelected));

                foreach (var item in StudentBalances)
                    item.IsSelected = value;

                RefreshSelectionTotals();
            }
        }

        /// <summary>
        /// Messages are checked in priority order: crossing into a new year, then carry-all, then
        /// selected-only, then write-off. For example, with 12 rows, none ticked and only
        /// IsCarrySelectedOnly set, the result is an empty string.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                if (StudentsWithBalance == 0)
                    return "";

                var sourceYear = SelectedPreviousYear;
                var targetYear = SelectedYear;

                if (SelectedNewTerm == "TERM ONE" && sourceYear != targetYear)
                    return $"⚠ Carrying balances from {SelectedPreviousTerm} ({sourceYear}) into {SelectedNewTerm} ({targetYear}).";

                if (IsCarryForwardAll)
                    return $"⚠ You are carrying ALL balances ({StudentsWithBalance} students).";

                if (IsCarrySelectedOnly && SelectedStudentsCount > 0)
                    return $"✔ {SelectedStudentsCount} selected student(s) will carry balances.";

                if (IsWriteOff)
                    return $"⚠ You are writing off balances for {SelectedStudentsCount} student(s).";

                return "";
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// All totals sum SectionAdjustedBalance, which LoadBalancesAsync seeds from
        /// PreviousBalance.
        /// </summary>
        public int StudentsWithBalance => StudentBalances.Count;
        public decimal TotalPreviousBalance => StudentBalances.Sum(x => x.SectionAdjustedBalance);
        public decimal SelectedBalanceTotal => StudentBalances.Where(x => x.IsSelected).Sum(x => x.SectionAdjustedBalance);
        public int SelectedStudentsCount => StudentBalances.Count(x => x.IsSelected);

        /// <summary>
        /// Modes that act on every row preview the full total, and the other modes preview only
        /// ticked rows. For example, with rows of 100, 200 and 300 and only the second ticked,
        /// carry-all shows 600 and selected-only shows 200.
        /// </summary>
        public decimal PreviewTotal =>
            IsCarryForwardAll || IsDoNotCarryForward
                ? TotalPreviousBalance
                : SelectedBalanceTotal;

        public int PreviewStudents =>
            IsCarryForwardAll || IsDoNotCarryForward
                ? StudentsWithBalance
                : SelectedStudentsCount;

        /// <summary>
        /// Refills the three picker lists, skipping blank entries, then resets the selections. It
        /// runs synchronously and returns a completed task. The year is set first so that any term
        /// change below works out the previous year against it.
        /// </summary>
        public Task LoadDefaultsAsync()
        {
            AcademicYears.Clear();
            Terms.Clear();
            Classes.Clear();

            foreach (var item in PickerDataService.Years.Where(x => !string.IsNullOrWhiteSpace(x)))
                AcademicYears.Add(item);

            foreach (var item in PickerDataService.Terms.Where(x => !string.IsNullOrWhiteSpace(x)))
                Terms.Add(item);

            foreach (var item in PickerDataService.Classes.Where(x => !string.IsNullOrWhiteSpace(x)))
                Classes.Add(item);

            SelectedYear = PickerDataService.DefaultYear ?? AcademicYears.FirstOrDefault() ?? "";

            // Each test reads SelectedPreviousTerm as it stands after any earlier branch has
            // already changed SelectedNewTerm.
            if(SelectedPreviousTerm == "TERM ONE")
            SelectedNewTerm = PickerDataService.DefaultTerm ?? "TERM TWO";

             if(SelectedPreviousTerm == "TERM TWO")
            SelectedNewTerm = PickerDataService.DefaultTerm ?? "TERM THREE";

             if(SelectedPreviousTerm == "TERM THREE")
            SelectedNewTerm = PickerDataService.DefaultTerm ?? "TERM ONE";


            SelectedClass = PickerDataService.DefaultClass ?? Classes.FirstOrDefault() ?? "";
            SelectedStatus = "ACTIVE";

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetches by SelectedPreviousYear, not SelectedYear, because the balances belong to the
        /// source term. The early return inside the try still passes through the finally, which
        /// only resets IsLoading.
        /// </summary>
        private async Task LoadBalancesAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SelectedYear) ||
                    string.IsNullOrWhiteSpace(SelectedPreviousTerm) ||
                    string.IsNullOrWhiteSpace(SelectedNewTerm) ||
                    string.IsNullOrWhiteSpace(SelectedClass))
                {
                    MessageBox.Show("Please select academic year, previous term, new term and class.");
                    return;
                }

                IsLoading = true;
                // The list is cleared before the await, so stale rows disappear even if the fetch
                // throws.
                StudentBalances.Clear();

                var rows = await _api.GetPreviousTermBalancesAsync(
                    SelectedPreviousYear,
                    SelectedPreviousTerm,
                    SelectedNewTerm,
                    SelectedClass,
                    SelectedStatus,
                    SearchText);

                foreach (var row in rows)
                {
                    // Seeded here so that the totals and the row share one figure until something
                    // changes it.
                    row.SectionAdjustedBalance = row.PreviousBalance;

                    // N0 gives whole numbers with culture group separators, so an expected amount
                    // of 15000 shows as 15,000 under an English culture.
                    row.ApplicableFeesDescription =
                        $"Expected: {row.ExpectedAmount:N0} | Paid: {row.PaidAmount:N0} | Balance: {row.PreviousBalance:N0}\n\n" +
                        $"Note: This student is in the {row.Section} section." +
                        $"\nOnly fees marked 'ALL' or '{row.Section}' apply to this balance.";

                    // Keeps the footer, preview and warning current whenever a single row is
                    // ticked or unticked.
                    row.PropertyChanged += (_, e) =>
                    {
                        if (e.PropertyName == nameof(PreviousTermBalanceClientDto.IsSelected))
                            RefreshSelectionTotals();
                    };

                    StudentBalances.Add(row);

                    // This is set on every pass, so it ends with the final count. When no rows
                    // come back, Message keeps its previous text.
                    Message = $"Loaded {StudentBalances.Count} student(s).";
                }

                // Runs once after the loop, so the TOTAL row reflects the complete list.
                RefreshAllTotals();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load previous balances: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Validates, asks for confirmation, sends one request covering the chosen rows, then
        /// reloads. Carry-all and do-not-carry act on every loaded row, and the other actions act
        /// only on ticked rows.
        /// </summary>
        private async Task ApplyActionAsync()
        {
            try
            {
                var actionCode = GetSelectedActionCode();

                var selectedRows = IsCarryForwardAll || IsDoNotCarryForward
                    ? StudentBalances.ToList()
                    : StudentBalances.Where(x => x.IsSelected).ToList();

                if (!selectedRows.Any())
                {
                    MessageBox.Show("No students selected.");
                    return;
                }

                // Write-off and left-school actions need a reason before anything is sent.
                if ((IsWriteOff || IsLeftSchoolWithBalance) && string.IsNullOrWhiteSpace(ActionReason))
                {
                    MessageBox.Show("Please enter a reason for this action.");
                    return;
                }

                var confirm = MessageBox.Show(
                    $"Apply '{actionCode}' to {selectedRows.Count} student(s)?",
                    "Confirm Balance Action",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (confirm != MessageBoxResult.Yes) return;

                IsLoading = true;

                
                // AcademicYear carries the source year, which differs from SelectedYear when
                // moving into TERM ONE.
                var request = new PreviousTermBalanceActionClientRequestDto
                {
                    AcademicYear = SelectedPreviousYear,
                    FromTerm = SelectedPreviousTerm,
                    ToTerm = SelectedNewTerm,
                    ActionCode = actionCode,
                    Reason = ActionReason,
                    ApprovedBy = Environment.UserName,
                    Students = selectedRows.Select(x => new PreviousTermBalanceActionStudentClientDto
                    {
                        StudentNumber = x.StudentNumber,
                        FromStudentTermId = x.FromStudentTermId,
                        ToStudentTermId = x.ToStudentTermId,
                        ClassName = x.ClassName,
                        Section = x.Section,
                        Stream = x.Stream,
                        PreviousBalance = x.PreviousBalance
                    }).ToList()
                };

                await _api.SavePreviousTermBalanceActionAsync(request);

                MessageBox.Show("Balance action saved successfully.");
                // The reload's own finally clears IsLoading before this method's finally does the
                // same.
                await LoadBalancesAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save balance action: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The order of these checks decides the action when more than one flag is set. PENDING is
        /// returned only when none of them is set.
        /// </summary>
        private string GetSelectedActionCode()
        {
            if (IsCarryForwardAll) return "CARRY_FORWARD";
            if (IsDoNotCarryForward) return "DO_NOT_CARRY_FORWARD";
            if (IsCarrySelectedOnly) return "CARRY_FORWARD_SELECTED";
            if (IsWriteOff) return "WRITTEN_OFF";
            if (IsLeftSchoolWithBalance) return "LEFT_SCHOOL_WITH_BALANCE";
            return "PENDING";
        }

        /// <summary>
        /// Ignores row selection and sends the class with a null section, so choosing which
        /// balances to post is left to the server. The list reloads only when the call reports
        /// success, and a false result leaves the "Posting" message showing.
        /// </summary>
        private async Task PostSelectedBalancesAsync()
        {
            try
            {
                IsLoading = true;
                Message = "Posting carried balances to new term...";

                var request = new PostPreviousTermBalancesRequestDTO
                {
                    AcademicYear = SelectedPreviousYear,
                    FromTerm = SelectedPreviousTerm,
                    ToTerm = SelectedNewTerm,
                    Class = SelectedClass,
                    Section = null,
                    ApprovedBy = Environment.UserName
                };

                var success = await _api.PostPreviousTermBalancesToNewTermAsync(request);

                if (success)
                {
                    Message = "Carried balances posted to new term successfully.";
                    await LoadBalancesAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Post Previous Balances", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The IsAllSelected setter returns early when it is already false, so the explicit refresh
        /// afterwards ensures the totals are always re-raised.
        /// </summary>
        private void ClearSelection()
        {
            foreach (var item in StudentBalances)
                item.IsSelected = false;

            IsAllSelected = false;
            RefreshSelectionTotals();
        }

        /// <summary>
        /// Raises the base totals, rebuilds the single TOTAL row from them, then refreshes
        /// everything that depends on the selection.
        /// </summary>
        private void RefreshAllTotals()
        {
            OnPropertyChanged(nameof(StudentsWithBalance));
            OnPropertyChanged(nameof(TotalPreviousBalance));

            TotalRows.Clear();
            TotalRows.Add(new PreviousTermBalanceTotalRowDto
            {
                Label = "TOTAL",
                Students = StudentsWithBalance,
                TotalBalance = TotalPreviousBalance
            });

            RefreshSelectionTotals();
        }

        /// <summary>
        /// These properties have no backing fields, so raising their names here is the only way
        /// bound controls learn that they have changed.
        /// </summary>
        private void RefreshSelectionTotals()
        {
            OnPropertyChanged(nameof(SelectedStudentsCount));
            OnPropertyChanged(nameof(SelectedBalanceTotal));
            OnPropertyChanged(nameof(PreviewStudents));
            OnPropertyChanged(nameof(PreviewTotal));
            OnPropertyChanged(nameof(WarningMessage));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every caller in this class passes an explicit nameof, so the CallerMemberName default is
        /// never relied on.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Shape of the single footer row that RefreshAllTotals builds. Label already defaults to
    /// TOTAL, and the builder sets it again anyway.
    /// </summary>
    public class PreviousTermBalanceTotalRowDto
    {
        public string Empty { get; set; } = "";
        public string Label { get; set; } = "TOTAL";
        public int Students { get; set; }
        public decimal TotalBalance { get; set; }
    }
}
