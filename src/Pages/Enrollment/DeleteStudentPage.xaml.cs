/*
 * Lists student records from the database in a grid and lets the user permanently delete the
 * selected one through a stored procedure. The constructor reads the connection string once, and
 * both the read and the delete use it. Students load when the window loads and again on Refresh.
 * Database work runs on a thread-pool thread through Task.Run, while control updates stay on the
 * UI thread. After a confirmed delete the grid reloads, and each selection change updates the
 * selected count and the Delete button's enabled state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace ObvoTix.Pages.Enrollment
{
    public partial class DeleteStudentPage : Window
    {
        /// <summary>
        /// Starts empty and is set in the constructor; every database call opens its own
        /// short-lived connection from it.
        /// </summary>
        private string _connectionString = "";

        public DeleteStudentPage()
        {
            InitializeComponent();

            // Must run before Loaded fires, because the load handler opens a connection with this
            // string.
            LoadConnectionString();

            Loaded += DeleteStudentPage_Loaded;
            // Keeps the selected count and the Delete button in step with the grid's selection.
            StudentDataGrid.SelectionChanged += StudentDataGrid_SelectionChanged;
        }

        private void LoadConnectionString()
        {
            _connectionString = AppConfig.Config["ConnectionStrings:SchoolDb"];
        }

        /// <summary>
        /// Is async void because it is an event handler; LoadStudentsAsync catches its own
        /// exceptions, so none escape here.
        /// </summary>
        private async void DeleteStudentPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadStudentsAsync();
        }

        /// <summary>
        /// Shows the overlay and disables Delete, fetches rows off the UI thread, then binds them.
        /// Any failure is shown in a message box, and the overlay is hidden in every case. Delete
        /// comes back on only through a later selection change.
        /// </summary>
        private async Task LoadStudentsAsync()
        {
            try
            {
                LoadingOverlay.Visibility = Visibility.Visible;
                DeleteSelectedButton.IsEnabled = false;

                // Task.Run keeps the blocking ADO.NET calls off the UI thread; the await resumes
                // on the UI thread, so the grid can be set directly.
                var students = await Task.Run(() => GetStudentsFromDatabase());

                // Replacing ItemsSource swaps in the whole new list, so rows deleted in the
                // database drop out of the grid.
                StudentDataGrid.ItemsSource = students;
                TotalRecordsText.Text = students.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading students: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on a background thread, so it must not touch any control.
        /// </summary>
        private List<StudentRecord> GetStudentsFromDatabase()
        {
            var students = new List<StudentRecord>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                // The column order here fixes the ordinal indexes read below; adding or reordering
                // columns means updating every reader call to match.
                string query = @"SELECT 
                    StudentId, StudentNumber, FirstName, LastName, OtherName, 
                    Gender, DefaultSection, DefaultHouse, DefaultStream, Status, 
                    DefaultClass, EntryDate, ModifiedDate, Username, LIN, 
                    PaymentCode, Category
                FROM [SchooleasyDb].[dbo].[asst_StudentMaster]";

                using (var command = new SqlCommand(query, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL string column becomes "", a NULL date stays null, and a NULL
                        // StudentId becomes 0. For example, a row with no OtherName yields
                        // OtherName == "".
                        students.Add(new StudentRecord
                        {
                            StudentId = reader.IsDBNull(0) ? 0 : reader.GetInt32(0),
                            StudentNumber = reader.IsDBNull(1) ? "" : reader.GetString(1),
                            FirstName = reader.IsDBNull(2) ? "" : reader.GetString(2),
                            LastName = reader.IsDBNull(3) ? "" : reader.GetString(3),
                            OtherName = reader.IsDBNull(4) ? "" : reader.GetString(4),
                            Gender = reader.IsDBNull(5) ? "" : reader.GetString(5),
                            DefaultSection = reader.IsDBNull(6) ? "" : reader.GetString(6),
                            DefaultHouse = reader.IsDBNull(7) ? "" : reader.GetString(7),
                            DefaultStream = reader.IsDBNull(8) ? "" : reader.GetString(8),
                            Status = reader.IsDBNull(9) ? "" : reader.GetString(9),
                            DefaultClass = reader.IsDBNull(10) ? "" : reader.GetString(10),
                            EntryDate = reader.IsDBNull(11) ? null : reader.GetDateTime(11),
                            ModifiedDate = reader.IsDBNull(12) ? null : reader.GetDateTime(12),
                            Username = reader.IsDBNull(13) ? "" : reader.GetString(13),
                            LIN = reader.IsDBNull(14) ? "" : reader.GetString(14),
                            PaymentCode = reader.IsDBNull(15) ? "" : reader.GetString(15),
                            Category = reader.IsDBNull(16) ? "" : reader.GetString(16)
                        });
                    }
                }
            }

            return students;
        }

        private void StudentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItems counts every highlighted row, so the count can be above 1 if the grid
            // allows multiple selection.
            int selectedCount = StudentDataGrid.SelectedItems.Count;
            SelectedText.Text = selectedCount.ToString();
            DeleteSelectedButton.IsEnabled = selectedCount > 0;
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadStudentsAsync();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void DeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is the grid's current item, and only that record's id is passed to the
            // delete.
            var selectedStudent = StudentDataGrid.SelectedItem as StudentRecord;
            // The cast gives null when nothing is selected, and then the click does nothing.
            if (selectedStudent != null)
            {
                var result = MessageBox.Show(
                    $"Are you sure you want to PERMANENTLY delete the student record?\n\n" +
                    $"Student: {selectedStudent.FirstName} {selectedStudent.LastName}\n" +
                    $"Student Number: {selectedStudent.StudentNumber}\n\n" +
                    $"WARNING: This action cannot be undone!",
                    "Confirm Permanent Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        LoadingOverlay.Visibility = Visibility.Visible;

                        // Only the captured record's id is used inside the lambda, so nothing on
                        // the background thread reads the grid.
                        await Task.Run(() => DeleteStudent(selectedStudent.StudentId));

                        MessageBox.Show("Student record deleted successfully.", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);

                        // Reloads so the deleted row disappears; LoadStudentsAsync handles its own
                        // errors and hides the overlay itself before the finally below hides it
                        // again.
                        await LoadStudentsAsync();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting student: {ex.Message}",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        LoadingOverlay.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void DeleteStudent(int studentId)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var command = new SqlCommand("sp_DeleteStudentWithRelatedRecords", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers the parameter type from the value, so the id is sent as
                    // an int.
                    command.Parameters.AddWithValue("@StudentId", studentId);

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // Wraps the SqlException with a prefixed message and keeps it as
                        // InnerException. The click handler adds its own prefix, so the user sees
                        // "Error deleting student: Failed to delete student: …".
                        throw new Exception($"Failed to delete student: {ex.Message}", ex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plain data row bound to the grid. Its strings default to "", so bindings never see null, and
    /// its dates are nullable so that database NULLs survive.
    /// </summary>
    public class StudentRecord
    {
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public string Gender { get; set; } = "";
        public string DefaultSection { get; set; } = "";
        public string DefaultHouse { get; set; } = "";
        public string DefaultStream { get; set; } = "";
        public string Status { get; set; } = "";
        public string DefaultClass { get; set; } = "";
        /// <summary>
        /// Null when the database column is NULL.
        /// </summary>
        public DateTime? EntryDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string Username { get; set; } = "";
        public string LIN { get; set; } = "";
        public string PaymentCode { get; set; } = "";
        public string Category { get; set; } = "";
    }
}
