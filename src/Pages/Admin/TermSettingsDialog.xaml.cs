/*
 * Modal dialog that collects an academic year, a term and three dates, and exposes them as
 * properties for the caller after ShowDialog returns true; it saves nothing itself. The default
 * constructor fills both combo boxes from a new PickerDataService. The edit constructor chains to
 * it, so the item lists exist before it selects the existing year and term.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Services;

namespace ObvoTix.Pages.Admin
{
    public partial class TermSettingsDialog : Window
    {
        public string AcademicYear { get; private set; }
        public string Term { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public DateTime ClosingDate { get; private set; }

        public TermSettingsDialog()
        {
            InitializeComponent();
            // A new PickerDataService is created for each dialog, and its Years and Terms become
            // the only choices offered.
            var pickers = new PickerDataService();
            cmbAcademicYear.ItemsSource = pickers.Years;
            cmbTerm.ItemsSource = pickers.Terms;
        }

        /// <summary>
        /// The pickers hold PickerDataService's years and terms. A value with no matching entry is
        /// not selected, so saving without a change can store different year or term text.
        /// </summary>
        public TermSettingsDialog(TermSettingsModel term) : this()
        {
            txtHeader.Text = "Edit Term Settings";

            // SelectedItem takes effect only if the list already holds an equal item, which is why
            // the chained constructor must fill ItemsSource first.
            cmbAcademicYear.SelectedItem = term.AcademicYear;
            cmbTerm.SelectedItem = term.Term;

            dpStartDate.SelectedDate = term.StartDate;
            dpEndDate.SelectedDate = term.EndDate;
            dpClosingDate.SelectedDate = term.ClosingDate;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // All three dates must be chosen; this method does not check their order relative to
            // each other.
            if (!dpStartDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Start date is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!dpEndDate.SelectedDate.HasValue)
            {
                MessageBox.Show("End date is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!dpClosingDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Closing date is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The 'as string' casts also yield null when the selected item is not a string, which
            // sends those cases to the fallbacks below.
            var selectedYear = cmbAcademicYear.SelectedItem as string;
            var selectedTerm = cmbTerm.SelectedItem as string;

            // These fallbacks apply only when nothing is selected.
            AcademicYear = selectedYear ?? "2026";
            Term = selectedTerm ?? "TERM ONE";
            StartDate = dpStartDate.SelectedDate.Value;
            EndDate = dpEndDate.SelectedDate.Value;
            ClosingDate = dpClosingDate.SelectedDate.Value;

            DialogResult = true;
            Close();
        }
    }
}
