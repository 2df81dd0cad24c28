/*
 * Backs a finance window that binds to itself. Student totals and per-class counts come from a web
 * students API. Fee reminders, payment confirmations and a reminder report read an in-memory list
 * of FeeSmsInfo entries and send through the shared SmsService. The constructor sets DataContext
 * to the window and then starts an async load it does not await, so the count properties are
 * filled later and reach the view through PropertyChanged. Each SMS path checks SmsService
 * settings flags before sending and reports the outcome in a message box. Most toolbar buttons
 * only show an informational message box, while the SMS settings button and one branch of the
 * payment button open the SmsSettings dialog modally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Models;
using ObvoTix.Pages.Settings;
using ObvoTix.Services;
using SmsSettings = ObvoTix.Pages.Settings.SmsSettings;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Used for finance basic tasks like sending SMS reminders for pending fees
    /// and student payment tracking.
    /// </summary>
    public partial class FinanceBasic : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created empty in the constructor before DataContext is set; btnSendPaymentSms_Click
        /// reads the item at index 0 of PaymentRecords.
        /// </summary>
        public ObservableCollection<PaymentRecord> PaymentRecords { get; set; }
        public ObservableCollection<FeeStructureItem> FeeStructures { get; set; }

        // SMS Services
        private readonly SmsService _smsService;
        /// <summary>
        /// Web client for the dashboard total and the per-class breakdown, both queried with
        /// _selectedYear and _selectedTerm.
        /// </summary>
        private readonly StudentsApiClient _apiClient;

        // Fee data for SMS notifications
        private List<FeeSmsInfo> _feeSmsData;

        // KPI Properties for data binding
        public string TotalCollected { get => _totalCollected; set => _totalCollected = value; }
        /// <summary>
        /// These KPI setters, like TotalCollected's, only write the backing field and raise no
        /// PropertyChanged, so a binding shows whatever value is present when it reads the
        /// property.
        /// </summary>
        public string TotalPending { get => _totalPending; set => _totalPending = value; }
        public string TotalOverdue { get => _totalOverdue; set => _totalOverdue = value; }
        public string TotalRefunds { get => _totalRefunds; set => _totalRefunds = value; }
        public string PendingCount { get => _pendingCount; set => _pendingCount = value; }
        public string OverdueCount { get => _overdueCount; set => _overdueCount = value; }

        private string _totalCollected = "UGX 45,200,000";
        private string _totalPending = "UGX 12,500,000";
        private string _totalOverdue = "UGX 3,800,000";
        private string _totalRefunds = "UGX 450,000";
        private string _pendingCount = "156 students";
        private string _overdueCount = "23 accounts";

        /// <summary>
        /// Shown as "0" until LoadStudentDashboardData sets the formatted total.
        /// </summary>
        private string _totalStudentsValue = "0";
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string TotalStudentsValue
        {
            get => _totalStudentsValue;
            set
            {
                _totalStudentsValue = value;
                OnPropertyChanged(nameof(TotalStudentsValue));
            }
        }

        /// <summary>
        /// Each of the six TxtDailySn properties holds one senior class's student count as text,
        /// written by LoadDailyAttendanceByClass; like TotalStudentsValue, the setter raises
        /// PropertyChanged on every assignment, even when the value is the same.
        /// </summary>
        private string _txtDailyS1 = "0";
        public string TxtDailyS1
        {
            get => _txtDailyS1;
            set
            {
                _txtDailyS1 = value;
                OnPropertyChanged(nameof(TxtDailyS1));
            }
        }

        private string _txtDailyS2 = "0";
        public string TxtDailyS2
        {
            get => _txtDailyS2;
            set
            {
                _txtDailyS2 = value;
                OnPropertyChanged(nameof(TxtDailyS2));
            }
        }

        private string _txtDailyS3 = "0";
        public string TxtDailyS3
        {
            get => _txtDailyS3;
            set
            {
                _txtDailyS3 = value;
                OnPropertyChanged(nameof(TxtDailyS3));
            }
        }

        private string _txtDailyS4 = "0";
        public string TxtDailyS4
        {
            get => _txtDailyS4;
            set
            {
                _txtDailyS4 = value;
                OnPropertyChanged(nameof(TxtDailyS4));
            }
        }

        private string _txtDailyS5 = "0";
        public string TxtDailyS5
        {
            get => _txtDailyS5;
            set
            {
                _txtDailyS5 = value;
                OnPropertyChanged(nameof(TxtDailyS5));
            }
        }

        private string _txtDailyS6 = "0";
        public string TxtDailyS6
        {
            get => _txtDailyS6;
            set
            {
                _txtDailyS6 = value;
                OnPropertyChanged(nameof(TxtDailyS6));
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op while no binding has subscribed yet.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passed unchanged as the year and term arguments of both dashboard API calls.
        /// </summary>
        private string _selectedYear = "2026";
        private string _selectedTerm = "term one";
        /// <summary>
        /// LoadStudentDashboardData is async void and is not awaited, so the constructor returns at
        /// its first await and the window opens with the "0" defaults until the API replies.
        /// </summary>
        public FinanceBasic()
        {
            // Must run first so that the XAML elements exist before any property is set.
            InitializeComponent();
            _smsService = SmsService.Instance;
            _apiClient = StudentsApiClient.CreateWeb();

            PaymentRecords = new ObservableCollection<PaymentRecord>();
            FeeStructures = new ObservableCollection<FeeStructureItem>();
            _feeSmsData = new List<FeeSmsInfo>();
            // Set only after the collections exist, so bindings to PaymentRecords and
            // FeeStructures never see null, and the loads below run with bindings already
            // attached.
            this.DataContext = this;

            // Load fee data for SMS notifications
            LoadFeeSmsData();

            // Load data from backend
            LoadStudentDashboardData();
        }

        /// <summary>
        /// The total is fetched first and the class list second. Any exception, from either call or
        /// from LoadDailyAttendanceByClass, lands in the catch, which resets only
        /// TotalStudentsValue. If the first call fails, the per-class values keep their "0"
        /// defaults; if a later step fails, an already shown total is overwritten with "0".
        /// </summary>
        private async void LoadStudentDashboardData()
        {
            try
            {
                // Load total students
                var totalResponse = await _apiClient.GetDashboardTotalAsync(_selectedYear, _selectedTerm);
                // N0 adds group separators and no decimals, e.g. 1234 becomes "1,234" under a
                // culture that groups with commas.
                TotalStudentsValue = totalResponse.totalStudents.ToString("N0");

                // Load class breakdown for daily attendance
                var classData = await _apiClient.GetDashboardByClassAsync(_selectedYear, _selectedTerm);
                LoadDailyAttendanceByClass(classData);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading student dashboard data: {ex.Message}");
                TotalStudentsValue = "0";
            }
        }

        /// <summary>
        /// All six counts are reset to "0" first, so a class missing from new data, or a null list,
        /// never leaves an old number on screen.
        /// </summary>
        private void LoadDailyAttendanceByClass(List<ClassDashboardData> classDataList)
        {
            // Reset all values
            TxtDailyS1 = "0";
            TxtDailyS2 = "0";
            TxtDailyS3 = "0";
            TxtDailyS4 = "0";
            TxtDailyS5 = "0";
            TxtDailyS6 = "0";

            if (classDataList == null) return;

            // The default string comparer is case-sensitive, and ToDictionary throws if two
            // entries share a ClassName or a name is null; that exception reaches the catch in
            // LoadStudentDashboardData.
            var dataDict = classDataList.ToDictionary(c => c.ClassName, c => c.TotalStudents);

            // Only these six exact names are read and other classes are ignored; e.g. entries
            // ("SENIOR ONE", 120) and ("SENIOR TWO", 98) set S1 to "120" and S2 to "98" and leave
            // S3 to S6 at "0".
            if (dataDict.TryGetValue("SENIOR ONE", out int s1)) TxtDailyS1 = s1.ToString();
            if (dataDict.TryGetValue("SENIOR TWO", out int s2)) TxtDailyS2 = s2.ToString();
            if (dataDict.TryGetValue("SENIOR THREE", out int s3)) TxtDailyS3 = s3.ToString();
            if (dataDict.TryGetValue("SENIOR FOUR", out int s4)) TxtDailyS4 = s4.ToString();
            if (dataDict.TryGetValue("SENIOR FIVE", out int s5)) TxtDailyS5 = s5.ToString();
            if (dataDict.TryGetValue("SENIOR SIX", out int s6)) TxtDailyS6 = s6.ToString();
        }

        /// <summary>
        /// Loads fee data for SMS notifications
        /// </summary>
        private void LoadFeeSmsData()
        {
        }

        /// <summary>
        /// Records a new payment and sends SMS confirmation
        /// </summary>
        private async void btnRecordPayment_Click(object sender, RoutedEventArgs e)
        {
            // Check if SMS notifications are enabled
            if (!_smsService.Settings.IsSmsEnabled)
            {
                // With the global SMS switch off, the handler shows this message and returns
                // without asking anything.
                MessageBox.Show(
                    "📝 Record Payment Dialog\n\n" +
                    "This opens a dialog to record a new payment:\n" +
                    "• Search for student by name or ID\n" +
                    "• Select fee category (Tuition, Boarding, Transport, etc.)\n" +
                    "• Enter amount paid\n" +
                    "• Select payment method (Cash, Mobile Money, Bank)\n" +
                    "• Generate receipt automatically\n\n" +
                    "In production: Opens PaymentEntryWindow dialog",
                    "Record Payment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // Show payment entry with SMS option
            var result = MessageBox.Show(
                "📝 Record Payment + Send SMS Notification\n\n" +
                "This opens a dialog to record a new payment:\n" +
                "• Search for student by name or ID\n" +
                "• Select fee category (Tuition, Boarding, Transport, etc.)\n" +
                "• Enter amount paid\n" +
                "• Select payment method (Cash, Mobile Money, Bank)\n" +
                "• Generate receipt automatically\n" +
                "• Send SMS notification to parent\n\n" +
                "In production: Opens PaymentEntryWindow dialog\n\n" +
                "Do you want to enable SMS notifications for payments?",
                "Record Payment",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Yes opens SmsSettings modally; ShowDialog blocks until that window closes, and this
            // handler reads no settings afterwards.
            if (result == MessageBoxResult.Yes)
            {
                // Open SMS settings to enable notifications
                SmsSettings smsSettingsWindow = new SmsSettings();
                smsSettingsWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Like the other toolbar handlers down to btnDailyCollection_Click, this one only shows an
        /// informational message box and changes no data.
        /// </summary>
        private void btnNewInvoice_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📄 Create New Invoice\n\nThis creates a new invoice for a student:\n• Select student and fee items\n• Set due date and payment terms\n• Generate and send invoice\n\nIn production: Opens InvoiceEntryWindow dialog",
                "New Invoice", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnFeeStructure_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("⚙️ Fee Structure Editor\n\nThis opens the fee structure management:\n• View and edit fees by class level\n• Add new fee items (Tuition, Meals, etc.)\n• Set discounts and scholarships\n• Apply incremental increases\n\nIn production: Opens FeeStructureWindow dialog",
                "Fee Structure", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnReports_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📊 Financial Reports Dashboard\n\nAvailable Reports:\n• Daily Collection Report\n• Monthly Revenue Summary\n• Debtors Age Analysis\n• Fee Structure Comparison\n• Refund Summary\n• Class-wise Collection Report\n\nIn production: Opens ReportsWindow with export options",
                "Financial Reports", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnExpenses_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("💸 Expense Management\n\nTrack and manage school expenses:\n• Record new expense\n• Categorize (Salaries, Supplies, Maintenance, etc.)\n• Approve expense requests\n• Expense vs Budget tracking\n\nIn production: Opens ExpenseWindow dialog",
                "Expenses", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnRefunds_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("↩️ Refund Processing\n\nProcess student refunds:\n• View refund requests\n• Approve/reject with justification\n• Process refund to original payment method\n• Track refund history\n\nIn production: Opens RefundWindow dialog",
                "Refunds", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void btnViewAllPayments_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📋 Full Payment History\n\nShows complete payment records with:\n• Advanced filters (Date range, Class, Payment method)\n• Export to Excel/PDF\n• Print receipts in bulk\n• Payment reconciliation\n\nIn production: Opens PaymentHistoryWindow",
                "All Payments", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnEditFees_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the fee structure handler, so both buttons show the same message.
            btnFeeStructure_Click(sender, e);
        }

        private void btnBulkPayment_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📥 Bulk Payment Import\n\nImport payments from Excel file:\n• Download template\n• Fill in Student ID, Amount, Payment Method\n• Upload and validate\n• Process valid entries\n\nIn production: Opens ExcelImportWindow",
                "Bulk Payment Import", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnGenerateReceipts_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("🧾 Generate Receipts\n\nGenerate receipts in bulk:\n• Select date range\n• Choose output format (PDF/Print)\n• Add school header/logo\n• Email to parents\n\nIn production: Opens ReceiptGenerationWindow",
                "Generate Receipts", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnDebtorsList_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📊 Debtors List\n\nShows students with outstanding balances:\n• Filter by class\n• Show overdue amount\n• Days overdue\n• Parent contact info\n• Send payment reminders\n\nIn production: Opens DebtorsWindow with export",
                "Debtors List", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnDailyCollection_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("📅 Daily Collection Report\n\nShows today's collection summary:\n• Total collected\n• Breakdown by payment method\n• Transactions list\n• Print for accounting\n\nIn production: Opens DailyCollectionWindow",
                "Daily Collection", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #region SMS Methods

        /// <summary>
        /// Sends SMS confirmation for a payment
        /// </summary>
        private async Task<bool> SendPaymentConfirmationSmsAsync(PaymentRecord record)
        {
            // Returns false without sending unless both the global SMS switch and the fee-payment
            // switch are on.
            if (!_smsService.Settings.IsSmsEnabled || !_smsService.Settings.FeePaymentSmsEnabled)
            {
                return false;
            }

            // Get fee info from loaded data
            var feeInfo = _feeSmsData.FirstOrDefault(f =>
                string.Equals(f.StudentName?.Trim(), record.StudentName?.Trim(), StringComparison.OrdinalIgnoreCase));

            // The lookup above compares trimmed names while ignoring case, e.g. " john " matches
            // "John"; the first match wins, and a null name on both sides also counts as a match.
            // Without a match or a parent phone number nothing is sent.
            if (feeInfo == null || string.IsNullOrEmpty(feeInfo.ParentPhone))
            {
                return false;
            }

            // Only the matched FeeSmsInfo goes to the service; the PaymentRecord serves just to
            // find it, and none of its own fields are passed on.
            return await _smsService.SendFeePaymentNotificationAsync(feeInfo);
        }

        /// <summary>
        /// Sends SMS reminder for pending fees
        /// </summary>
        public async Task<bool> SendFeeReminderSmsAsync(FeeSmsInfo feeInfo)
        {
            // The switches are checked before feeInfo is touched, so a null argument returns false
            // while either switch is off but throws NullReferenceException at ParentPhone once
            // both are on.
            if (!_smsService.Settings.IsSmsEnabled || !_smsService.Settings.FeeReminderEnabled)
            {
                return false;
            }

            if (string.IsNullOrEmpty(feeInfo.ParentPhone))
            {
                return false;
            }

            // The result is whatever the service reports for this single reminder.
            return await _smsService.SendFeeReminderAsync(feeInfo);
        }

        /// <summary>
        /// Batch sends fee reminders to all parents with pending fees
        /// </summary>
        private async void btnSendFeeReminders_Click(object sender, RoutedEventArgs e)
        {
            // Checks the same two switches as SendFeeReminderSmsAsync, but warns the user instead
            // of returning silently.
            if (!_smsService.Settings.IsSmsEnabled || !_smsService.Settings.FeeReminderEnabled)
            {
                MessageBox.Show(
                    "⚠️ Fee reminders are disabled.\n\n" +
                    "Please enable fee reminders in SMS Settings.",
                    "Reminders Disabled", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Get students with pending fees
            var studentsWithPending = _feeSmsData
                .Where(f => f.Balance > 0)
                .ToList();

            // The filter above keeps only positive balances, so zero and negative (overpaid)
            // balances get no reminder; an empty result stops here with a message.
            if (studentsWithPending.Count == 0)
            {
                MessageBox.Show(
                    "✅ No pending fees found.\n\n" +
                    "All students have paid their fees.",
                    "No Pending Fees", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The count shown is the number of entries passed to the batch call; unlike
            // SendFeeReminderSmsAsync, no parent phone check is made here first.
            var result = MessageBox.Show(
                $"📤 SEND FEE REMINDERS\n\n" +
                $"This will send SMS reminders to {studentsWithPending.Count} parent(s) with pending fees.\n\n" +
                $"Do you want to proceed?",
                "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Nothing is sent unless the user answers Yes.
                var smsResult = await _smsService.SendBatchFeeRemindersAsync(studentsWithPending);

                // Duration is printed in seconds with two decimals, e.g. 3.456 s shows as "3.46s";
                // the icon turns to a warning whenever the result's Success flag is false.
                MessageBox.Show(
                    $"💰 FEE REMINDERS SENT\n\n" +
                    $"Total: {smsResult.TotalMessages}\n" +
                    $"✅ Success: {smsResult.SuccessfulMessages}\n" +
                    $"❌ Failed: {smsResult.FailedMessages}\n\n" +
                    $"Duration: {smsResult.Duration.TotalSeconds:F2}s",
                    "Reminders Sent", MessageBoxButton.OK,
                    smsResult.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Send payment SMS for last recorded payment (test)
        /// </summary>
        private async void btnSendPaymentSms_Click(object sender, RoutedEventArgs e)
        {
            if (PaymentRecords.Count > 0)
            {
                // Takes the item at index 0 of PaymentRecords.
                var lastRecord = PaymentRecords[0];
                bool success = await SendPaymentConfirmationSmsAsync(lastRecord);

                // A false result covers every reason SendPaymentConfirmationSmsAsync can give: a
                // switch off, no matching student, no phone, or a failed send.
                MessageBox.Show(
                    success
                        ? $"✅ Payment SMS sent for {lastRecord.StudentName}"
                        : $"❌ Failed to send SMS for {lastRecord.StudentName}",
                    success ? "SMS Sent" : "SMS Failed",
                    MessageBoxButton.OK,
                    success ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show("⚠️ No payment records found.", "No Data", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Opens SMS Settings for fee SMS configuration
        /// </summary>
        private void btnSmsSettings_Click(object sender, RoutedEventArgs e)
        {
            SmsSettings settingsWindow = new SmsSettings();
            settingsWindow.ShowDialog();
        }

        /// <summary>
        /// Generates fee reminder list for manual review
        /// </summary>
        private void btnGenerateReminderReport_Click(object sender, RoutedEventArgs e)
        {
            // The report reads the same positive-balance subset as the batch reminders but ignores
            // the SMS switches, so it works with SMS disabled.
            var pendingStudents = _feeSmsData.Where(f => f.Balance > 0).ToList();

            if (pendingStudents.Count == 0)
            {
                MessageBox.Show("✅ No pending fees found.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Generate report
            var report = new System.Text.StringBuilder();
            report.AppendLine($"📊 FEE REMINDER REPORT");
            // Uses local time.
            report.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}");
            report.AppendLine(new string('=', 50));
            report.AppendLine();

            decimal totalPending = 0;
            int overdueCount = 0;

            foreach (var student in pendingStudents)
            {
                // TimeSpan.Days truncates toward zero: a due date of yesterday at midnight gives
                // -1 and OVERDUE, but a due time of 12:00 yesterday gives -0.5 days, which
                // truncates to 0 and shows "Due in 0 days".
                var daysUntilDue = (student.DueDate - DateTime.Today).Days;
                var status = daysUntilDue < 0 ? "OVERDUE" : $"Due in {daysUntilDue} days";

                report.AppendLine($"Student: {student.StudentName}");
                report.AppendLine($"  Class: {student.ClassName}");
                report.AppendLine($"  Parent: {student.ParentName} ({student.ParentPhone})");
                report.AppendLine($"  Fee Type: {student.FeeName}");
                report.AppendLine($"  Amount Due: UGX {student.AmountDue:N0}");
                report.AppendLine($"  Balance: UGX {student.Balance:N0}");
                report.AppendLine($"  Due Date: {student.DueDate:yyyy-MM-dd} ({status})");
                report.AppendLine();

                // Sums balances, not AmountDue, e.g. balances of 200,000 and 150,000 give "Total
                // Pending: UGX 350,000".
                totalPending += student.Balance;
                // Uses the same negative-days test as the status text, so the overdue count
                // matches the OVERDUE lines.
                if (daysUntilDue < 0) overdueCount++;
            }

            report.AppendLine(new string('=', 50));
            report.AppendLine($"Total Pending: UGX {totalPending:N0}");
            report.AppendLine($"Overdue Accounts: {overdueCount}");
            report.AppendLine($"Total Accounts: {pendingStudents.Count}");

            // The whole report is shown as one message box text; it is neither saved nor printed
            // here.
            MessageBox.Show(report.ToString(), "Fee Reminder Report", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion
    }

    /// <summary>
    /// Payment record model
    /// </summary>
    public class PaymentRecord
    {
        /// <summary>
        /// Every field is display text; the SMS lookup reads only StudentName.
        /// </summary>
        public string StudentName { get; set; }
        public string Initials { get; set; }
        public string Amount { get; set; }
        public string PaymentDetails { get; set; }
        public string ReceiptNumber { get; set; }
        public string PaymentMethod { get; set; }
        public string Date { get; set; }
    }

    /// <summary>
    /// Fee structure item model
    /// </summary>
    public class FeeStructureItem
    {
        /// <summary>
        /// Fields are display text, with amounts and counts stored as strings.
        /// </summary>
        public string ClassName { get; set; }
        public string FeeItems { get; set; }
        public string Amount { get; set; }
        public string StudentCount { get; set; }
    }
}
