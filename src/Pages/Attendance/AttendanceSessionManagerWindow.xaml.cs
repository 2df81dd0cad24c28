/*
 * Manages attendance sessions through the API client. The window fetches sessions, shows them in a
 * grid sorted by start time, and lets the user create, edit or delete one from a form. Picking a
 * row copies it into the form and records its number in _selectedSessionNo, which later decides
 * whether saving creates or updates. Every successful save or delete reloads the whole list from
 * the server. All outcomes are reported in one status line.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ObvoTix.DTOs.Attendance;
using ObvoTix.Services;

namespace ObvoTix.Pages.Attendance
{
    public  partial class AttendanceSessionManagerWindow : Window
    {
        private readonly StudentsAttendanceApiClient _apiClient;
        /// <summary>
        /// Bound to the grid once in the constructor; each load clears and refills this same
        /// collection instead of replacing it, so the binding keeps working.
        /// </summary>
        private readonly ObservableCollection<SessionRow> _rows = new();
        /// <summary>
        /// Number of the session shown in the form; 0 means the form describes a new, unsaved
        /// session.
        /// </summary>
        private int _selectedSessionNo;

        public AttendanceSessionManagerWindow(StudentsAttendanceApiClient apiClient)
        {
            InitializeComponent();
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            SessionsGrid.ItemsSource = _rows;
            // Sessions are fetched once the window has loaded; failures are caught and shown
            // inside LoadSessionsAsync, so this async handler does not throw.
            Loaded += async (_, _) => await LoadSessionsAsync();
        }

        private async Task LoadSessionsAsync()
        {
            try
            {
                // Because the status is cleared here, Save_Click and Delete_Click set their
                // success message only after the reload has finished.
                SetStatus(string.Empty);
                var sessions = await _apiClient.GetSessionsAsync();
                _rows.Clear();
                // Sorting by StartTime here makes the grid order independent of the order the API
                // returns.
                foreach (var item in sessions.OrderBy(s => s.StartTime))
                {
                    _rows.Add(new SessionRow
                    {
                        SessionNo = item.SessionNo,
                        SessionName = item.SessionName ?? string.Empty,
                        StartTime = item.StartTime,
                        EndTime = item.EndTime,
                        IsActive = item.IsActive
                    });
                }

                // Selecting the first row fills the form through SessionsGrid_SelectionChanged, so
                // after a save or delete the form shows the earliest session rather than the one
                // just edited; an empty list puts the form into new-session mode.
                if (_rows.Count > 0)
                    SessionsGrid.SelectedIndex = 0;
                else
                    ClearForm();
            }
            catch (Exception ex)
            {
                SetStatus("Failed to load sessions: " + ex.Message);
            }
        }

        private void SessionsGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // ClearForm sets the selection to null, which raises this event with no row; the early
            // return keeps the cleared form as it is.
            if (SessionsGrid.SelectedItem is not SessionRow row)
                return;

            _selectedSessionNo = row.SessionNo;
            SessionNoTextBox.Text = row.SessionNo.ToString();
            SessionNameTextBox.Text = row.SessionName;
            // Times are written in the same hh:mm pattern that TryBuildPayload parses, so an
            // unchanged row passes validation when saved again.
            StartTimeTextBox.Text = row.StartTime.ToString(@"hh\:mm");
            EndTimeTextBox.Text = row.EndTime.ToString(@"hh\:mm");
            IsActiveCheckBox.IsChecked = row.IsActive;
            SetStatus(string.Empty);
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadSessionsAsync();
        }

        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            SessionNameTextBox.Focus();
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!TryBuildPayload(out var payload))
                return;

            try
            {
                SetStatus("Saving...", true);
                // A number of 0 or less, as set by ClearForm, means a new session; otherwise the
                // session loaded into the form is updated.
                if (_selectedSessionNo <= 0)
                    await _apiClient.CreateSessionAsync(payload);
                else
                    await _apiClient.UpdateSessionAsync(_selectedSessionNo, payload);

                await LoadSessionsAsync();
                SetStatus("Saved successfully.", false);
            }
            catch (Exception ex)
            {
                SetStatus("Save failed: " + ex.Message);
            }
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            // A form in new-session mode has no server record behind it to delete.
            if (_selectedSessionNo <= 0)
            {
                SetStatus("Select an existing session to delete.");
                return;
            }

            var result = MessageBox.Show(
                "Delete selected session?",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                SetStatus("Deleting...", true);
                await _apiClient.DeleteSessionAsync(_selectedSessionNo);
                await LoadSessionsAsync();
                SetStatus("Deleted successfully.", false);
            }
            catch (Exception ex)
            {
                SetStatus("Delete failed: " + ex.Message);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClearForm()
        {
            _selectedSessionNo = 0;
            SessionNoTextBox.Text = "New";
            SessionsGrid.SelectedItem = null;
            SessionNameTextBox.Text = string.Empty;
            StartTimeTextBox.Text = string.Empty;
            EndTimeTextBox.Text = string.Empty;
            IsActiveCheckBox.IsChecked = true;
            SetStatus(string.Empty);
        }

        private bool TryBuildPayload(out AttendanceSessionCreateClientDTO payload)
        {
            payload = new AttendanceSessionCreateClientDTO();
            var sessionName = (SessionNameTextBox.Text ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(sessionName))
            {
                SetStatus("Session name is required.");
                return false;
            }

            // Both times must match hh:mm exactly after trimming; any other text stops the save
            // with a message naming the field.
            if (!TimeSpan.TryParseExact((StartTimeTextBox.Text ?? string.Empty).Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out var start))
            {
                SetStatus("Start time must be in HH:mm format.");
                return false;
            }

            if (!TimeSpan.TryParseExact((EndTimeTextBox.Text ?? string.Empty).Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out var end))
            {
                SetStatus("End time must be in HH:mm format.");
                return false;
            }

            // Equal times are rejected too: 08:00 to 08:00 fails, and so does 22:00 to 01:00, so a
            // session cannot span midnight.
            if (start >= end)
            {
                SetStatus("Start time must be earlier than end time.");
                return false;
            }

            payload.SessionName = sessionName;
            payload.StartTime = start;
            payload.EndTime = end;
            // An indeterminate check box counts as active, the same default ClearForm sets.
            payload.IsActive = IsActiveCheckBox.IsChecked ?? true;
            return true;
        }

        /// <summary>
        /// isError defaults to true, so plain calls, including those that clear the text, use the
        /// error brush; only success messages pass false.
        /// </summary>
        private void SetStatus(string message, bool isError = true)
        {
            StatusTextBlock.Text = message;
            StatusTextBlock.Foreground = new SolidColorBrush(
                isError ? Color.FromRgb(178, 58, 72) : Color.FromRgb(36, 126, 82));
        }

        /// <summary>
        /// Grid-side copy of a session; StartDisplay and EndDisplay give read-only hh:mm text for
        /// the two times.
        /// </summary>
        private sealed class SessionRow
        {
            public int SessionNo { get; set; }
            public string SessionName { get; set; } = string.Empty;
            public TimeSpan StartTime { get; set; }
            public TimeSpan EndTime { get; set; }
            public bool IsActive { get; set; }
            public string StartDisplay => StartTime.ToString(@"hh\:mm");
            public string EndDisplay => EndTime.ToString(@"hh\:mm");
        }
    }
}
