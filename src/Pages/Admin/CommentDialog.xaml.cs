/*
 * Modal dialog that collects a comment's category, text and active flag, which the caller reads
 * from the three properties after ShowDialog returns true; nothing is saved here. The edit
 * constructor chains to the parameterless one, so the defaults are set before the controls are
 * filled from an existing CommentModel.
 */
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Services;

namespace ObvoTix.Pages.Admin
{
    public partial class CommentDialog : Window
    {
        public string CommentCategory { get; private set; }
        public string CommentText { get; private set; }
        public bool IsCommentActive { get; private set; }

        public CommentDialog()
        {
            InitializeComponent();
            CommentCategory = "Absence";
            IsCommentActive = true;
        }

        public CommentDialog(CommentModel comment) : this()
        {
            txtTitle.Text = "Edit Comment";
            // Matches the category by exact text against each item's content; if none matches, the
            // combo box keeps whatever selection it already had.
            foreach (ComboBoxItem item in cmbCategory.Items)
            {
                if (item.Content.ToString() == comment.CommentType)
                {
                    cmbCategory.SelectedItem = item;
                    break;
                }
            }
            txtCommentText.Text = comment.CommentText;
            chkIsActive.IsChecked = comment.IsActive;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // On empty or whitespace-only text the dialog stays open, and the properties keep
            // their earlier values.
            if (string.IsNullOrWhiteSpace(txtCommentText.Text))
            {
                MessageBox.Show("Comment text is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var selectedCategory = cmbCategory.SelectedItem as ComboBoxItem;
            CommentCategory = selectedCategory?.Content.ToString() ?? "Absence";
            CommentText = txtCommentText.Text.Trim();
            IsCommentActive = chkIsActive.IsChecked ?? true;

            DialogResult = true;
            Close();
        }
    }
}
