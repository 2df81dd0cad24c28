/*
 * Drives a WPF dashboard window that shows student counts for an academic year and term, and acts
 * as its own binding source through INotifyPropertyChanged. Every load goes through
 * LoadDashboardFromApiAsync. That method first asks a count service for totals by class and
 * stream; if the answer is unsuccessful or empty, it fetches student lists for every class and
 * stream and aggregates them locally. Both paths fill the same shared fields, and SetupDataBinding
 * then turns the class-stream summaries into per-class totals, percentages and stream labels. A
 * version counter makes sure only the latest of overlapping loads writes its results, while the
 * navigation handlers hide this window until the window they open is closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObvoTix.Models;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Basic;
using ObvoTix.Services;
using ObvoTix.Pages.Basic;
using ObvoTix.Pages.Enrollment;

namespace ObvoTix.Pages.Assessment
{
    public partial class AssessmentHome : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the year and term lists and their defaults. It is read in the constructor, by
        /// every load whose filter is blank, and by bindings through the PickerDataService
        /// property.
        /// </summary>
        private readonly PickerDataService _pickerDataService = new();
        /// <summary>
        /// The list fields below are replaced wholesale on each completed load, so rows added to an
        /// older collection, for example by SimulateRealTimeUpdate, stop being shown. They stay
        /// null until the first load finishes.
        /// </summary>
        private ObservableCollection<RecentActivity>? _recentActivities;
        private ObservableCollection<NewStudent>? _newStudents;
        private ObservableCollection<BestPerformer>? _bestPerformers;
        private ObservableCollection<ClassStreamSummary>? _classStreamSummaries;
        /// <summary>
        /// Per-class distribution that SetupDataBinding rebuilds from the class-stream summaries.
        /// Once built it always has six entries in fixed class order.
        /// </summary>
        private ObservableCollection<ClassStudentDistribution>? _studentsByClass;
        /// <summary>
        /// Headline figures of the most recent completed load; SetupDataBinding and
        /// UpdateDashboardMetrics read TotalStudents and StudentsChangeText from it.
        /// </summary>
        private DashboardData? _dashboardData;
        /// <summary>
        /// Year and term of the load most recently started. It is set before any await, so the
        /// selection handlers and the refresh button use it even while that load is still running.
        /// It is null until the first load starts, which makes the selection handlers ignore
        /// changes made during construction.
        /// </summary>
        private DashboardFilter? _currentFilter;
        /// <summary>
        /// Incremented at the start of every load. A load that finds a different value after an
        /// await has been overtaken by a newer one, and it returns without touching any shared
        /// field or control.
        /// </summary>
        private int _loadVersion;
        // Summary stat backing fields
        private int _s1Total;
        private int _s2Total;
        private int _s3Total;
        private int _s4Total;
        private int _s5Total;
        private int _s6Total;
        private double _s1Percent;
        private double _s2Percent;
        private double _s3Percent;
        private double _s4Percent;
        private double _s5Percent;
        private double _s6Percent;

        /// <summary>
        /// These texts are shown only until the first load reaches SetupDataBinding. That method
        /// rewrites every one of them in the same "STREAM: n" form.
        /// </summary>
        private string _s1East = "EAST: 0";
        private string _s1South = "SOUTH: 0";
        private string _s1West = "WEST: 0";
        private string _s2East = "EAST: 0";
        private string _s2South = "SOUTH: 0";
        private string _s2West = "WEST: 0";
        private string _s3East = "EAST: 0";
        private string _s3South = "SOUTH: 0";
        private string _s3West = "WEST: 0";
        private string _s4East = "EAST: 0";
        private string _s4South = "SOUTH: 0";
        private string _s4West = "WEST: 0";
        private string _s5East = "EAST: 0";
        private string _s5South = "SOUTH: 0";
        private string _s5West = "WEST: 0";
        private string _s6East = "EAST: 0";
        private string _s6South = "SOUTH: 0";
        private string _s6West = "WEST: 0";
        /// <summary>
        /// Empty until PopulateFilterComboBoxes copies the service defaults in. LoadDataAsync
        /// treats a blank value as a request for the default.
        /// </summary>
        private string _selectedYear = string.Empty;
        private string _selectedTerm = string.Empty;
        /// <summary>
        /// Both card collections are created lazily by their property getters on first read.
        /// </summary>
        private ObservableCollection<PercentageCard>? _percentageCards;
        private ObservableCollection<ClassCard>? _classCards;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter below raises a
        /// change for itself without spelling out its name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// These are get-only, so they can only be assigned in the constructor. They are assigned
        /// before DataContext is set, so bindings find them on their first evaluation, since the
        /// properties never raise a change.
        /// </summary>
        public ICommand OpenDataGridCommand { get; }
        public ICommand OpenFormCommand { get; }
        public ICommand OpenEnrollmentCommand { get; }
        public ICommand OpenBasicCommand { get; }
        public ICommand OpenSubjectsCommand { get; }
        public ICommand OpenMarksCommand { get; }
        public ICommand OpenReportsCommand { get; }
        public ICommand OpenAdminCommand { get; }

        /// <summary>
        /// The setters index-map to the six class names in SetupDataBinding, S1 for the first
        /// through S6 for the sixth. They raise a notification on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public int S1Total { get => _s1Total; set { _s1Total = value; OnPropertyChanged(); } }
        public double S1Percent { get => _s1Percent; set { _s1Percent = value; OnPropertyChanged(); } }
        public string S1East { get => _s1East; set { _s1East = value; OnPropertyChanged(); } }
        public string S1South { get => _s1South; set { _s1South = value; OnPropertyChanged(); } }
        public string S1West { get => _s1West; set { _s1West = value; OnPropertyChanged(); } }
        public int S2Total { get => _s2Total; set { _s2Total = value; OnPropertyChanged(); } }
        public double S2Percent { get => _s2Percent; set { _s2Percent = value; OnPropertyChanged(); } }
        public string S2East { get => _s2East; set { _s2East = value; OnPropertyChanged(); } }
        public string S2South { get => _s2South; set { _s2South = value; OnPropertyChanged(); } }
        public string S2West { get => _s2West; set { _s2West = value; OnPropertyChanged(); } }
        public int S3Total { get => _s3Total; set { _s3Total = value; OnPropertyChanged(); } }
        public double S3Percent { get => _s3Percent; set { _s3Percent = value; OnPropertyChanged(); } }
        public string S3East { get => _s3East; set { _s3East = value; OnPropertyChanged(); } }
        public string S3South { get => _s3South; set { _s3South = value; OnPropertyChanged(); } }
        public string S3West { get => _s3West; set { _s3West = value; OnPropertyChanged(); } }
        public int S4Total { get => _s4Total; set { _s4Total = value; OnPropertyChanged(); } }
        public double S4Percent { get => _s4Percent; set { _s4Percent = value; OnPropertyChanged(); } }
        public string S4East { get => _s4East; set { _s4East = value; OnPropertyChanged(); } }
        public string S4South { get => _s4South; set { _s4South = value; OnPropertyChanged(); } }
        public string S4West { get => _s4West; set { _s4West = value; OnPropertyChanged(); } }
        public int S5Total { get => _s5Total; set { _s5Total = value; OnPropertyChanged(); } }
        public double S5Percent { get => _s5Percent; set { _s5Percent = value; OnPropertyChanged(); } }
        public string S5East { get => _s5East; set { _s5East = value; OnPropertyChanged(); } }
        public string S5South { get => _s5South; set { _s5South = value; OnPropertyChanged(); } }
        public string S5West { get => _s5West; set { _s5West = value; OnPropertyChanged(); } }
        public int S6Total { get => _s6Total; set { _s6Total = value; OnPropertyChanged(); } }
        public double S6Percent { get => _s6Percent; set { _s6Percent = value; OnPropertyChanged(); } }
        public string S6East { get => _s6East; set { _s6East = value; OnPropertyChanged(); } }
        public string S6South { get => _s6South; set { _s6South = value; OnPropertyChanged(); } }
        public string S6West { get => _s6West; set { _s6West = value; OnPropertyChanged(); } }

        /// <summary>
        /// Builds a new collection on each read and drops null or empty years, so a binding that
        /// reads it twice gets two separate collections.
        /// </summary>
        public ObservableCollection<string> Years => new(_pickerDataService.Years.Where(y => !string.IsNullOrEmpty(y)));

        /// <summary>
        /// Reads and writes straight through to the picker service; this window raises no change
        /// notification for it.
        /// </summary>
        public string DefaultYear
        {
            get => _pickerDataService.DefaultYear;
            set => _pickerDataService.DefaultYear = value;
        }

        /// <summary>
        /// Only a real change raises notifications. Each change also raises YearTermText, because
        /// that text is derived from both selections.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(YearTermText));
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
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(YearTermText));
                }
            }
        }

        /// <summary>
        /// For example, year "Y" and term "TERM ONE" give "Y - TERM ONE"; an empty term leaves a
        /// trailing " - ".
        /// </summary>
        public string YearTermText => SelectedYear + " - " + SelectedTerm;

        /// <summary>
        /// Exposes the same service instance the loads use, so bound pickers and the fallback
        /// defaults come from one source.
        /// </summary>
        public PickerDataService PickerDataService => _pickerDataService;

        public ObservableCollection<PercentageCard> PercentageCards
        {
            // The first read fills the collection from CardDataProvider and keeps it. After a set,
            // the provider is not consulted again.
            get => _percentageCards ??= new ObservableCollection<PercentageCard>(CardDataProvider.GetPercentageCards());
            set { _percentageCards = value; OnPropertyChanged(); }
        }

        public ObservableCollection<ClassCard> ClassCards
        {
            get => _classCards ??= new ObservableCollection<ClassCard>(CardDataProvider.GetClassCards());
            set { _classCards = value; OnPropertyChanged(); }
        }

        public AssessmentHome()
        {
            try
            {
                // Construction order matters: commands first, then the XAML tree, then
                // DataContext, then filter defaults, and only then the first load. That load runs
                // synchronously up to its first incomplete await, so _currentFilter is already set
                // when the constructor returns.
                OpenDataGridCommand = new RelayCommand(ExecuteOpenDataGrid);
                OpenFormCommand = new RelayCommand(ExecuteOpenForm);
                OpenEnrollmentCommand = new RelayCommand(ExecuteOpenEnrollment);
                // Runs the same BasicPage navigation as OpenDataGridCommand.
                OpenBasicCommand = new RelayCommand(ExecuteOpenDataGrid);
                OpenSubjectsCommand = new RelayCommand(ExecuteOpenSubjects);
                OpenMarksCommand = new RelayCommand(ExecuteOpenMarks);
                OpenReportsCommand = new RelayCommand(ExecuteOpenReports);
                OpenAdminCommand = new RelayCommand(ExecuteOpenAdmin);

                InitializeComponent();
                DataContext = this;
                // FindName returns null when no element has that name, so the button text is set
                // only if the XAML defines it.
                if (FindName("btnUserName") is Button userButton)
                {
                    userButton.Content = "Jane Doe";
                }
                txtUserRole.Text = "Assessment Officer";
                PopulateFilterComboBoxes();
                // The task is discarded because LoadDataAsync catches its own exceptions and
                // reports them in a message box.
                _ = LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "AssessmentHome failed to initialize.\n\n" + BuildExceptionDetails(ex),
                    "AssessmentHome Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // After the full exception chain is shown, the exception is rethrown with its
                // original stack, so the code creating the window still sees the failure.
                throw;
            }
        }

        private void PopulateFilterComboBoxes()
        {
            // Seeds both selections from the service defaults. _currentFilter is still null here,
            // so any selection events this causes are ignored by the handlers.
            SelectedYear = _pickerDataService.DefaultYear;
            SelectedTerm = _pickerDataService.DefaultTerm;
        }

        private async Task LoadDataAsync()
        {
            try
            {
                // Blank selections fall back to the service defaults, and the term is normalized
                // before the request. Any exception, including one from the count call, ends in a
                // message box instead of propagating.
                var year = string.IsNullOrWhiteSpace(SelectedYear) ? _pickerDataService.DefaultYear : SelectedYear;
                var term = NormalizeTermForApi(string.IsNullOrWhiteSpace(SelectedTerm) ? _pickerDataService.DefaultTerm : SelectedTerm);
                await LoadDashboardFromApiAsync(year, term, updateRefreshTime: true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load data from API: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads all students for the given year/term to compute class counts, derived stats, and lists.
        /// </summary>
        private async Task<List<StudentLoadClientDto>> LoadAllStudentsForDashboardAsync(StudentsApiClient api, string? academicYear, string? term)
        {
            // Collects and de-duplicates students across every class and stream in one pass.
            var allStudents = new List<StudentLoadClientDto>();
            // This sends 30 requests at once: for each of the six classes, one request per stream
            // plus one without a stream filter.
            var classes = new[] { "SENIOR ONE", "SENIOR TWO", "SENIOR THREE", "SENIOR FOUR", "SENIOR FIVE", "SENIOR SIX" };
            var streams = new[] { "EAST", "SOUTH", "NORTH", "WEST" };

            var tasks = new List<Task<IReadOnlyList<StudentLoadClientDto>>>();
            foreach (var cls in classes)
            {
                foreach (var stream in streams)
                {
                    tasks.Add(api.LoadStudentsAsync(academicYear, term, cls, stream));
                }
                tasks.Add(api.LoadStudentsAsync(academicYear, term, cls, null));
            }

            // Each request is wrapped so that a failure yields an empty list instead of failing
            // the whole WhenAll. A class or stream whose request fails contributes no students,
            // and nothing reports it.
            var results = await Task.WhenAll(tasks.Select(HandleLoadStudentsTaskAsync));
            foreach (var r in results)
            {
                allStudents.AddRange(r);
            }

            // A student returned by several requests keeps one row per StudentTermId: the first
            // occurrence in class-then-stream request order. If StudentTermId 7 comes back from
            // both the SENIOR ONE EAST request and the SENIOR ONE class-wide request, only the
            // EAST copy survives.
            return allStudents.GroupBy(s => s.StudentTermId).Select(g => g.First()).ToList();
        }

        private async Task<IReadOnlyList<StudentLoadClientDto>> HandleLoadStudentsTaskAsync(Task<IReadOnlyList<StudentLoadClientDto>> task)
        {
            try
            {
                // ConfigureAwait(false) applies only to this wrapper. The WhenAll await in the
                // caller still resumes on the window's context before the results reach UI state.
                return await task.ConfigureAwait(false);
            }
            catch
            {
                // Any exception, whatever its type, becomes an empty result, so a failing request
                // looks the same as a class or stream with no students.
                return Array.Empty<StudentLoadClientDto>();
            }
        }

        /// <summary>
        /// Aggregates dashboard metrics from actual student data (fallback when count API not available).
        /// </summary>
        private DashboardData AggregateDashboardData(int totalStudents, List<StudentLoadClientDto> students)
        {
            // Counts distinct non-blank class names ignoring case, so "Senior One" and "SENIOR
            // ONE" count as one class.
            var totalClasses = students.Select(c => c.Class).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            var activeCount = students.Count(s => string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase));
            // The pass rate here is the share of students whose Status is ACTIVE in any case, as a
            // percentage rounded to one decimal. For example, 45 active out of 60 gives 75.0. Zero
            // students gives 0 instead of dividing by zero.
            var passRate = totalStudents == 0 ? 0 : Math.Round((double)activeCount / totalStudents * 100, 1);
            return new DashboardData
            {
                TotalStudents = totalStudents,
                TotalClasses = totalClasses,
                AverageScore = 0,
                PassRate = passRate,
                StudentsChange = 0,
                StudentsChangeText = "API data loaded",
                NewClasses = 0,
                ScoreChange = 0,
                PassRateChange = 0
            };
        }

        private ObservableCollection<RecentActivity> GenerateRecentActivitiesFromData(List<StudentLoadClientDto> students)
        {
            // Always produces three rows: total loaded, recent admissions and active count.
            var activities = new ObservableCollection<RecentActivity>
            {
                new RecentActivity
                {
                    Activity = "Students Loaded",
                    Details = $"{students.Count} students loaded from Term table",
                    Time = "Just now"
                }
            };

            // The cutoff is today's date minus seven days, inclusive, with times ignored, so an
            // entry dated exactly seven days ago still counts. Students without an entry date
            // never count.
            var recentCount = students.Count(s => s.EntryDate.HasValue && s.EntryDate.Value.Date >= DateTime.Today.AddDays(-7));
            activities.Add(new RecentActivity
            {
                Activity = "Recent Admissions",
                Details = $"{recentCount} students joined in the last 7 days",
                Time = DateTime.Now.ToString("HH:mm")
            });

            var activeCount = students.Count(s => string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase));
            activities.Add(new RecentActivity
            {
                Activity = "Active Students Snapshot",
                Details = $"{activeCount} active students in current filter",
                Time = DateTime.Now.ToString("HH:mm")
            });

            return activities;
        }

        private ObservableCollection<NewStudent> GenerateNewStudentsFromData(List<StudentLoadClientDto> students)
        {
            // Takes the newest five by entry date; a missing date sorts as DateTime.MinValue and
            // so comes last. Concatenating a null name part gives an empty string, so a student
            // with only a last name shows just that after Trim. Fewer than five students gives a
            // shorter list.
            return new ObservableCollection<NewStudent>(students
                .OrderByDescending(s => s.EntryDate ?? DateTime.MinValue)
                .Take(5)
                .Select(s => new NewStudent
                {
                    Name = (s.FirstName + " " + s.LastName).Trim(),
                    Class = s.Class ?? "Unknown",
                    DateJoined = s.EntryDate?.ToString("MMM dd, yyyy") ?? "N/A",
                    AvatarUrl = ""
                })
                .ToList());
        }

        private ObservableCollection<BestPerformer> GenerateBestPerformersFromData(List<StudentLoadClientDto> students)
        {
            // Picks five students by most recent ModifiedDate, with ties broken by last name. They
            // are ranked 1 to 5 by position, and Score and Grade are fixed values rather than
            // computed from marks.
            return new ObservableCollection<BestPerformer>(students
                .OrderByDescending(s => s.ModifiedDate ?? DateTime.MinValue)
                .ThenBy(s => s.LastName)
                .Take(5)
                .Select((s, index) => new BestPerformer
                {
                    Rank = index + 1,
                    Name = (s.FirstName + " " + s.LastName).Trim(),
                    Class = s.Class ?? "Unknown",
                    Score = 0,
                    Grade = "N/A"
                })
                .ToList());
        }

        private ObservableCollection<ClassStreamSummary> AggregateClassStreamSummary(List<StudentLoadClientDto> students)
        {
            var summaries = new ObservableCollection<ClassStreamSummary>();
            // Groups on the exact Class and Stream pair using case-sensitive string equality, so
            // "East" and "EAST" form separate rows. A null class becomes "Unknown".
            var grouped = students
                .GroupBy(s => new { s.Class, s.Stream })
                .Select(g => new ClassStreamSummary
                {
                    ClassName = g.Key.Class ?? "Unknown",
                    Stream = g.Key.Stream ?? "",
                    TotalStudents = g.Count(),
                    AverageScore = 0,
                    PassRate = "N/A",
                    TopPerformer = "N/A"
                })
                .ToList();

            foreach (var item in grouped)
            {
                summaries.Add(item);
            }

            return summaries;
        }

        private void SetupDataBinding()
        {
            // Both load paths assign all five fields before calling here, so this guard only stops
            // a call made before any load has completed.
            if (_recentActivities == null || _newStudents == null || _bestPerformers == null || _classStreamSummaries == null || _dashboardData == null)
                return;

            // ItemsSource is set in code rather than bound, so every load must come through here
            // again to show its new collections.
            lvRecentActivities.ItemsSource = _recentActivities;
            lvNewComers.ItemsSource = _newStudents;
            lvBestPerformers.ItemsSource = _bestPerformers;
            lvClassStreamSummary.ItemsSource = _classStreamSummaries;
            _studentsByClass = BuildStudentsByClassDistribution(_classStreamSummaries);

            // The two setter arrays share this array's index order: index 0 writes S1Total and
            // S1Percent for SENIOR ONE, and so on. Reordering one array without the others would
            // put figures on the wrong class.
            var classes = new[] { "SENIOR ONE", "SENIOR TWO", "SENIOR THREE", "SENIOR FOUR", "SENIOR FIVE", "SENIOR SIX" };
            var setters = new Action<int>[] {
                v => S1Total = v, v => S2Total = v, v => S3Total = v,
                v => S4Total = v, v => S5Total = v, v => S6Total = v };
            var setP = new Action<double>[] {
                v => S1Percent = v, v => S2Percent = v, v => S3Percent = v,
                v => S4Percent = v, v => S5Percent = v, v => S6Percent = v };

            for (int i = 0; i < classes.Length; i++)
            {
                // BuildStudentsByClassDistribution emits one entry for each of these same six
                // names, so the lookup always finds a match.
                var cd = _studentsByClass.FirstOrDefault(c => c.ClassName == classes[i]);
                if (cd != null)
                {
                    setters[i](cd.TotalStudents);
                    setP[i](cd.PercentOfTotal);
                }
            }

            // Update minimal UI labels
            var s1 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR ONE");
            // Only EAST, SOUTH and WEST get labels; NORTH students are included in each class
            // total but have no label. An empty stream still shows "EAST: 0", because the
            // distribution always lists all four streams.
            if (s1 != null)
            {
                var eastS1 = s1.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S1East = $"EAST: {eastS1?.TotalStudents ?? 0}";
                var southS1 = s1.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S1South = $"SOUTH: {southS1?.TotalStudents ?? 0}";
                var westS1 = s1.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S1West = $"WEST: {westS1?.TotalStudents ?? 0}";
            }

            // The same pattern repeats for each remaining class, differing only in the class name
            // and the target properties.
            var s2 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR TWO");
            if (s2 != null)
            {
                var eastS2 = s2.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S2East = $"EAST: {eastS2?.TotalStudents ?? 0}";
                var southS2 = s2.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S2South = $"SOUTH: {southS2?.TotalStudents ?? 0}";
                var westS2 = s2.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S2West = $"WEST: {westS2?.TotalStudents ?? 0}";
            }

            var s3 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR THREE");
            if (s3 != null)
            {
                var eastS3 = s3.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S3East = $"EAST: {eastS3?.TotalStudents ?? 0}";
                var southS3 = s3.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S3South = $"SOUTH: {southS3?.TotalStudents ?? 0}";
                var westS3 = s3.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S3West = $"WEST: {westS3?.TotalStudents ?? 0}";
            }

            var s4 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR FOUR");
            if (s4 != null)
            {
                var eastS4 = s4.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S4East = $"EAST: {eastS4?.TotalStudents ?? 0}";
                var southS4 = s4.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S4South = $"SOUTH: {southS4?.TotalStudents ?? 0}";
                var westS4 = s4.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S4West = $"WEST: {westS4?.TotalStudents ?? 0}";
            }

            var s5 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR FIVE");
            if (s5 != null)
            {
                var eastS5 = s5.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S5East = $"EAST: {eastS5?.TotalStudents ?? 0}";
                var southS5 = s5.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S5South = $"SOUTH: {southS5?.TotalStudents ?? 0}";
                var westS5 = s5.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S5West = $"WEST: {westS5?.TotalStudents ?? 0}";
            }

            var s6 = _studentsByClass.FirstOrDefault(c => c.ClassName == "SENIOR SIX");
            if (s6 != null)
            {
                var eastS6 = s6.Streams.FirstOrDefault(s => s.Stream == "EAST");
                S6East = $"EAST: {eastS6?.TotalStudents ?? 0}";
                var southS6 = s6.Streams.FirstOrDefault(s => s.Stream == "SOUTH");
                S6South = $"SOUTH: {southS6?.TotalStudents ?? 0}";
                var westS6 = s6.Streams.FirstOrDefault(s => s.Stream == "WEST");
                S6West = $"WEST: {westS6?.TotalStudents ?? 0}";
            }

            // UpdateDashboardMetrics writes the same two texts again right after this call. "N0"
            // uses the current culture's group separator, for example 1234 becomes "1,234" in
            // English cultures.
            txtTotalStudents.Text = _dashboardData.TotalStudents.ToString("N0");
            txtStudentsChange.Text = _dashboardData.StudentsChangeText;
        }

        private ObservableCollection<ClassStudentDistribution> BuildStudentsByClassDistribution(ObservableCollection<ClassStreamSummary> summaries)
        {
            var classOrder = new[] { "SENIOR ONE", "SENIOR TWO", "SENIOR THREE", "SENIOR FOUR", "SENIOR FIVE", "SENIOR SIX" };
            var streamOrder = new[] { "EAST", "NORTH", "SOUTH", "WEST" };
            // The denominator includes every summary, even classes outside the six names such as
            // "Unknown", so the six class percentages can sum to less than 100. Worked case:
            // SENIOR ONE/EAST 30, SENIOR ONE/WEST 10 and SENIOR TWO/EAST 60 give an overall total
            // of 100. SENIOR ONE then gets 40 students and 40%, EAST 30 students and 75% of its
            // class, and NORTH and SOUTH 0.
            var overallTotal = summaries.Sum(s => s.TotalStudents);
            var result = new ObservableCollection<ClassStudentDistribution>();

            foreach (var className in classOrder)
            {
                // Matching is exact and case-sensitive, so a summary named "Senior One" counts
                // toward the overall total but toward no class.
                var classSummaries = summaries.Where(s => s.ClassName == className).ToList();
                var classTotal = classSummaries.Sum(x => x.TotalStudents);
                var accentBrush = ResolveClassAccentBrush(className);
                // Summaries that share a stream within a class are summed into one entry. A null
                // Stream would still throw, which is why the summary builders turn a null stream
                // into "".
                var streamCounts = classSummaries.GroupBy(s => s.Stream).ToDictionary(g => g.Key, g => g.Sum(x => x.TotalStudents));

                var distribution = new ClassStudentDistribution
                {
                    ClassName = className,
                    TotalStudents = classTotal,
                    PercentOfTotal = overallTotal <= 0 ? 0 : classTotal * 100.0 / overallTotal,
                    AccentBrush = accentBrush,
                    Streams = new ObservableCollection<StreamStudentCount>()
                };

                // All four streams are emitted in fixed order, even with zero students. Counts
                // under any other key, such as "" for a missing stream, stay in the class total
                // but get no entry here, so stream percentages can sum to less than 100.
                foreach (var stream in streamOrder)
                {
                    var total = streamCounts.TryGetValue(stream, out var n) ? n : 0;
                    distribution.Streams.Add(new StreamStudentCount
                    {
                        Stream = stream,
                        TotalStudents = total,
                        PercentOfClass = classTotal <= 0 ? 0 : total * 100.0 / classTotal
                    });
                }

                result.Add(distribution);
            }

            return result;
        }

        private static int GetClassSortKey(string className)
        {
            // Maps the six class names to 1 through 6 and every other name to int.MaxValue, so
            // unknown classes sort after all known ones when this is used as an ordering key.
            return className switch
            {
                "SENIOR ONE" => 1,
                "SENIOR TWO" => 2,
                "SENIOR THREE" => 3,
                "SENIOR FOUR" => 4,
                "SENIOR FIVE" => 5,
                "SENIOR SIX" => 6,
                _ => int.MaxValue
            };
        }

        private Brush ResolveClassAccentBrush(string className)
        {
            // FindResource throws when the key is found in neither the window's nor the
            // application's resources, so all six brush keys must exist. An unrecognised class
            // name reuses the PrimaryBlue brush.
            return className switch
            {
                "SENIOR ONE" => (Brush)FindResource("PrimaryBlue"),
                "SENIOR TWO" => (Brush)FindResource("SuccessGreen"),
                "SENIOR THREE" => (Brush)FindResource("Teal"),
                "SENIOR FOUR" => (Brush)FindResource("Purple"),
                "SENIOR FIVE" => (Brush)FindResource("WarningOrange"),
                "SENIOR SIX" => (Brush)FindResource("DangerRed"),
                _ => (Brush)FindResource("PrimaryBlue")
            };
        }

        private async Task ApplyFilterAsync(string academicYear, string term)
        {
            try
            {
                // Reloads for the new filter without stamping the refresh time. The term is
                // normalized again, which leaves an already normalized value unchanged, and errors
                // are shown with the full exception chain.
                await LoadDashboardFromApiAsync(academicYear, NormalizeTermForApi(term), updateRefreshTime: false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to apply filter.\n\n" + BuildExceptionDetails(ex),
                    "Filter Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void UpdateFooter(bool updateRefreshTime)
        {
            // The filter text is rewritten whenever a filter exists, but the refresh time only
            // when asked, so filter changes keep the previous refresh stamp.
            if (_currentFilter != null)
            {
                txtActiveFilter.Text = "Year: " + _currentFilter.AcademicYear + " | Term: " + _currentFilter.Term;
            }

            if (updateRefreshTime)
            {
                txtLastRefresh.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            }
        }

        private void UpdateDashboardMetrics(DashboardData data)
        {
            // Repeats the two writes at the end of SetupDataBinding, from the data passed in.
            txtTotalStudents.Text = data.TotalStudents.ToString("N0");
            txtStudentsChange.Text = data.StudentsChangeText;
        }

        private void CmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Pairs the newly selected year with the term of the last started load. Rapid changes
            // start overlapping loads, and the version counter lets only the newest one write.
            if (!string.IsNullOrEmpty(SelectedYear) && _currentFilter != null)
            {
                _ = ApplyFilterAsync(SelectedYear, NormalizeTermForApi(_currentFilter.Term));
            }
        }

        private void btnAdimn_Click(object sender, RoutedEventArgs e)
        {
            // The click handlers below forward to the same navigation methods the commands use.
            ExecuteOpenAdmin();
        }

        private void btnBasic_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenBasic();
        }

        private void btnSubjects_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenSubjects();
        }

        private void btnMarks_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenMarks();
        }

        private void btnReports_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenReports();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            OpenHelpDocumentation();
        }

        private void CmbTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirror of the year handler: the new term is paired with the year of the last started
            // load.
            if (!string.IsNullOrEmpty(SelectedTerm) && _currentFilter != null)
            {
                _ = ApplyFilterAsync(_currentFilter.AcademicYear, NormalizeTermForApi(SelectedTerm));
            }
        }

        /// <summary>Flattens nested exceptions for diagnostics.</summary>
        private static string BuildExceptionDetails(Exception ex)
        {
            // Walks the InnerException chain from the outer exception inward, numbering each
            // level. An InvalidOperationException wrapping an IOException gives "[0]
            // InvalidOperationException: ..." with its stack trace, then "[1] IOException: ...".
            // An exception that was never thrown has no stack trace, so that part is skipped for
            // it.
            var sb = new StringBuilder();
            var depth = 0;
            Exception? current = ex;
            while (current != null)
            {
                sb.AppendLine($"[{depth}] {current.GetType().Name}: {current.Message}");
                if (!string.IsNullOrWhiteSpace(current.StackTrace))
                    sb.AppendLine(current.StackTrace);
                current = current.InnerException;
                depth++;
            }
            return sb.ToString();
        }

        private void btnBasicPopup_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenBasic();
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the refresh runs, so repeated clicks cannot start
            // overlapping refreshes from here. The finally block re-enables it whether the load
            // succeeds or fails.
            btnRefresh.Content = "Refreshing...";
            btnRefresh.IsEnabled = false;
            try
            {
                _ = StudentsApiClient.CreateDefault();
                // Reuses the year and term of the last started load rather than the current
                // selections, falling back to the service defaults before any load has started.
                var academicYear = _currentFilter?.AcademicYear ?? _pickerDataService.DefaultYear;
                var term = NormalizeTermForApi(_currentFilter?.Term ?? _pickerDataService.DefaultTerm);
                await LoadDashboardFromApiAsync(academicYear, term, updateRefreshTime: true);
            }
            catch (Exception ex)
            {
                // Exceptions are caught here because this async void handler has no caller that
                // could observe them.
                MessageBox.Show("Failed to refresh data: " + ex.Message, "Refresh Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnRefresh.Content = "Refresh Data";
                btnRefresh.IsEnabled = true;
            }
        }

        private async Task LoadDashboardFromApiAsync(string academicYear, string term, bool updateRefreshTime)
        {
            // The filter is recorded before any await, so it reflects the newest request even if
            // that request is later overtaken or fails.
            _currentFilter = new DashboardFilter { AcademicYear = academicYear, Term = term };
            // Captures this load's number. After each await, the comparison below drops the
            // results of a load that a newer one has overtaken, so a slower, older response cannot
            // overwrite newer data.
            var version = ++_loadVersion;

            // Primary: use the student count by year/term API
            var countApi = StudentsBasicApiClient.CreateDefault();
            // An exception from this call is not caught here; it reaches the caller's handler and
            // no fallback is tried. Only a response that reports failure or carries no data leads
            // to the student-list path.
            var countResponse = await countApi.GetStudentCountByYearTermAsync(academicYear, term);
            if (version != _loadVersion) return;

            if (countResponse.Success && countResponse.Data != null)
            {
                var countData = countResponse.Data;
                // TotalClasses is the number of ByClass entries, or 0 when ByClass is missing.
                _dashboardData = new DashboardData
                {
                    TotalStudents = countData.TotalStudents,
                    TotalClasses = countData.ByClass?.Count ?? 0,
                    AverageScore = 0,
                    PassRate = 0,
                    StudentsChange = 0,
                    StudentsChangeText = "API data loaded",
                    NewClasses = 0,
                    ScoreChange = 0,
                    PassRateChange = 0
                };

                _classStreamSummaries = CreateClassStreamSummariesFromCountData(countData);
                _recentActivities = GenerateRecentActivitiesFromCountData(countData);
                // The count response has no per-student data, so the newcomer and performer lists
                // are emptied rather than left over from a previous load.
                _newStudents = new ObservableCollection<NewStudent>();
                _bestPerformers = new ObservableCollection<BestPerformer>();

                // SetupDataBinding needs all five fields assigned, which is why it comes after
                // them. UpdateFooter then shows the filter that was just loaded.
                SetupDataBinding();
                UpdateDashboardMetrics(_dashboardData);
                UpdateFooter(updateRefreshTime);
                return;
            }

            // Fallback: aggregate from student list API
            var api = StudentsApiClient.CreateDefault();
            // Failed requests come back empty, so a partial outage shows lower counts instead of
            // an error.
            var students = await LoadAllStudentsForDashboardAsync(api, academicYear, term);
            // Checked again because the student requests are awaited separately from the count
            // call.
            if (version != _loadVersion) return;

            _classStreamSummaries = AggregateClassStreamSummary(students);
            _dashboardData = AggregateDashboardData(students.Count, students);

            _recentActivities = GenerateRecentActivitiesFromData(students);
            _newStudents = GenerateNewStudentsFromData(students);
            _bestPerformers = GenerateBestPerformersFromData(students);

            SetupDataBinding();
            UpdateDashboardMetrics(_dashboardData);
            UpdateFooter(updateRefreshTime);
        }

        private ObservableCollection<ClassStreamSummary> CreateClassStreamSummariesFromCountData(StudentCountData countData)
        {
            var summaries = new ObservableCollection<ClassStreamSummary>();
            // A missing class-stream list yields no summaries, which later appears as zero
            // students in every class.
            if (countData.ByClassAndStream == null) return summaries;

            foreach (var item in countData.ByClassAndStream)
            {
                summaries.Add(new ClassStreamSummary
                {
                    ClassName = item.Class ?? "Unknown",
                    Stream = item.Stream ?? "",
                    TotalStudents = item.StudentCount,
                    AverageScore = 0,
                    PassRate = "N/A",
                    TopPerformer = "N/A"
                });
            }

            return summaries;
        }

        private ObservableCollection<RecentActivity> GenerateRecentActivitiesFromCountData(StudentCountData countData)
        {
            // Three rows mirroring the student-list version, but based on counts. ByClass and
            // ByClassAndStream may be null, in which case their rows show 0.
            var activities = new ObservableCollection<RecentActivity>
            {
                new RecentActivity
                {
                    Activity = "Students Loaded",
                    Details = $"{countData.TotalStudents} students loaded from count API",
                    Time = "Just now"
                }
            };

            activities.Add(new RecentActivity
            {
                Activity = "Class Distribution",
                Details = $"{countData.ByClass?.Count ?? 0} classes loaded",
                Time = DateTime.Now.ToString("HH:mm")
            });

            var totalClassStreams = countData.ByClassAndStream?.Count ?? 0;
            activities.Add(new RecentActivity
            {
                Activity = "Stream Distribution",
                Details = $"{totalClassStreams} class-stream combinations",
                Time = DateTime.Now.ToString("HH:mm")
            });

            return activities;
        }

        private string NormalizeTermForApi(string? value)
        {
            // Blank input returns the service default as is, without going through the mapping
            // below.
            if (string.IsNullOrWhiteSpace(value))
                return _pickerDataService.DefaultTerm;

            // The value is trimmed and upper-cased, and digit forms are spelled out: " term 2 "
            // becomes "TERM TWO". Anything else comes back only upper-cased, so "Term Three"
            // becomes "TERM THREE", and a second call returns the same value.
            var raw = value.Trim().ToUpperInvariant();
            return raw switch
            {
                "TERM 1" => "TERM ONE",
                "TERM 2" => "TERM TWO",
                "TERM 3" => "TERM THREE",
                _ => raw
            };
        }

        // ========== POPUP EVENT HANDLERS ==========

        // Profile Popup Handlers
        private void ProfileAction_Click(object sender, RoutedEventArgs e)
        {
            // Acts only on a Button whose Tag is a string. Known tags get their own message, and
            // any other tag is echoed back in a generic one.
            if (sender is Button btn)
            {
                var tag = btn.Tag as string;
                if (tag != null)
                {
                    switch (tag)
                    {
                        case "ViewProfile":
                            MessageBox.Show("Profile details (UI placeholder).", "Profile", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "EditProfile":
                            MessageBox.Show("Edit profile (UI placeholder).", "Profile", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "ChangePassword":
                            MessageBox.Show("Change password (UI placeholder).", "Security", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case "SignOut":
                            MessageBox.Show("Signed out (UI placeholder).", "Sign out", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        default:
                            MessageBox.Show("Action: " + tag, "Profile", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                }
            }
        }

        private void CloseProfilePopup_Click(object sender, RoutedEventArgs e)
        {
            // Unchecks the btnProfileMenu toggle only if the XAML defines one; otherwise it does
            // nothing.
            if (FindName("btnProfileMenu") is System.Windows.Controls.Primitives.ToggleButton t)
                t.IsChecked = false;
        }

        private void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu toggle is unchecked before the question is asked. Yes ends the whole
            // application through Application.Current.Shutdown, not just this window; No leaves
            // everything open.
            if (FindName("btnProfileMenu") is System.Windows.Controls.Primitives.ToggleButton t)
                t.IsChecked = false;
            if (MessageBox.Show("Are you sure you want to sign out?", "Sign Out", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
            }
        }

        // Notification Popup Handlers
        private void NotificationButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is looked up by name on each click, so these handlers do nothing if the
            // XAML has no notificationPopup element.
            if (FindName("notificationPopup") is System.Windows.Controls.Primitives.Popup popup)
                popup.IsOpen = true;
        }

        private void CloseNotificationPopup_Click(object sender, RoutedEventArgs e)
        {
            if (FindName("notificationPopup") is System.Windows.Controls.Primitives.Popup popup)
                popup.IsOpen = false;
        }

        private void MarkAllReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Only shows a confirmation and closes the popup; no notification state is changed in
            // this window.
            MessageBox.Show("All notifications marked as read!", "Notifications", MessageBoxButton.OK, MessageBoxImage.Information);
            if (FindName("notificationPopup") is System.Windows.Controls.Primitives.Popup popup)
                popup.IsOpen = false;
        }

        // ========== QUICK ACCESS BUTTON HANDLERS ==========

        private void BtnBasic_Click(object sender, RoutedEventArgs e)
        {
            ExecuteOpenBasic();
        }

        /// <summary>Shared handler for dashboard menu buttons and submenu items (uses static menu data).</summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A MenuItem is checked first; a Button's tag is used only when the sender is not a
            // MenuItem with a string tag. Senders of other types, or with non-string tags, are
            // ignored.
            if (sender is MenuItem menuItem && menuItem.Tag is string destination)
            {
                HandleMenuNavigation(destination);
                return;
            }

            if (sender is Button btn && btn.Tag is string btnTag)
            {
                HandleMenuNavigation(btnTag);
            }
        }

        private void HandleMenuNavigation(string destination)
        {
            // Navigation here only announces the destination's display name in a message box.
            var displayName = GetMenuDisplayName(destination);
            MessageBox.Show("Navigate to: " + displayName, "Menu Navigation", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private string GetMenuDisplayName(string destination)
        {
            // Unknown keys fall through and are shown as given, so a new menu tag still works
            // without an entry here, just with a less readable title.
            return destination switch
            {
                "DashboardOverview" => "Dashboard Overview",
                "DashboardAnalytics" => "Dashboard Analytics",
                "DashboardPerformance" => "Dashboard Performance",
                "DashboardRealtime" => "Dashboard Real-time",

                "AllStudents" => "All Students",
                "AddStudent" => "Add New Student",
                "StudentProfiles" => "Student Profiles",
                "BulkImportStudents" => "Bulk Import Students",
                "StudentSearch" => "Student Search",

                "GradeReports" => "Grade Reports",
                "ProgressTracking" => "Progress Tracking",
                "AttendanceRecords" => "Attendance Records",
                "AcademicHistory" => "Academic History",
                "ParentPortal" => "Parent Portal",

                "StudentAnalytics" => "Student Analytics",
                "PerformanceCharts" => "Performance Charts",
                "ExportStudentData" => "Export Student Data",
                "ComparisonReports" => "Comparison Reports",
                "StatisticalAnalysis" => "Statistical Analysis",

                "CreateAssessment" => "Create Assessment",
                "ScheduleAssessment" => "Schedule Assessment",
                "AssessmentTemplates" => "Assessment Templates",
                "QuestionBanks" => "Question Banks",
                "GradingRubrics" => "Grading Rubrics",

                "ResultsEntry" => "Results Entry",
                "ResultAnalysis" => "Result Analysis",
                "GradeDistribution" => "Grade Distribution",
                "StatisticalReports" => "Statistical Reports",
                "FeedbackManagement" => "Feedback Management",

                "ClassOverview" => "Class Overview",
                "CreateClass" => "Create Class",
                "AssignStudents" => "Assign Students",
                "ClassAnalytics" => "Class Analytics",
                "StreamManagement" => "Stream Management",

                "StudentReports" => "Student Reports",
                "ClassReports" => "Class Reports",
                "SubjectReports" => "Subject Reports",
                "PerformanceSummary" => "Performance Summary",
                "CustomReportBuilder" => "Custom Report Builder",
                "ExportOptions" => "Export Options",
                "ScheduledReports" => "Scheduled Reports",
                "ReportTemplates" => "Report Templates",

                "SystemSettings" => "System Settings",
                "UserManagement" => "User Management",
                "AcademicCalendar" => "Academic Calendar",
                "SubjectConfig" => "Subject Configuration",
                "BackupRestore" => "Backup & Restore",

                "UserGuide" => "User Guide",
                "VideoTutorials" => "Video Tutorials",
                "FAQ" => "FAQ",
                "ContactSupport" => "Contact Support",
                "About" => "About",

                _ => destination
            };
        }

        // ========== REAL-TIME UPDATE SIMULATION ==========

        public void SimulateRealTimeUpdate()
        {
            // Simulate adding new activity
            if (_recentActivities == null) return;

            var newActivity = new RecentActivity
            {
                Activity = "Real-time Update",
                Details = "Dashboard data updated automatically",
                Time = "Just now"
            };

            // New rows go to the top, and the last row is dropped once there are more than ten, so
            // the list never exceeds ten. lvRecentActivities shows this same collection, so the
            // change appears at once, until the next load replaces the collection and discards
            // these rows.
            _recentActivities.Insert(0, newActivity);
            if (_recentActivities.Count > 10)
                _recentActivities.RemoveAt(_recentActivities.Count - 1);
        }

        // ========== EXECUTION METHODS ==========

        private void ExecuteOpenDataGrid()
        {
            // Each navigation method hides this window, opens the target without blocking, and
            // shows this window again when the target closes. The Closed lambda keeps this window
            // referenced by the target until then.
            this.Hide();
            var basicPage = new BasicPage();
            basicPage.Closed += (s, e) => this.Show();
            basicPage.Show();
        }

        private void ExecuteOpenSubjects()
        {
            this.Hide();
            var subjectsWindow = new OptionalSubjectsPage();
            subjectsWindow.Closed += (s, e) => this.Show();
            subjectsWindow.Show();
        }

        private void ExecuteOpenMarks()
        {
            this.Hide();
            var marksWindow = new MarksPage();
            marksWindow.Closed += (s, e) => this.Show();
            marksWindow.Show();
        }

        private void ExecuteOpenReports()
        {
            this.Hide();
            var reports = new Pages.Reports.AssessmentReports();
            reports.Closed += (s, e) => this.Show();
            reports.Show();
        }

        private void ExecuteOpenForm()
        {
        }

        private void ExecuteOpenEnrollment()
        {
            // Same hide, open and re-show pattern, with the enrollment MasterPage as the target.
            this.Hide();
            var enrollment = new MasterPage();
            enrollment.Closed += (s, e) => this.Show();
            enrollment.Show();
        }

        private void ExecuteOpenAdmin()
        {
            this.Hide();
            var admin = new Pages.Admin.AdminPage();
            admin.Closed += (s, e) => this.Show();
            admin.Show();
        }

        /// <summary>Opens the help documentation window.</summary>
        private void OpenHelpDocumentation()
        {
            // Unlike the other navigation methods, this leaves the dashboard visible. Failures
            // while creating or showing the help window become a message box.
            try
            {
                var helpWindow = new Pages.Help.HelpWindow();
                helpWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open help: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteOpenBasic()
        {
            // Same steps as ExecuteOpenDataGrid: both open a BasicPage and re-show this window
            // when it closes.
            this.Hide();
            var basicPage = new BasicPage();
            basicPage.Closed += (s, e) => this.Show();
            basicPage.Show();
        }

        // ========================
        // RELAY COMMAND
        // ========================
        public class RelayCommand : ICommand
        {
            /// <summary>
            /// Wraps a parameterless action, so the command parameter is ignored by both Execute
            /// and CanExecute.
            /// </summary>
            private readonly Action _execute;
            private readonly Func<bool>? _canExecute;

            public RelayCommand(Action execute, Func<bool>? canExecute = null)
            {
                // A null action is rejected at construction, so Execute never has to check it.
                this._execute = execute ?? throw new ArgumentNullException(nameof(execute));
                this._canExecute = canExecute;
            }

            public event EventHandler? CanExecuteChanged
            {
                // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
                // CanExecute after its own input and focus changes. CommandManager holds these
                // handlers by weak reference.
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object? parameter)
            {
                // With no predicate the command is always enabled; every command built in this
                // window passes none.
                return _canExecute == null || _canExecute();
            }

            public void Execute(object? parameter)
            {
                _execute();
            }
        }
    }
}
