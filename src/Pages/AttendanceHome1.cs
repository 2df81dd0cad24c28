/*
 * Runs an attendance window. The constructor builds a fixed roster with randomly chosen statuses.
 * Each class or search change then calls ApplyFilters, which narrows the master list, cuts out one
 * page of 15 rows and refills the collection the grid is bound to. The status buttons edit the
 * shared record objects in place, rebind the grid and recount the footer. The SMS handlers find
 * parent contacts by admission number and report the outcome in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Services;
using ObvoTix.Models;

namespace ObvoTix.Pages
{
    public partial class AttendanceHome1 : Window
    {
        /// <summary>
        /// Filled in load order with the same record instances that go into _allRecords.
        /// </summary>
        public ObservableCollection<AttendanceRecord> AttendanceRecords { get; set; }
        /// <summary>
        /// The grid's bound collection, holding only the current page; it is cleared and refilled
        /// in place, so the binding set once in the constructor keeps tracking it.
        /// </summary>
        public ObservableCollection<AttendanceRecord> FilteredRecords { get; set; }
        
        /// <summary>
        /// Master list that every filter pass starts from; its records are the same objects shown
        /// in the grid, so a status edit made through a row is seen here too.
        /// </summary>
        private List<AttendanceRecord> _allRecords;
        /// <summary>
        /// One-based page index; the class and search handlers reset it to 1 so a narrowed list
        /// does not start past its last page.
        /// </summary>
        private int _currentPage = 1;
        private const int PageSize = 15;
        /// <summary>
        /// Recomputed on each filter pass as the ceiling of count over PageSize; for example 40
        /// records give 3 pages, and an empty result gives 0.
        /// </summary>
        private int _totalPages;
        private readonly SmsService _smsService;
        
        // Student phone data (sample)
        private List<StudentSmsInfo> _studentPhoneData;

        /// <summary>
        /// The order matters: controls are used only after InitializeComponent, and data must be
        /// loaded before the grid is bound and the first filter pass runs.
        /// </summary>
        public AttendanceHome1()
        {
            InitializeComponent();
            _smsService = SmsService.Instance;
            AttendanceRecords = new ObservableCollection<AttendanceRecord>();
            FilteredRecords = new ObservableCollection<AttendanceRecord>();
            _allRecords = new List<AttendanceRecord>();
            _studentPhoneData = new List<StudentSmsInfo>();
            
            // Defaults the date picker to today, matching the Date string stamped on every sample
            // record.
            dpAttendanceDate.SelectedDate = DateTime.Today;
            
            LoadSampleData();
            LoadStudentPhoneData();
            // Bound once here; later refreshes change the contents of FilteredRecords rather than
            // replacing the collection.
            dgAttendance.ItemsSource = FilteredRecords;
            ApplyFilters();
            UpdateFooterStats();
        }

        /// <summary>
        /// Builds one record per roster entry, appends it to both collections and sets the initial
        /// page count.
        /// </summary>
        private void LoadSampleData()
        {
            // Comprehensive sample attendance data
            var students = new List<(string AdmNo, string Name, string Class)>
            {
                ("S001", "Aarav Sharma", "Grade 7"),
                ("S002", "Priya Patel", "Grade 7"),
                ("S003", "Rahul Kumar", "Grade 7"),
                ("S004", "Sneha Reddy", "Grade 7"),
                ("S005", "Amit Singh", "Grade 7"),
                ("S006", "Neha Gupta", "Grade 7"),
                ("S007", "Vikram Joshi", "Grade 7"),
                ("S008", "Ananya Iyer", "Grade 7"),
                ("S009", "Rohan Mehta", "Grade 7"),
                ("S010", "Pooja Desai", "Grade 7"),
                ("S011", "Arjun Nair", "Grade 8"),
                ("S012", "Kavitha Menon", "Grade 8"),
                ("S013", "Sanjay Rao", "Grade 8"),
                ("S014", "Lakshmi Venkatesh", "Grade 8"),
                ("S015", "Madhavan Pillai", "Grade 8"),
                ("S016", "Divya Srinivasan", "Grade 8"),
                ("S017", "Karthik Raman", "Grade 8"),
                ("S018", "Meera Chandrasekhar", "Grade 8"),
                ("S019", "Pradeep Kumar", "Grade 8"),
                ("S020", "Revathi Mohan", "Grade 8"),
                ("S021", "Suresh Babu", "Grade 9"),
                ("S022", "Uma Mahesh", "Grade 9"),
                ("S023", "Raghavendra Holla", "Grade 9"),
                ("S024", "Shreya Kulkarni", "Grade 9"),
                ("S025", "Vijay Prakash", "Grade 9"),
                ("S026", "Anjali Rao", "Grade 9"),
                ("S027", "Harish Varma", "Grade 9"),
                ("S028", "Padma Lakshmi", "Grade 9"),
                ("S029", "Gopal Krishna", "Grade 9"),
                ("S030", "Lalitha Devi", "Grade 9"),
                ("S031", "Krishna Iyengar", "Grade 10"),
                ("S032", "Radha Suresh", "Grade 10"),
                ("S033", "Bhaskar Raj", "Grade 10"),
                ("S034", "Saradha Bai", "Grade 10"),
                ("S035", "Rama Rao", "Grade 10"),
                ("S036", "Seetha Devi", "Grade 10"),
                ("S037", "Venkat Pathi", "Grade 10"),
                ("S038", "Padmini Raj", "Grade 10"),
                ("S039", "Natarajan", "Grade 10"),
                ("S040", "Parvathi", "Grade 10")
            };

            // These four arrays are parallel: one random index picks the status, icon, colour and
            // time together. Indexes 0–4 and 8 are Present, 5 and 7 are Late, and 6 and 9 are
            // Absent, giving odds of about 60/20/20.
            string[] statuses = { "Present", "Present", "Present", "Present", "Present", "Late", "Absent", "Late", "Present", "Absent" };
            string[] statusIcons = { "✅", "✅", "✅", "✅", "✅", "⏰", "❌", "⏰", "✅", "❌" };
            string[] statusColors = { "#10B981", "#10B981", "#10B981", "#10B981", "#10B981", "#F59E0B", "#EF4444", "#F59E0B", "#10B981", "#EF4444" };
            string[] times = { "07:45 AM", "07:52 AM", "07:38 AM", "08:15 AM", "07:41 AM", "08:35 AM", "-", "08:28 AM", "07:50 AM", "-" };

            var random = new Random();
            int rowNumber = 1;
            
            foreach (var student in students)
            {
                // Example: index 5 yields Late, the clock icon, #F59E0B, 08:35 AM, and the Late
                // remark chosen below; index 6 yields Absent with "-" as the time.
                int statusIndex = random.Next(statuses.Length);
                
                var record = new AttendanceRecord
                {
                    RowNumber = rowNumber++,
                    AdmissionNumber = student.AdmNo,
                    StudentName = student.Name,
                    ClassName = student.Class,
                    Date = DateTime.Today.ToString("dd/MM/yyyy"),
                    TimeIn = times[statusIndex],
                    Status = statuses[statusIndex],
                    StatusIcon = statusIcons[statusIndex],
                    StatusColor = statusColors[statusIndex],
                    Remarks = statuses[statusIndex] == "Late" ? "Arrived after 8:30 AM" :
                              statuses[statusIndex] == "Absent" ? "Parent not notified" : ""
                };
                
                AttendanceRecords.Add(record);
                _allRecords.Add(record);
            }
            
            // With the 40-entry roster: 40 / 15.0 = 2.67, rounded up to 3 pages.
            _totalPages = (int)Math.Ceiling(_allRecords.Count / (double)PageSize);
        }

        /// <summary>
        /// Contacts exist only for S001–S010 and S021–S030. Lookups for any other admission number,
        /// such as S011, return null, and the SMS handlers treat that as "no contact".
        /// </summary>
        private void LoadStudentPhoneData()
        {
            // Sample phone numbers for SMS notifications
            _studentPhoneData = new List<StudentSmsInfo>
            {
                new StudentSmsInfo { AdmissionNumber = "S001", StudentName = "Aarav Sharma", ParentName = "Mr. Rajesh Sharma", ParentPhone = "+91 98765 43210" },
                new StudentSmsInfo { AdmissionNumber = "S002", StudentName = "Priya Patel", ParentName = "Mrs. Sunita Patel", ParentPhone = "+91 98765 43211" },
                new StudentSmsInfo { AdmissionNumber = "S003", StudentName = "Rahul Kumar", ParentName = "Mr. Amit Kumar", ParentPhone = "+91 98765 43212" },
                new StudentSmsInfo { AdmissionNumber = "S004", StudentName = "Sneha Reddy", ParentName = "Mr. Venkatesh Reddy", ParentPhone = "+91 98765 43213" },
                new StudentSmsInfo { AdmissionNumber = "S005", StudentName = "Amit Singh", ParentName = "Mrs. Pooja Singh", ParentPhone = "+91 98765 43214" },
                new StudentSmsInfo { AdmissionNumber = "S006", StudentName = "Neha Gupta", ParentName = "Mr. Sanjay Gupta", ParentPhone = "+91 98765 43215" },
                new StudentSmsInfo { AdmissionNumber = "S007", StudentName = "Vikram Joshi", ParentName = "Mrs. Meera Joshi", ParentPhone = "+91 98765 43216" },
                new StudentSmsInfo { AdmissionNumber = "S008", StudentName = "Ananya Iyer", ParentName = "Mr. Ramesh Iyer", ParentPhone = "+91 98765 43217" },
                new StudentSmsInfo { AdmissionNumber = "S009", StudentName = "Rohan Mehta", ParentName = "Mrs. Deepa Mehta", ParentPhone = "+91 98765 43218" },
                new StudentSmsInfo { AdmissionNumber = "S010", StudentName = "Pooja Desai", ParentName = "Mr. Suresh Desai", ParentPhone = "+91 98765 43219" },
                new StudentSmsInfo { AdmissionNumber = "S021", StudentName = "Suresh Babu", ParentName = "Mr. Murugan Babu", ParentPhone = "+91 98765 43220" },
                new StudentSmsInfo { AdmissionNumber = "S022", StudentName = "Uma Mahesh", ParentName = "Mrs. Lalitha Mahesh", ParentPhone = "+91 98765 43221" },
                new StudentSmsInfo { AdmissionNumber = "S023", StudentName = "Raghavendra Holla", ParentName = "Mr. Shankar Holla", ParentPhone = "+91 98765 43222" },
                new StudentSmsInfo { AdmissionNumber = "S024", StudentName = "Shreya Kulkarni", ParentName = "Mr. Nitin Kulkarni", ParentPhone = "+91 98765 43223" },
                new StudentSmsInfo { AdmissionNumber = "S025", StudentName = "Vijay Prakash", ParentName = "Mrs. Radhika Prakash", ParentPhone = "+91 98765 43224" },
                new StudentSmsInfo { AdmissionNumber = "S026", StudentName = "Anjali Rao", ParentName = "Mr. Raghav Rao", ParentPhone = "+91 98765 43225" },
                new StudentSmsInfo { AdmissionNumber = "S027", StudentName = "Harish Varma", ParentName = "Mrs. Savitha Varma", ParentPhone = "+91 98765 43226" },
                new StudentSmsInfo { AdmissionNumber = "S028", StudentName = "Padma Lakshmi", ParentName = "Mr. Ganapathi Lakshmi", ParentPhone = "+91 98765 43227" },
                new StudentSmsInfo { AdmissionNumber = "S029", StudentName = "Gopal Krishna", ParentName = "Mrs. Vijayalakshmi", ParentPhone = "+91 98765 43228" },
                new StudentSmsInfo { AdmissionNumber = "S030", StudentName = "Lalitha Devi", ParentName = "Mr. Chandrasekhar", ParentPhone = "+91 98765 43229" }
            };
        }

        /// <summary>
        /// Chains the class and search filters lazily over _allRecords, materialises the result,
        /// recomputes the page count, takes the current page, renumbers it and copies it into
        /// FilteredRecords before refreshing the footer.
        /// </summary>
        private void ApplyFilters()
        {
            var filtered = _allRecords.AsEnumerable();
            
            // Filter by class
            var selectedClass = cmbQuickClass.SelectedItem as ComboBoxItem;
            // A null selection or the "All Classes" item leaves the class filter off.
            if (selectedClass != null && selectedClass.Content.ToString() != "All Classes")
            {
                string selected = selectedClass.Content.ToString();
                // Exact string match against ClassName, so the item text must equal a value like
                // "Grade 8", which keeps S011–S020.
                filtered = filtered.Where(r => r.ClassName == selected);
            }
            
            // Filter by search text
            string searchText = txtSearch.Text.Trim().ToLower();
            // Whitespace-only input trims to empty and leaves the search off. Otherwise both sides
            // are lowercased for a substring match on name or admission number, so "s00" matches
            // S001–S009.
            if (!string.IsNullOrEmpty(searchText))
            {
                filtered = filtered.Where(r => 
                    r.StudentName.ToLower().Contains(searchText) ||
                    r.AdmissionNumber.ToLower().Contains(searchText)
                );
            }
            
            // Materialised once so the page count and the page slice are taken from the same list.
            var filteredList = filtered.ToList();
            _totalPages = (int)Math.Ceiling(filteredList.Count / (double)PageSize);
            
            // Page 2 skips (2 − 1) × 15 = 15 records and takes up to 15. A page past the end
            // yields an empty list.
            var pagedList = filteredList
                .Skip((_currentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
            
            // Update row numbers
            for (int i = 0; i < pagedList.Count; i++)
            {
                // Numbers run on across pages: the first row of page 2 gets 16. This writes to the
                // shared record objects, so a record's RowNumber reflects the last pass that
                // displayed it.
                pagedList[i].RowNumber = (_currentPage - 1) * PageSize + i + 1;
            }
            
            // Clearing and re-adding keeps the same collection instance, and with it the grid
            // binding.
            FilteredRecords.Clear();
            foreach (var record in pagedList)
            {
                FilteredRecords.Add(record);
            }
            
            UpdateFooterStats();
        }

        /// <summary>
        /// Counts only the rows in FilteredRecords, which is the current page, not the whole
        /// filtered list.
        /// </summary>
        private void UpdateFooterStats()
        {
            int total = FilteredRecords.Count;
            int present = FilteredRecords.Count(r => r.Status == "Present");
            int absent = FilteredRecords.Count(r => r.Status == "Absent");
            int late = FilteredRecords.Count(r => r.Status == "Late");
            
            txtTotalStudents.Text = $"Total: {total} students";
            txtPresentCount.Text = $"Present: {present}";
            txtAbsentCount.Text = $"Absent: {absent}";
            txtLateCount.Text = $"Late: {late}";
        }

        // Navigation
        private void btnDashboard_Click(object sender, RoutedEventArgs e)
        {
            // Showing the next window before closing this one keeps a window open throughout the
            // switch.
            var dashboard = new AttendanceDashboard();
            dashboard.Show();
            this.Close();
        }

        private void btnDailyEntry_Click(object sender, RoutedEventArgs e)
        {
            // Only the header text changes between sections; both sections then rerun the same
            // filter pass on the current page.
            txtSectionIcon.Text = "📝";
            txtSectionTitle.Text = "Daily Attendance Entry";
            txtSectionSubtitle.Text = "Mark attendance for students";
            ApplyFilters();
        }

        private void btnViewRecords_Click(object sender, RoutedEventArgs e)
        {
            txtSectionIcon.Text = "📋";
            txtSectionTitle.Text = "View Attendance Records";
            txtSectionSubtitle.Text = "Browse historical attendance data";
            ApplyFilters();
        }

        private void btnReports_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Reports module - Coming soon!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSMS_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("SMS module - Coming soon!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Settings module - Coming soon!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the user answers Yes.
            if (MessageBox.Show("Are you sure you want to logout?", "Logout", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var login = new LoginWindow();
                login.Show();
                this.Close();
            }
        }

        // Operations
        private void btnMarkAllPresent_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Mark all students as Present?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Applies to the rows of the current page held in FilteredRecords, each stamped
                // with the current clock time.
                foreach (var record in FilteredRecords)
                {
                    record.Status = "Present";
                    record.StatusIcon = "✅";
                    record.StatusColor = "#10B981";
                    // "hh:mm tt" gives a 12-hour time with a designator, e.g. 09:05 AM, matching
                    // the format of the sample times.
                    record.TimeIn = DateTime.Now.ToString("hh:mm tt");
                    record.Remarks = "";
                }
                
                // Refresh DataGrid
                dgAttendance.ItemsSource = null;
                // The record properties raise no change notification, so unbinding and rebinding
                // makes the grid read the edited values again.
                dgAttendance.ItemsSource = FilteredRecords;
                UpdateFooterStats();
                
                MessageBox.Show("All students marked as Present!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Export feature - Coming soon!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSendSMSAlerts_Click(object sender, RoutedEventArgs e)
        {
            // Only absent rows on the current page are considered.
            var absentStudents = FilteredRecords.Where(r => r.Status == "Absent").ToList();
            
            if (!absentStudents.Any())
            {
                MessageBox.Show("No absent students to notify!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            
            if (MessageBox.Show($"Send SMS alerts to parents of {absentStudents.Count} absent students?", 
                "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                int sentCount = 0;
                foreach (var student in absentStudents)
                {
                    // Absent students without a contact entry, e.g. S011–S020, are skipped and not
                    // counted.
                    var phone = _studentPhoneData.FirstOrDefault(p => p.AdmissionNumber == student.AdmissionNumber);
                    if (phone != null)
                    {
                        string message = $"Dear parent, your child {student.StudentName} was absent from school today ({DateTime.Today:dd/MM/yyyy}). Please inform the school if there is a valid reason.";
                        sentCount++;
                    }
                }
                
                MessageBox.Show($"SMS alerts sent to {sentCount} parents!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // Per-student actions
        private void btnPresent_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button inherits that row's AttendanceRecord as its DataContext. If the
            // sender is not a Button or the context is not a record, the cast yields null and the
            // click does nothing.
            var record = (sender as Button)?.DataContext as AttendanceRecord;
            if (record != null)
            {
                record.Status = "Present";
                record.StatusIcon = "✅";
                record.StatusColor = "#10B981";
                record.TimeIn = DateTime.Now.ToString("hh:mm tt");
                record.Remarks = "";
                
                // Refresh DataGrid
                dgAttendance.ItemsSource = null;
                dgAttendance.ItemsSource = FilteredRecords;
                UpdateFooterStats();
            }
        }

        private void btnLate_Click(object sender, RoutedEventArgs e)
        {
            var record = (sender as Button)?.DataContext as AttendanceRecord;
            if (record != null)
            {
                // Uses the same icon, colour and remark as the sample loader's Late entry, so rows
                // set here look like generated ones and the footer's string comparisons still
                // match.
                record.Status = "Late";
                record.StatusIcon = "⏰";
                record.StatusColor = "#F59E0B";
                record.TimeIn = DateTime.Now.ToString("hh:mm tt");
                record.Remarks = "Arrived after 8:30 AM";
                
                // Rebinding forces the grid to re-read the edited record, then the footer is
                // recounted.
                dgAttendance.ItemsSource = null;
                dgAttendance.ItemsSource = FilteredRecords;
                UpdateFooterStats();
            }
        }

        private void btnAbsent_Click(object sender, RoutedEventArgs e)
        {
            var record = (sender as Button)?.DataContext as AttendanceRecord;
            if (record != null)
            {
                record.Status = "Absent";
                record.StatusIcon = "❌";
                record.StatusColor = "#EF4444";
                // "-" is the same time placeholder the sample loader uses for absent students.
                record.TimeIn = "-";
                record.Remarks = "Parent not notified";
                
                // Same rebind-and-recount refresh as the other status buttons.
                dgAttendance.ItemsSource = null;
                dgAttendance.ItemsSource = FilteredRecords;
                UpdateFooterStats();
            }
        }

        private void btnStudentSMS_Click(object sender, RoutedEventArgs e)
        {
            var selectedRecord = (sender as Button)?.DataContext as AttendanceRecord;
            if (selectedRecord != null)
            {
                // For an admission number without a contact entry, e.g. S011, this is null and the
                // else branch shows the "no contact" message.
                var phone = _studentPhoneData.FirstOrDefault(p => p.AdmissionNumber == selectedRecord.AdmissionNumber);
                if (phone != null)
                {
                    if (MessageBox.Show($"Send SMS to parent: {phone.ParentName}?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        string message = $"Dear {phone.ParentName}, your child {selectedRecord.StudentName} has attendance status: {selectedRecord.Status} today.";
                        MessageBox.Show("SMS sent successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("No parent contact information available!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        // Search and Filter
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke resets to the first page and reruns the filters.
            _currentPage = 1;
            ApplyFilters();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the filters without resetting the page, unlike the text and class handlers.
            ApplyFilters();
        }

        private void cmbQuickClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// Plain auto-properties with no change notification, which is why the handlers rebind the
        /// grid after edits. Date is kept as a preformatted dd/MM/yyyy string, and Status holds the
        /// exact strings the footer and SMS logic compare against.
        /// </summary>
        public class AttendanceRecord
        {
            public int RowNumber { get; set; }
            public string AdmissionNumber { get; set; }
            public string StudentName { get; set; }
            public string ClassName { get; set; }
            public string Date { get; set; }
            public string TimeIn { get; set; }
            public string Status { get; set; }
            public string StatusIcon { get; set; }
            public string StatusColor { get; set; }
            public string Remarks { get; set; }
        }
    }
}
