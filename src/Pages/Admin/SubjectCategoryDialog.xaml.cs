/*
 * Dialog for adding or editing a subject category that saves through the admin API client and
 * returns the saved values in Result. A null argument means a new subject with id 0. Passing a
 * SubjectCategory switches to edit mode, preloads the code and name, and disables the code box so
 * the code cannot change. Save_Click checks that both fields have text, calls the service, and
 * closes with DialogResult true only when that call completes.
 */
using System;
using System.Windows;
using ObvoTix.Models.Assessment;
using ObvoTix.Services;

namespace ObvoTix.Pages.Admin
{
    public partial class SubjectCategoryDialog : Window
    {
        private SubjectCategory? _subject;
        private bool _isEditMode;

        public SubjectCategory? Result { get; private set; }

        public SubjectCategoryDialog(SubjectCategory? subject = null)
        {
            InitializeComponent();
            _subject = subject;
            _isEditMode = subject != null;

            if (_isEditMode)
            {
                txtTitle.Text = "Edit Subject";
                txtSubjectCode.Text = subject.SubjectCode;
                txtSubjectName.Text = subject.SubjectName;
                // Locking the box means an edited subject is sent with its loaded code,
                // upper-cased again on save.
                txtSubjectCode.IsEnabled = false;
            }
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only fields stop the save before any service call is made.
            if (string.IsNullOrWhiteSpace(txtSubjectCode.Text))
            {
                MessageBox.Show("Subject Code is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtSubjectName.Text))
            {
                MessageBox.Show("Subject Name is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Zero identifies a new subject; the null-forgiving operators rely on _isEditMode
                // being true only when a subject was passed in.
                int subjectId = _isEditMode ? _subject!.SubjectId : 0;
                bool isCompulsory = _isEditMode && _subject!.IsCompulsory;

                var adminClient = ApiClientFactory.CreateAdminClient();
                // The compulsory flag keeps an edited subject's setting (false for a new one); the
                // last flag is always sent as true. The code is upper-cased, so "mat" and "MAT" are stored the same
                // way.
                await adminClient.SaveSubjectCategoryAsync(subjectId,
                    txtSubjectCode.Text.Trim().ToUpper(),
                    txtSubjectName.Text.Trim(),
                    isCompulsory,
                    true);

                // Set only after the service call returns without throwing. IsCompulsory matches
                // the compulsory flag sent to the service.
                Result = new SubjectCategory
                {
                    SubjectId = subjectId,
                    SubjectCode = txtSubjectCode.Text.Trim().ToUpper(),
                    SubjectName = txtSubjectName.Text.Trim(),
                    IsCompulsory = isCompulsory
                };
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // A failed save leaves the dialog open and Result null, so the user can correct
                // the input and try again.
                MessageBox.Show($"Error saving subject: {ex.Message}", "Error",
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
