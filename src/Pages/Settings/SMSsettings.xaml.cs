/*
 * Binds a settings window to the SMS service instance and routes each button to a service call.
 * The absence and fee actions first check the matching enabled flag and ask for a yes/no
 * confirmation. They then build a recipient list from local helper methods and return early when
 * that list is empty. Otherwise they await a batch send and report its counts and duration in a
 * summary box. Clear, reset and save delegate directly to the service, and clear and reset ask for
 * confirmation first. The connection test and report buttons only display information.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ObvoTix.Services;
using ObvoTix.Models;

namespace ObvoTix.Pages.Settings
{
    /// <summary>
    /// SMS Settings Window - Configure SMS notifications for absence and fee reminders
    /// </summary>
    public partial class SmsSettings : Window
    {
        /// <summary>
        /// Set once from SmsService.Instance and also used as the DataContext, so bindings in the
        /// window read and write this object's members.
        /// </summary>
        private readonly SmsService _smsService;

        /// <summary>
        /// Read-only access to the same instance that the constructor stores and binds.
        /// </summary>
        public SmsService SmsService => _smsService;

        public SmsSettings()
        {
            InitializeComponent();
            _smsService = SmsService.Instance;
            // Bound edits go to the service object, and this window persists them only through
            // SaveSettings in btnSave_Click.
            DataContext = _smsService;
        }

        // ---------------------------------------------
        // CONNECTION TEST
        // ---------------------------------------------
        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            // Only displays the configured API URL, sender ID and school name read from the
            // service settings; no gateway call is made here.
            var result = System.Windows.MessageBox.Show(
                "🔌 SMS Connection Test\n\n" +
                "This would test the connection to your SMS gateway.\n\n" +
                "Configuration:\n" +
                $"• API URL: {_smsService.Settings.SmsApiUrl}\n" +
                $"• Sender ID: {_smsService.Settings.SmsSenderId}\n" +
                $"• School: {_smsService.Settings.SchoolName}\n\n" +
                "In production, this would send a test SMS to the configured number.",
                "SMS Connection Test",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ---------------------------------------------
        // SEND ABSENCE NOTIFICATIONS
        // ---------------------------------------------
        private async void btnSendAbsence_Click(object sender, RoutedEventArgs e)
        {
            // Checked before the confirmation prompt, so when the feature is disabled the user
            // sees only the warning.
            if (!_smsService.Settings.AbsenceNotificationEnabled)
            {
                System.Windows.MessageBox.Show(
                    "⚠️ Absence notifications are disabled.\n\n" +
                    "Please enable absence notifications in the settings first.",
                    "Notifications Disabled",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // Returning here skips both the prompt and the send.
                return;
            }

            var confirmResult = System.Windows.MessageBox.Show(
                "📤 Send Absence Notifications\n\n" +
                "This will send SMS notifications to parents of absent students.\n\n" +
                "Do you want to proceed?",
                "Confirm",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Choosing No ends the handler without sending anything.
            if (confirmResult == MessageBoxResult.Yes)
            {
                // The recipients come from GetSampleAbsentStudents, which returns a fixed list of
                // three entries.
                var absentStudents = GetSampleAbsentStudents();

                // Guards the batch call against being made with no recipients; with the
                // three-entry list this check is false.
                if (absentStudents.Count == 0)
                {
                    System.Windows.MessageBox.Show(
                        "✅ No absent students found.\n\n" +
                        "All students have attended today.",
                        "No Absences",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // Today's date is passed as text in yyyy-MM-dd form, that is a four-digit year,
                // then a two-digit month and a two-digit day.
                var result = await _smsService.SendBatchAbsenceNotificationsAsync(absentStudents, DateTime.Today.ToString("yyyy-MM-dd"));

                // Duration is shown in seconds with two decimals, so 1.5 seconds prints as 1.50s.
                // The icon becomes a warning whenever result.Success is false.
                System.Windows.MessageBox.Show(
                    $"📱 Absence Notifications Sent\n\n" +
                    $"Total: {result.TotalMessages}\n" +
                    $"✅ Success: {result.SuccessfulMessages}\n" +
                    $"❌ Failed: {result.FailedMessages}\n\n" +
                    $"Duration: {result.Duration.TotalSeconds:F2}s",
                    "Notifications Sent",
                    MessageBoxButton.OK,
                    result.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
        }

        // ---------------------------------------------
        // SEND FEE REMINDERS
        // ---------------------------------------------
        private async void btnSendFeeReminders_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the absence flow but checks FeeReminderEnabled, and later sends without a
            // date argument.
            if (!_smsService.Settings.FeeReminderEnabled)
            {
                System.Windows.MessageBox.Show(
                    "⚠️ Fee reminders are disabled.\n\n" +
                    "Please enable fee reminders in the settings first.",
                    "Reminders Disabled",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var confirmResult = System.Windows.MessageBox.Show(
                "📤 Send Fee Reminders\n\n" +
                "This will send SMS reminders to parents with pending fees.\n\n" +
                "Do you want to proceed?",
                "Confirm",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (confirmResult == MessageBoxResult.Yes)
            {
                // GetSampleFeeReminders returns an empty list, so after confirmation control
                // reaches the no-pending-fees message and returns before any send.
                var overdueFees = GetSampleFeeReminders();

                if (overdueFees.Count == 0)
                {
                    System.Windows.MessageBox.Show(
                        "✅ No pending fees found.\n\n" +
                        "All fees are up to date.",
                        "No Pending Fees",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // Reached only with a non-empty list; the summary below uses the same counts and
                // format as the absence batch.
                var result = await _smsService.SendBatchFeeRemindersAsync(overdueFees);

                System.Windows.MessageBox.Show(
                    $"💰 Fee Reminders Sent\n\n" +
                    $"Total: {result.TotalMessages}\n" +
                    $"✅ Success: {result.SuccessfulMessages}\n" +
                    $"❌ Failed: {result.FailedMessages}\n\n" +
                    $"Duration: {result.Duration.TotalSeconds:F2}s",
                    "Reminders Sent",
                    MessageBoxButton.OK,
                    result.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
        }

        // ---------------------------------------------
        // GENERATE REPORT
        // ---------------------------------------------
        private void btnGenerateReport_Click(object sender, RoutedEventArgs e)
        {
            // Informational only: this handler builds and exports no report.
            System.Windows.MessageBox.Show(
                "📊 Fee Reminder Report\n\n" +
                "This feature would generate a report showing:\n\n" +
                "• Students with pending fees\n" +
                "• Fee amounts and due dates\n" +
                "• Reminder history\n" +
                "• Payment status tracking\n\n" +
                "The report can be exported as PDF, Excel, or CSV.",
                "Generate Report",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ---------------------------------------------
        // CLEAR HISTORY
        // ---------------------------------------------
        private void btnClearHistory_Click(object sender, RoutedEventArgs e)
        {
            var result = System.Windows.MessageBox.Show(
                "🗑️ Clear Message History\n\n" +
                "This will clear all sent and failed message records.\n\n" +
                "Do you want to proceed?",
                "Confirm",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // History is cleared only on Yes, and no message follows, unlike reset and save.
            if (result == MessageBoxResult.Yes)
            {
                _smsService.ClearMessageHistory();
            }
        }

        // ---------------------------------------------
        // RESET SETTINGS
        // ---------------------------------------------
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            var result = System.Windows.MessageBox.Show(
                "🔄 Reset Settings\n\n" +
                "This will reset all SMS settings to their default values.\n\n" +
                "Do you want to proceed?",
                "Confirm",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Runs only on Yes; the confirmation message appears after ResetSettings returns
                // without an exception.
                _smsService.ResetSettings();
                System.Windows.MessageBox.Show(
                    "✅ Settings have been reset to defaults.",
                    "Settings Reset",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        // ---------------------------------------------
        // SAVE SETTINGS
        // ---------------------------------------------
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves without a prompt and shows success whenever SaveSettings returns without
            // throwing.
            _smsService.SaveSettings();
            System.Windows.MessageBox.Show(
                "✅ Settings saved successfully!\n\n" +
                "Your SMS configuration has been updated.",
                "Settings Saved",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ---------------------------------------------
        // HELPER METHODS
        // ---------------------------------------------
        private List<StudentSmsInfo> GetSampleAbsentStudents()
        {
            // Builds a new list on each call with three entries. In each entry StudentId and
            // AdmissionNumber hold the same value, and the parent phone is in international
            // format.
            return new List<StudentSmsInfo>
            {
                new StudentSmsInfo
                {
                    StudentId = "S001",
                    StudentName = "Aarav Sharma",
                    AdmissionNumber = "S001",
                    ClassName = "Grade 7",
                    ParentPhone = "+256700000001",
                    ParentName = "Mr. Rajesh Sharma"
                },
                new StudentSmsInfo
                {
                    StudentId = "S003",
                    StudentName = "Rahul Kumar",
                    AdmissionNumber = "S003",
                    ClassName = "Grade 7",
                    ParentPhone = "+256700000002",
                    ParentName = "Mrs. Sunita Kumar"
                },
                new StudentSmsInfo
                {
                    StudentId = "S015",
                    StudentName = "Madhavan Pillai",
                    AdmissionNumber = "S015",
                    ClassName = "Grade 8",
                    ParentPhone = "+256700000003",
                    ParentName = "Mr. Gopal Pillai"
                }
            };
        }

        private List<FeeSmsInfo> GetSampleFeeReminders()
        {
            // Returns a new empty list, which sends btnSendFeeReminders_Click down its
            // no-pending-fees branch.
            return new List<FeeSmsInfo>();
        }
    }
}
