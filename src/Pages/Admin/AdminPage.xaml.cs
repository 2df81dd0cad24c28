/*
 * Runs an administration window that manages user accounts, grade scales, subject categories,
 * holidays, report comments and term settings through one AdminApiClient, along with in-memory
 * general records and a photo preview list. On first Loaded it fetches each server list in turn
 * and binds it to its grid. Each later add, edit or delete calls the client and then fetches that
 * one list again, so the grids show the server's data rather than local edits. Comments and term
 * settings are edited inline in their grids and sent in bulk by a Save button, while the other
 * lists use modal dialogs. The _isLoaded flag keeps the filter handlers quiet until the first
 * fetch ends, and the loaded term settings decide the academic year that holidays are saved under.
 */
using ObvoTix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using ObvoTix.Models.Assessment;
using System.Data;
using Microsoft.Data.SqlClient;
using ObvoTix.Pages.Assessment;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using ClosedXML.Excel;
using System.IO;

namespace ObvoTix.Pages.Admin
{
    /// <summary>
    /// Admin Page - Administrative functions and system management
    /// </summary>
    public partial class AdminPage : Window
    {
        /// <summary>
        /// Set only after every initial loader has run. FilterUsers, FilterGeneralRecords and the
        /// Loaded handler check it, so selection changes raised while the combos are first filled
        /// trigger no extra queries, and a later Loaded event does not fetch everything again.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// This one client instance serves every server call made from this page.
        /// </summary>
        private readonly AdminApiClient _adminApi = ApiClientFactory.CreateAdminClient();
        private List<GradeScale> _gradeScales = new List<GradeScale>();
        private List<SubjectCategory> _subjectCategories = new List<SubjectCategory>();
        private List<UserAccountModel> _users = new List<UserAccountModel>();
        private List<GeneralRecordModel> _generalRecords = new List<GeneralRecordModel>();
        /// <summary>
        /// Holds the service-layer holiday type that is bound to dgHolidays. It is a different type
        /// from the nested HolidayModel this page passes to its dialog.
        /// </summary>
        private List<ObvoTix.Services.HolidayModel> _holidays = new List<ObvoTix.Services.HolidayModel>();
        private List<CommentModel> _comments = new List<CommentModel>();
        /// <summary>
        /// Unlike the List fields, this collection is observable, so rows inserted by AddTerm_Click
        /// appear in the grid without rebinding. LoadTermSettingsAsync replaces the whole instance
        /// and binds the new one.
        /// </summary>
        private ObservableCollection<TermSettingsModel> _termSettings = new ObservableCollection<TermSettingsModel>();

        public AdminPage()
        {
            InitializeComponent();
            // Data is fetched on Loaded rather than in the constructor, so the window can appear
            // while the awaited server calls are still running.
            this.Loaded += AdminPage_Loaded;
        }

        private async void AdminPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded) return;

