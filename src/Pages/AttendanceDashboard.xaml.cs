/*
 * Runs a WPF attendance dashboard window that binds to itself. The constructor makes the window
 * its own DataContext, seeds the year, term and date filters, starts a one-second countdown timer
 * and loads the data. Filter setters, the timer, the refresh button and the picker handlers all
 * lead to RefreshData, which awaits LoadAllDataAsync. That method gets totals, per-class figures,
 * daily dashboard numbers and the day/boarding section split from StudentsApiClient, then rebuilds
 * the other collections from fixed in-memory rows. Each loader that fills a collection clears it
 * first, and a counter keeps IsLoading true while any overlapping load is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Threading.Tasks;
using ObvoTix.Services;
using System.ComponentModel;
using ObvoTix.Pages.Attendance;

namespace ObvoTix.Pages
{
    public partial class AttendanceDashboard : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Each collection is created once in the constructor and is then only cleared and
        /// refilled, so bindings made against these instances stay valid across refreshes. These
        /// auto-properties raise no change event, so replacing an instance would not reach the UI.
        /// </summary>
        public ObservableCollection<OverallStat> OverallStats { get; set; }
        public ObservableCollection<PercentageBreakdown> PercentageBreakdowns { get; set; }
        public ObservableCollection<ClassSummaryData> ClassSummary { get; set; }
        public ObservableCollection<ClassPerformanceData> ClassPerformance { get; set; }
        public ObservableCollection<AttendanceBasicModelData> BestAttendanceStudents { get; set; }
        public ObservableCollection<AttendanceBasicModelData> WorstAttendanceStudents { get; set; }
        public ObservableCollection<HolidayActivityData> HolidaysAndActivities { get; set; }
        public ObservableCollection<RecentAttendanceData> RecentAttendances { get; set; }
        public ObservableCollection<RecentSmsData> RecentSmsSent { get; set; }
        public ObservableCollection<ParentTrackingData> ParentsAdded { get; set; }
        public ObservableCollection<ParentTrackingData> ParentsLeft { get; set; }
        public ObservableCollection<ClassDayBoardingData> ClassDayBoardingSummary { get; set; }
        /// <summary>
        /// Supplies DefaultYear and DefaultTerm, which the constructor copies into the filter
        /// properties.
        /// </summary>
        public PickerDataService PickerDataService { get; set; } 
        #endregion

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every bindable setter in this window calls this after storing its value.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any change to year, term or date reloads every section through the fire-and-forget
        /// RefreshData.
        /// </summary>
        private void OnFilterChanged()
        {
            RefreshData();
        }

        // UI bindable properties for TotalStudents
        private string _totalStudentsValue = "0";
        private string _totalStudentsChange = "+0";
        private string _totalDayStudentsValue = "0";
        private string _totalBoardingStudentsValue = "0";
        /// <summary>
        /// These hold preformatted text. The overall totals come from LoadOverallStatsAsync, and
        /// PopulateDayBoardingFromSections writes the day and boarding totals as N0 numbers such as
        /// 1,345. Unlike the filter setters, these raise PropertyChanged on every assignment, even
        /// when the value is the same.
        /// </summary>
        public string TotalDayStudentsValue 
        {
            get => _totalDayStudentsValue;
            set
            {
                _totalDayStudentsValue = value;
                OnPropertyChanged(nameof(TotalDayStudentsValue));
            }
        }
        public string TotalBoardingStudentsValue 
        {
            get => _totalBoardingStudentsValue;
            set
            {
                _totalBoardingStudentsValue = value;
                OnPropertyChanged(nameof(TotalBoardingStudentsValue));
            }
        }
        public string TotalStudentsValue
        {
            get => _totalStudentsValue;
            set
            {
                _totalStudentsValue = value;
                OnPropertyChanged(nameof(TotalStudentsValue));
            }
        }

        /// <summary>
        /// Set to +0 on every successful load and in the failure path, so it never shows a computed
        /// difference.
        /// </summary>
        public string TotalStudentsChange
        {
            get => _totalStudentsChange;
            set
            {
                _totalStudentsChange = value;
                OnPropertyChanged(nameof(TotalStudentsChange));
            }
        }

        // UI bindable properties for Daily Attendance (S1-S6)
        private string _txtDailyS1 = "0";
        /// <summary>
        /// Count fields start at 0 and percentage fields start at a dash.
        /// LoadDailyAttendanceByClass resets them to these same values before each fill, so a class
        /// missing from a response falls back to this default.
        /// </summary>
        private string _txtDailyS2 = "0";
        private string _txtDailyS3 = "0";
        private string _txtDailyS4 = "0";
        private string _txtDailyS5 = "0";
        private string _txtDailyS6 = "0";
        private string _txtDailyPgeS1 = "—";
        private string _txtDailyPgeS2 = "—";
        private string _txtDailyPgeS3 = "—";
        private string _txtDailyPgeS4 = "—";
        private string _txtDailyPgeS5 = "—";
        private string _txtDailyPgeS6 = "—";

        /// <summary>
        /// Count for the first of six fixed class names matched in LoadDailyAttendanceByClass. S2
        /// to S6 follow the same pattern with the next names in order.
        /// </summary>
        public string TxtDailyS1 
        { 
            get => _txtDailyS1; 
            set 
            { 
                _txtDailyS1 = value; 
                OnPropertyChanged(nameof(TxtDailyS1)); 
            } 
        }
        public string TxtDailyS2 
        { 
            get => _txtDailyS2; 
            set 
            { 
                _txtDailyS2 = value; 
                OnPropertyChanged(nameof(TxtDailyS2)); 
            } 
        }
        public string TxtDailyS3 
        { 
            get => _txtDailyS3; 
            set 
            { 
                _txtDailyS3 = value; 
                OnPropertyChanged(nameof(TxtDailyS3)); 
            } 
        }
        public string TxtDailyS4 
        { 
            get => _txtDailyS4; 
            set 
            { 
                _txtDailyS4 = value; 
                OnPropertyChanged(nameof(TxtDailyS4)); 
            } 
        }
        public string TxtDailyS5 
        { 
            get => _txtDailyS5; 
            set 
            { 
                _txtDailyS5 = value; 
                OnPropertyChanged(nameof(TxtDailyS5)); 
            } 
        }
        public string TxtDailyS6 
        { 
            get => _txtDailyS6; 
            set 
            { 
                _txtDailyS6 = value; 
                OnPropertyChanged(nameof(TxtDailyS6)); 
            } 
        }

        /// <summary>
        /// Percentage text for the same class, formatted with one decimal and a % sign, or a dash
        /// when the class is missing.
        /// </summary>
        public string TxtDailyPgeS1 
        { 
            get => _txtDailyPgeS1; 
            set 
            { 
                _txtDailyPgeS1 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS1)); 
            } 
        }
        public string TxtDailyPgeS2 
        { 
            get => _txtDailyPgeS2; 
            set 
            { 
                _txtDailyPgeS2 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS2)); 
            } 
        }
        public string TxtDailyPgeS3 
        { 
            get => _txtDailyPgeS3; 
            set 
            { 
                _txtDailyPgeS3 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS3)); 
            } 
        }
        public string TxtDailyPgeS4 
        { 
            get => _txtDailyPgeS4; 
            set 
            { 
                _txtDailyPgeS4 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS4)); 
            } 
        }
        public string TxtDailyPgeS5 
        { 
            get => _txtDailyPgeS5; 
            set 
            { 
                _txtDailyPgeS5 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS5)); 
            } 
        }
        public string TxtDailyPgeS6 
        { 
            get => _txtDailyPgeS6; 
            set 
            { 
                _txtDailyPgeS6 = value; 
                OnPropertyChanged(nameof(TxtDailyPgeS6)); 
            } 
        }
        #endregion

        #region Filter Properties

        /// <summary>
        /// Year and term start empty and are filled from PickerDataService in the constructor. The
        /// date starts as today.
        /// </summary>
        private string _selectedYear = string.Empty;
        private string _selectedTerm = string.Empty;
        private DateTime? _selectedAttendanceDate = DateTime.Today;
        private bool _isFilterVisible = true;

        /// <summary>
        /// Only a real change stores the value and starts a reload, so assigning the same year
        /// again does nothing.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    OnPropertyChanged(nameof(SelectedYear));
                    OnFilterChanged();
                }
            }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                if (_selectedTerm != value)
                {
                    _selectedTerm = value;
                    OnPropertyChanged(nameof(SelectedTerm));
                    OnFilterChanged();
                }
            }
        }

        /// <summary>
        /// The header text is updated here as well as in the constructor, and the null check covers
        /// an assignment made before InitializeComponent creates the control. A null date shows
        /// today's date in the header, and GetSelectedDateRange then returns no bounds.
        /// </summary>
        public DateTime? SelectedAttendanceDate
        {
            get => _selectedAttendanceDate;
            set
            {
                if (_selectedAttendanceDate != value)
                {
                    _selectedAttendanceDate = value;
                    OnPropertyChanged(nameof(SelectedAttendanceDate));
                    if (txtCurrentDate != null)
                    {
                        txtCurrentDate.Text = (_selectedAttendanceDate ?? DateTime.Today).ToString("dddd, MMMM d, yyyy");
                    }
                    OnFilterChanged();
                }
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no notification and starts no reload.
        /// </summary>
        public string SelectedClass { get; set; } = "All Classes";

        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible != value)
                {
                    _isFilterVisible = value;
                    OnPropertyChanged(nameof(IsFilterVisible));
                }
            }
        }

        /// <summary>
        /// _loadingCount is the number of loads in flight. IsLoading is derived from it, so
        /// overlapping refreshes share one busy flag.
        /// </summary>
        private bool _isLoading;
        private int _loadingCount;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// Only the step from 0 to 1 switches IsLoading on. Example: two refreshes overlap, the
        /// count goes to 1 and then 2, and IsLoading is set only once.
        /// </summary>
        private void BeginLoading()
        {
            _loadingCount++;
            if (_loadingCount == 1)
            {
                IsLoading = true;
            }
        }

        /// <summary>
        /// The count is clamped at zero, so an extra EndLoading cannot push it negative and hold
        /// off later loads. IsLoading turns off only when the last outstanding load ends: going
        /// from 2 to 1 keeps it on, and going from 1 to 0 clears it.
        /// </summary>
        private void EndLoading()
        {
            _loadingCount = Math.Max(0, _loadingCount - 1);
            if (_loadingCount == 0)
            {
                IsLoading = false;
            }
        }
        #endregion

        #region Timer and Refresh Properties

        /// <summary>
        /// The Tick event of a DispatcherTimer runs on the UI thread, so the handler can set
        /// controls directly.
        /// </summary>
        private DispatcherTimer _refreshTimer;
        private int _refreshIntervalSeconds = 30; // 30 seconds interval
        /// <summary>
        /// Seconds left until the next automatic refresh. RefreshTimer_Tick counts it down, and
        /// both the automatic refresh and the refresh button set it back to
        /// _refreshIntervalSeconds.
        /// </summary>
        private int _currentRefreshCount = 30; // Countdown timer
        private readonly Random _random = new Random();

        /// <summary>
        /// One client, created in the constructor and shared by every API call this window makes.
        /// </summary>
        private readonly ObvoTix.Services.StudentsApiClient _apiClient;
        #endregion

        #region Constructor
        /// <summary>
        /// Collections are created before DataContext is set, so the first binding pass sees real
        /// instances. Assigning SelectedYear and SelectedTerm can already start a refresh through
        /// OnFilterChanged when a default differs from the empty starting value.
        /// </summary>
        public AttendanceDashboard()
        {
            PickerDataService = new PickerDataService(); // Ensure dynamic picker values load
            _apiClient = ObvoTix.Services.StudentsApiClient.CreateLocal();
            // Initialize collections
            OverallStats = new ObservableCollection<OverallStat>();
            PercentageBreakdowns = new ObservableCollection<PercentageBreakdown>();
            ClassSummary = new ObservableCollection<ClassSummaryData>();
            ClassPerformance = new ObservableCollection<ClassPerformanceData>();
            BestAttendanceStudents = new ObservableCollection<AttendanceBasicModelData>();
            WorstAttendanceStudents = new ObservableCollection<AttendanceBasicModelData>();
            HolidaysAndActivities = new ObservableCollection<HolidayActivityData>();
            RecentAttendances = new ObservableCollection<RecentAttendanceData>();
            RecentSmsSent = new ObservableCollection<RecentSmsData>();
            ParentsAdded = new ObservableCollection<ParentTrackingData>();
            ParentsLeft = new ObservableCollection<ParentTrackingData>();
            ClassDayBoardingSummary = new ObservableCollection<ClassDayBoardingData>();

            // Initialize XAML components first
            InitializeComponent();

            // Force full UI binding
            this.DataContext = this;

            // Manually force initial values into bound properties
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedAttendanceDate = DateTime.Today;
            // A setter stays silent when the default equals the stored value, so both
            // notifications are raised again here to make sure the bound pickers show the
            // defaults.
            OnPropertyChanged(nameof(SelectedYear));
            OnPropertyChanged(nameof(SelectedTerm));
            // SelectedAttendanceDate already equals DateTime.Today from its field initializer, so
            // its setter skipped the header update above. The text is written directly here
            // instead.
            txtCurrentDate.Text = (SelectedAttendanceDate ?? DateTime.Today).ToString("dddd, MMMM d, yyyy");

            // Initialize timer and load data
            InitializeRefreshTimer();
            // LoadAllData fills the fixed sections at once and starts the day/boarding request.
            // LoadAllDataAsync is then started without being awaited, so the constructor returns
            // while its API calls are still pending.
            LoadAllData();
            _ = LoadAllDataAsync();
        }
        #endregion

        #region Timer Methods

        /// <summary>
        /// The timer ticks every second rather than once per interval so the countdown text can
        /// change each second. The Closed handler stops it, so no refresh or API call starts after
        /// the window closes.
        /// </summary>
        private void InitializeRefreshTimer()
        {
            _refreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _refreshTimer.Tick += RefreshTimer_Tick;
            _refreshTimer.Start();
            Closed += (s, e) => _refreshTimer.Stop();
        }

        /// <summary>
        /// Example: starting from 30, the 30th tick brings the count to 0, calls RefreshData and
        /// resets the count to 30, so the label shows 29 down to 1 and then 30 again. RefreshData
        /// is not awaited, so ticks keep counting while a load is pending.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            _currentRefreshCount--;

            if (_currentRefreshCount <= 0)
            {
                // Time to refresh
                RefreshData();
                _currentRefreshCount = _refreshIntervalSeconds; // Reset countdown
            }

            // Update countdown text
            txtNextRefresh.Text = $"Next refresh: {_currentRefreshCount}s";
        }
        #endregion

        #region Data Loading Methods
        /// <summary>
        /// Called only from the constructor. It fills every section from fixed rows except the
        /// overall stats, and its day/boarding request runs through the async void
        /// LoadDayBoardingSummary.
        /// </summary>
        private void LoadAllData()
        {
            LoadPercentageBreakdowns();
            LoadClassSummary();
            LoadClassPerformance();
            LoadBestWorstAttendance();
            LoadHolidaysAndActivities();
            LoadRecentActivities();
            LoadParentsTracking();
            LoadDayBoardingSummary();
        }

        /// <summary>
        /// Awaits the two API-backed loaders before and after the fixed-row loaders. The
        /// try/finally pairs BeginLoading with EndLoading, so IsLoading is cleared even when a
        /// loader throws.
        /// </summary>
        private async Task LoadAllDataAsync()
        {
            BeginLoading();
            try
            {
                // Awaited first, so the fixed sections are rebuilt only after the three dashboard
                // requests have finished or failed.
                await LoadOverallStatsAsync();
                LoadPercentageBreakdowns();
                LoadClassSummary();
                LoadClassPerformance();
                LoadBestWorstAttendance();
                LoadHolidaysAndActivities();
                LoadRecentActivities();
                LoadParentsTracking();
                await LoadDayBoardingSummaryAsync();
            }
            finally
            {
                EndLoading();
            }
        }

        /// <summary>
        /// Rebuilds six fixed class rows. Clearing first keeps repeated refreshes from duplicating
        /// them.
        /// </summary>
        private void LoadClassSummary()
        {
            ClassSummary.Clear();

            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 7", StudentCount = 145, ActiveParents = 132, AttendanceRate = 96.5 });
            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 8", StudentCount = 138, ActiveParents = 125, AttendanceRate = 95.8 });
            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 9", StudentCount = 142, ActiveParents = 130, AttendanceRate = 97.2 });
            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 10", StudentCount = 140, ActiveParents = 128, AttendanceRate = 96.0 });
            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 11", StudentCount = 135, ActiveParents = 122, AttendanceRate = 94.5 });
            ClassSummary.Add(new ClassSummaryData { ClassName = "Grade 12", StudentCount = 130, ActiveParents = 118, AttendanceRate = 93.8 });
        }

        /// <summary>
        /// async void so that event handlers, the timer and filter setters can call it without
        /// awaiting. Exceptions leaving an async void method are raised on the dispatcher, not to
        /// the caller. Calls can overlap, for example a tick arriving while a filter change is
        /// still loading.
        /// </summary>
        private async void RefreshData()
        {
            // Update timestamp
            if (txtLastUpdate != null)
            {
                // The time is written before the await, so it marks when the refresh started, not
                // when its data arrived.
                txtLastUpdate.Text = $"Last updated: {DateTime.Now:HH:mm:ss}";
            }

            await LoadAllDataAsync();

            // Update status text to show data is real-time
            if (txtRealTimeStatus != null)
            {
                txtRealTimeStatus.Text = "Live data connected";
            }
        }

        /// <summary>
        /// The tiles are cleared after the last await, just before the new tiles are added. They
        /// stay empty if any request fails, because the catch clears them and adds no tiles.
        /// </summary>
        private async Task LoadOverallStatsAsync()
        {
            // The three requests run one after another: total, by-class, then the date-bounded
            // dashboard. A failure in any of them jumps to the catch. Values written by earlier
            // steps, such as the per-class daily figures, stay on screen, except the total and its
            // change, which the catch resets.
            try
            {
                // Load total students using the by-class endpoint for accuracy
                var totalResponse = await _apiClient.GetDashboardTotalAsync(
                    SelectedYear, SelectedTerm
                );

                // N0 gives a whole number grouped in the current culture; under en-US, 1345
                // becomes 1,345.
                TotalStudentsValue = totalResponse.totalStudents.ToString("N0");
                TotalStudentsChange = "+0"; // no history yet

                // Fetch by-class dashboard data so we can calculate daily class attendance
                var classResponse = await _apiClient.GetDashboardByClassAsync(
                    SelectedYear, SelectedTerm
                );
                // A duplicate or null class name in this response makes ToDictionary throw inside
                // LoadDailyAttendanceByClass, and that exception lands in the catch below.
                LoadDailyAttendanceByClass(classResponse);

                // Calculate start/end of day for selected date
                var (attendanceFrom, attendanceTo) = GetSelectedDateRange();

                // Load dashboard metrics
                var response = await _apiClient.GetAttendanceDashboardAsync(
                    SelectedYear,
                    SelectedTerm,
                    attendanceFrom,
                    attendanceTo
                );

                var summary = response.Summary;

                OverallStats.Clear();

                // Each tile puts a + in front only of zero or positive changes, and negatives keep
                // the minus from ToString. Example: a TotalStudentsChange of 0 shows +0, and -4
                // shows -4.
                OverallStats.Add(new OverallStat { Icon = "👥", IconBackground = "#DBEAFE", 
                    Value = summary.TotalStudents.ToString("N0"), Label = "Total Students", 
                    SubLabel = "Year " + SelectedYear, 
                    Change = summary.TotalStudentsChange >= 0 ? $"+{summary.TotalStudentsChange}" : summary.TotalStudentsChange.ToString(),
                    ChangeColor = summary.TotalStudentsChange >= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#3B82F6" });

                // SubLabel counts everyone not marked absent, so 500 students with 20 absent shows
                // 480 students. The change uses one decimal and a % sign, so 1.26 shows as +1.3%.
                OverallStats.Add(new OverallStat { Icon = "✅", IconBackground = "#D1FAE5", 
                    Value = $"{summary.PresentTodayPercentage:F1}%", Label = "Present Today", 
                    SubLabel = $"{summary.TotalStudents - summary.AbsentToday} students",
                    Change = summary.PresentTodayChange >= 0 ? $"+{summary.PresentTodayChange:F1}%" : $"{summary.PresentTodayChange:F1}%",
                    ChangeColor = summary.PresentTodayChange >= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#10B981" });

                // For the absent and late tiles the colour test is reversed (<= 0 takes the first
                // colour), so a fall in absences gets the colour that a rise gets on the other
                // tiles. A zero change takes that same first colour on every tile.
                OverallStats.Add(new OverallStat { Icon = "❌", IconBackground = "#FEE2E2", 
                    Value = summary.AbsentToday.ToString("N0"), Label = "Absent Today", SubLabel = "students", 
                    Change = summary.AbsentTodayChange >= 0 ? $"+{summary.AbsentTodayChange}" : summary.AbsentTodayChange.ToString(),
                    ChangeColor = summary.AbsentTodayChange <= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#EF4444" });

                OverallStats.Add(new OverallStat { Icon = "⏰", IconBackground = "#FEF3C7", 
                    Value = summary.LateArrivals.ToString("N0"), Label = "Late Arrivals", SubLabel = "students",
                    Change = summary.LateArrivalsChange >= 0 ? $"+{summary.LateArrivalsChange}" : summary.LateArrivalsChange.ToString(),
                    ChangeColor = summary.LateArrivalsChange <= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#F59E0B" });

                OverallStats.Add(new OverallStat { Icon = "👨‍👩‍👧", IconBackground = "#EDE9FE", 
                    Value = summary.ActiveParents.ToString("N0"), Label = "Active Parents", SubLabel = "connected", 
                    Change = summary.ActiveParentsChange >= 0 ? $"+{summary.ActiveParentsChange}" : summary.ActiveParentsChange.ToString(),
                    ChangeColor = summary.ActiveParentsChange >= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#8B5CF6" });

                OverallStats.Add(new OverallStat { Icon = "📱", IconBackground = "#CCFBF1", 
                    Value = summary.SmsSentToday.ToString("N0"), Label = "SMS Sent Today", SubLabel = "messages",
                    Change = summary.SmsSentTodayChange >= 0 ? $"+{summary.SmsSentTodayChange}" : summary.SmsSentTodayChange.ToString(),
                    ChangeColor = summary.SmsSentTodayChange >= 0 ? "#10B981" : "#EF4444", 
                    ForegroundColor = "#14B8A6" });
            }
            catch (Exception ex)
            {
                // The error goes only to the console. The status text is set only when that
                // control exists.
                Console.WriteLine("Error loading dashboard total: " + ex.Message);
                OverallStats.Clear();
                // fallback
                TotalStudentsValue = "0";
                TotalStudentsChange = "+0";
                if (txtRealTimeStatus != null)
                {
                    txtRealTimeStatus.Text = "Dashboard total failed";
                }
            }
        }

        /// <summary>
        /// Turns the selected date into a whole-day range that includes both ends. Any time on the
        /// chosen day gives from as that day's midnight and to as one tick before the next
        /// midnight, which is 23:59:59.9999999. A null date gives (null, null), and
        /// GetAttendanceDashboardAsync then receives two nulls.
        /// </summary>
        private (DateTime? from, DateTime? to) GetSelectedDateRange()
        {
            if (SelectedAttendanceDate == null)
                return (null, null);

            var from = SelectedAttendanceDate.Value.Date;
            var to = from.AddDays(1).AddTicks(-1); // End of the selected day

            return (from, to);
        }

        /// <summary>
        /// The table is cleared before the request, so old rows disappear while it is pending. On
        /// failure the table stays empty, and the day and boarding totals keep their previous
        /// values.
        /// </summary>
        private async Task LoadDayBoardingSummaryAsync()
        {
            ClassDayBoardingSummary.Clear();
            try
            {
                var response = await _apiClient.GetDashboardBySectionAsync(
                    SelectedYear, SelectedTerm);

                PopulateDayBoardingFromSections(response);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading day/boarding summary: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the six class cards from the by-class response by exact, case-sensitive name match
        /// against SENIOR ONE through SENIOR SIX. Other class names are ignored, and a card with no
        /// match keeps 0 and a dash. A null list leaves every card in the reset state.
        /// </summary>
        private void LoadDailyAttendanceByClass(List<ClassDashboardData> classDataList)
        {
            // Reset all values first and class cards to empty state
            TxtDailyS1 = "0";
            TxtDailyS2 = "0";
            TxtDailyS3 = "0";
            TxtDailyS4 = "0";
            TxtDailyS5 = "0";
            TxtDailyS6 = "0";
            TxtDailyPgeS1 = "—";
            TxtDailyPgeS2 = "—";
            TxtDailyPgeS3 = "—";
            TxtDailyPgeS4 = "—";
            TxtDailyPgeS5 = "—";
            TxtDailyPgeS6 = "—";

            if (classDataList == null)
                return;

            // Convert class response to a lookup for easy access
            var classLookup = classDataList.ToDictionary(c => c.ClassName, c => c.TotalStudents);
            // Both lookups throw if two entries share a ClassName or a ClassName is null, so the
            // whole list is rejected rather than merged.
            var classPercentageLookup = classDataList.ToDictionary(c => c.ClassName, c => c.Percentage);

            // The card count is the class's TotalStudents from the server, not a count of students
            // present.
            if (classLookup.TryGetValue("SENIOR ONE", out var s1)) TxtDailyS1 = s1.ToString();
            if (classLookup.TryGetValue("SENIOR TWO", out var s2)) TxtDailyS2 = s2.ToString();
            if (classLookup.TryGetValue("SENIOR THREE", out var s3)) TxtDailyS3 = s3.ToString();
            if (classLookup.TryGetValue("SENIOR FOUR", out var s4)) TxtDailyS4 = s4.ToString();
            if (classLookup.TryGetValue("SENIOR FIVE", out var s5)) TxtDailyS5 = s5.ToString();
            if (classLookup.TryGetValue("SENIOR SIX", out var s6)) TxtDailyS6 = s6.ToString();

            // One decimal place: a Percentage of 87.26 shows as 87.3%.
            if (classPercentageLookup.TryGetValue("SENIOR ONE", out var p1)) TxtDailyPgeS1 = $"{p1:F1}%";
            if (classPercentageLookup.TryGetValue("SENIOR TWO", out var p2)) TxtDailyPgeS2 = $"{p2:F1}%";
            if (classPercentageLookup.TryGetValue("SENIOR THREE", out var p3)) TxtDailyPgeS3 = $"{p3:F1}%";
            if (classPercentageLookup.TryGetValue("SENIOR FOUR", out var p4)) TxtDailyPgeS4 = $"{p4:F1}%";
            if (classPercentageLookup.TryGetValue("SENIOR FIVE", out var p5)) TxtDailyPgeS5 = $"{p5:F1}%";
            if (classPercentageLookup.TryGetValue("SENIOR SIX", out var p6)) TxtDailyPgeS6 = $"{p6:F1}%";

            // Trigger UI update
            OnPropertyChanged(nameof(TxtDailyS1)); OnPropertyChanged(nameof(TxtDailyS2));
            OnPropertyChanged(nameof(TxtDailyS3)); OnPropertyChanged(nameof(TxtDailyS4));
            OnPropertyChanged(nameof(TxtDailyS5)); OnPropertyChanged(nameof(TxtDailyS6));
        }

        /// <summary>
        /// Counts students per class name from an attendance list instead of using server totals.
        /// Only the count cards are reset and set, so the percentage cards keep whatever they last
        /// showed. Example: three students whose ClassName is SENIOR TWO give TxtDailyS2 = 3.
        /// </summary>
        private void LoadDailyAttendanceByClassFromAttendance(List<BestAttendanceStudentDto> students)
        {
            TxtDailyS1 = "0";
            TxtDailyS2 = "0";
            TxtDailyS3 = "0";
            TxtDailyS4 = "0";
            TxtDailyS5 = "0";
            TxtDailyS6 = "0";

            if (students == null)
                return;

            // A null ClassName makes a null group key, which ToDictionary rejects with an
            // exception.
            var counts = students
                .GroupBy(s => s.ClassName)
                .ToDictionary(g => g.Key, g => g.Count());

            if (counts.TryGetValue("SENIOR ONE", out var s1)) TxtDailyS1 = s1.ToString();
            if (counts.TryGetValue("SENIOR TWO", out var s2)) TxtDailyS2 = s2.ToString();
            if (counts.TryGetValue("SENIOR THREE", out var s3)) TxtDailyS3 = s3.ToString();
            if (counts.TryGetValue("SENIOR FOUR", out var s4)) TxtDailyS4 = s4.ToString();
            if (counts.TryGetValue("SENIOR FIVE", out var s5)) TxtDailyS5 = s5.ToString();
            if (counts.TryGetValue("SENIOR SIX", out var s6)) TxtDailyS6 = s6.ToString();

            OnPropertyChanged(nameof(TxtDailyS1)); OnPropertyChanged(nameof(TxtDailyS2));
            OnPropertyChanged(nameof(TxtDailyS3)); OnPropertyChanged(nameof(TxtDailyS4));
            OnPropertyChanged(nameof(TxtDailyS5)); OnPropertyChanged(nameof(TxtDailyS6));
        }

        /// <summary>
        /// Fills the six tiles with fixed values, in the same order and styling as
        /// LoadOverallStatsAsync. Only the year label comes from the filter.
        /// </summary>
        private void LoadOverallStatsFallback()
        {
            OverallStats.Clear();

            OverallStats.Add(new OverallStat { Icon = "👥", IconBackground = "#DBEAFE", Value = "1,345", Label = "Total Students", SubLabel = "Year " + SelectedYear, Change = "+12", ChangeColor = "#10B981", ForegroundColor = "#3B82F6" });
            OverallStats.Add(new OverallStat { Icon = "✅", IconBackground = "#D1FAE5", Value = "94.5%", Label = "Present Today", SubLabel = "1,271 students", Change = "+2.3%", ChangeColor = "#10B981", ForegroundColor = "#10B981" });
            OverallStats.Add(new OverallStat { Icon = "❌", IconBackground = "#FEE2E2", Value = "72", Label = "Absent Today", SubLabel = "students", Change = "-8", ChangeColor = "#EF4444", ForegroundColor = "#EF4444" });
            OverallStats.Add(new OverallStat { Icon = "⏰", IconBackground = "#FEF3C7", Value = "28", Label = "Late Arrivals", SubLabel = "students", Change = "-5", ChangeColor = "#10B981", ForegroundColor = "#F59E0B" });

            OverallStats.Add(new OverallStat { Icon = "👨‍👩‍👧", IconBackground = "#EDE9FE", Value = "1,189", Label = "Active Parents", SubLabel = "88.4% of total", Change = "+23", ChangeColor = "#10B981", ForegroundColor = "#8B5CF6" });
            OverallStats.Add(new OverallStat { Icon = "📱", IconBackground = "#CCFBF1", Value = "45", Label = "SMS Sent Today", SubLabel = "All delivered", Change = "+8", ChangeColor = "#10B981", ForegroundColor = "#14B8A6" });
        }

        /// <summary>
        /// The first two rows are labelled with the current year and term. The four class rows
        /// after them take their values by index from parallel arrays, so those arrays must stay as
        /// long as classes.
        /// </summary>
        private void LoadPercentageBreakdowns()
        {
            PercentageBreakdowns.Clear();

            // Year breakdown
            PercentageBreakdowns.Add(new PercentageBreakdown
            {
                Category = $"Year {SelectedYear}",
                PresentPercentage = 94.5,
                AbsentPercentage = 4.2,
                LatePercentage = 1.3
            });

            // Term breakdown
            PercentageBreakdowns.Add(new PercentageBreakdown
            {
                Category = SelectedTerm,
                PresentPercentage = 93.8,
                AbsentPercentage = 4.8,
                LatePercentage = 1.4
            });

            // Class-wise breakdown (sample data)
            string[] classes = { "Grade 7", "Grade 8", "Grade 9", "Grade 10" };
            double[] present = { 96.2, 94.1, 91.5, 95.8 };
            double[] absent = { 2.8, 4.5, 6.2, 3.2 };
            double[] late = { 1.0, 1.4, 2.3, 1.0 };

            for (int i = 0; i < classes.Length; i++)
            {
                PercentageBreakdowns.Add(new PercentageBreakdown
                {
                    Category = classes[i],
                    PresentPercentage = present[i],
                    AbsentPercentage = absent[i],
                    LatePercentage = late[i]
                });
            }
        }

        /// <summary>
        /// Tuple fields are deconstructed by position into the foreach variables. The order must
        /// match: name, icon, icon background, students, parents, rate, badge background, colour.
        /// </summary>
        private void LoadClassPerformance()
        {
            ClassPerformance.Clear();

            var data = new[]
            {
                ("Grade 7", "🏫", "#DBEAFE", 40, 38, 95.0, "#D1FAE5", "#10B981"),
                ("Grade 8", "📚", "#EDE9FE", 38, 35, 92.1, "#FEF3C7", "#F59E0B"),
                ("Grade 9", "🎓", "#FCE7F3", 35, 30, 85.7, "#FEE2E2", "#EF4444"),
                ("Grade 10", "📖", "#CCFBF1", 32, 30, 93.8, "#D1FAE5", "#10B981")
            };

            foreach (var (className, icon, bg, students, parents, rate, badgeBg, color) in data)
            {
                // Every card gets the same CardBackground; only the badge and the rate colour vary
                // per row.
                ClassPerformance.Add(new ClassPerformanceData
                {
                    ClassName = className,
                    Icon = icon,
                    IconBackground = bg,
                    TotalStudents = students,
                    ActiveParents = parents,
                    AttendanceRate = rate,
                    AttendanceColor = color,
                    CardBackground = "#FFFFFF",
                    AttendanceBadgeBackground = badgeBg
                });
            }
        }

        /// <summary>
        /// Both lists are cleared and refilled from fixed rows. No sorting is applied, so the
        /// display order is the array order.
        /// </summary>
        private void LoadBestWorstAttendance()
        {
            BestAttendanceStudents.Clear();
            WorstAttendanceStudents.Clear();

            var best = new[]
            {
                ("Aarav Sharma", "Grade 7", 100.0),
                ("Priya Patel", "Grade 7", 99.5),
                ("Rahul Kumar", "Grade 8", 99.0),
                ("Sneha Reddy", "Grade 10", 98.5),
                ("Amit Singh", "Grade 7", 98.0)
            };

            foreach (var (name, className, percentage) in best)
            {
                BestAttendanceStudents.Add(new AttendanceBasicModelData
                {
                    StudentName = name,
                    ClassName = className,
                    AttendancePercentage = percentage
                });
            }

            var worst = new[]
            {
                ("Rohan Mehta", "Grade 9", 65.0),
                ("Kiran Nair", "Grade 8", 68.5),
                ("Nikhil Raj", "Grade 9", 72.0),
                ("Arjun Verma", "Grade 10", 75.5),
                ("Vikram Joshi", "Grade 7", 78.0)
            };

            foreach (var (name, className, percentage) in worst)
            {
                WorstAttendanceStudents.Add(new AttendanceBasicModelData
                {
                    StudentName = name,
                    ClassName = className,
                    AttendancePercentage = percentage
                });
            }
        }

        /// <summary>
        /// Event dates are plain display strings, so nothing here sorts or filters by date or by
        /// the selected filters.
        /// </summary>
        private void LoadHolidaysAndActivities()
        {
            HolidaysAndActivities.Clear();

            var data = new[]
            {
                ("🎄", "Christmas Holiday", "Dec 25, 2025", "Public Holiday", "#FFEBEE", "#C62828"),
                ("🎆", "New Year's Day", "Jan 1, 2026", "Public Holiday", "#E3F2FD", "#1E40AF"),
                ("🎉", "School Annual Day", "Jan 15, 2026", "School Activity", "#F3E5F5", "#7C3AED"),
                ("🏫", "Term 1 Begins", "Jan 20, 2026", "School Activity", "#E8F5E9", "#9333EA"),
                ("🎂", "Republic Day", "Jan 26, 2026", "Public Holiday", "#FFF3E0", "#D97706"),
                ("📚", "Science Exhibition", "Feb 10, 2026", "School Activity", "#E0F7FA", "#0891B2"),
                ("🏆", "Sports Day", "Feb 20, 2026", "School Activity", "#FCE4EC", "#DB2777")
            };

            foreach (var (icon, title, date, type, bgColor, textColor) in data)
            {
                HolidaysAndActivities.Add(new HolidayActivityData
                {
                    Icon = icon,
                    Title = title,
                    Date = date,
                    Type = type,
                    BackgroundColor = bgColor,
                    TextColor = textColor
                });
            }
        }

        /// <summary>
        /// Rebuilds two feeds from fixed rows. The relative times are literal text and stay the
        /// same across refreshes.
        /// </summary>
        private void LoadRecentActivities()
        {
            // Load recent attendances
            RecentAttendances.Clear();

            var attendances = new[]
            {
                ("Aarav Sharma", "Grade 7", "✅", "#D1FAE5", "Present", "#10B981", "2 min ago"),
                ("Priya Patel", "Grade 7", "✅", "#D1FAE5", "Present", "#10B981", "5 min ago"),
                ("Rahul Kumar", "Grade 8", "⏰", "#FEF3C7", "Late", "#F59E0B", "8 min ago"),
                ("Sneha Reddy", "Grade 10", "✅", "#D1FAE5", "Present", "#10B981", "12 min ago"),
                ("Amit Singh", "Grade 7", "❌", "#FEE2E2", "Absent", "#EF4444", "15 min ago")
            };

            foreach (var (name, className, icon, bg, status, color, time) in attendances)
            {
                // The same colour string fills both StatusBackground and IconBackground.
                RecentAttendances.Add(new RecentAttendanceData
                {
                    StudentName = name,
                    ClassName = className,
                    StatusIcon = icon,
                    StatusBackground = bg,
                    IconBackground = bg,
                    Status = status,
                    StatusColor = color,
                    Time = time
                });
            }

            // Load recent SMS
            RecentSmsSent.Clear();

            var sms = new[]
            {
                ("Parent of Aarav Sharma", "Your child was absent today", "1 min ago"),
                ("Parent of Rahul Kumar", "Your child arrived late", "3 min ago"),
                ("Parent of Amit Singh", "Your child was absent today", "8 min ago"),
                ("Parent of Rohan Mehta", "Attendance alert", "12 min ago"),
                ("Parent of Nikhil Raj", "Attendance reminder", "18 min ago")
            };

            foreach (var (recipient, message, time) in sms)
            {
                RecentSmsSent.Add(new RecentSmsData
                {
                    Recipient = recipient,
                    Message = message,
                    Time = time
                });
            }
        }

        /// <summary>
        /// Both parent lists come from fixed rows whose dates are display strings.
        /// </summary>
        private void LoadParentsTracking()
        {
            ParentsAdded.Clear();
            ParentsLeft.Clear();

            // New parents
            var added = new[]
            {
                ("Mrs. Sharma (Parent of Aarav)", "Jan 15, 2026"),
                ("Mr. Patel (Parent of Priya)", "Jan 16, 2026"),
                ("Mrs. Kumar (Parent of Rahul)", "Jan 17, 2026"),
                ("Mr. Reddy (Parent of Sneha)", "Jan 18, 2026")
            };

            foreach (var (parentName, date) in added)
            {
                ParentsAdded.Add(new ParentTrackingData
                {
                    ParentName = parentName,
                    Date = date
                });
            }

            // Left parents
            var left = new[]
            {
                ("Mr. Mehta (Parent of Rohan)", "Jan 10, 2026"),
                ("Mrs. Joshi (Parent of Vikram)", "Jan 8, 2026"),
                ("Mr. Verma (Parent of Arjun)", "Jan 5, 2026")
            };

            foreach (var (parentName, date) in left)
            {
                ParentsLeft.Add(new ParentTrackingData
                {
                    ParentName = parentName,
                    Date = date
                });
            }
        }
        #endregion

        #region Day/Boarding Summary Methods

        /// <summary>
        /// Async void counterpart of LoadDayBoardingSummaryAsync, called from LoadAllData. Callers
        /// cannot await it, so its result can arrive before or after the one from LoadAllDataAsync.
        /// PopulateDayBoardingFromSections clears the table again, so whichever request finishes
        /// last is what stays shown.
        /// </summary>
        private async void LoadDayBoardingSummary()
        {
            
            ClassDayBoardingSummary.Clear();
            
            try
            {
                // Fetch summary of day vs boarding students
                var response = await _apiClient.GetDashboardBySectionAsync(
                    SelectedYear, SelectedTerm);
                
                PopulateDayBoardingFromSections(response);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading day/boarding summary: " + ex.Message);
            }
        }

        /// <summary>
        /// Rows without a section are skipped. Rows without a class feed only the global totals,
        /// and those are shown only when no row carries a class. Class names are trimmed and
        /// compared case-insensitively, and the first spelling seen becomes the key. A section
        /// other than DAY or BOARDING still creates a class row, with zero counts.
        /// </summary>
        private void PopulateDayBoardingFromSections(List<DashboardBySectionItemDTO> items)
        {
            ClassDayBoardingSummary.Clear();

            // OrdinalIgnoreCase makes SENIOR ONE and Senior One one entry.
            var byClass = new Dictionary<string, (int day, int boarding)>(StringComparer.OrdinalIgnoreCase);
            bool hasClassRows = false;
            int globalDay = 0;
            int globalBoarding = 0;

            // A null list counts as empty, which takes the global path and shows 0 for both
            // totals.
            foreach (var item in items ?? new List<DashboardBySectionItemDTO>())
            {
                var className = item.Class?.Trim();
                var section = item.Section?.Trim();

                // A row with a blank or missing section adds to nothing, not even the class list.
                if (string.IsNullOrWhiteSpace(section))
                    continue;

                // Upper-casing with the invariant culture lets day, Day and DAY match the same
                // section.
                var normalizedSection = section.ToUpperInvariant();

                if (string.IsNullOrWhiteSpace(className))
                {
                    if (normalizedSection == "DAY")
                        globalDay += item.StudentCount;
                    else if (normalizedSection == "BOARDING")
                        globalBoarding += item.StudentCount;

                    continue;
                }

                // Set by any class row, even one whose section matches neither DAY nor BOARDING.
                hasClassRows = true;

                // The value tuple is copied out of the dictionary, so the updated copy must be
                // written back at the end of the loop. Without that write the added counts would
                // be lost.
                if (!byClass.TryGetValue(className, out var aggregates))
                {
                    aggregates = (0, 0);
                }

                if (normalizedSection == "DAY")
                    aggregates.day += item.StudentCount;
                else if (normalizedSection == "BOARDING")
                    aggregates.boarding += item.StudentCount;

                byClass[className] = aggregates;
            }

            // Example: rows (no class, DAY, 400) and (no class, BOARDING, 150) give totals of 400
            // and 150 and an empty table.
            if (!hasClassRows)
            {
                TotalDayStudentsValue = globalDay.ToString("N0");
                TotalBoardingStudentsValue = globalBoarding.ToString("N0");
                return;
            }

            int totalDay = 0;
            int totalBoarding = 0;

            // Rows are ordered by class name with the default string comparer, not in the order
            // the server sent them.
            foreach (var kvp in byClass.OrderBy(k => k.Key))
            {
                var className = kvp.Key;
                var (day, boarding) = kvp.Value;
                var total = day + boarding;

                totalDay += day;
                totalBoarding += boarding;

                // Example: 30 day and 10 boarding gives a total of 40, shown as 75.0% and 25.0%. A
                // class with only unknown sections has a total of 0 and shows 0.0% for both
                // instead of dividing by zero.
                var dayPercentage = total > 0 ? (double)day / total * 100 : 0;
                var boardingPercentage = total > 0 ? (double)boarding / total * 100 : 0;

                ClassDayBoardingSummary.Add(new ClassDayBoardingData
                {
                    ClassName = className,
                    DayStudents = day,
                    BoardingStudents = boarding,
                    TotalStudents = total,
                    DayPercentage = $"{dayPercentage:F1}%",
                    BoardingPercentage = $"{boardingPercentage:F1}%"
                });
            }

            // The grand totals sum only class rows. Once any class row exists, classless rows in
            // the same response are left out.
            TotalDayStudentsValue = totalDay.ToString("N0");
            TotalBoardingStudentsValue = totalBoarding.ToString("N0");
        }
        #endregion

        #region Filter Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A null or non-string selection is ignored. Assigning SelectedYear reloads only on a real
        /// change, while the RefreshData call here reloads every time.
        /// </summary>
        private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedYear = cmbYear?.SelectedItem as string;
            if (selectedYear != null)
            {
                SelectedYear = selectedYear;
                RefreshData();
            }
        }

        /// <summary>
        /// Same handling as the year picker, applied to the term.
        /// </summary>
        private void cmbTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedTerm = cmbTerm?.SelectedItem as string;
            if (selectedTerm != null)
            {
                SelectedTerm = selectedTerm;
                RefreshData();
            }
        }

        

        /// <summary>
        /// Resetting the countdown first puts the next automatic refresh a full interval after this
        /// manual one.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reset countdown and refresh immediately
            _currentRefreshCount = _refreshIntervalSeconds;
            RefreshData();
        }
        private void AttendanceDashboard_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }
        /// <summary>
        /// The dashboard is hidden, not closed, so its timer keeps running and refreshing while it
        /// is hidden. It shows again when the data-entry window closes.
        /// </summary>
        private void btnDataEntry_Click(object sender, RoutedEventArgs e)
        {
            // Hide dashboard window
            this.Hide();

            // Open Attendance Basic window
            var dataEntryWindow = new Pages.Attendance.AttendanceBasic();

            // Show dashboard again when Attendance Basic is closed
            dataEntryWindow.Closed += (s, args) =>
            {
                this.Show();
            };

            dataEntryWindow.Show();
        }

        /// <summary>
        /// Opened modally with this window as Owner; ShowDialog returns only after the page closes.
        /// </summary>
        private void OpenAutoAttendanceDevicePage_Click(object sender, RoutedEventArgs e)
        {
            var page = new AttendanceAutoDevicePage
            {
                Owner = this
            };

            page.ShowDialog();
        }
        #endregion

        #region Models

        /// <summary>
        /// One summary tile. The colour fields hold hex strings such as #10B981, and Change already
        /// carries its sign.
        /// </summary>
        public class OverallStat
        {
            public string Icon { get; set; }
            public string IconBackground { get; set; }
            public string Value { get; set; }
            public string Label { get; set; }
            public string SubLabel { get; set; }
            public string Change { get; set; }
            public string ChangeColor { get; set; }
            public string ForegroundColor { get; set; }
        }

        /// <summary>
        /// Present, absent and late shares for one category, stored as plain numbers without a %
        /// sign.
        /// </summary>
        public class PercentageBreakdown
        {
            public string Category { get; set; }
            public double PresentPercentage { get; set; }
            public double AbsentPercentage { get; set; }
            public double LatePercentage { get; set; }
        }

        public class ClassSummaryData
        {
            public string ClassName { get; set; }
            public int StudentCount { get; set; }
            public int ActiveParents { get; set; }
            public double AttendanceRate { get; set; }
        }

        public class ClassPerformanceData
        {
            public string ClassName { get; set; }
            public string Icon { get; set; }
            public string IconBackground { get; set; }
            public int TotalStudents { get; set; }
            public int ActiveParents { get; set; }
            public double AttendanceRate { get; set; }
            public string AttendanceColor { get; set; }
            public string CardBackground { get; set; }
            public string AttendanceBadgeBackground { get; set; }
        }

        public class AttendanceBasicModelData
        {
            public string StudentName { get; set; }
            public string ClassName { get; set; }
            public double AttendancePercentage { get; set; }
        }

        /// <summary>
        /// Date is display text, not a DateTime, so these rows cannot be sorted by date without
        /// parsing.
        /// </summary>
        public class ParentTrackingData
        {
            public string ParentName { get; set; }
            public string Date { get; set; }
        }

        public class RecentSmsData
        {
            public string Recipient { get; set; }
            public string Message { get; set; }
            public string Time { get; set; }
        }

        public class HolidayActivityData
        {
            public string Icon { get; set; }
            public string Title { get; set; }
            public string Date { get; set; }
            public string Type { get; set; }
            public string BackgroundColor { get; set; }
            public string TextColor { get; set; }
        }

        /// <summary>
        /// LoadRecentActivities fills StatusBackground and IconBackground with the same value.
        /// </summary>
        public class RecentAttendanceData
        {
            public string StudentName { get; set; }
            public string ClassName { get; set; }
            public string StatusIcon { get; set; }
            public string StatusBackground { get; set; }
            public string IconBackground { get; set; }
            public string Status { get; set; }
            public string StatusColor { get; set; }
            public string Time { get; set; }
        }

        /// <summary>
        /// The two percentages are stored preformatted with one decimal and a % sign, while the
        /// counts stay numeric.
        /// </summary>
        public class ClassDayBoardingData
        {
            public string ClassName { get; set; }
            public int DayStudents { get; set; }
            public int BoardingStudents { get; set; }
            public int TotalStudents { get; set; }
            public string DayPercentage { get; set; }
            public string BoardingPercentage { get; set; }
        }
        #endregion
    }

}
