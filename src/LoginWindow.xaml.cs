/*
 * Signs the user in with typed credentials and a chosen department, records them in UserSession,
 * and replaces itself with that department's window. GetComboText reads the department label for
 * both the selection handler, which shows or hides the extra fields, and the login handler, which
 * chooses the next window. Radio buttons switch among the login, register and forgot-password
 * panels, and the register and forgot buttons only show a message. Notification toasts appear in
 * this window while it is open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Pages.Enrollment;
using ObvoTix.Pages.Assessment;
using ObvoTix.Pages.Attendance;
using ObvoTix.Pages.Finance;

namespace ObvoTix
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            // Toasts raised while the login is open (such as "Update Complete") show here;
            // OnClosed unsubscribes.
            Services.NotificationService.OnNotification += ShowNotification;
        }

        /// <summary>
        /// The Dispatcher call adds the toast on this window's UI thread, whatever thread raises
        /// the event.
        /// </summary>
        private async void ShowNotification(Models.NotificationMessage notification)
        {
            await Dispatcher.InvokeAsync(() => Pages.UserControls.NotificationToast.ShowIn(NotificationPanel, notification));
        }

        protected override void OnClosed(EventArgs e)
        {
            // The event is static, so without this the service would keep referring to the closed
            // window and keep adding toasts to it.
            Services.NotificationService.OnNotification -= ShowNotification;
            base.OnClosed(e);
        }
        /// <summary>
        /// Returns "" when nothing is selected. For an item whose content is a StackPanel, such as
        /// an icon TextBlock followed by an "Academics" TextBlock, the icon blocks are skipped and
        /// "Academics" is returned. Any other content falls back to its trimmed ToString. Callers
        /// compare the result with exact department names, so changing a label in the XAML changes
        /// which branch matches.
        /// </summary>
        private string GetComboText(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is not ComboBoxItem item)
                return "";

            if (item.Content is string text)
                return text.Trim();

            if (item.Content is StackPanel panel)
            {
                return panel.Children
                    .OfType<TextBlock>()
                    .Select(x => x.Text?.Trim())

                    // ignore icon labels
                    .Where(x =>
                        !string.IsNullOrWhiteSpace(x) &&
                        x != "📝" &&
                        x != "🎓" &&
                        x != "💰" &&
                        x != "⏱️" &&
                        x != "🏢" &&
                        x != "⚙️"
                    )

                    // first REAL label only
                    .FirstOrDefault() ?? "";
            }

            return item.Content?.ToString()?.Trim() ?? "";
        }
        private void Department_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dept = GetComboText(cmbDepartment);

            // Only these two labels show the conditional fields. Any other label, and an empty
            // selection, collapse them.
            bool show = dept == "Academics" || dept == "Enrollment";

            spConditionalFields.Visibility = show
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text.Trim();
            // The password is trimmed as well, so spaces typed before or after it are dropped
            // before the comparison.
            string password = txtPassword.Password.Trim();
            var dept = GetComboText(cmbDepartment);

            // The department is checked before the credentials, so a missing department shows its
            // warning even when the credentials are wrong.
            if (string.IsNullOrWhiteSpace(dept))
            {
                MessageBox.Show("Please select a department.", "Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (username == "admin" && password == "admin")
            {
                // ✅ SET SESSION
                UserSession.Username = "admin";
                UserSession.Role = "Administrator";
                UserSession.Token = "TEMP_TOKEN";
                // The subject code is stored upper-cased, so "math101" is kept as "MATH101". It is
                // read even when its panel is collapsed.
                UserSession.SubjectCode = (txtLoginSubjectCode.Text ?? "").Trim().ToUpperInvariant();
                UserSession.Department = dept;

                // Labels must match exactly. Administration, System Administrator and any unknown
                // label give null.
                Window nextWindow = dept switch
                {
                 
                    "Enrollment" => new Pages.Enrollment.EnrollmentDashboard(),
                    "Academics" => new Pages.Assessment.AssessmentHome(),
                    "Attendance" =>  new Pages.Attendance.AttendanceBasic(),
                    "Finance" =>  new Pages.Finance.FinanceDashboard(),
                    "Administration" => null,
                    "System Administrator" => null,

                    _ => null
                };

                // The session values are already set at this point, so they stay in UserSession
                // while the login window remains open.
                if (nextWindow == null)
                {
                    MessageBox.Show($"{dept} module opening soon!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                nextWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                nextWindow.Show();
                // The new window is made the application's main window before this one closes, so
                // closing the login window is no longer closing the main window.
                Application.Current.MainWindow = nextWindow;
                this.Close();
            }
            else
            {
                MessageBox.Show("Invalid username or password.", "Login", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The null checks skip the reset if any named panel is missing.
            if (loginPanel == null || registerPanel == null || forgotPasswordPanel == null)
                return;

            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Collapsed;
            forgotPasswordPanel.Visibility = Visibility.Collapsed;
        }
        private void AuthMode_Changed(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent, before panels declared later in the
            // XAML exist. The null check below also covers that case.
            if (!IsLoaded)
            {
                if (loginPanel == null || registerPanel == null || forgotPasswordPanel == null)
                    return;
            }

            if (sender is not RadioButton rb)
                return;

            if (loginPanel == null || registerPanel == null || forgotPasswordPanel == null)
                return;

            // All panels collapse first so that at most one is visible. Matching by substring lets
            // a radio button whose content contains "Login" select the login panel.
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            forgotPasswordPanel.Visibility = Visibility.Collapsed;

            string selected = rb.Content?.ToString() ?? "";

            if (selected.Contains("Login"))
                loginPanel.Visibility = Visibility.Visible;
            else if (selected.Contains("Register"))
                registerPanel.Visibility = Visibility.Visible;
            else if (selected.Contains("Forgot"))
                forgotPasswordPanel.Visibility = Visibility.Visible;
        }
        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Registration module opening soon.", "Register", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Password recovery module opening soon.", "Forgot Password", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This ends the whole application, not only this window.
            Application.Current.Shutdown();
        }
    }
}