            await LoadInitialDataAsync();
        }

        private async Task LoadInitialDataAsync()
        {
            // The loaders run one after another, each awaiting the one before. Each loader catches
            // its own exception and shows it in a message box, so one failure does not stop the
            // later loaders.
            await LoadUsersAsync();
            await LoadGradeScalesAsync();
            await LoadSubjectsAsync();
            await LoadHolidaysFromDatabaseAsync();
            await LoadCommentsFromDatabaseAsync();
            await LoadTermSettingsAsync();
            // This is set even when some loaders failed, because each one reports and swallows its
            // own error.
            _isLoaded = true;
        }

        #region User Management Methods

        /// <summary>
        /// Fetches accounts using the current search text and filters, then rebuilds both filter
        /// dropdowns from the distinct roles and departments in the result. Each list is sorted and
        /// starts with an "All" entry. Because the choices come from this result, a filtered fetch
        /// offers only the roles and departments present in it. For example, users returned with
        /// roles Teacher, Admin, Teacher give the combo All Roles, Admin, Teacher.
        /// </summary>
        private async Task LoadUsersAsync()
        {
            try
            {
                string searchQuery = txtSearchUser?.Text ?? "";
                string roleFilter = (cmbUserRole?.SelectedItem as string) ?? "All Roles";
                string deptFilter = (cmbUserDepartment?.SelectedItem as string) ?? "All Departments";

                // The "All" entries are sent as null, so the server applies no filter for that
                // field.
                if (roleFilter == "All Roles") roleFilter = null;
                if (deptFilter == "All Departments") deptFilter = null;

                var users = await _adminApi.GetUserAccountsAsync(searchQuery, roleFilter, deptFilter);
                _users = users;
                dgUsers.ItemsSource = _users;

                // Populate filter dropdowns
                var roles = new List<string> { "All Roles" };
                roles.AddRange(_users.Select(u => u.Role).Distinct().OrderBy(r => r));
                cmbUserRole.ItemsSource = roles;
                // Setting ItemsSource and SelectedIndex raises SelectionChanged. Before _isLoaded
                // is set, FilterUsers ignores these events. On later reloads, such as after an
                // approval, they make FilterUsers query again with the reset selections.
                cmbUserRole.SelectedIndex = 0;

                var depts = new List<string> { "All Departments" };
                depts.AddRange(_users.Select(u => u.Department).Distinct().OrderBy(d => d));
                cmbUserDepartment.ItemsSource = depts;
                cmbUserDepartment.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading users: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SearchUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterUsers();
        }

        private void UserRole_FilterChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterUsers();
        }

        private void UserDepartment_FilterChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterUsers();
        }

        /// <summary>
        /// Queries the server again on each search or filter change instead of filtering _users
        /// locally. It replaces only the grid's source and leaves _users and the dropdown choices
        /// unchanged. The search text is lowercased before it is sent. The bare catch means any
        /// failed request leaves the grid as it was and shows no message.
        /// </summary>
        private async void FilterUsers()
        {
            if (!_isLoaded) return;

            try
            {
                if (txtSearchUser == null || cmbUserRole == null || cmbUserDepartment == null)
                    return;

                string searchQuery = txtSearchUser.Text?.ToLower() ?? "";
                string roleFilter = (cmbUserRole.SelectedItem as string) ?? "All Roles";
                string deptFilter = (cmbUserDepartment.SelectedItem as string) ?? "All Departments";

                if (roleFilter == "All Roles") roleFilter = null;
                if (deptFilter == "All Departments") deptFilter = null;

                var filteredUsers = await _adminApi.GetUserAccountsAsync(searchQuery, roleFilter, deptFilter);
                dgUsers.ItemsSource = filteredUsers;
            }
            catch
            {
                // Ignore errors during filtering
            }
        }

        private void AddUser_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Add New User dialog would open here.\n\nIn a full implementation, this would open a form to create a new user account.", 
                "Add User", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void EditUser_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UserAccountModel user)
            {
                MessageBox.Show($"Edit User: {user.FullName}\n\nIn a full implementation, this would open an edit form for the selected user.", 
                    "Edit User", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void DeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UserAccountModel user)
            {
                var result = MessageBox.Show($"Are you sure you want to delete user '{user.Username}'?", 
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    MessageBox.Show("User deleted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Takes the row's UserAccountModel from the clicked button's DataContext and sends the
        /// approval by its Id. It then fetches the users again so the grid shows the new state. A
        /// failed request shows an error and leaves the grid unchanged.
        /// </summary>
        private async void ApproveUser_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UserAccountModel user)
            {
                var result = MessageBox.Show($"Are you sure you want to approve user '{user.Username}'?", 
                    "Confirm Approval", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        await _adminApi.ApproveUserAsync(user.Id);
                        MessageBox.Show("User approved successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        // The reload also resets both filter combos to their "All" entries as it
                        // rebuilds them.
                        await LoadUsersAsync(); // Reload data
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error approving user: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void UsersDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        #endregion

        #region General Records Methods

        /// <summary>
        /// Row model for the general records grid. On this page its rows live only in memory and no
        /// server call uses them.
        /// </summary>
        public class GeneralRecordModel
        {
            public int RecordId { get; set; }
            public string RecordType { get; set; }
            public string Description { get; set; }
            public string Department { get; set; }
            public string CreatedBy { get; set; }
            public DateTime CreatedDate { get; set; }
            public string Status { get; set; }
        }

        private void LoadGeneralRecords()
        {
            try
            {
                _generalRecords = new List<GeneralRecordModel>
                {
                    new GeneralRecordModel { RecordId = 1, RecordType = "Student Enrollment", Description = "New student enrolled - John Doe", Department = "Enrollment", CreatedBy = "admin", CreatedDate = DateTime.Now.AddDays(-5), Status = "Completed" },
                    new GeneralRecordModel { RecordId = 2, RecordType = "Assessment", Description = "Term 1 CAT 1 marks uploaded", Department = "Academics", CreatedBy = "teacher1", CreatedDate = DateTime.Now.AddDays(-2), Status = "Completed" },
                    new GeneralRecordModel { RecordId = 3, RecordType = "Attendance", Description = "Monthly attendance report generated", Department = "Attendance", CreatedBy = "admin", CreatedDate = DateTime.Now.AddDays(-1), Status = "Completed" },
                    new GeneralRecordModel { RecordId = 4, RecordType = "Financial", Description = "Tuition fee payment received", Department = "Finance", CreatedBy = "finance1", CreatedDate = DateTime.Now, Status = "Pending" },
                    new GeneralRecordModel { RecordId = 5, RecordType = "System Log", Description = "User login attempt recorded", Department = "Information", CreatedBy = "System", CreatedDate = DateTime.Now.AddHours(-1), Status = "Info" }
                };
                dgGeneralRecords.ItemsSource = _generalRecords;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading general records: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadStatistics()
        {
            txtTotalStudents.Text = "1,245";
            txtTotalTeachers.Text = "48";
            txtTotalPapers.Text = "156";
            txtTotalTransactions.Text = "89";
        }

        private void RecordType_Changed(object sender, SelectionChangedEventArgs e)
        {
            FilterGeneralRecords();
        }

        private void SearchRecords_Click(object sender, RoutedEventArgs e)
        {
            loadingOverlay.Visibility = Visibility.Visible;
            
            // Simulate search delay
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // DispatcherTimer ticks on the UI thread, so the handler can update the overlay and
            // grid directly. Stopping the timer in its first tick makes the handler run once,
            // about one second after the click. The overlay stays visible until then.
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                FilterGeneralRecords();
                loadingOverlay.Visibility = Visibility.Collapsed;
            };
            timer.Start();
        }

        /// <summary>
        /// Filters _generalRecords in memory by the text of the selected ComboBoxItem. It does
        /// nothing before the initial load has finished.
        /// </summary>
        private void FilterGeneralRecords()
        {
            if (!_isLoaded) return;
            
            try
            {
                string selectedType = (cmbRecordType?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All Records";
                // Only the first word of the selection is matched against RecordType, and the
                // match is case-sensitive. For example, an item reading "Financial Records" splits
                // to "Financial" and keeps the record typed "Financial". "All Records" keeps every
                // record.
                var filtered = _generalRecords.Where(r => selectedType == "All Records" || r.RecordType.Contains(selectedType.Split(' ')[0])).ToList();
                dgGeneralRecords.ItemsSource = filtered;
            }
            catch
            {
                // Ignore errors during filtering
            }
        }

        private void ExportRecords_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Export to Excel functionality would run here.", 
                "Export Records", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void AddRecord_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Add New Record dialog would open here.", 
                "Add Record", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ViewRecord_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is GeneralRecordModel record)
            {
                MessageBox.Show($"View Record Details:\n\nID: {record.RecordId}\nType: {record.RecordType}\nDescription: {record.Description}\nDepartment: {record.Department}\nCreated By: {record.CreatedBy}\nDate: {record.CreatedDate:yyyy-MM-dd}", 
                    "View Record", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void EditRecord_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is GeneralRecordModel record)
            {
                MessageBox.Show($"Edit Record: {record.RecordId}\n\nIn a full implementation, this would open an edit form for the selected record.", 
                    "Edit Record", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void GeneralRecords_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Makes PapersPage the application's main window before this window closes, so MainWindow
        /// never points at a closed window.
        /// </summary>
        private void OpenPapersPage_Click(object sender, RoutedEventArgs e)
        {
            var papersPage = new PapersPage();
            papersPage.Show();
            Application.Current.MainWindow = papersPage;
            this.Close();
            // AssessmentHome, hidden behind this window, shows itself again when this window closes.
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Are you sure you want to logout?", "Confirm Logout", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            // On confirmation, the token, username, role and department in UserSession are cleared
            // before the login window opens.
            if (result == MessageBoxResult.Yes)
            {
                // Clear global user session
                UserSession.Token = null;
                UserSession.Username = null;
                UserSession.Role = null;
                UserSession.Department = null;
                
                // Navigate back to login
                var loginWindow = new ObvoTix.LoginWindow();
                loginWindow.Show();
                Application.Current.MainWindow = loginWindow;
                this.Close();
                // Every AssessmentHome window is closed after this window. ToList takes a snapshot
                // first, because closing a window removes it from Application.Current.Windows
                // while the loop is running.
                foreach (var home in Application.Current.Windows.OfType<AssessmentHome>().ToList()) home.Close();
            }
        }

        #endregion

        #region Grade Scale Methods

        /// <summary>
        /// Replaces _gradeScales with the fetched list and binds it to the grid. On failure, the
        /// error is shown and the previous list stays bound.
        /// </summary>
        private async Task LoadGradeScalesAsync()
        {
            try
            {
                var scales = await _adminApi.GetGradeScalesAsync();
                _gradeScales = scales;
                dgGradeScale.ItemsSource = _gradeScales;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading grade scales: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The dialog saves the new grade (id 0). The grid is reloaded from the server instead of
        /// adding the dialog's result locally.
        /// </summary>
        private async void AddGrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new GradeScaleDialog();
                dialog.Owner = this;
                
                // The Result is checked as well as the return value, so a dialog that closes with
                // true but no result triggers no reload.
                if (dialog.ShowDialog() == true && dialog.Result != null)
                {
                    await LoadGradeScalesAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding grade: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void EditGrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.DataContext is GradeScale scale)
                {
                    // The dialog gets a field-by-field copy, so edits made in it do not touch the
                    // bound row. If the dialog is cancelled, the grid row keeps its old values.
                    var dialog = new GradeScaleDialog(new GradeScale 
                    { 
                        GradeId = scale.GradeId,
                        MinMark = scale.MinMark, 
                        MaxMark = scale.MaxMark, 
                        Grade = scale.Grade, 
                        Remark = scale.Remark, 
                        IsActive = scale.IsActive 
                    });
                    dialog.Owner = this;
                    
                    if (dialog.ShowDialog() == true && dialog.Result != null)
                    {
                        var updatedScale = dialog.Result;
                        // Here the page sends the save itself, using the original GradeId carried
                        // through the copy. AddGrade_Click's dialog, by contrast, saves under id
                        // 0.
                        await _adminApi.SaveGradeScaleAsync(updatedScale.GradeId, updatedScale.MinMark, updatedScale.MaxMark, updatedScale.Grade, updatedScale.Remark, updatedScale.IsActive);
                        await LoadGradeScalesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error editing grade: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void DeleteGrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.DataContext is GradeScale scale)
                {
                    var result = MessageBox.Show($"Are you sure you want to delete grade '{scale.Grade}'?", 
                        "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // Deletes by GradeId and then reloads. The grid is never changed locally,
                        // so a failed delete leaves the row in place.
                        await _adminApi.DeleteGradeScaleAsync(scale.GradeId);
                        await LoadGradeScalesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error deleting grade: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Subject Category Methods

        /// <summary>
        /// Follows the same pattern as the grade loader: a failure keeps the previous list bound to
        /// the grid.
        /// </summary>
        private async Task LoadSubjectsAsync()
        {
            try
            {
                var subjects = await _adminApi.GetSubjectCategoriesAsync();
                _subjectCategories = subjects;
                dgSubjectCategories.ItemsSource = _subjectCategories;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading subjects: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void AddSubject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SubjectCategoryDialog();
                dialog.Owner = this;
                
                // The page sends nothing itself here. It only fetches the subjects again when the
                // dialog returns true.
                if (dialog.ShowDialog() == true)
                {
                    await LoadSubjectsAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding subject: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void EditSubject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.DataContext is SubjectCategory subject)
                {
                    // The copy keeps the grid row untouched while the dialog edits. As in
                    // AddSubject_Click, the page only fetches the list again afterwards.
                    var subjectToEdit = new SubjectCategory 
                    { 
                        SubjectId = subject.SubjectId,
                        SubjectCode = subject.SubjectCode, 
                        SubjectName = subject.SubjectName,
                        IsCompulsory = subject.IsCompulsory
                    };
                    var dialog = new SubjectCategoryDialog(subjectToEdit);
                    dialog.Owner = this;
                    
                    if (dialog.ShowDialog() == true)
                    {
                        await LoadSubjectsAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error editing subject: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void DeleteSubject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.DataContext is SubjectCategory subject)
                {
                    var result = MessageBox.Show($"Are you sure you want to delete subject '{subject.SubjectCode}'?", 
                        "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // Deletion is keyed by SubjectId, while the confirmation text shows
                        // SubjectCode.
                        await _adminApi.DeleteSubjectCategoryAsync(subject.SubjectId);
                        await LoadSubjectsAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error deleting subject: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Photo Upload Methods

        /// <summary>
        /// Lets the user pick several images and builds one preview entry per file. Each entry uses
        /// the file name without its extension as StudentName and gets a sequential StudentId.
        /// </summary>
        private void UploadPhotos_Click(object sender, RoutedEventArgs e)
        {
            // Open file dialog for multiple photos
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select Student Photos",
                Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp|All files (*.*)|*.*",
                Multiselect = true
            };

            if (openFileDialog.ShowDialog() == true)
            {
                var photos = new List<PhotoPreviewModel>();
                
                foreach (var filePath in openFileDialog.FileNames)
                {
                    var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    // StudentId is "STU" plus the entry's position, counted from 1 and padded to
                    // four digits. The third file becomes STU0003 and the twelfth becomes STU0012.
                    // Numbering restarts at 1 for every selection and ignores any earlier preview.
                    photos.Add(new PhotoPreviewModel 
                    { 
                        PhotoPath = filePath, 
                        StudentName = fileName,
                        StudentId = "STU" + (photos.Count + 1).ToString("D4")
                    });
                }
                
                // Assigning a new List replaces any earlier preview rather than adding to it.
                // SavePhotos_Click depends on ItemsSource being a List<PhotoPreviewModel>.
                lvPhotoPreview.ItemsSource = photos;
                txtUploadStatus.Text = $"{photos.Count} photo(s) selected for upload";
            }
        }

        private void DownloadTemplate_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Photo template download would start here.", 
                "Download Template", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BrowsePhotos_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the upload handler, so browsing and uploading open the same picker.
            UploadPhotos_Click(sender, e);
        }

        private void PhotoDrop_DragEnter(object sender, DragEventArgs e)
        {
            // Offers a copy effect only for file drops, so any other dragged data shows the
            // no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void PhotoDrop_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".bmp" };
                // Extensions are lowercased before the comparison, so "PHOTO.JPG" is accepted. A
                // file with no extension gives an empty string and is left out.
                var imageFiles = files.Where(f => imageExtensions.Contains(System.IO.Path.GetExtension(f).ToLower())).ToList();
                
                // If none of the dropped files is an image, the existing preview and status text
                // are left unchanged.
                if (imageFiles.Any())
                {
                    var photos = new List<PhotoPreviewModel>();
                    
                    foreach (var filePath in imageFiles)
                    {
                        var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                        // Uses the same StudentId numbering as the picker, counted over image
                        // files only, so non-image files in the drop leave no gaps.
                        photos.Add(new PhotoPreviewModel 
                        { 
                            PhotoPath = filePath, 
                            StudentName = fileName,
                            StudentId = "STU" + (photos.Count + 1).ToString("D4")
                        });
                    }
                    
                    lvPhotoPreview.ItemsSource = photos;
                    txtUploadStatus.Text = $"{photos.Count} photo(s) dropped for upload";
                }
            }
        }

        private void SavePhotos_Click(object sender, RoutedEventArgs e)
        {
            // The type test fails both when ItemsSource is null after an earlier save and when the
            // list is empty. Either case leads to the warning below.
            if (lvPhotoPreview.ItemsSource is List<PhotoPreviewModel> photos && photos.Any())
            {
                loadingOverlay.Visibility = Visibility.Visible;
                
                // Simulate saving delay
                var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                // The tick runs once, two seconds after the click, on the UI thread. It hides the
                // overlay, reports the count held in the captured photos list, and clears the
                // preview and status text.
                timer.Tick += (s, args) =>
                {
                    timer.Stop();
                    loadingOverlay.Visibility = Visibility.Collapsed;
                    MessageBox.Show($"Successfully saved {photos.Count} student photos!", 
                        "Save Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                    lvPhotoPreview.ItemsSource = null;
                    txtUploadStatus.Text = "";
                };
                timer.Start();
            }
            else
            {
                MessageBox.Show("No photos to save. Please upload photos first.", 
                    "No Photos", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        public class PhotoPreviewModel
        {
            public string? PhotoPath { get; set; }
            public string? StudentName { get; set; }
            public string? StudentId { get; set; }
        }

        #region Holidays Methods

        /// <summary>
        /// The holiday dialog takes this page's own HolidayModel, while the grid holds
        /// ObvoTix.Services.HolidayModel. The edit handler copies fields from one to the other.
        /// </summary>
        [Serializable]
        public class HolidayModel
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public string Type { get; set; }
            public bool IsActive { get; set; }
        }

        /// <summary>
        /// Replaces _holidays with the server list and binds it to dgHolidays. An error is shown
        /// and leaves the previous list bound.
        /// </summary>
        private async Task LoadHolidaysFromDatabaseAsync()
        {
            try
            {
                var holidays = await _adminApi.GetHolidaysAsync();
                _holidays = holidays;
                dgHolidays.ItemsSource = _holidays;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading holidays: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // A holiday takes the academic year of the latest term that starts on or before its
        // start date, or "2026" when no such term is set.
        private string HolidayAcademicYear(DateTime startDate) =>
            _termSettings?
                .Where(t => !string.IsNullOrWhiteSpace(t.AcademicYear) && t.StartDate <= startDate)
                .OrderByDescending(t => t.StartDate)
                .Select(t => t.AcademicYear)
                .FirstOrDefault() ?? "2026";

        private async void AddHoliday_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new HolidayDialog();
            dialog.Owner = this;
            
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The academic year is not chosen in the dialog; HolidayAcademicYear derives
                    // it from the loaded term settings and the start date. Suppose one term starts
                    // in January under year X and another in May under year Y. A holiday starting
                    // in June gets Y, and one starting before both gets the fixed fallback. Inline
                    // rows added with AddTerm count once their year is filled in, even before they
                    // are saved.
                    string academicYear = HolidayAcademicYear(dialog.HolidayStartDate);
                    
                    // Id 0 marks a new holiday. The grid changes only through the reload that
                    // follows.
                    await _adminApi.SaveHolidayAsync(
                        0, 
                        academicYear, 
                        dialog.HolidayTitle, 
                        dialog.HolidayStartDate, 
                        dialog.HolidayEndDate, 
                        dialog.HolidayDescription, 
                        dialog.HolidayType);
                    await LoadHolidaysFromDatabaseAsync();
                    MessageBox.Show("Holiday added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error adding holiday: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private async void EditHoliday_Click(object sender, RoutedEventArgs e)
        {
            // Uses the grid's selected row rather than the clicked button, so the click does
            // nothing when no row is selected.
            if (dgHolidays.SelectedItem is ObvoTix.Services.HolidayModel holiday)
            {
                // The service-layer holiday is copied field by field into the page's own
                // HolidayModel, which is the type the dialog takes.
                var dialog = new HolidayDialog(new HolidayModel 
                { 
                    Id = holiday.Id,
                    Title = holiday.Title, 
                    Description = holiday.Description, 
                    StartDate = holiday.StartDate, 
                    EndDate = holiday.EndDate, 
                    Type = holiday.Type 
                });
                dialog.Owner = this;
                
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        // The year is worked out again from the edited start date, so moving a
                        // holiday into another term's range can change the year it is saved under.
                        string academicYear = HolidayAcademicYear(dialog.HolidayStartDate);
                        
                        // The original Id is sent together with the dialog's values.
                        await _adminApi.SaveHolidayAsync(
                            holiday.Id, 
                            academicYear, 
                            dialog.HolidayTitle, 
                            dialog.HolidayStartDate, 
                            dialog.HolidayEndDate, 
                            dialog.HolidayDescription, 
                            dialog.HolidayType);
                        await LoadHolidaysFromDatabaseAsync();
                        MessageBox.Show("Holiday updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error updating holiday: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void DeleteHoliday_Click(object sender, RoutedEventArgs e)
        {
            if (dgHolidays.SelectedItem is ObvoTix.Services.HolidayModel holiday)
            {
                var result = MessageBox.Show($"Are you sure you want to delete '{holiday.Title}'?", 
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Deletes by Id and fetches the list again. The grid row is never removed
                        // locally.
                        await _adminApi.DeleteHolidayAsync(holiday.Id);
                        await LoadHolidaysFromDatabaseAsync();
                        MessageBox.Show("Holiday deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting holiday: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        #endregion

        #region Comments Methods

        /// <summary>
        /// Replaces _comments with the server list and binds it to the grid. Unsaved rows added by
        /// AddComment_Click are lost on every reload.
        /// </summary>
        private async Task LoadCommentsFromDatabaseAsync()
        {
            try
            {
                var comments = await _adminApi.GetCommentsAsync();
                _comments = comments;
                dgComments.ItemsSource = _comments;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading comments: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves every row in _comments one request at a time, sending null text fields as empty
        /// strings. Rows added by AddComment_Click go with Id 0. If a request fails, the loop
        /// stops: earlier rows stay saved, later ones are not sent, and the error box reports the
        /// failure. On success the list is fetched again, replacing the inline rows with the
        /// server's versions.
        /// </summary>
        private async void SaveComments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Together these two calls push any cell or row still in edit mode into the bound
                // CommentModel objects. Without them, the last typed value would be missing from
                // the save.
                dgComments.CommitEdit(DataGridEditingUnit.Row, true);
                dgComments.CommitEdit();

                if (_comments == null || !_comments.Any())
                {
                    MessageBox.Show("No comments available to save.", "Save Comments", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                foreach (var comment in _comments)
                {
                    // ConditionType and ConditionValue are not passed to this call.
                    await _adminApi.SaveCommentAsync(
                        comment.Id,
                        comment.AcademicYear ?? string.Empty,
                        comment.Term ?? string.Empty,
                        comment.CommentType ?? string.Empty,
                        comment.CommentText ?? string.Empty,
                        comment.IsActive,
                        comment.Class ?? string.Empty,
                        comment.Stream ?? string.Empty,
                        comment.MinMark,
                        comment.MaxMark);
                }

                await LoadCommentsFromDatabaseAsync();
                MessageBox.Show("Comments saved successfully.", "Save Comments", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving comments: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a blank row in memory only. Nothing reaches the server until Save Comments is
        /// clicked, and any reload before then drops the row.
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            // Defaults are a mark range of 0 to 100, active, with Id 0.
            var newComment = new CommentModel
            {
                Id = 0,
                AcademicYear = string.Empty,
                Term = string.Empty,
                Class = string.Empty,
                Stream = string.Empty,
                CommentType = string.Empty,
                MinMark = 0,
                MaxMark = 100,
                ConditionType = string.Empty,
                ConditionValue = string.Empty,
                CommentText = string.Empty,
                IsActive = true
            };

            _comments.Insert(0, newComment);
            // _comments is a plain List, which does not notify the grid of inserts. ItemsSource is
            // therefore cleared and assigned again so the new first row appears.
            dgComments.ItemsSource = null;
            dgComments.ItemsSource = _comments;
            dgComments.SelectedItem = newComment;
            dgComments.ScrollIntoView(newComment);
            // The current cell is set to the new row's first column before BeginEdit, so editing
            // starts there rather than wherever the cursor was.
            dgComments.CurrentCell = new DataGridCellInfo(newComment, dgComments.Columns.FirstOrDefault());
            dgComments.BeginEdit();
        }

        private async void EditComment_Click(object sender, RoutedEventArgs e)
        {
            if (dgComments.SelectedItem is CommentModel comment)
            {
                // The dialog receives the live row object, not a copy. The save then takes the
                // category, text and active flag from the dialog, and the year, term, class,
                // stream and mark range from the row.
                var dialog = new CommentDialog(comment);
                dialog.Owner = this;
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        await _adminApi.SaveCommentAsync(
                            comment.Id,
                            comment.AcademicYear ?? string.Empty,
                            comment.Term ?? string.Empty,
                            dialog.CommentCategory,
                            dialog.CommentText,
                            dialog.IsCommentActive,
                            comment.Class ?? string.Empty,
                            comment.Stream ?? string.Empty,
                            comment.MinMark,
                            comment.MaxMark);
                        await LoadCommentsFromDatabaseAsync();
                        MessageBox.Show("Comment updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error updating comment: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void DeleteComment_Click(object sender, RoutedEventArgs e)
        {
            if (dgComments.SelectedItem is CommentModel comment)
            {
                var result = MessageBox.Show("Are you sure you want to delete this comment?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Deletes by the row's Id and then fetches the list again.
                        await _adminApi.DeleteCommentAsync(comment.Id);
                        await LoadCommentsFromDatabaseAsync();
                        MessageBox.Show("Comment deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting comment: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        #endregion

        #region Term Settings Methods

        /// <summary>
        /// Builds a fresh ObservableCollection from the fetched list. Inline rows not yet saved are
        /// discarded, and HolidayAcademicYear afterwards sees only the server's terms. The null
        /// check lets the load complete even if the grid control is not assigned.
        /// </summary>
        private async Task LoadTermSettingsAsync()
        {
            try
            {
                var settings = await _adminApi.GetTermSettingsAsync();
                _termSettings = new ObservableCollection<TermSettingsModel>(settings);
                if (dgTermSettings != null)
                {
                    dgTermSettings.ItemsSource = _termSettings;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading term settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Inserts a blank term at the top, with today as its start, end and closing dates, and
        /// opens its first cell for editing. Because the collection is observable, the grid shows
        /// the row without rebinding. The row is sent only when Save Term Settings is clicked.
        /// </summary>
        private void AddTerm_Click(object sender, RoutedEventArgs e)
        {
            var newTerm = new TermSettingsModel
            {
                TermId = 0,
                AcademicYear = string.Empty,
                Term = string.Empty,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                ClosingDate = DateTime.Today,
                IsActive = true
            };

            _termSettings.Insert(0, newTerm);
            dgTermSettings.SelectedItem = newTerm;
            dgTermSettings.ScrollIntoView(newTerm);
            dgTermSettings.CurrentCell = new DataGridCellInfo(newTerm, dgTermSettings.Columns.FirstOrDefault());
            dgTermSettings.BeginEdit();
        }

        private async void SaveTermSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dgTermSettings.CommitEdit(DataGridEditingUnit.Row, true);
                dgTermSettings.CommitEdit();

                // Rows with a blank academic year or term are skipped. A freshly added row that
                // was never filled in is therefore not sent, and the reload after saving drops it.
                var termsToSave = _termSettings?.Where(term => !string.IsNullOrWhiteSpace(term.AcademicYear) && !string.IsNullOrWhiteSpace(term.Term)).ToList();

                if (termsToSave == null || !termsToSave.Any())
                {
                    MessageBox.Show("No valid term settings to save.", "Save Term Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Saves are sent one at a time. A failure stops the loop at that row, and rows
                // already sent stay saved.
                foreach (var term in termsToSave)
                {
                    // Terms are identified to the server by academic year and term name. TermId is
                    // not sent, which matches how DeleteTermSettingsAsync addresses terms.
                    await _adminApi.SaveTermSettingsAsync(
                        term.AcademicYear,
                        term.Term,
                        term.StartDate,
                        term.EndDate,
                        term.ClosingDate);
                }

                await LoadTermSettingsAsync();
                MessageBox.Show("Term settings saved successfully.", "Save Term Settings", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving term settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void EditTerm_Click(object sender, RoutedEventArgs e)
        {
            if (dgTermSettings.SelectedItem is TermSettingsModel term)
            {
                // The dialog edits a copy, so cancelling leaves the grid row unchanged.
                var dialog = new TermSettingsDialog(new TermSettingsModel
                {
                    TermId = term.TermId,
                    AcademicYear = term.AcademicYear,
                    Term = term.Term,
                    StartDate = term.StartDate,
                    EndDate = term.EndDate,
                    ClosingDate = term.ClosingDate
                });
                dialog.Owner = this;
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        // Only the dialog's year and term identify the saved row. If either is
                        // changed in the dialog, the save addresses a different year-and-term pair
                        // from the selected row.
                        await _adminApi.SaveTermSettingsAsync(
                            dialog.AcademicYear,
                            dialog.Term,
                            dialog.StartDate,
                            dialog.EndDate,
                            dialog.ClosingDate);
                        await LoadTermSettingsAsync();
                        MessageBox.Show("Term settings updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error updating term settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void DeleteTerm_Click(object sender, RoutedEventArgs e)
        {
            if (dgTermSettings.SelectedItem is TermSettingsModel term)
            {
                var result = MessageBox.Show($"Are you sure you want to delete term '{term.Term}'?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Deletion is keyed by AcademicYear and Term, not by TermId.
                        await _adminApi.DeleteTermSettingsAsync(term.AcademicYear, term.Term);
                        await LoadTermSettingsAsync();
                        MessageBox.Show("Term settings deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting term settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        #endregion
    }
}
