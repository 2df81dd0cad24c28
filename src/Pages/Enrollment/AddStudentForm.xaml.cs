/*
 * Collects a new student's details in a dialog and inserts them as one row in asst_StudentMaster.
 * When the window loads, the Class, Stream, Section and House lists are filled with the distinct
 * values already stored in that table. Every edit to a required field runs ValidateForm, which
 * turns the Save button on or off. Saving first checks off the UI thread that the trimmed student
 * number is not already taken, then inserts the row and closes the dialog with DialogResult true.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ObvoTix.Pages.Enrollment
{
    public partial class AddStudentForm : Window
    {
        /// <summary>
        /// Read from configuration when the window is constructed; each database call below opens
        /// its own connection from it.
        /// </summary>
        private string _connectionString = AppConfig.Config["ConnectionStrings:SchoolDb"];

        public AddStudentForm()
        {
            InitializeComponent();

            // Attach event handlers
            this.Loaded += AddStudentForm_Loaded;
            // Subscribed before Loaded fires, so the placeholder selection made while the combos
            // are filled also runs ValidateForm.
            txtStudentNumber.TextChanged += ValidateForm;
            txtFirstName.TextChanged += ValidateForm;
            txtLastName.TextChanged += ValidateForm;
            cmbGender.SelectionChanged += ValidateForm;
            cmbClass.SelectionChanged += ValidateForm;
        }

        private void AddStudentForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Filling the combos selects their placeholders, which raises SelectionChanged and
            // runs ValidateForm before the date is set.
            LoadComboBoxData();
            dpEntryDate.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// Shares one open connection across the four lookups. This works because each reader is
        /// disposed when LoadComboBoxFromQuery returns, before the next query runs.
        /// </summary>
        private void LoadComboBoxData()
        {
            try
            {
                using SqlConnection connection = new SqlConnection(_connectionString);
                connection.Open();

                // Load Class dropdown from database
                LoadComboBoxFromQuery(connection, cmbClass,
                    "SELECT DISTINCT DefaultClass FROM asst_StudentMaster WHERE DefaultClass IS NOT NULL AND DefaultClass != '' ORDER BY DefaultClass");

                // Load Stream dropdown from database
                LoadComboBoxFromQuery(connection, cmbStream,
                    "SELECT DISTINCT DefaultStream FROM asst_StudentMaster WHERE DefaultStream IS NOT NULL AND DefaultStream != '' ORDER BY DefaultStream");

                // Load Section dropdown from database
                LoadComboBoxFromQuery(connection, cmbSection,
                    "SELECT DISTINCT DefaultSection FROM asst_StudentMaster WHERE DefaultSection IS NOT NULL AND DefaultSection != '' ORDER BY DefaultSection");

                // Load House dropdown from database
                LoadComboBoxFromQuery(connection, cmbHouse,
                    "SELECT DISTINCT DefaultHouse FROM asst_StudentMaster WHERE DefaultHouse IS NOT NULL AND DefaultHouse != '' ORDER BY DefaultHouse");
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-combo handler, such as the connection
                // failing to open, so none of the lists gets filled.
                MessageBox.Show($"Error loading data: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Appends one ComboBoxItem per row, taking column 0 as a string. If reading fails partway,
        /// the items already added stay and no placeholder is inserted.
        /// </summary>
        private void LoadComboBoxFromQuery(SqlConnection connection, ComboBox comboBox, string query)
        {
            try
            {
                using SqlCommand command = new SqlCommand(query, connection);
                using SqlDataReader reader = command.ExecuteReader();
                
                while (reader.Read())
                {
                    // Nulls are also filtered out in SQL, so this is a second guard against them.
                    if (!reader.IsDBNull(0))
                    {
                        comboBox.Items.Add(new ComboBoxItem { Content = reader.GetString(0) });
                    }
                }

                // Add a placeholder at the top and select it if items were added
                if (comboBox.Items.Count > 0)
                {
                    // The placeholder is added only when real values exist. Selecting it makes
                    // SelectedItem non-null, so the Class check in ValidateForm compares the value
                    // instead, which stays empty while "-- Select --" is showing.
                    comboBox.Items.Insert(0, new ComboBoxItem { Content = "-- Select --" });
                    // This raises SelectionChanged on the combo, so ValidateForm reruns for Class.
                    comboBox.SelectedIndex = 0;
                }
            }
            catch
            {
                // If error, leave the combo box as it is
            }
        }

        /// <summary>
        /// Gender only needs some selected item, while Class must yield a non-empty value through
        /// GetComboBoxValue. For example, when cmbClass has no loaded values, or still shows "--
        /// Select --", the value is "" and Save stays disabled.
        /// </summary>
        private void ValidateForm(object sender, RoutedEventArgs e)
        {
            bool isValid = !string.IsNullOrWhiteSpace(txtStudentNumber.Text) &&
                          !string.IsNullOrWhiteSpace(txtFirstName.Text) &&
                          !string.IsNullOrWhiteSpace(txtLastName.Text) &&
                          cmbGender.SelectedItem != null &&
                          GetComboBoxValue(cmbClass) != "";

            btnSave.IsEnabled = isValid;
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The overlay and disabled button cover the awaited duplicate check. The finally
                // block hides the overlay again on every path.
                LoadingOverlay.Visibility = Visibility.Visible;
                btnSave.IsEnabled = false;
                txtStatus.Text = "Validating student number...";

                // Check if student number already exists
                bool exists = await StudentNumberExistsAsync(txtStudentNumber.Text.Trim());
                // The duplicate path restores the button itself before returning, so the user can
                // correct the number and retry.
                if (exists)
                {
                    MessageBox.Show("A student with this Student Number already exists in the database.",
                        "Duplicate Entry", MessageBoxButton.OK, MessageBoxImage.Warning);
                    LoadingOverlay.Visibility = Visibility.Collapsed;
                    btnSave.IsEnabled = true;
                    return;
                }

                // The insert runs synchronously on the UI thread, unlike the duplicate check.
                txtStatus.Text = "Saving student to database...";

                // Save to database
                SaveStudentToDatabase();

                MessageBox.Show("Student saved successfully!", "Success", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // The dialog stays open with the entered values, so a later attempt can be made.
                MessageBox.Show($"Error saving student: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
                txtStatus.Text = $"Error: {ex.Message}";
            }
            finally
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Task.Run moves the blocking Open and ExecuteScalar calls off the UI thread. COUNT(1)
        /// always returns one int row, so the cast holds even when nothing matches.
        /// </summary>
        private async Task<bool> StudentNumberExistsAsync(string studentNumber)
        {
            return await Task.Run(() =>
            {
                using SqlConnection connection = new SqlConnection(_connectionString);
                connection.Open();

                string query = "SELECT COUNT(1) FROM asst_StudentMaster WHERE StudentNumber = @StudentNumber";
                using SqlCommand command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@StudentNumber", studentNumber);

                int count = (int)command.ExecuteScalar();
                return count > 0;
            });
        }

        /// <summary>
        /// Values go in as parameters, never spliced into the SQL text. Blank optional text fields
        /// become DBNull, but unselected combos are sent as "" rather than NULL.
        /// </summary>
        private void SaveStudentToDatabase()
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            connection.Open();

            // Insert into asst_StudentMaster table
            string query = @"
                    INSERT INTO asst_StudentMaster 
                    (StudentNumber, FirstName, LastName, OtherName, Gender, DateOfBirth,
                     DefaultClass, DefaultStream, DefaultSection, DefaultHouse,
                     LIN, PaymentCode, Category, Status, Username, EntryDate, ModifiedDate)
                    VALUES 
                    (@StudentNumber, @FirstName, @LastName, @OtherName, @Gender, @DateOfBirth,
                     @DefaultClass, @DefaultStream, @DefaultSection, @DefaultHouse,
                     @LIN, @PaymentCode, @Category, @Status, @Username, @EntryDate, @ModifiedDate)";

            using SqlCommand command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@StudentNumber", txtStudentNumber.Text.Trim());
            command.Parameters.AddWithValue("@FirstName", txtFirstName.Text.Trim());
            command.Parameters.AddWithValue("@LastName", txtLastName.Text.Trim());
            command.Parameters.AddWithValue("@OtherName", 
                string.IsNullOrWhiteSpace(txtOtherName.Text) ? DBNull.Value : txtOtherName.Text.Trim());
            command.Parameters.AddWithValue("@Gender", GetComboBoxValue(cmbGender));
            // The cast to object lets a missing birth date fall back to DBNull in the same
            // expression.
            command.Parameters.AddWithValue("@DateOfBirth", dpDOB.SelectedDate ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@DefaultClass", GetComboBoxValue(cmbClass));
            command.Parameters.AddWithValue("@DefaultStream", GetComboBoxValue(cmbStream));
            command.Parameters.AddWithValue("@DefaultSection", GetComboBoxValue(cmbSection));
            command.Parameters.AddWithValue("@DefaultHouse", GetComboBoxValue(cmbHouse));
            command.Parameters.AddWithValue("@LIN", 
                string.IsNullOrWhiteSpace(txtLIN.Text) ? DBNull.Value : txtLIN.Text.Trim());
            command.Parameters.AddWithValue("@PaymentCode", 
                string.IsNullOrWhiteSpace(txtPaymentCode.Text) ? DBNull.Value : txtPaymentCode.Text.Trim());
            command.Parameters.AddWithValue("@Category", GetComboBoxValue(cmbCategory));
            command.Parameters.AddWithValue("@Status", GetComboBoxValue(cmbStatus));
            command.Parameters.AddWithValue("@Username", 
                string.IsNullOrWhiteSpace(txtUsername.Text) ? DBNull.Value : txtUsername.Text.Trim());
            // The entry date falls back to today if the picker was cleared, while ModifiedDate
            // always records the exact save time.
            command.Parameters.AddWithValue("@EntryDate", dpEntryDate.SelectedDate ?? DateTime.Today);
            command.Parameters.AddWithValue("@ModifiedDate", DateTime.Now);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the selected item's text, or "" when nothing is selected, the selection is not a
        /// ComboBoxItem, or the placeholder is showing.
        /// </summary>
        private string GetComboBoxValue(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboBoxItem item && item.Content != null)
            {
                string value = item.Content.ToString();
                return value == "-- Select --" ? "" : value;
            }
            return "";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false tells the caller that nothing was saved.
            DialogResult = false;
            Close();
        }
    }
}
