/*
 * Dialog for adding or editing one grade band (mark range, grade, remark and active flag) that
 * saves it through the admin API client before closing. Passing a GradeScale switches to edit mode
 * and preloads the fields; passing null creates a new band with id 0. Save_Click validates every
 * input first and calls the service. Only after that call succeeds does it fill Result and close
 * with DialogResult true, so Result is meaningful only on a true result.
 */
using System;
using System.Windows;
using ObvoTix.Models.Assessment;
using ObvoTix.Services;

namespace ObvoTix.Pages.Admin
{
    public partial class GradeScaleDialog : Window
    {
        private GradeScale? _gradeScale;
        private bool _isEditMode;

        public GradeScale? Result { get; private set; }

        public GradeScaleDialog(GradeScale? gradeScale = null)
        {
            InitializeComponent();
            _gradeScale = gradeScale;
            _isEditMode = gradeScale != null;

            if (_isEditMode)
            {
                txtTitle.Text = "Edit Grade";
                txtMinMark.Text = gradeScale.MinMark.ToString();
                txtMaxMark.Text = gradeScale.MaxMark.ToString();
                txtGrade.Text = gradeScale.Grade;
                txtRemark.Text = gradeScale.Remark;
                chkIsActive.IsChecked = gradeScale.IsActive;
            }
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // decimal.TryParse uses the current culture, so the accepted decimal separator follows
            // the machine's regional settings.
            if (!decimal.TryParse(txtMinMark.Text, out decimal minMark))
            {
                MessageBox.Show("Please enter a valid minimum mark.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!decimal.TryParse(txtMaxMark.Text, out decimal maxMark))
            {
                MessageBox.Show("Please enter a valid maximum mark.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Equal bounds pass, so a single-mark band such as 50 to 50 is accepted, while 60 to
            // 50 is rejected.
            if (minMark > maxMark)
            {
                MessageBox.Show("Minimum mark cannot be greater than maximum mark.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtGrade.Text))
            {
                MessageBox.Show("Grade is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtRemark.Text))
            {
                MessageBox.Show("Remark is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Zero marks a new grade; in edit mode the existing GradeId is reused.
                int gradeId = _isEditMode ? _gradeScale!.GradeId : 0;

                var adminClient = ApiClientFactory.CreateAdminClient();
                await adminClient.SaveGradeScaleAsync(
                    gradeId,
                    minMark,
                    maxMark,
                    txtGrade.Text.Trim().ToUpper(),
                    txtRemark.Text.Trim(),
                    chkIsActive.IsChecked ?? true);

                // Built from the same trimmed, upper-cased values that were sent to the service,
                // so typing " b+ " yields grade "B+" in both.
                Result = new GradeScale
                {
                    GradeId = gradeId,
                    MinMark = minMark,
                    MaxMark = maxMark,
                    Grade = txtGrade.Text.Trim().ToUpper(),
                    Remark = txtRemark.Text.Trim(),
                    IsActive = chkIsActive.IsChecked ?? true
                };

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service call, keeps the dialog open with
                // Result unset so the user can retry.
                MessageBox.Show($"Error saving grade: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
