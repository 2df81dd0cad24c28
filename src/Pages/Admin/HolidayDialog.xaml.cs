/*
 * Modal dialog that gathers a holiday's title, description, start and end dates and type, exposing
 * them as read-only properties for the caller once ShowDialog returns true; it stores nothing
 * itself. The edit constructor chains to the default one, so the type default is set before
 * existing values are copied into the controls. Until Save succeeds, only HolidayType has a value
 * set by this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObvoTix.Pages.Admin
{
    public partial class HolidayDialog : Window
    {
        public string HolidayTitle { get; private set; }
        public string HolidayDescription { get; private set; }
        public DateTime HolidayStartDate { get; private set; }
        public DateTime HolidayEndDate { get; private set; }
        public string HolidayType { get; private set; }

        public HolidayDialog()
        {
            InitializeComponent();
            HolidayType = "Public Holiday";
        }

        public HolidayDialog(AdminPage.HolidayModel holiday) : this()
        {
            txtTitle.Text = "Edit Holiday";
            txtHolidayTitle.Text = holiday.Title;
            txtDescription.Text = holiday.Description;
            dpStartDate.SelectedDate = holiday.StartDate;
            dpEndDate.SelectedDate = holiday.EndDate;
            // The type is matched by exact text; an unknown value leaves the combo box's selection
            // as it was.
            foreach (ComboBoxItem item in cmbType.Items)
            {
                if (item.Content.ToString() == holiday.Type)
                {
                    cmbType.SelectedItem = item;
                    break;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtHolidayTitle.Text))
            {
                MessageBox.Show("Holiday title is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only the presence of each date is checked here, one field at a time, and the first
            // missing one stops the save.
            if (!dpStartDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Start date is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!dpEndDate.SelectedDate.HasValue)
            {
                MessageBox.Show("End date is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            HolidayTitle = txtHolidayTitle.Text.Trim();
            // The description is optional and becomes an empty string when the box is blank.
            HolidayDescription = txtDescription.Text.Trim();
            HolidayStartDate = dpStartDate.SelectedDate.Value;
            HolidayEndDate = dpEndDate.SelectedDate.Value;

            var selectedType = cmbType.SelectedItem as ComboBoxItem;
            // Falls back to "Public Holiday" when no item is selected, the same default the
            // constructor sets.
            HolidayType = selectedType?.Content.ToString() ?? "Public Holiday";

            DialogResult = true;
            Close();
        }
    }
}
