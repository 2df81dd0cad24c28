/*
 * Drives a WPF control that lists school programs, seeded with sample items whose dates are set
 * relative to today and to the current month. AllPrograms is the master list, and three things are
 * rebuilt from it: FilteredPrograms through ApplyFilters, UpcomingPrograms through
 * LoadUpcomingPrograms, and the count labels through UpdateCounts. Each filter handler updates the
 * shared state (status filter, current date, search text, category), then calls UpdateDateDisplay
 * and ApplyFilters in that order. Delete removes from AllPrograms and then refreshes every derived
 * view, while the add, calendar, list and edit buttons only show message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObvoTix.Models;

namespace ObvoTix.Pages.Information
{
    public partial class InformationBasic : UserControl
    {
        #region Properties

        /// <summary>
        /// The master list that the other collections and the counts are built from, so a change
        /// here must be followed by the matching refresh calls to show up.
        /// </summary>
        public ObservableCollection<SchoolProgram> AllPrograms { get; set; }
        /// <summary>
        /// Cleared and refilled by ApplyFilters rather than replaced, so it stays the same instance
        /// for the whole life of the control.
        /// </summary>
        public ObservableCollection<SchoolProgram> FilteredPrograms { get; set; }
        /// <summary>
        /// Holds at most five programs, chosen by LoadUpcomingPrograms.
        /// </summary>
        public ObservableCollection<SchoolProgram> UpcomingPrograms { get; set; }

        /// <summary>
        /// The day shown in the header, moved by the day buttons; it filters the list only while
        /// the status filter is Ongoing.
        /// </summary>
        private DateTime _currentDate;
        /// <summary>
        /// Null means no status filter, so every status is listed and the header reads "All
        /// Programs"; none of the handlers sets it back to null once a status button is pressed.
        /// </summary>
        private ProgramStatus? _currentStatusFilter;
        /// <summary>
        /// Holds the search text and category; a null or empty value for either means that filter
        /// is skipped.
        /// </summary>
        private ProgramFilter _filter;
        /// <summary>
        /// The seed code reads this by indexer, so any category used there must be a key here or
        /// the lookup throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, string> _categoryColors = new Dictionary<string, string>
        {
            { "Academic", "#3B82F6" },
            { "Sports", "#10B981" },
            { "Cultural", "#F59E0B" },
            { "Examination", "#EF4444" },
            { "Holiday", "#8B5CF6" },
            { "Meeting", "#6366F1" },
            { "Workshop", "#EC4899" },
            { "Field Trip", "#14B8A6" },
            { "Parent Teacher", "#F97316" },
            { "Other", "#6B7280" }
        };

        #endregion

        #region Constructor

        public InformationBasic()
        {
            // Must run first, because every later step in the constructor writes to named controls
            // such as the count labels, the header text blocks and lvPrograms.
            InitializeComponent();
            
            // The collections have to exist before LoadSamplePrograms adds to AllPrograms.
            AllPrograms = new ObservableCollection<SchoolProgram>();
            FilteredPrograms = new ObservableCollection<SchoolProgram>();
            UpcomingPrograms = new ObservableCollection<SchoolProgram>();
            _currentDate = DateTime.Today;
            _filter = new ProgramFilter();
            
            // Makes the control itself the binding source, so XAML bindings can reach the
            // collection properties by name.
            DataContext = this;
            
            // Order matters: LoadUpcomingPrograms reads the seeded AllPrograms, and ApplyFilters
            // comes last so the list starts unfiltered and sorted by start date.
            LoadSamplePrograms();
            LoadUpcomingPrograms();
            UpdateDateDisplay();
            ApplyFilters();
        }

        #endregion

        #region Sample Data

        /// <summary>
        /// Statuses are assigned by hand for each item, not worked out from the dates. Twelve
        /// programs are added: three Completed, two Ongoing and seven Upcoming.
        /// </summary>
        private void LoadSamplePrograms()
        {
            // Current month start and end dates
            DateTime monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Last day of the current month. For a 30-day month, monthStart is day 1, AddMonths(1)
            // gives day 1 of the next month, and AddDays(-1) steps back to day 30.
            DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
            
            // Past programs (completed)
            AllPrograms.Add(new SchoolProgram
            {
                Id = 1,
                Title = "Term Opening Assembly",
                Description = "Welcome assembly for the new term with all students and staff",
                StartDate = monthStart.AddDays(-5),
                EndDate = monthStart.AddDays(-5),
                Location = "School Hall",
                Category = "Academic",
                OrganizedBy = "Headmaster's Office",
                Status = ProgramStatus.Completed,
                IsAllDay = true,
                Color = _categoryColors["Academic"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 2,
                Title = "Mathematics Competition",
                Description = "Inter-class mathematics competition for all grades",
                StartDate = monthStart.AddDays(-3),
                EndDate = monthStart.AddDays(-3),
                Location = "Main Library",
                Category = "Academic",
                OrganizedBy = "Mathematics Department",
                Status = ProgramStatus.Completed,
                IsAllDay = false,
                Color = _categoryColors["Academic"]
            });

            // Spans two days, from the last day of the previous month to the first day of the
            // current one.
            AllPrograms.Add(new SchoolProgram
            {
                Id = 3,
                Title = "Inter-House Sports",
                Description = "Annual inter-house sports competition",
                StartDate = monthStart.AddDays(-1),
                EndDate = monthStart,
                Location = "School Field",
                Category = "Sports",
                OrganizedBy = "PE Department",
                Status = ProgramStatus.Completed,
                IsAllDay = true,
                Color = _categoryColors["Sports"]
            });

            // Current programs (ongoing)
            AllPrograms.Add(new SchoolProgram
            {
                Id = 4,
                Title = "Science Fair",
                Description = "Student science projects exhibition and judging",
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                Location = "Science Block",
                Category = "Academic",
                OrganizedBy = "Science Department",
                Status = ProgramStatus.Ongoing,
                IsAllDay = true,
                Color = _categoryColors["Academic"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 5,
                Title = "Parent-Teacher Meeting (Grades 7-8)",
                Description = "Individual parent-teacher meetings for grades 7 and 8",
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                Location = "Administration Block",
                Category = "Parent Teacher",
                OrganizedBy = "Guidance Office",
                Status = ProgramStatus.Ongoing,
                IsAllDay = false,
                Color = _categoryColors["Parent Teacher"]
            });

            // Future programs (upcoming)
            AllPrograms.Add(new SchoolProgram
            {
                Id = 6,
                Title = "English Drama Festival",
                Description = "Class performances of English plays and dramas",
                StartDate = DateTime.Today.AddDays(2),
                EndDate = DateTime.Today.AddDays(3),
                Location = "School Hall",
                Category = "Cultural",
                OrganizedBy = "English Department",
                Status = ProgramStatus.Upcoming,
                IsAllDay = true,
                Color = _categoryColors["Cultural"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 7,
                Title = "Mid-Term Examinations",
                Description = "Start of mid-term examinations for all subjects",
                StartDate = DateTime.Today.AddDays(5),
                EndDate = DateTime.Today.AddDays(10),
                Location = "Various Classrooms",
                Category = "Examination",
                OrganizedBy = "Examination Office",
                Status = ProgramStatus.Upcoming,
                IsAllDay = true,
                Color = _categoryColors["Examination"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 8,
                Title = "Career Guidance Workshop",
                Description = "Career options and guidance for Senior students",
                StartDate = DateTime.Today.AddDays(7),
                EndDate = DateTime.Today.AddDays(7),
                Location = "Conference Room",
                Category = "Workshop",
                OrganizedBy = "Career Counselor",
                Status = ProgramStatus.Upcoming,
                IsAllDay = false,
                Color = _categoryColors["Workshop"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 9,
                Title = "Field Trip to Museum",
                Description = "Educational trip to National Museum for History students",
                StartDate = DateTime.Today.AddDays(12),
                EndDate = DateTime.Today.AddDays(12),
                Location = "National Museum",
                Category = "Field Trip",
                OrganizedBy = "History Department",
                Status = ProgramStatus.Upcoming,
                IsAllDay = true,
                Color = _categoryColors["Field Trip"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 10,
                Title = "Staff Development Workshop",
                Description = "Professional development training for all teaching staff",
                StartDate = DateTime.Today.AddDays(14),
                EndDate = DateTime.Today.AddDays(14),
                Location = "Training Center",
                Category = "Workshop",
                OrganizedBy = "HR Department",
                Status = ProgramStatus.Upcoming,
                IsAllDay = false,
                Color = _categoryColors["Workshop"]
            });

            AllPrograms.Add(new SchoolProgram
            {
                Id = 11,
                Title = "Culture Day Celebration",
                Description = "Celebration of cultural diversity with traditional food and performances",
                StartDate = DateTime.Today.AddDays(20),
                EndDate = DateTime.Today.AddDays(20),
                Location = "School Grounds",
                Category = "Cultural",
                OrganizedBy = "Student Council",
                Status = ProgramStatus.Upcoming,
                IsAllDay = true,
                Color = _categoryColors["Cultural"]
            });

            // Dated two days before month end rather than relative to today, so where it falls
            // among the upcoming items depends on the day of the month.
            AllPrograms.Add(new SchoolProgram
            {
                Id = 12,
                Title = "End of Term Closing Assembly",
                Description = "End of term assembly, awards presentation and closing remarks",
                StartDate = monthEnd.AddDays(-2),
                EndDate = monthEnd.AddDays(-2),
                Location = "School Hall",
                Category = "Academic",
                OrganizedBy = "Headmaster's Office",
                Status = ProgramStatus.Upcoming,
                IsAllDay = true,
                Color = _categoryColors["Academic"]
            });

            // Writes to the count labels, so this method relies on InitializeComponent having
            // already run.
            UpdateCounts();
        }

        /// <summary>
        /// Takes the Upcoming programs sorted by start date and keeps the first five. With the
        /// seven seeded upcoming items, two are left out.
        /// </summary>
        private void LoadUpcomingPrograms()
        {
            var upcoming = AllPrograms
                .Where(p => p.Status == ProgramStatus.Upcoming)
                .OrderBy(p => p.StartDate)
                .Take(5)
                .ToList();
            
            // Refilled in place so the existing instance keeps its contents current instead of
            // being swapped out.
            UpcomingPrograms.Clear();
            foreach (var program in upcoming)
            {
                UpcomingPrograms.Add(program);
            }
        }

        #endregion

        #region Filter Logic

        /// <summary>
        /// The date uses the current culture with a full weekday name, full month name, two-digit
        /// day and four-digit year.
        /// </summary>
        private void UpdateDateDisplay()
        {
            txtCurrentDate.Text = _currentDate.ToString("dddd, MMMM dd, yyyy");
            
            // The title and subtitle follow only the status filter, and the final else covers the
            // null case.
            if (_currentStatusFilter == ProgramStatus.Completed)
            {
                txtViewTitle.Text = "Past Activities";
                txtViewSubtitle.Text = "Programs that have already happened";
            }
            else if (_currentStatusFilter == ProgramStatus.Ongoing)
            {
                txtViewTitle.Text = "Today's Activities";
                txtViewSubtitle.Text = "Programs happening today";
            }
            else if (_currentStatusFilter == ProgramStatus.Upcoming)
            {
                txtViewTitle.Text = "Future Programs";
                txtViewSubtitle.Text = "Upcoming activities and events";
            }
            else
            {
                txtViewTitle.Text = "All Programs";
                txtViewSubtitle.Text = "Complete program calendar";
            }
        }

        /// <summary>
        /// Counts come from AllPrograms, not FilteredPrograms, so search, category and date filters
        /// never change these numbers. The total includes every status.
        /// </summary>
        private void UpdateCounts()
        {
            txtCompletedCount.Text = AllPrograms.Count(p => p.Status == ProgramStatus.Completed).ToString();
            txtOngoingCount.Text = AllPrograms.Count(p => p.Status == ProgramStatus.Ongoing).ToString();
            txtUpcomingCount.Text = AllPrograms.Count(p => p.Status == ProgramStatus.Upcoming).ToString();
            txtTotalCount.Text = AllPrograms.Count.ToString();
        }

        /// <summary>
        /// Builds a deferred LINQ query in which the filters combine with AND. Nothing runs until
        /// ToList, so the lambdas read the filter fields at that moment.
        /// </summary>
        private void ApplyFilters()
        {
            var programs = AllPrograms.AsEnumerable();

            // Status filter
            if (_currentStatusFilter.HasValue)
            {
                // Reads _currentStatusFilter.Value inside the lambda, which is safe only because
                // the query is consumed within this same call while the field is still set.
                programs = programs.Where(p => p.Status == _currentStatusFilter.Value);
            }

            // Date filter for specific day
            if (_currentStatusFilter == ProgramStatus.Ongoing)
            {
                // Applied only in Ongoing mode, and it compares start dates alone. With the seed
                // data, programs 4 and 5 are the only Ongoing items and both start today, so
                // stepping to any other day gives an empty list.
                programs = programs.Where(p => p.StartDate.Date == _currentDate.Date);
            }

            // Search filter
            if (!string.IsNullOrWhiteSpace(_filter.SearchText))
            {
                // Matching is case-insensitive: both sides are lowered with the current culture,
                // and a hit in any of the four fields keeps the program. A null Title,
                // Description, Category or Location would throw here.
                string searchLower = _filter.SearchText.ToLower();
                programs = programs.Where(p =>
                    p.Title.ToLower().Contains(searchLower) ||
                    p.Description.ToLower().Contains(searchLower) ||
                    p.Category.ToLower().Contains(searchLower) ||
                    p.Location.ToLower().Contains(searchLower));
            }

            // Category filter
            if (!string.IsNullOrEmpty(_filter.Category))
            {
                // Exact, case-sensitive match against the text of the selected combo box item, so
                // the item text must equal the Category strings used in the data.
                programs = programs.Where(p => p.Category == _filter.Category);
            }

            // Sort by date
            var sortedPrograms = programs.OrderBy(p => p.StartDate).ToList();

            FilteredPrograms.Clear();
            foreach (var program in sortedPrograms)
            {
                FilteredPrograms.Add(program);
            }

            // Assigned again on every call even though it is always the same FilteredPrograms
            // instance.
            lvPrograms.ItemsSource = FilteredPrograms;
        }

        #endregion

        #region Event Handlers

        private void btnAddProgram_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "➕ ADD NEW PROGRAM\n\n" +
                "This opens a dialog to add a new school program:\n\n" +
                "• Program title and description\n" +
                "• Start and end date/time\n" +
                "• Category selection\n" +
                "• Location and organizer\n" +
                "• All-day event toggle\n\n" +
                "In production: Opens ProgramEntryWindow dialog",
                "Add Program",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void btnCalendarView_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "📆 CALENDAR VIEW\n\n" +
                "This displays programs in a calendar format:\n\n" +
                "• Month view with all programs\n" +
                "• Week view for detailed schedule\n" +
                "• Day view for single day\n" +
                "• Click to view program details\n" +
                "• Drag and drop to reschedule\n\n" +
                "In production: Opens CalendarView control",
                "Calendar View",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void btnListView_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "📋 LIST VIEW\n\n" +
                "This displays programs in a list format:\n\n" +
                "• Sort by date, category, or title\n" +
                "• Filter by various criteria\n" +
                "• Export to PDF/Excel\n" +
                "• Print program schedule\n\n" +
                "Current view is already in list format.",
                "List View",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Fires on every keystroke, and each one re-runs the full filter over AllPrograms.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            _filter.SearchText = txtSearch.Text;
            ApplyFilters();
        }

        private void cmbCategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only ComboBoxItem selections are handled. "All Categories" becomes null, which
            // ApplyFilters treats as no category filter.
            if (cmbCategoryFilter.SelectedItem is ComboBoxItem item)
            {
                _filter.Category = item.Content.ToString() == "All Categories" ? null : item.Content.ToString();
                ApplyFilters();
            }
        }

        /// <summary>
        /// Switches to Completed without touching _currentDate, so the header keeps whatever day
        /// was last selected.
        /// </summary>
        private void btnPast_Click(object sender, RoutedEventArgs e)
        {
            _currentStatusFilter = ProgramStatus.Completed;
            UpdateDateDisplay();
            ApplyFilters();
            
            // The three style swaps highlight the chosen mode. FindResource throws if a key is
            // missing, and the as cast yields null if the resource is not a Style.
            btnPast.Style = FindResource("InfoButtonStyle") as Style;
            btnPresent.Style = FindResource("InfoButtonSecondary") as Style;
            btnFuture.Style = FindResource("InfoButtonSecondary") as Style;
        }

        /// <summary>
        /// Resets the date to today before filtering, so Ongoing mode always opens on today's
        /// programs.
        /// </summary>
        private void btnPresent_Click(object sender, RoutedEventArgs e)
        {
            _currentStatusFilter = ProgramStatus.Ongoing;
            _currentDate = DateTime.Today;
            UpdateDateDisplay();
            ApplyFilters();
            
            btnPast.Style = FindResource("InfoButtonSecondary") as Style;
            btnPresent.Style = FindResource("InfoButtonStyle") as Style;
            btnFuture.Style = FindResource("InfoButtonSecondary") as Style;
        }

        private void btnFuture_Click(object sender, RoutedEventArgs e)
        {
            _currentStatusFilter = ProgramStatus.Upcoming;
            UpdateDateDisplay();
            ApplyFilters();
            
            btnPast.Style = FindResource("InfoButtonSecondary") as Style;
            btnPresent.Style = FindResource("InfoButtonSecondary") as Style;
            btnFuture.Style = FindResource("InfoButtonStyle") as Style;
        }

        /// <summary>
        /// Moves the header date back one day. The list changes only if the status filter is
        /// Ongoing.
        /// </summary>
        private void btnPreviousDay_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddDays(-1);
            UpdateDateDisplay();
            ApplyFilters();
        }

        /// <summary>
        /// Moves the header date forward one day, with the same Ongoing-only effect on the list as
        /// the previous-day button.
        /// </summary>
        private void btnNextDay_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddDays(1);
            UpdateDateDisplay();
            ApplyFilters();
        }

        /// <summary>
        /// Has the same effect as btnPresent_Click: Ongoing mode, today's date and the Present
        /// button highlighted.
        /// </summary>
        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = DateTime.Today;
            _currentStatusFilter = ProgramStatus.Ongoing;
            UpdateDateDisplay();
            ApplyFilters();
            
            btnPast.Style = FindResource("InfoButtonSecondary") as Style;
            btnPresent.Style = FindResource("InfoButtonStyle") as Style;
            btnFuture.Style = FindResource("InfoButtonSecondary") as Style;
        }

        /// <summary>
        /// Expects the row's SchoolProgram in the clicked button's Tag. Any other sender or Tag is
        /// silently ignored, and a valid one only produces a message box.
        /// </summary>
        private void btnEditProgram_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var program = button?.Tag as SchoolProgram;
            
            if (program != null)
            {
                MessageBox.Show(
                    $"✏️ EDIT PROGRAM\n\n" +
                    $"Editing: {program.Title}\n\n" +
                    $"This would open an edit dialog for the program.\n\n" +
                    $"Available actions:\n" +
                    $"• Update program details\n" +
                    $"• Change date/time\n" +
                    $"• Update category or location\n" +
                    $"• Save changes",
                    "Edit Program",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Uses the same Tag lookup as edit. Nothing changes unless the user answers Yes.
        /// </summary>
        private void btnDeleteProgram_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var program = button?.Tag as SchoolProgram;
            
            if (program != null)
            {
                if (MessageBox.Show(
                    $"🗑️ DELETE PROGRAM\n\n" +
                    $"Are you sure you want to delete:\n\n" +
                    $"{program.Title}\n" +
                    $"{program.StartDate:MMM dd, yyyy}\n\n" +
                    $"This action cannot be undone.",
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Removal comes first because each of the three refresh calls reads
                    // AllPrograms. LoadUpcomingPrograms then lets the next upcoming item move into
                    // the five-item list.
                    AllPrograms.Remove(program);
                    LoadUpcomingPrograms();
                    UpdateCounts();
                    ApplyFilters();
                }
            }
        }

        #endregion
    }
}
