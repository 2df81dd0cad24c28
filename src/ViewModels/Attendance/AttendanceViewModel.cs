/*
 * Backs a WPF attendance screen. It holds the year, term, school-level, category, class and stream
 * filters. It loads a daily register, a Monday-to-Sunday weekly grid and a monthly summary through
 * StudentsAttendanceApiClient, and sends marks back as one bulk payload per date and session.
 * Choosing a school level rebuilds the category list and then the class list, and each rebuild can
 * reset the selection that depends on it. LoadServerSessionAsync supplies the server date, time
 * and current session number, and until it has run a change of SelectedDate does not reload the
 * register. Two DispatcherTimers started in the constructor advance the shown clock every second
 * and re-read the server session every minute.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Attendance;
using ObvoTix.Models.Attendance;
using ObvoTix.Helpers;
using ObvoTix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObvoTix.ViewModels.Attendance
{
    /// <summary>
    /// Every writable property raises PropertyChanged by name. Computed properties such as
    /// ServerDateTimeDisplay, the session flags and the day headers have no setters, so each setter
    /// they depend on raises their names explicitly.
    /// </summary>
    public class AttendanceViewModel : INotifyPropertyChanged
    {
        // =====================================================
        // SERVICES
        // =====================================================
        private readonly StudentsAttendanceApiClient _attendanceService;

        /// <summary>
        /// Created with the view model. It supplies the default year and term, plus the full class
        /// list that RefreshFilteredClasses narrows down.
        /// </summary>
        public PickerDataService PickerDataService { get; }
            = new PickerDataService();
        // =====================================================
        // PROPERTIES
        // =====================================================
        private string _selectedYear = DateTime.Today.Year.ToString();
        /// <summary>
        /// The equality guard means assigning the same year raises nothing. The constructor
        /// replaces this calendar-year default with PickerDataService.DefaultYear whenever that
        /// value is not blank.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set { if (_selectedYear == value) return; _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); }
        }

        private string _selectedTerm = "";
        /// <summary>
        /// Starts empty. LoadRegisterAsync refuses to load while it is blank or whitespace.
        /// </summary>
        public string SelectedTerm
        {
            get => _selectedTerm;
            set { if (_selectedTerm == value) return; _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); }
        }

        private string _selectedClass = "";
        /// <summary>
        /// RefreshFilteredClasses keeps this inside FilteredClasses. When the value drops out of
        /// the list, it is replaced by the first non-blank filtered class, or by an empty string if
        /// there is none.
        /// </summary>
        public string SelectedClass
        {
            get => _selectedClass;
            set { if (_selectedClass == value) return; _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); }
        }

        private string _selectedStream = "";
        /// <summary>
        /// Passed to every register query and copied into every bulk save payload. An empty stream
        /// is sent as it is.
        /// </summary>
        public string SelectedStream
        {
            get => _selectedStream;
            set { if (_selectedStream == value) return; _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); }
        }

        private string _selectedCategory = "";
        /// <summary>
        /// Sent as the category argument of each LoadRegisterAsync call. It is separate from
        /// SelectedClassCategory, which only narrows the class picker.
        /// </summary>
        public string SelectedCategory
        {
            get => _selectedCategory;
            set { if (_selectedCategory == value) return; _selectedCategory = value; OnPropertyChanged(nameof(SelectedCategory)); }
        }

        private string _selectedSection = "";
        /// <summary>
        /// Sent to the register queries only; the save payloads carry no section.
        /// </summary>
        public string SelectedSection
        {
            get => _selectedSection;
            set { if (_selectedSection == value) return; _selectedSection = value; OnPropertyChanged(nameof(SelectedSection)); }
        }
        /// <summary>
        /// The same six upper-case names that SetSchoolLevelFromButtons compares against and
        /// RefreshClassCategoriesBySchoolLevel switches on.
        /// </summary>
        public ObservableCollection<string> SchoolLevels { get; } = new(){
            "NURSERY",
            "KINDERGARTEN",
            "PRIMARY",
            "SECONDARY",
            "TERTIARY",
            "UNIVERSITY"
        };

        /// <summary>
        /// Starts as SECONDARY, so the constructor's call with that same level returns early in the
        /// setter.
        /// </summary>
        private string _selectedSchoolLevel = "SECONDARY";
        public string SelectedSchoolLevel
        {
            get => _selectedSchoolLevel;
            // Categories are rebuilt before classes so that the class filter sees a category valid
            // for the new level. Resetting SelectedClassCategory inside that rebuild can call
            // RefreshFilteredClasses itself, so one level change may rebuild the class list twice.
            set { if (_selectedSchoolLevel == value) return; _selectedSchoolLevel = value; OnPropertyChanged(nameof(SelectedSchoolLevel)); RefreshClassCategoriesBySchoolLevel(); RefreshFilteredClasses(); }
        }

        /// <summary>
        /// True only while SetSchoolLevelFromButtons rewrites the six flags. While it is set, the
        /// button setters just store their value instead of selecting a level.
        /// </summary>
        private bool _syncingSchoolLevelButtons;
        /// <summary>
        /// Backing flags for the six level buttons. SetSchoolLevelFromButtons leaves exactly one
        /// true for any of the six names and all false for any other string.
        /// </summary>
        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        private bool _isSecondarySelected;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;

        /// <summary>
        /// Rule shared by all six level properties. Writing true selects that level. Writing false
        /// to the checked button is ignored, so some level always stays checked. Writing false to
        /// an unchecked button does nothing.
        /// </summary>
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set
            {
                // Reached only if the property itself is written during a sync. The value is
                // stored with no level change and no notification.
                if (_syncingSchoolLevelButtons) { _isNurserySelected = value; return; }
                // Ignoring an uncheck of the active level keeps the level selection from going
                // empty.
                if (!value && _isNurserySelected) return;
                if (value) SetSchoolLevelFromButtons("NURSERY");
            }
        }

        /// <summary>
        /// Same rules as IsNurserySelected, selecting KINDERGARTEN.
        /// </summary>
        public bool IsKindergartenSelected
        {
            get => _isKindergartenSelected;
            set
            {
                if (_syncingSchoolLevelButtons) { _isKindergartenSelected = value; return; }
                if (!value && _isKindergartenSelected) return;
                if (value) SetSchoolLevelFromButtons("KINDERGARTEN");
            }
        }

        /// <summary>
        /// Same rules as IsNurserySelected, selecting PRIMARY.
        /// </summary>
        public bool IsPrimarySelected
        {
            get => _isPrimarySelected;
            set
            {
                if (_syncingSchoolLevelButtons) { _isPrimarySelected = value; return; }
                if (!value && _isPrimarySelected) return;
                if (value) SetSchoolLevelFromButtons("PRIMARY");
            }
        }

        /// <summary>
        /// Same rules as IsNurserySelected, selecting SECONDARY.
        /// </summary>
        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set
            {
                if (_syncingSchoolLevelButtons) { _isSecondarySelected = value; return; }
                if (!value && _isSecondarySelected) return;
                if (value) SetSchoolLevelFromButtons("SECONDARY");
            }
        }

        /// <summary>
        /// Same rules as IsNurserySelected, selecting TERTIARY.
        /// </summary>
        public bool IsTertiarySelected
        {
            get => _isTertiarySelected;
            set
            {
                if (_syncingSchoolLevelButtons) { _isTertiarySelected = value; return; }
                if (!value && _isTertiarySelected) return;
                if (value) SetSchoolLevelFromButtons("TERTIARY");
            }
        }

        /// <summary>
        /// Same rules as IsNurserySelected, selecting UNIVERSITY.
        /// </summary>
        public bool IsUniversitySelected
        {
            get => _isUniversitySelected;
            set
            {
                if (_syncingSchoolLevelButtons) { _isUniversitySelected = value; return; }
                if (!value && _isUniversitySelected) return;
                if (value) SetSchoolLevelFromButtons("UNIVERSITY");
            }
        }
        /// <summary>
        /// Always begins with an empty entry, which RefreshFilteredClasses treats as no category
        /// filter. The remaining entries depend on the school level.
        /// </summary>
        public ObservableCollection<string> ClassCategories { get; } = new();

        private string _selectedClassCategory = "";
        public string SelectedClassCategory
        {
            get => _selectedClassCategory;
            // A new category re-filters the class list, which can move SelectedClass to another
            // class.
            set { if (_selectedClassCategory == value) return; _selectedClassCategory = value; OnPropertyChanged(nameof(SelectedClassCategory)); RefreshFilteredClasses(); }
        }

        private ObservableCollection<string> _filteredClasses = new();
        /// <summary>
        /// RefreshFilteredClasses replaces the whole collection instead of editing it, so this
        /// setter's notification is what makes bound lists show the new classes.
        /// </summary>
        public ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set { _filteredClasses = value; OnPropertyChanged(nameof(FilteredClasses)); }
        }

        private DateTime? _startDate;
        public DateTime? StartDate
        {
            get => _startDate;
            // A non-null start date also moves SelectedDate, which reloads the register once
            // initialized. Setting null leaves SelectedDate where it was.
            set { _startDate = value; OnPropertyChanged(nameof(StartDate)); if (value != null) SelectedDate = value.Value; }
        }

        private DateTime _selectedDate = DateTime.Today;
        public DateTime SelectedDate
        {
            get => _selectedDate;
            // The reload task is discarded rather than awaited; LoadRegisterAsync catches and
            // reports its own errors. _isInitialized blocks this reload until
            // LoadServerSessionAsync has run, so setting dates during construction makes no API
            // call.
            set { if (_selectedDate == value) return; _selectedDate = value; OnPropertyChanged(nameof(SelectedDate)); if (_isInitialized) _ = LoadRegisterAsync(); }
        }

        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get => _endDate;
            set { _endDate = value; OnPropertyChanged(nameof(EndDate)); }
        }

        private string _currentSearchText = "";
        public string CurrentSearchText
        {
            get => _currentSearchText;
            set { _currentSearchText = value; OnPropertyChanged(nameof(CurrentSearchText)); }
        }

        private bool _isInactiveSelected;
        public bool IsInactiveSelected
        {
            get => _isInactiveSelected;
            set { _isInactiveSelected = value; OnPropertyChanged(nameof(IsInactiveSelected)); }
        }

        // =====================================================
        // SERVER SESSION PROPERTIES
        // =====================================================
        private DateTime? _serverDate;
        /// <summary>
        /// Also announces ServerDateTimeDisplay, which is built from this value.
        /// </summary>
        public DateTime? ServerDate
        {
            get => _serverDate;
            set { _serverDate = value; OnPropertyChanged(nameof(ServerDate)); OnPropertyChanged(nameof(ServerDateTimeDisplay)); }
        }

        private TimeSpan? _serverTime;
        /// <summary>
        /// Reset from the server on each refresh and advanced one second per tick by the clock
        /// timer in between. Each write announces both display strings.
        /// </summary>
        public TimeSpan? ServerTime
        {
            get => _serverTime;
            set { _serverTime = value; OnPropertyChanged(nameof(ServerTime)); OnPropertyChanged(nameof(ServerTimeDisplay)); OnPropertyChanged(nameof(ServerDateTimeDisplay)); }
        }

        /// <summary>
        /// The TimeSpan format hh:mm:ss shows 13 hours, 45 minutes and 2 seconds as 13:45:02. A
        /// null time shows dashes.
        /// </summary>
        public string ServerTimeDisplay => ServerTime?.ToString(@"hh\:mm\:ss") ?? "--:--:--";

        /// <summary>
        /// Each flag is true only for its own session number from 1 to 4. A null CurrentSessionNo
        /// leaves all four false.
        /// </summary>
        public bool IsMorningActive => CurrentSessionNo == 1;
        public bool IsAfternoonActive => CurrentSessionNo == 2;
        public bool IsEveningActive => CurrentSessionNo == 3;
        public bool IsNightActive => CurrentSessionNo == 4;

        private int? _currentSessionNo;
        public int? CurrentSessionNo
        {
            get => _currentSessionNo;
            // Announces the four session flags because they are computed from this number.
            set { _currentSessionNo = value; OnPropertyChanged(nameof(CurrentSessionNo)); OnPropertyChanged(nameof(IsMorningActive)); OnPropertyChanged(nameof(IsAfternoonActive)); OnPropertyChanged(nameof(IsEveningActive)); OnPropertyChanged(nameof(IsNightActive)); }
        }

        private string? _currentSessionName;
        public string? CurrentSessionName
        {
            get => _currentSessionName;
            set { _currentSessionName = value; OnPropertyChanged(nameof(CurrentSessionName)); }
        }

        /// <summary>
        /// Empty while ServerDate is null. A null ServerTime formats as empty text inside the
        /// interpolation, so only the date then shows.
        /// </summary>
        public string ServerDateTimeDisplay => ServerDate.HasValue ? $"{ServerDate:dd MMM yyyy} {ServerTime:hh\\:mm\\:ss}" : "";

        // Server session timers
        private DispatcherTimer? _clockTimer;
        /// <summary>
        /// The clock timer keeps the shown server time moving locally, and the session timer
        /// re-reads the server session every minute. Both are created and started in the
        /// constructor.
        /// </summary>
        private DispatcherTimer? _sessionTimer;

        /// <summary>
        /// Set by LoadServerSessionAsync on both success and failure. Until then, SelectedDate
        /// changes do not trigger register loads.
        /// </summary>
        private bool _isInitialized;

        private bool _isToastVisible;
        public bool IsToastVisible
        {
            get => _isToastVisible;
            set { _isToastVisible = value; OnPropertyChanged(nameof(IsToastVisible)); }
        }

        private bool _isProfilePopupOpen;
        public bool IsProfilePopupOpen
        {
            get => _isProfilePopupOpen;
            set { _isProfilePopupOpen = value; OnPropertyChanged(nameof(IsProfilePopupOpen)); }
        }

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        private bool _isLoading;
        /// <summary>
        /// Set by the load, weekly-save and session-setup methods and cleared in their finally
        /// blocks. SaveAsync does not touch it.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        private bool _isFilterVisible = true;
        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set { _isFilterVisible = value; OnPropertyChanged(nameof(IsFilterVisible)); }
        }

        private ObservableCollection<AttendanceRegisterRow> _registerRows = new();
        /// <summary>
        /// LoadRegisterAsync clears and refills this collection in place rather than assigning a
        /// new one.
        /// </summary>
        public ObservableCollection<AttendanceRegisterRow> RegisterRows
        {
            get => _registerRows;
            set { _registerRows = value; OnPropertyChanged(nameof(RegisterRows)); }
        }

        /// <summary>
        /// One row per student for the selected week and weekly session. SelectedWeekDate and
        /// SelectedWeeklySessionNo push their values into every row.
        /// </summary>
        public ObservableCollection<WeeklyAttendanceRow> WeeklyRows { get; } = new();

        /// <summary>
        /// Stored without time of day when set through SelectedWeekDate. The displayed week runs
        /// from the Monday on or before this date.
        /// </summary>
        private DateTime _selectedWeekDate = DateTime.Today;

        private bool _showMorningSession = true;
        /// <summary>
        /// These display flags do not change which sessions are loaded or saved.
        /// </summary>
        public bool ShowMorningSession
        {
            get => _showMorningSession;
            set
            {
                _showMorningSession = value;
                OnPropertyChanged(nameof(ShowMorningSession));
            }
        }

        private bool _showAfternoonSession = true;
        public bool ShowAfternoonSession
        {
            get => _showAfternoonSession;
            set
            {
                _showAfternoonSession = value;
                OnPropertyChanged(nameof(ShowAfternoonSession));
            }
        }

        private bool _showEveningSession = true;
        public bool ShowEveningSession
        {
            get => _showEveningSession;
            set
            {
                _showEveningSession = value;
                OnPropertyChanged(nameof(ShowEveningSession));
            }
        }

        private int _selectedWeeklySessionNo = 1;
        /// <summary>
        /// Defaults to session 1. The weekly load and save use this one number for all seven days.
        /// </summary>
        public int SelectedWeeklySessionNo
        {
            get => _selectedWeeklySessionNo;
            set
            {
                if (_selectedWeeklySessionNo == value)
                    return;

                _selectedWeeklySessionNo = value;
                OnPropertyChanged(nameof(SelectedWeeklySessionNo));
                OnPropertyChanged(nameof(IsWeeklyMorningSelected));
                OnPropertyChanged(nameof(IsWeeklyAfternoonSelected));
                OnPropertyChanged(nameof(IsWeeklyEveningSelected));
                OnPropertyChanged(nameof(WeeklySessionTitle));

                // Each loaded row receives the new number. The weekly load and save read
                // SelectedWeeklySessionNo itself, not the rows' copies.
                foreach (var row in WeeklyRows)
                {
                    row.SelectedSessionNo = SelectedWeeklySessionNo;
                }
            }
        }

        /// <summary>
        /// Behaves like a radio button. Writing true selects session 1, writing false is ignored,
        /// and the getter follows SelectedWeeklySessionNo.
        /// </summary>
        public bool IsWeeklyMorningSelected
        {
            get => SelectedWeeklySessionNo == 1;
            set
            {
                if (value)
                    SelectedWeeklySessionNo = 1;
            }
        }

        /// <summary>
        /// Same radio behaviour, selecting session 2.
        /// </summary>
        public bool IsWeeklyAfternoonSelected
        {
            get => SelectedWeeklySessionNo == 2;
            set
            {
                if (value)
                    SelectedWeeklySessionNo = 2;
            }
        }

        /// <summary>
        /// Same radio behaviour, selecting session 3.
        /// </summary>
        public bool IsWeeklyEveningSelected
        {
            get => SelectedWeeklySessionNo == 3;
            set
            {
                if (value)
                    SelectedWeeklySessionNo = 3;
            }
        }

        /// <summary>
        /// Any number other than 1, 2 or 3 falls back to the generic title.
        /// </summary>
        public string WeeklySessionTitle => SelectedWeeklySessionNo switch
        {
            1 => "Morning Session Weekly Entry",
            2 => "Afternoon Session Weekly Entry",
            3 => "Evening Session Weekly Entry",
            _ => "Weekly Attendance Entry"
        };


    
        /// <summary>
        /// Filled by LoadMonthlyAttendanceAsync with one summary row per student seen during the
        /// month.
        /// </summary>
        public ObservableCollection<MonthlyAttendanceRow> MonthlyRows { get; } = new();
        private DateTime _selectedMonthDate = DateTime.Today;

    
    
    
/// <summary>
/// Stored without time of day. The guard compares against value.Date, so setting another time on
/// the same day raises nothing.
/// </summary>
public DateTime SelectedMonthDate
{
    get => _selectedMonthDate;
    set
    {
        if (_selectedMonthDate == value.Date)
            return;

        _selectedMonthDate = value.Date;
        OnPropertyChanged(nameof(SelectedMonthDate));
        OnPropertyChanged(nameof(MonthStartDate));
        OnPropertyChanged(nameof(MonthEndDate));
        OnPropertyChanged(nameof(MonthRangeText));
    }
}

/// <summary>
/// The first day of the month that contains SelectedMonthDate.
/// </summary>
public DateTime MonthStartDate =>
    new DateTime(SelectedMonthDate.Year, SelectedMonthDate.Month, 1);

/// <summary>
/// One month after the first day, minus a day. That gives the 30th for a 30-day month and the 29th
/// for a leap-year February.
/// </summary>
public DateTime MonthEndDate =>
    MonthStartDate.AddMonths(1).AddDays(-1);

/// <summary>
/// The full month name and year, used in the status message after loading.
/// </summary>
public string MonthRangeText =>
    $"{MonthStartDate:MMMM yyyy}";

/// <summary>
/// Builds the month by requesting the daily register once per calendar day, in order, so a 31-day
/// month makes 31 awaited API calls. Every record on every day, across all sessions, is tallied
/// into one row per student.
/// </summary>
public async Task LoadMonthlyAttendanceAsync()
{
    try
    {
        IsLoading = true;
        StatusMessage = "Loading monthly attendance...";

        MonthlyRows.Clear();

        // The month always comes from SelectedDate, so any earlier SelectedMonthDate value is
        // overwritten here.
        SelectedMonthDate = SelectedDate.Date;

        // Keyed by student number, so a student seen on several days accumulates into a single
        // row.
        var students = new Dictionary<string, MonthlyAttendanceRow>();

        for (var date = MonthStartDate; date <= MonthEndDate; date = date.AddDays(1))
        {
            var response = await _attendanceService.LoadRegisterAsync(
                SelectedYear,
                SelectedTerm,
                SelectedClass,
                SelectedStream,
                SelectedSection,
                SelectedCategory,
                date);

            // A day with null data adds nothing to any student.
            if (response?.Data == null)
                continue;

            foreach (var g in response.Data
                         .GroupBy(x => x.StudentNumber))
            {
                // Name and stream come from the first record seen for the student, on the earliest
                // day that returned them.
                var s = g.First();

                if (!students.TryGetValue(s.StudentNumber, out var row))
                {
                    row = new MonthlyAttendanceRow
                    {
                        StudentNumber = s.StudentNumber,
                        FirstName = s.FirstName,
                        LastName = s.LastName,
                        OtherName = s.OtherName,
                        Stream = s.Stream,
                        Class = SelectedClass,
                        AcademicYear = SelectedYear,
                        Term = SelectedTerm
                    };

                    students[s.StudentNumber] = row;
                }

                foreach (var x in g)
                {
                    // Unknown or empty statuses map to an empty string and fall through every
                    // branch, so they count toward neither a code nor the total.
                    var code = MapAttendanceCode(x.Status);

                    if (code == "P") row.PresentCount++;
                    else if (code == "A") row.AbsentCount++;
                    else if (code == "H") row.HolidayCount++;
                    else if (code == "W") row.WeekendCount++;
                }
            }
        }

        int rowNo = 1;

        // Numbered in string order of student number, so S10 sorts before S2.
        foreach (var item in students.Values.OrderBy(x => x.StudentNumber))
        {
            item.RowNum = rowNo++;

            // The total counts only recognised codes, holidays and weekends included.
            item.TotalMarked =
                item.PresentCount +
                item.AbsentCount +
                item.HolidayCount +
                item.WeekendCount;

            // Present over all recognised marks, rounded to one decimal. For example, 18 present
            // out of 22 marks gives 18/22×100 = 81.818…, shown as 81.8. A student with zero marks
            // gets 0 instead of a division by zero.
            item.AttendancePercentage =
                item.TotalMarked == 0
                    ? 0
                    : Math.Round(
                        ((decimal)item.PresentCount / item.TotalMarked) * 100,
                        1);

            MonthlyRows.Add(item);
        }

        StatusMessage =
            $"✓ Monthly attendance loaded for {MonthRangeText}";
    }
    catch (Exception ex)
    {
        // After any exception MonthlyRows stays empty, because rows are only added once every day
        // has loaded.
        StatusMessage =
            $"✗ Failed to load monthly attendance: {ex.Message}";

        Logger.ShowErrorDialog(
            ex,
            "Monthly Attendance",
            "Failed to load monthly attendance");
    }
    finally
    {
        // Runs on success, on failure and on the early path alike.
        IsLoading = false;
    }
}

        // =====================================================
        // COMMANDS
        // =====================================================
        public ICommand LoadCommand { get; }
        /// <summary>
        /// Runs the same register load as LoadCommand.
        /// </summary>
        public ICommand RefreshCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand TestConnectionCommand { get; }

        public ICommand AddCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand NewCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand AutoSaveCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand CloseToastCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand PrintPreviewCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand SetupSessionsCommand { get; }
        public ICommand FirstPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }

        private bool _canUndo;
        public bool CanUndo
        {
            get => _canUndo;
            set { _canUndo = value; OnPropertyChanged(nameof(CanUndo)); }
        }

        private bool _canRedo;
        public bool CanRedo
        {
            get => _canRedo;
            set { _canRedo = value; OnPropertyChanged(nameof(CanRedo)); }
        }

        // =====================================================
        // CONSTRUCTOR
        // =====================================================
        public AttendanceViewModel(StudentsAttendanceApiClient attendanceService)
        {
            // The client is stored first because the command and timer callbacks created below
            // call through it.
            _attendanceService = attendanceService;
            
            // A blank DefaultYear falls back to the current calendar year as text.
            SelectedYear = string.IsNullOrWhiteSpace(PickerDataService.DefaultYear)
                ? DateTime.Today.Year.ToString()
                : PickerDataService.DefaultYear;
            // DefaultTerm is taken as it is. If it is blank, LoadRegisterAsync refuses to load
            // until a term is chosen.
            SelectedTerm = PickerDataService.DefaultTerm;
            // This sync sets the six button flags to SECONDARY. SelectedSchoolLevel already equals
            // SECONDARY, so its setter returns early, which is why the two refreshes are called
            // directly afterwards.
            SetSchoolLevelFromButtons("SECONDARY");
            RefreshClassCategoriesBySchoolLevel();
            RefreshFilteredClasses();
            // RefreshFilteredClasses keeps blank entries, so an empty SelectedClass can survive
            // it. This line moves to the first real class, and uses the fallback name only when
            // the filtered list has no non-blank entry.
            SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "SENIOR ONE";
    // The async lambdas do not wait for completion. Each target method catches its own exceptions
    // and reports them in StatusMessage.
    LoadCommand = new RelayCommand(async () => await LoadRegisterAsync());
            RefreshCommand = new RelayCommand(async () => await LoadRegisterAsync());
            SaveCommand = new RelayCommand(async () => await SaveAsync());
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());

            AddCommand = new RelayCommand(() => { });
            CutCommand = new RelayCommand(() => { });
            CopyCommand = new RelayCommand(() => { });
            PasteCommand = new RelayCommand(() => { });
            UndoCommand = new RelayCommand(() => { }, () => CanUndo);
            RedoCommand = new RelayCommand(() => { }, () => CanRedo);
            NewCommand = new RelayCommand(() => { });
            UpdateCommand = new RelayCommand(async () => await UpdateAsync());
            DeleteCommand = new RelayCommand(() => { });
            AutoSaveCommand = new RelayCommand(async () => await AutoSaveAsync());
            SearchCommand = new RelayCommand(() => { });
            CloseToastCommand = new RelayCommand(() => IsToastVisible = false);
            ExportCommand = new RelayCommand(() => { });
            ImportCommand = new RelayCommand(() => { });
            PrintPreviewCommand = new RelayCommand(() => { });
            ExportExcelCommand = new RelayCommand(() => { });
            ExportPdfCommand = new RelayCommand(() => { });
            SetupSessionsCommand = new RelayCommand(async () => await SetupSessionsAsync());
            // Uses the parameter-taking RelayCommand form and ignores the parameter.
            LoadWeeklyAttendanceCommand = new RelayCommand(async _ => await LoadWeeklyAttendanceAsync());
            SaveWeeklyAttendanceCommand = new RelayCommand(async _ => await SaveWeeklyAttendanceAsync());

            // DispatcherTimer ticks on the dispatcher of the thread that built the view model, so
            // the property writes from both timers happen on that thread.
            _clockTimer = new DispatcherTimer();
            _clockTimer.Interval = TimeSpan.FromSeconds(1);
            // Adds a second to the last known server time and does nothing until one is known.
            // Past midnight the TimeSpan rolls into a whole day, which the hh format leaves out,
            // so the clock reads 00:00:00 while ServerDate stays the same until the next refresh.
            _clockTimer.Tick += (_, __) =>
            {
                if (ServerTime.HasValue)
                {
                    ServerTime = ServerTime.Value.Add(TimeSpan.FromSeconds(1));
                }
            };
            _clockTimer.Start();

            _sessionTimer = new DispatcherTimer();
            _sessionTimer.Interval = TimeSpan.FromMinutes(1);
            // The handler awaits RefreshServerSessionAsync, which catches every exception itself.
            _sessionTimer.Tick += async (_, __) => await RefreshServerSessionAsync();
            _sessionTimer.Start();
        }

        // =====================================================
        // METHODS
        // =====================================================

        private void SetSchoolLevelFromButtons(string level)
        {
                // The flags are written directly under the sync flag so that no button setter
                // re-enters this method. The comparison ignores case, but SelectedSchoolLevel then
                // stores the string exactly as passed.
                _syncingSchoolLevelButtons = true;
                _isNurserySelected = string.Equals(level, "NURSERY", StringComparison.OrdinalIgnoreCase);
                _isKindergartenSelected = string.Equals(level, "KINDERGARTEN", StringComparison.OrdinalIgnoreCase);
                _isPrimarySelected = string.Equals(level, "PRIMARY", StringComparison.OrdinalIgnoreCase);
                _isSecondarySelected = string.Equals(level, "SECONDARY", StringComparison.OrdinalIgnoreCase);
                _isTertiarySelected = string.Equals(level, "TERTIARY", StringComparison.OrdinalIgnoreCase);
                _isUniversitySelected = string.Equals(level, "UNIVERSITY", StringComparison.OrdinalIgnoreCase);
                _syncingSchoolLevelButtons = false;

                // Notifications go out only after all flags are set, so bindings never see two
                // levels checked at once.
                OnPropertyChanged(nameof(IsNurserySelected));
                OnPropertyChanged(nameof(IsKindergartenSelected));
                OnPropertyChanged(nameof(IsPrimarySelected));
                OnPropertyChanged(nameof(IsSecondarySelected));
                OnPropertyChanged(nameof(IsTertiarySelected));
                OnPropertyChanged(nameof(IsUniversitySelected));

                // Done last. When the level actually changes, the setter rebuilds the categories
                // and then the classes.
                SelectedSchoolLevel = level;
        }

        private void RefreshClassCategoriesBySchoolLevel()
    {
        // The leading empty entry means no category filter. An unrecognised level yields only this
        // entry.
        var categories = new List<string> { "" };

        // Matching ignores case, and a null level is treated as empty.
        switch ((SelectedSchoolLevel ?? string.Empty).ToUpperInvariant())
        {
            case "NURSERY":
                categories.Add("NURSERY");
                break;

            case "KINDERGARTEN":
                categories.Add("KINDERGARTEN");
                break;

            case "PRIMARY":
                categories.Add("LOWER PRIMARY");
                categories.Add("UPPER PRIMARY");
                break;

            case "SECONDARY":
                categories.Add("O-LEVEL");
                categories.Add("A-LEVEL");
                break;

            case "TERTIARY":
                categories.Add("TERTIARY");
                break;

            case "UNIVERSITY":
                categories.Add("UNIVERSITY");
                break;
        }

        // Cleared and refilled in place, so bindings keep the same collection instance.
        ClassCategories.Clear();

        foreach (var cat in categories)
            ClassCategories.Add(cat);

        // A category still offered is kept. Otherwise the selection resets to the first entry, the
        // empty no-filter category, whose setter re-filters the classes.
        if (!ClassCategories.Contains(SelectedClassCategory))
            SelectedClassCategory = ClassCategories.FirstOrDefault() ?? "";
    }

    private void RefreshFilteredClasses()
    {
        var level = (SelectedSchoolLevel ?? string.Empty).ToUpperInvariant();
        var category = (SelectedClassCategory ?? string.Empty).ToUpperInvariant();

        // A class passes only if it meets the level rule and then the category rule. Blank entries
        // pass both, and an unrecognised level or category lets everything through.
        var filtered = PickerDataService.Classes
            .Where(cls =>
            {
                if (string.IsNullOrWhiteSpace(cls))
                    return true;

                var c = cls.ToUpperInvariant();

                // Example: level SECONDARY with category A-LEVEL keeps SENIOR FIVE and SENIOR SIX.
                // Any PRIMARY class fails the level stage, and SENIOR ONE to FOUR fail the
                // category stage.
                var levelMatch = level switch
                {
                    "NURSERY" => c == "NURSERY",
                    "KINDERGARTEN" => c is "BABY" or "MIDDLE" or "TOP",
                    "PRIMARY" => c.StartsWith("PRIMARY"),
                    "SECONDARY" => c.StartsWith("SENIOR"),
                    "TERTIARY" => c == "TERTIARY",
                    "UNIVERSITY" => c == "UNIVERSITY",
                    _ => true
                };

                if (!levelMatch)
                    return false;

                // A category from another level would reject every non-blank class. The level
                // setter rebuilds the categories first, so that category has already been reset
                // before this runs.
                return category switch
                {
                    "LOWER PRIMARY" => c is "PRIMARY ONE" or "PRIMARY TWO" or "PRIMARY THREE",
                    "UPPER PRIMARY" => c is "PRIMARY FOUR" or "PRIMARY FIVE" or "PRIMARY SIX" or "PRIMARY SEVEN",
                    "O-LEVEL" => c is "SENIOR ONE" or "SENIOR TWO" or "SENIOR THREE" or "SENIOR FOUR",
                    "A-LEVEL" => c is "SENIOR FIVE" or "SENIOR SIX",
                    "NURSERY" => c == "NURSERY",
                    "KINDERGARTEN" => c is "BABY" or "MIDDLE" or "TOP",
                    "TERTIARY" => c == "TERTIARY",
                    "UNIVERSITY" => c == "UNIVERSITY",
                    _ => true
                };
            })
            .ToList();

        // A new collection is assigned so the FilteredClasses setter raises its notification.
        FilteredClasses = new ObservableCollection<string>(filtered);

        // A blank SelectedClass counts as contained when the list has a blank entry. Otherwise a
        // missing selection moves to the first non-blank class, or to empty when there is none.
        if (!FilteredClasses.Contains(SelectedClass))
        {
            SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "";
            OnPropertyChanged(nameof(SelectedClass));
        }
    }

       /// <summary>
       /// Reports progress and errors through StatusMessage and an error dialog, and leaves
       /// IsLoading untouched.
       /// </summary>
       private async Task SaveAsync()
    {
        try
        {
            // The payload's SessionNo comes from the server's current session, so nothing is sent
            // while it is unknown.
            if (!CurrentSessionNo.HasValue)
            {
                StatusMessage = "No active session.";
                return;
            }

            StatusMessage = "Saving attendance...";

            // One payload covers SelectedDate and the current session for every row in
            // RegisterRows.
            var payload = BuildBulkSavePayload();

            await _attendanceService.SaveBulkSessionAsync(payload);

            StatusMessage = "Attendance saved successfully ✔";
        }
        catch (Exception ex)
        {
            StatusMessage = "Save failed: " + ex.Message;

            Logger.ShowErrorDialog(
                ex,
                "Save Error",
                "Failed to save attendance"
            );
        }
    }

        /// <summary>
        /// Builds the same payload as BuildBulkSavePayload but has no exception handling, so API
        /// errors reach the caller. A missing session returns without any status message.
        /// </summary>
        public async Task SaveCurrentSessionAsync()
    {
        if (CurrentSessionNo == null)
            return;

        var payload = new BulkSessionSaveDTO
        {
            AcademicYear = SelectedYear,
            Term = SelectedTerm,
            ClassName = SelectedClass,
            Stream = SelectedStream,
            AttendanceDate = SelectedDate,
            SessionNo = CurrentSessionNo.Value
        };

        foreach (var row in RegisterRows)
        {
            // A session number outside 1–4 would send an empty status for every student.
            var status = CurrentSessionNo switch
            {
                1 => row.Morning,
                2 => row.Afternoon,
                3 => row.Evening,
                4 => row.Night,
                _ => ""
            };

            payload.Records.Add(new StudentSessionAttendanceDTO
            {
                StudentNumber = row.StudentNumber,
                Status = status
            });
        }

        await _attendanceService.SaveBulkSessionAsync(payload);

        StatusMessage = "Attendance saved successfully ✔";
    }

        /// <summary>
        /// Throws when there is no session. SaveAsync checks for that first, and its catch block
        /// reports any throw.
        /// </summary>
        private BulkSessionSaveDTO BuildBulkSavePayload()
    {
        if (CurrentSessionNo == null)
            throw new Exception("No active session.");

        var payload = new BulkSessionSaveDTO
        {
            AcademicYear = SelectedYear,
            Term = SelectedTerm,
            ClassName = SelectedClass,
            Stream = SelectedStream,
            AttendanceDate = SelectedDate,
            SessionNo = CurrentSessionNo.Value
        };

        // Every register row is included, even one whose column for this session is blank. Each
        // column value is sent exactly as the row holds it.
        foreach (var row in RegisterRows)
        {
            var status = CurrentSessionNo switch
            {
                1 => row.Morning,
                2 => row.Afternoon,
                3 => row.Evening,
                4 => row.Night,
                _ => ""
            };

            payload.Records.Add(new StudentSessionAttendanceDTO
            {
                StudentNumber = row.StudentNumber,
                Status = status
            });
        }

        return payload;
    }
        private async Task UpdateAsync()
        {
            try
            {
                StatusMessage = "Updating attendance...";
                await Task.Delay(100);
                StatusMessage = "Attendance updated successfully";
            }
            catch (Exception ex)
            {
                StatusMessage = "Error updating: " + ex.Message;
                Logger.ShowErrorDialog(ex, "Update Error", "Error updating attendance");
            }
        }

        /// <summary>
        /// Delegates to SaveAsync, which reports its own failures.
        /// </summary>
        private async Task AutoSaveAsync()
        {
            try
            {
                await SaveAsync();
            }
    catch (Exception ex)
    {
        StatusMessage = "Auto-save error: " + ex.Message;
        Logger.ShowErrorDialog(ex, "Auto-save Error", "Auto-save failed");
    }
        }

        private async Task TestConnectionAsync()
        {
            try
            {
                // Uses a new client from ApiClientFactory rather than the injected
                // _attendanceService, so it tests the connection that factory sets up.
                var connected = await ApiClientFactory.CreateAttendanceClient().TestConnectionAsync();
                StatusMessage = connected ? "Connected to API" : "Failed to connect to API";
            }
            catch (Exception ex)
            {
                StatusMessage = "Connection error: " + ex.Message;
                Logger.ShowErrorDialog(ex, "Connection Error");
            }
        }

        private async Task SetupSessionsAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Setting up attendance sessions...";

            // Four back-to-back ranges from 07:00 to 23:59:59. Times before 07:00 fall in none of
            // them.
            var defaults = new[]
            {
                new AttendanceSessionCreateClientDTO
                {
                    SessionName = "Morning",
                    StartTime = new TimeSpan(7, 0, 0),
                    EndTime = new TimeSpan(11, 59, 59),
                    IsActive = true
                },
                new AttendanceSessionCreateClientDTO
                {
                    SessionName = "Afternoon",
                    StartTime = new TimeSpan(12, 0, 0),
                    EndTime = new TimeSpan(16, 59, 59),
                    IsActive = true
                },
                new AttendanceSessionCreateClientDTO
                {
                    SessionName = "Evening",
                    StartTime = new TimeSpan(17, 0, 0),
                    EndTime = new TimeSpan(20, 59, 59),
                    IsActive = true
                },
                new AttendanceSessionCreateClientDTO
                {
                    SessionName = "Night",
                    StartTime = new TimeSpan(21, 0, 0),
                    EndTime = new TimeSpan(23, 59, 59),
                    IsActive = true
                }
            };

            // Existing names are trimmed and upper-cased, so a stored "morning " matches Morning.
            // Blank names are ignored.
            var existing = await _attendanceService.GetSessionsAsync();
            var existingNames = new HashSet<string>(
                existing
                    .Select(s => s.SessionName)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s => s.Trim().ToUpperInvariant()));

            int created = 0;
            foreach (var session in defaults)
            {
                // Only missing sessions are created, so a second run creates nothing. Creates are
                // awaited one by one, and a failure stops the remaining ones.
                if (!existingNames.Contains(session.SessionName.ToUpperInvariant()))
                {
                    await _attendanceService.CreateSessionAsync(session);
                    created++;
                }
            }

            // Reloads the server session so CurrentSessionNo reflects the sessions now defined. If
            // the view model is already initialized and the server date differs from SelectedDate,
            // this also reloads the register.
            await LoadServerSessionAsync();
            StatusMessage = created == 0
                ? "Sessions already exist."
                : $"Created {created} attendance session(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed to setup sessions: " + ex.Message;
            Logger.ShowErrorDialog(ex, "Setup Error", "Failed to setup sessions");
        }
        finally
        {
            IsLoading = false;
        }
    }
        /// <summary>
        /// Null stays null. Any other text is true only for "Present" in any letter case, so a code
        /// such as P gives false.
        /// </summary>
        private bool? ConvertStatus(string status)
        {
            if (status == null)
                return null;
            return status.Equals("Present", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts full words or one-letter codes in any case and returns P, A, H or W. Null and
        /// anything else become an empty string, which the register shows as an unmarked cell and
        /// the monthly tally skips.
        /// </summary>
        private string MapAttendanceCode(string status)
        {
            return status?.ToUpper() switch
            {
                "PRESENT" => "P",
                "P" => "P",
                "ABSENT" => "A",
                "A" => "A",
                "HOLIDAY" => "H",
                "H" => "H",
                "WEEKEND" => "W",
                "W" => "W",
                _ => ""
            };
        }

        public async Task LoadRegisterAsync()
        {
            try
            {
                // Stream, section and category may be blank; year, term and class may not.
                // Returning here still runs the finally block.
                if (string.IsNullOrWhiteSpace(SelectedYear) ||
                    string.IsNullOrWhiteSpace(SelectedTerm) ||
                    string.IsNullOrWhiteSpace(SelectedClass))
                {
                    StatusMessage = "Select year, term and class to load attendance.";
                    return;
                }

                IsLoading = true;
                StatusMessage = "Loading attendance register...";

                // Records are grouped by student number below, and each record's SessionNo picks
                // the column it fills.
                var response = await _attendanceService.LoadRegisterAsync(
                    SelectedYear,
                    SelectedTerm,
                    SelectedClass,
                    SelectedStream,
                    SelectedSection,
                    SelectedCategory,
                    SelectedDate
                );

                // Cleared only after the call returns. A failed request leaves the previous rows
                // on screen, while an empty response clears them.
                RegisterRows.Clear();

                // Null data and an empty list both end with a message and an empty grid.
                if (response?.Data == null || response.Data.Count == 0)
                {
                    StatusMessage = "No students returned from API.";
                    return;
                }

                int rowNo = 1;

                // Students appear in string order of student number and are numbered from 1 in
                // that order.
                foreach (var studentGroup in response.Data
                                                     .GroupBy(x => x.StudentNumber)
                                                     .OrderBy(x => x.Key))
                {
                    // Identity fields come from the student's first record.
                    var first = studentGroup.First();

                    var row = new AttendanceRegisterRow
                    {
                        RowNo = rowNo++,
                        StudentNumber = first.StudentNumber,
                        FirstName = first.FirstName,
                        LastName = first.LastName,
                        OtherName = first.OtherName,
                        Stream = first.Stream,
                        Category = first.Category,
                        Section = first.Section
                    };

                    foreach (var record in studentGroup)
                    {
                        var code = MapAttendanceCode(record.Status);

                        // Records with a session number outside 1–4 are ignored. If two records
                        // share a session, the later one overwrites the earlier.
                        switch (record.SessionNo)
                        {
                            case 1:
                                row.Morning = code;
                                break;
                            case 2:
                                row.Afternoon = code;
                                break;
                            case 3:
                                row.Evening = code;
                                break;
                            case 4:
                                row.Night = code;
                                break;
                        }
                    }

                    RegisterRows.Add(row);
                }

                StatusMessage = $"Loaded {RegisterRows.Count} students";
            }
            catch (Exception ex)
            {
                StatusMessage = "Unable to load attendance register: " + ex.Message;
                Logger.ShowErrorDialog(ex, "Load Error", "Unable to load attendance register");
            }
            finally
            {
                IsLoading = false;
            }
        }

        // =====================================================
        // SERVER SESSION METHODS
        // =====================================================

        public async Task LoadServerSessionAsync()
        {
            try
            {
                var session = await _attendanceService.GetServerSessionAsync();

                // Writing ServerTime gives the clock timer its starting point.
                ServerDate = session.ServerDate;
                ServerTime = session.ServerTime;
                CurrentSessionNo = session.CurrentSessionNo;
                CurrentSessionName = session.CurrentSessionName;

                OnPropertyChanged(nameof(ServerDateTimeDisplay));

                // Set SelectedDate from ServerDate
                SelectedDate = ServerDate ?? DateTime.Today;
                // Raised even when the date was unchanged, because the setter's guard would
                // otherwise stay silent.
                OnPropertyChanged(nameof(SelectedDate));
                // Set after the SelectedDate assignment, so the first call does not trigger a
                // register load. Later calls reload the register if the date changes.
                _isInitialized = true;
            }
    catch (Exception ex)
    {
        // On failure the local date and time are used instead and the session is cleared, so
        // SaveAsync reports that there is no active session. Initialization still completes, so
        // later date changes reload the register.
        Logger.LogError(ex);

        ServerDate = DateTime.Today;
        ServerTime = DateTime.Now.TimeOfDay;
        CurrentSessionNo = null;
        CurrentSessionName = "Unavailable";

        SelectedDate = DateTime.Today;
        OnPropertyChanged(nameof(SelectedDate));

        _isInitialized = true;

        StatusMessage = "Unable to load server session: " + ex.Message;
    }
        }

        private async Task RefreshServerSessionAsync()
        {
            try
            {
                var session = await _attendanceService.GetServerSessionAsync();

                // A status message appears only when the session number changes; the assignments
                // below then store the same value again.
                if (CurrentSessionNo != session.CurrentSessionNo)
                {
                    CurrentSessionNo = session.CurrentSessionNo;
                    StatusMessage = $"Session changed to {session.CurrentSessionName}";
                }

                // Re-reading ServerTime each minute resets whatever the one-second local ticks
                // accumulated. SelectedDate is not touched here, so a server date change does not
                // move the register date.
                ServerDate = session.ServerDate;
                ServerTime = session.ServerTime;
                CurrentSessionNo = session.CurrentSessionNo;
                CurrentSessionName = session.CurrentSessionName;
            }
            catch
            {
                // silently ignore during background updates
            }
        }

        public bool IsSessionActive(int sessionNo)
        {
            // A null CurrentSessionNo compares unequal to every number, so this returns false
            // whenever no session is known.
            return CurrentSessionNo == sessionNo;
        }

        /// <summary>
        /// The Monday of the week containing SelectedWeekDate.
        /// </summary>
        public DateTime WeekStartDate
        {
            get
            {
                return GetWeekStart(SelectedWeekDate);
            }
        }

        /// <summary>
        /// The Sunday that closes the same week.
        /// </summary>
        public DateTime WeekEndDate
        {
            get
            {
                return WeekStartDate.AddDays(6);
            }
        }

        public DateTime SelectedWeekDate
        {
            get => _selectedWeekDate;
            set
            {
                // The time of day is dropped, so any time on the same date counts as no change.
                if (_selectedWeekDate == value.Date) return;

                _selectedWeekDate = value.Date;

                // Every range and header string is computed from WeekStartDate, so all of them are
                // announced here.
                OnPropertyChanged(nameof(SelectedWeekDate));
                OnPropertyChanged(nameof(WeekStartDate));
                OnPropertyChanged(nameof(WeekEndDate));
                OnPropertyChanged(nameof(WeekRangeText));
                OnPropertyChanged(nameof(MondayHeader));
                OnPropertyChanged(nameof(TuesdayHeader));
                OnPropertyChanged(nameof(WednesdayHeader));
                OnPropertyChanged(nameof(ThursdayHeader));
                OnPropertyChanged(nameof(FridayHeader));
                OnPropertyChanged(nameof(SaturdayHeader));
                OnPropertyChanged(nameof(SundayHeader));

                // Each loaded row receives the new week start. Nothing is reloaded here;
                // LoadWeeklyAttendanceAsync must run to fetch the new week's marks.
                foreach (var row in WeeklyRows)
                {
                    row.WeekStartDate = WeekStartDate;
                }
            }
        }

        public string WeekRangeText =>
            $"{WeekStartDate:dd MMM yyyy} - {WeekEndDate:dd MMM yyyy}";

        /// <summary>
        /// A two-line header with the abbreviated day name over the day and month, upper-cased
        /// using the current culture. The other six headers add 1 to 6 days.
        /// </summary>
        public string MondayHeader =>
    WeekStartDate.ToString("ddd\ndd MMM").ToUpper();

public string TuesdayHeader =>
    WeekStartDate.AddDays(1).ToString("ddd\ndd MMM").ToUpper();

public string WednesdayHeader =>
    WeekStartDate.AddDays(2).ToString("ddd\ndd MMM").ToUpper();

public string ThursdayHeader =>
    WeekStartDate.AddDays(3).ToString("ddd\ndd MMM").ToUpper();

public string FridayHeader =>
    WeekStartDate.AddDays(4).ToString("ddd\ndd MMM").ToUpper();

public string SaturdayHeader =>
    WeekStartDate.AddDays(5).ToString("ddd\ndd MMM").ToUpper();

public string SundayHeader =>
    WeekStartDate.AddDays(6).ToString("ddd\ndd MMM").ToUpper();

        /// <summary>
        /// Assigned in the constructor. The null-forgiving initializer only satisfies nullable
        /// analysis.
        /// </summary>
        public ICommand LoadWeeklyAttendanceCommand { get; private set; } = null!;
        public ICommand SaveWeeklyAttendanceCommand { get; private set; } = null!;

        public async Task LoadWeeklyAttendanceAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading weekly attendance...";

                // Cleared at the start so old rows disappear during the load, and cleared again
                // before the sorted rows are added.
                WeeklyRows.Clear();
                // The week and session are captured once, so every day's lookup below uses the
                // same values even if the selections change while calls are awaited.
                var weekStart = WeekStartDate.Date;
                var sessionNo = SelectedWeeklySessionNo;

                var students = new Dictionary<string, WeeklyAttendanceRow>();

                // All seven days, Monday to Sunday, are fetched (offsets 0 to 6), matching the
                // seven days the weekly save sends.
                for (int dayOffset = 0; dayOffset < 7; dayOffset++)
                {
                    var date = weekStart.AddDays(dayOffset);

                    // Seven awaited calls, one per day. Each returns every session, and only the
                    // selected one is kept.
                    var response = await _attendanceService.LoadRegisterAsync(
                        SelectedYear,
                        SelectedTerm,
                        SelectedClass,
                        SelectedStream,
                        SelectedSection,
                        SelectedCategory,
                        date);

                    // A day with null data leaves that day's cell unset for every student.
                    if (response?.Data == null)
                        continue;

                    foreach (var student in response.Data
                        .GroupBy(x => x.StudentNumber)
                        .OrderBy(x => x.Key))
                    {
                        var first = student.First();

                        if (!students.TryGetValue(first.StudentNumber, out var row))
                        {
                            // This RowNum is provisional; it is reassigned after sorting.
                            row = new WeeklyAttendanceRow
                            {
                                RowNum = students.Count + 1,
                                StudentNumber = first.StudentNumber,
                                AcademicYear = SelectedYear,
                                Term = SelectedTerm,
                                Class = SelectedClass,
                                Stream = first.Stream ?? "",
                                FirstName = first.FirstName ?? "",
                                LastName = first.LastName ?? "",
                                OtherName = first.OtherName ?? "",
                                WeekStartDate = weekStart,
                                SelectedSessionNo = sessionNo
                            };

                            students[first.StudentNumber] = row;
                        }

                        // Uses the first record for the chosen session. A student with no such
                        // record that day keeps the cell unset.
                        var record = student.FirstOrDefault(x => x.SessionNo == sessionNo);

                        if (record != null)
                        {
                            var code = MapAttendanceCode(record.Status);

                            switch (dayOffset)
                            {
                                case 0: row.Mon = code; break;
                                case 1: row.Tue = code; break;
                                case 2: row.Wed = code; break;
                                case 3: row.Thu = code; break;
                                case 4: row.Fri = code; break;
                                case 5: row.Sat = code; break;
                                case 6: row.Sun = code; break;
                            }

                            // Cleared after each loaded value; the final pass below clears it
                            // again for every row.
                            row.IsDirty = false;
                        }
                    }
                }

                WeeklyRows.Clear();

                int no = 1;

                // Sorted by last name, then first name, then student number to break ties. The
                // register and monthly views sort by student number alone.
                foreach (var item in students.Values
                    .OrderBy(x => x.LastName)
                    .ThenBy(x => x.FirstName)
                    .ThenBy(x => x.StudentNumber))
                {
                    // Row number, week and session are set again on every row, in final order.
                    item.RowNum = no++;
                    item.WeekStartDate = weekStart;
                    item.SelectedSessionNo = sessionNo;
                    item.IsDirty = false;

                    WeeklyRows.Add(item);
                }

                StatusMessage =
                    $"✓ Weekly attendance loaded for {WeekRangeText}. Students: {WeeklyRows.Count}";
            }
            catch (Exception ex)
            {
                StatusMessage = "✗ Weekly load failed: " + ex.Message;

                // Shows a plain message box here, where the other methods use
                // Logger.ShowErrorDialog.
                System.Windows.MessageBox.Show(
                    "Failed to load weekly attendance.\n\n" + ex.Message,
                    "Weekly Attendance",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task SaveWeeklyAttendanceAsync()
        {
            try
            {
                IsLoading = true;

                // With no rows nothing is sent; the finally block still clears IsLoading.
                if (WeeklyRows.Count == 0)
                {
                    StatusMessage = "No weekly attendance rows to save.";
                    return;
                }

                // Sends one bulk request per day, all for SelectedWeeklySessionNo, so 30 students
                // produce 7 requests of 30 records each. A failure partway through leaves earlier
                // days saved, later days unsent and IsDirty still set.
                for (int dayOffset = 0; dayOffset < 7; dayOffset++)
                {
                    // Uses the current WeekStartDate, which may differ from the week the rows were
                    // loaded for if SelectedWeekDate has changed since.
                    var date = WeekStartDate.AddDays(dayOffset);

                    var payload = new BulkSessionSaveDTO
                    {
                        AcademicYear = SelectedYear,
                        Term = SelectedTerm,
                        ClassName = SelectedClass,
                        Stream = SelectedStream,
                        AttendanceDate = date,
                        SessionNo = SelectedWeeklySessionNo
                    };

                    foreach (var row in WeeklyRows)
                    {
                        var status = dayOffset switch
                        {
                            0 => row.Mon,
                            1 => row.Tue,
                            2 => row.Wed,
                            3 => row.Thu,
                            4 => row.Fri,
                            5 => row.Sat,
                            6 => row.Sun,
                            _ => ""
                        };

                        // NormalizeWeeklyStatus saves blank and unrecognised cells as absent.
                        payload.Records.Add(new StudentSessionAttendanceDTO
                        {
                            StudentNumber = row.StudentNumber,
                            Status = NormalizeWeeklyStatus(status)
                        });
                    }

                    await _attendanceService.SaveBulkSessionAsync(payload);
                }

                foreach (var row in WeeklyRows)
                    row.IsDirty = false;

                StatusMessage =
                    $"✓ Weekly attendance saved successfully for {WeekRangeText}";
            }
            catch (Exception ex)
            {
                StatusMessage = "✗ Weekly attendance save failed: " + ex.Message;

                Logger.ShowErrorDialog(
                    ex,
                    "Weekly Save Error",
                    "Failed to save weekly attendance");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Unlike MapAttendanceCode, blank and unknown values become A. For example, " present "
        /// gives P, an empty cell gives A and "X" gives A.
        /// </summary>
        private static string NormalizeWeeklyStatus(string? status)
        {
            if (string.IsNullOrWhiteSpace(status))
                return "A";

            return status.Trim().ToUpper() switch
            {
                "PRESENT" => "P",
                "P" => "P",
                "ABSENT" => "A",
                "A" => "A",
                "HOLIDAY" => "H",
                "H" => "H",
                "WEEKEND" => "W",
                "W" => "W",
                _ => "A"
            };
        }

        private static string GetWeeklyValue(
            WeeklyAttendanceRow row,
            int dayOffset,
            int session)
        {
            // Reads one cell through the row's date-and-session indexer.
            var date = row.WeekStartDate.AddDays(dayOffset);
            return row[date, session];
        }

        private static DateTime GetWeekStart(DateTime date)
        {
            // DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives the days since Monday: Monday
            // (1) gives 0, Wednesday (3) gives 2 and Sunday (0) gives 6. Subtracting that lands on
            // Monday with no time part.
            var dayOffset = ((int)date.DayOfWeek + 6) % 7;
            return date.Date.AddDays(-dayOffset);
        }

        // =====================================================
        // INOTIFYPROPERTY
        // =====================================================
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // Handlers run synchronously on the calling thread. The null-conditional call skips
            // raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
