/*
 * Builds parent-facing SMS texts for arrivals, departures, absences, fee payments and fee
 * reminders, and sends them one at a time or in rate-limited batches through a send routine that
 * succeeds at random. One shared instance holds the settings, newest-first collections of sent and
 * failed messages, running counters and a status line, and raises PropertyChanged when a bound
 * property changes. Each single-send wrapper checks its settings flags and the parent phone,
 * composes the text and hands it to SendSmsAsync, while each batch wrapper builds SmsMessage
 * objects and hands them to SendBatchSmsAsync. Settings are read from a JSON file under the user's
 * application data folder when the instance is created, and written back by SaveSettings,
 * ResetSettings and at the end of each batch that runs.
 */
using ObvoTix.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace ObvoTix.Services
{
    /// <summary>
    /// Singleton service for managing SMS notifications for attendance and fees
    /// </summary>
    public class SmsService : INotifyPropertyChanged
    {
        // ========== Singleton Instance ==========

        private static SmsService? _instance;
        /// <summary>
        /// Guards first-time creation of the shared instance; it is static so every caller locks
        /// the same object.
        /// </summary>
        private static readonly object _lock = new object();

        public static SmsService Instance
        {
            get
            {
                // The unlocked check lets every call after creation skip the lock; the ??= inside
                // the lock stops two threads that both saw null from building two instances.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        _instance ??= new SmsService();
                    }
                }
                return _instance;
            }
        }

        // ========== Private Fields ==========

        private readonly SmsSettings _settings;
        /// <summary>
        /// Sent messages, newest first: each success is inserted at index 0 and exposed as-is
        /// through SentMessages.
        /// </summary>
        private readonly ObservableCollection<SmsMessage> _sentMessages;
        /// <summary>
        /// Failed messages, newest first, each carrying the error text set on it when it failed.
        /// </summary>
        private readonly ObservableCollection<SmsMessage> _failedMessages;
        private readonly List<SmsMessage> _messageQueue;

        /// <summary>
        /// Created afresh at the start of each batch and cancelled by CancelSending; it stays null
        /// until the first batch runs, which the ?. in CancelSending allows for.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Backing fields for the bindable properties below; the setters write them through
        /// SetProperty so listeners hear of changes.
        /// </summary>
        private bool _isSending;
        private int _totalSent;
        private int _totalFailed;
        private string _statusMessage;

        // ========== Public Properties ==========

        public SmsSettings Settings => _settings;

        public ObservableCollection<SmsMessage> SentMessages => _sentMessages;

        public ObservableCollection<SmsMessage> FailedMessages => _failedMessages;

        /// <summary>
        /// True for the duration of SendBatchSmsAsync; single sends do not touch it.
        /// </summary>
        public bool IsSending
        {
            get => _isSending;
            set => SetProperty(ref _isSending, value);
        }

        /// <summary>
        /// Counts successful sends from both single and batch paths since creation or the last
        /// ClearMessageHistory; it is not part of the settings object that gets saved.
        /// </summary>
        public int TotalSent
        {
            get => _totalSent;
            set => SetProperty(ref _totalSent, value);
        }

        public int TotalFailed
        {
            get => _totalFailed;
            set => SetProperty(ref _totalFailed, value);
        }

        /// <summary>
        /// Describes the last outcome; send, skip, load, save and reset paths all overwrite it, so
        /// it reflects only the most recent operation.
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        // ========== Constructor ==========

        private SmsService()
        {
            _settings = new SmsSettings();
            _sentMessages = new ObservableCollection<SmsMessage>();
            _failedMessages = new ObservableCollection<SmsMessage>();
            _messageQueue = new List<SmsMessage>();
            _isSending = false;
            _totalSent = 0;
            _totalFailed = 0;
            // Starts as Ready; LoadSettings runs after this and replaces it with an error text if
            // the settings file can't be read.
            _statusMessage = "Ready";

            // Load settings from storage
            LoadSettings();
        }

        // ========== Message Generation Methods ==========

        /// <summary>
        /// Generate arrival notification message for a student
        /// </summary>
        public string GenerateArrivalMessage(StudentSmsInfo student)
        {
            // The time is the local clock at the moment of composing, in 12-hour form with the
            // culture's AM/PM mark; e.g. five past two in the afternoon gives 02:05 PM in an
            // English culture.
            return $"Dear {student.ParentName}, {student.StudentName} has arrived at {_settings.SchoolName} at {DateTime.Now:hh:mm tt}. Thank you.";
        }

        /// <summary>
        /// Generate departure notification message for a student
        /// </summary>
        public string GenerateDepartureMessage(StudentSmsInfo student)
        {
            // Same time format as the arrival text; only the wording and closing line differ.
            return $"Dear {student.ParentName}, {student.StudentName} has left {_settings.SchoolName} at {DateTime.Now:hh:mm tt}. Have a safe journey home.";
        }

        /// <summary>
        /// Generate absence notification message for a student
        /// </summary>
        public string GenerateAbsenceMessage(StudentSmsInfo student, string date)
        {
            // The date is inserted exactly as the caller passes it, with no parsing or formatting.
            return $"Dear {student.ParentName}, This is to inform you that {student.StudentName} was absent from {_settings.SchoolName} on {date}. Please provide a written explanation.";
        }

        /// <summary>
        /// Generate fee payment notification message
        /// </summary>
        public string GenerateFeePaymentMessage(FeeSmsInfo feeInfo)
        {
            // N0 prints whole units with the current culture's grouping, e.g. 150000 as 150,000;
            // the paid amount and the balance both come from the caller and are not computed here.
            return $"Dear {feeInfo.ParentName}, Payment of UGX {feeInfo.AmountPaid:N0} received for {feeInfo.StudentName}'s {feeInfo.FeeName}. New balance: UGX {feeInfo.Balance:N0}. Thank you.";
        }

        /// <summary>
        /// Generate fee reminder message
        /// </summary>
        public string GenerateFeeReminderMessage(FeeSmsInfo feeInfo)
        {
            // Days counts whole days from midnight today, so a due date later today still gives 0.
            // A past due date gives a negative number and is worded as overdue by that many days.
            var daysUntilDue = (feeInfo.DueDate - DateTime.Today).Days;
            // E.g. a due date two days ahead gives 2 and the text in 2 days; one three days past
            // gives -3 and now (overdue by 3 days).
            var dueText = daysUntilDue switch
            {
                < 0 => $"now (overdue by {-daysUntilDue} days)",
                0 => "today",
                1 => "tomorrow",
                _ => $"in {daysUntilDue} days"
            };

            // AmountDue and Balance are printed separately, so the text can show a fee amount that
            // differs from what is still owed.
            return $"Dear {feeInfo.ParentName}, This is a reminder that {feeInfo.StudentName}'s {feeInfo.FeeName} fee of UGX {feeInfo.AmountDue:N0} is due {dueText}. Current balance: UGX {feeInfo.Balance:N0}. Please pay promptly.";
        }

        // ========== SMS Sending Methods ==========

        /// <summary>
        /// Send a single SMS message
        /// </summary>
        public async Task<bool> SendSmsAsync(string phoneNumber, string message, SmsMessageType messageType = SmsMessageType.General)
        {
            // Checked here as well as in the wrappers so direct callers are also stopped when SMS
            // is off; this path sets a status and returns false without recording a failed
            // message.
            if (!_settings.IsSmsEnabled)
            {
                StatusMessage = "SMS is disabled in settings";
                return false;
            }

            // An empty number is rejected before formatting, since FormatPhoneNumber would return
            // it unchanged.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                StatusMessage = "Phone number is empty";
                return false;
            }

            // Format phone number (remove spaces, add country code if needed)
            phoneNumber = FormatPhoneNumber(phoneNumber);

            // The message is built after formatting, so the stored number is the normalised form
            // with a leading +.
            var smsMessage = new SmsMessage
            {
                PhoneNumber = phoneNumber,
                Message = message,
                MessageType = messageType,
                ScheduledTime = DateTime.Now,
                RetryCount = 0,
                IsSent = false
            };

            // An exception from the send becomes a failed entry with the exception text, so the
            // method signals failure by returning false instead of throwing.
            try
            {
                // Simulate SMS sending
                await SimulateSmsSend(smsMessage);

                // The send sets IsSent; the message is then filed into one of the two histories
                // and the matching counter goes up by one.
                if (smsMessage.IsSent)
                {
                    _sentMessages.Insert(0, smsMessage);
                    TotalSent++;
                    StatusMessage = $"SMS sent to {phoneNumber}";

                    return true;
                }
                else
                {
                    // Replaces the error text the send left on the message with a fixed one.
                    smsMessage.ErrorMessage = "Failed to send SMS";
                    _failedMessages.Insert(0, smsMessage);
                    TotalFailed++;
                    StatusMessage = $"Failed to send SMS to {phoneNumber}";
                    return false;
                }
            }
            catch (Exception ex)
            {
                smsMessage.ErrorMessage = ex.Message;
                _failedMessages.Insert(0, smsMessage);
                TotalFailed++;
                StatusMessage = $"Error sending SMS: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Send arrival notification to student's parent
        /// </summary>
        public async Task<bool> SendArrivalNotificationAsync(StudentSmsInfo student)
        {
            // Either the master switch or the arrival switch being off stops here, with one status
            // text for both cases.
            if (!_settings.IsSmsEnabled || !_settings.AttendanceArrivalSmsEnabled)
            {
                StatusMessage = "Arrival SMS notifications are disabled";
                return false;
            }

            // A missing parent phone is reported with the student's name, which SendSmsAsync's own
            // empty check could not give.
            if (string.IsNullOrWhiteSpace(student.ParentPhone))
            {
                StatusMessage = $"Parent phone not available for {student.StudentName}";
                return false;
            }

            var message = GenerateArrivalMessage(student);
            // Returns SendSmsAsync's result, so true means the send succeeded and was recorded.
            return await SendSmsAsync(student.ParentPhone, message, SmsMessageType.AttendanceArrival);
        }

        /// <summary>
        /// Same sequence as the arrival wrapper: master and departure flags, parent phone, compose,
        /// then send tagged AttendanceDeparture.
        /// </summary>
        public async Task<bool> SendDepartureNotificationAsync(StudentSmsInfo student)
        {
            if (!_settings.IsSmsEnabled || !_settings.AttendanceDepartureSmsEnabled)
            {
                StatusMessage = "Departure SMS notifications are disabled";
                return false;
            }

            if (string.IsNullOrWhiteSpace(student.ParentPhone))
            {
                StatusMessage = $"Parent phone not available for {student.StudentName}";
                return false;
            }

            var message = GenerateDepartureMessage(student);
            return await SendSmsAsync(student.ParentPhone, message, SmsMessageType.AttendanceDeparture);
        }

        /// <summary>
        /// Same sequence with the absence flag; the date string is passed through to the text
        /// unchanged.
        /// </summary>
        public async Task<bool> SendAbsenceNotificationAsync(StudentSmsInfo student, string date)
        {
            if (!_settings.IsSmsEnabled || !_settings.AbsenceNotificationEnabled)
            {
                StatusMessage = "Absence SMS notifications are disabled";
                return false;
            }

            if (string.IsNullOrWhiteSpace(student.ParentPhone))
            {
                StatusMessage = $"Parent phone not available for {student.StudentName}";
                return false;
            }

            var message = GenerateAbsenceMessage(student, date);
            return await SendSmsAsync(student.ParentPhone, message, SmsMessageType.AbsenceNotification);
        }

        /// <summary>
        /// Same sequence with the fee payment flag, reading phone and names from FeeSmsInfo.
        /// </summary>
        public async Task<bool> SendFeePaymentNotificationAsync(FeeSmsInfo feeInfo)
        {
            if (!_settings.IsSmsEnabled || !_settings.FeePaymentSmsEnabled)
            {
                StatusMessage = "Fee payment SMS notifications are disabled";
                return false;
            }

            if (string.IsNullOrWhiteSpace(feeInfo.ParentPhone))
            {
                StatusMessage = $"Parent phone not available for {feeInfo.StudentName}";
                return false;
            }

            var message = GenerateFeePaymentMessage(feeInfo);
            return await SendSmsAsync(feeInfo.ParentPhone, message, SmsMessageType.FeePayment);
        }

        /// <summary>
        /// Same sequence with the fee reminder flag; the due wording is worked out when the text is
        /// composed.
        /// </summary>
        public async Task<bool> SendFeeReminderAsync(FeeSmsInfo feeInfo)
        {
            if (!_settings.IsSmsEnabled || !_settings.FeeReminderEnabled)
            {
                StatusMessage = "Fee reminder SMS notifications are disabled";
                return false;
            }

            if (string.IsNullOrWhiteSpace(feeInfo.ParentPhone))
            {
                StatusMessage = $"Parent phone not available for {feeInfo.StudentName}";
                return false;
            }

            var message = GenerateFeeReminderMessage(feeInfo);
            return await SendSmsAsync(feeInfo.ParentPhone, message, SmsMessageType.FeeReminder);
        }

        // ========== Batch SMS Methods ==========

        /// <summary>
        /// Send batch SMS messages (with rate limiting)
        /// </summary>
        public async Task<SmsResult> SendBatchSmsAsync(IEnumerable<SmsMessage> messages)
        {
            // A disabled master switch returns before any counter, status or IsSending change; the
            // batch wrappers test only their own flag, so they end here too.
            if (!_settings.IsSmsEnabled)
            {
                return new SmsResult
                {
                    Success = false,
                    Summary = "SMS is disabled in settings"
                };
            }

            // Materialised once so the count and the loop see the same items and a lazy source is
            // enumerated only once.
            var messageList = messages.ToList();
            // An empty batch counts as a success and returns without touching the status,
            // IsSending or the settings file.
            if (messageList.Count == 0)
            {
                return new SmsResult
                {
                    Success = true,
                    Summary = "No messages to send"
                };
            }

            var result = new SmsResult
            {
                TotalMessages = messageList.Count,
                SuccessfulMessages = 0,
                FailedMessages = 0,
                Errors = new List<string>()
            };

            // Wall-clock start for Duration, which therefore includes the waits between messages.
            var startTime = DateTime.Now;
            IsSending = true;
            StatusMessage = $"Sending {messageList.Count} messages...";

            // A fresh source per batch; CancelSending cancels whichever one is current.
            _cancellationTokenSource = new CancellationTokenSource();

            // Process in batches with rate limiting
            int successCount = 0;
            int failCount = 0;
            int processed = 0;
            int baseSent = TotalSent;
            int baseFailed = TotalFailed;

            // Calculate delay between messages based on rate limit
            int delayMs = 1000 / Math.Max(1, _settings.SmsRateLimitPerSecond);

            // Messages go out strictly one after another; nothing here runs them in parallel.
            foreach (var message in messageList)
            {
                // Cancellation is checked only before each message, so one already being sent
                // finishes and is recorded; the rest stay unsent and appear in neither history.
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                    break;

                // Format phone number
                message.PhoneNumber = FormatPhoneNumber(message.PhoneNumber);

                // The caller's SmsMessage objects are changed in place: the number has been
                // reformatted, and IsSent, SentTime and ErrorMessage are overwritten by the send.
                await SimulateSmsSend(message);

                if (message.IsSent)
                {
                    // Batch results go into the same newest-first histories as single sends, so
                    // the last message of a batch ends up at index 0.
                    _sentMessages.Insert(0, message);
                    successCount++;
                }
                else
                {
                    _failedMessages.Insert(0, message);
                    failCount++;
                    // One line per failure, using the error text the send left on the message.
                    result.Errors.Add($"Failed: {message.PhoneNumber} - {message.ErrorMessage}");
                }

                processed++;
                // This batch's counts are added to the running totals held before the batch began.
                TotalSent = baseSent + successCount;
                TotalFailed = baseFailed + failCount;
                // E.g. after 4 of 10 messages with one failure: Processed 4/10 - 3 success, 1
                // failed.
                StatusMessage = $"Processed {processed}/{messageList.Count} - {successCount} success, {failCount} failed";

                // Rate limiting - wait between messages
                if (processed < messageList.Count)
                {
                    // With SmsRateLimitPerSecond 10 the wait is 1000/10 = 100 ms; 0 or a negative
                    // value is raised to 1, giving 1000 ms, and a value above 1000 gives 0 by
                    // integer division. The send itself adds its own 100 ms, and no wait follows
                    // the last message.
                    await Task.Delay(delayMs);
                }
            }

            // Cleared once the loop ends, whether it ran to completion or broke on cancellation.
            IsSending = false;
            result.Duration = DateTime.Now - startTime;
            result.SuccessfulMessages = successCount;
            result.FailedMessages = failCount;
            // Success means no failure among the messages processed; a cancelled batch with no
            // failures still reports true, while its Summary shows how many of the total went out.
            result.Success = failCount == 0;
            // E.g. 10 messages with 2 failures over 2.3 s give Sent 8/10 messages in 2.3s and
            // Success false.
            result.Summary = $"Sent {successCount}/{messageList.Count} messages in {result.Duration.TotalSeconds:F1}s";
            StatusMessage = result.Summary;

            // Save statistics
            SaveSettings();

            return result;
        }

        /// <summary>
        /// Send batch arrival notifications for multiple students
        /// </summary>
        public async Task<SmsResult> SendBatchArrivalNotificationsAsync(IEnumerable<StudentSmsInfo> students)
        {
            // Like the single sends, a disabled message type sends nothing.
            if (!_settings.AttendanceArrivalSmsEnabled)
                return new SmsResult { Success = false, Summary = "Arrival SMS is disabled in settings" };

            // Students without a parent phone are dropped silently here, so the batch total counts
            // only those with a number.
            var messages = students
                .Where(s => !string.IsNullOrWhiteSpace(s.ParentPhone))
                .Select(s => new SmsMessage
                {
                    PhoneNumber = s.ParentPhone,
                    Message = GenerateArrivalMessage(s),
                    StudentName = s.StudentName,
                    ParentName = s.ParentName,
                    MessageType = SmsMessageType.AttendanceArrival,
                    ScheduledTime = DateTime.Now
                })
                .ToList();

            // SendBatchSmsAsync also checks the master switch, so this call can still come back
            // disabled even though the arrival flag is on.
            return await SendBatchSmsAsync(messages);
        }

        public async Task<SmsResult> SendBatchAbsenceNotificationsAsync(IEnumerable<StudentSmsInfo> students, string date)
        {
            // Same pattern as the arrival batch: only the type flag is checked here, and the
            // master switch is left to SendBatchSmsAsync.
            if (!_settings.AbsenceNotificationEnabled)
                return new SmsResult { Success = false, Summary = "Absence SMS is disabled in settings" };

            // Every message in this batch carries the one date string passed in.
            var messages = students
                .Where(s => !string.IsNullOrWhiteSpace(s.ParentPhone))
                .Select(s => new SmsMessage
                {
                    PhoneNumber = s.ParentPhone,
                    Message = GenerateAbsenceMessage(s, date),
                    StudentName = s.StudentName,
                    ParentName = s.ParentName,
                    MessageType = SmsMessageType.AbsenceNotification,
                    ScheduledTime = DateTime.Now
                })
                .ToList();

            return await SendBatchSmsAsync(messages);
        }

        public async Task<SmsResult> SendBatchFeePaymentNotificationsAsync(IEnumerable<FeeSmsInfo> feeInfos)
        {
            // Fee payment batch: type flag here, master switch downstream; records without a
            // parent phone are dropped before sending.
            if (!_settings.FeePaymentSmsEnabled)
                return new SmsResult { Success = false, Summary = "Fee payment SMS is disabled in settings" };

            var messages = feeInfos
                .Where(f => !string.IsNullOrWhiteSpace(f.ParentPhone))
                .Select(f => new SmsMessage
                {
                    PhoneNumber = f.ParentPhone,
                    Message = GenerateFeePaymentMessage(f),
                    StudentName = f.StudentName,
                    ParentName = f.ParentName,
                    MessageType = SmsMessageType.FeePayment,
                    ScheduledTime = DateTime.Now
                })
                .ToList();

            return await SendBatchSmsAsync(messages);
        }

        public async Task<SmsResult> SendBatchFeeRemindersAsync(IEnumerable<FeeSmsInfo> feeInfos)
        {
            // Reminder batch; ToList runs the Select, so each text works out its due wording
            // against today before any sending starts.
            if (!_settings.FeeReminderEnabled)
                return new SmsResult { Success = false, Summary = "Fee reminder SMS is disabled in settings" };

            var messages = feeInfos
                .Where(f => !string.IsNullOrWhiteSpace(f.ParentPhone))
                .Select(f => new SmsMessage
                {
                    PhoneNumber = f.ParentPhone,
                    Message = GenerateFeeReminderMessage(f),
                    StudentName = f.StudentName,
                    ParentName = f.ParentName,
                    MessageType = SmsMessageType.FeeReminder,
                    ScheduledTime = DateTime.Now
                })
                .ToList();

            return await SendBatchSmsAsync(messages);
        }

        // ========== End of Day Absence Notification ==========

        /// <summary>
        /// Check if it's time to send end-of-day absence notifications
        /// </summary>
        public bool ShouldSendEndOfDayAbsenceNotification()
        {
            // All three flags must be on: master switch, absence notices and end-of-day mode.
            if (!_settings.IsSmsEnabled || !_settings.AbsenceNotificationEnabled || 
                !_settings.AbsenceNotificationEndOfDay)
                return false;

            var now = DateTime.Now;
            // AbsenceNotificationTime is compared as an hour of the day, e.g. 17 gives true from
            // 17:00 until midnight; the method keeps no record of a send, so repeat calls in that
            // window all return true.
            return now.Hour >= _settings.AbsenceNotificationTime && now.Minute >= 0;
        }

        /// <summary>
        /// Get list of absent students for end-of-day notification
        /// </summary>
        public List<StudentSmsInfo> GetAbsentStudents(List<StudentSmsInfo> allStudents, List<string> presentStudentIds)
        {
            // Absent means not listed among the present ids; matching uses exact StudentId string
            // equality, and each lookup scans the whole id list.
            return allStudents.Where(s => !presentStudentIds.Contains(s.StudentId)).ToList();
        }

        /// <summary>
        /// Get students needing fee reminders based on due date
        /// </summary>
        public List<FeeSmsInfo> GetStudentsForFeeReminder(List<FeeSmsInfo> allFeeInfos)
        {
            var today = DateTime.Today;
            // E.g. with FeeReminderDaysBeforeDue 7 and today being the 10th, due dates from the
            // 10th through the 17th qualify, both ends included.
            var latestDueDate = today.AddDays(_settings.FeeReminderDaysBeforeDue);

            // Only records still owing, with Balance above zero, are kept; overdue ones are left
            // to GetOverdueFeeStudents, whose test ends where this one's lower bound begins.
            return allFeeInfos
                .Where(f => f.Balance > 0 && 
                           f.DueDate >= today && 
                           f.DueDate <= latestDueDate)
                .ToList();
        }

        /// <summary>
        /// Get overdue fee students
        /// </summary>
        public List<FeeSmsInfo> GetOverdueFeeStudents(List<FeeSmsInfo> allFeeInfos)
        {
            var today = DateTime.Today;

            // Strictly before midnight today, so a fee due today is not overdue here but falls in
            // the reminder window.
            return allFeeInfos
                .Where(f => f.Balance > 0 && f.DueDate < today)
                .ToList();
        }

        // ========== Helper Methods ==========

        private string FormatPhoneNumber(string phone)
        {
            // Null, empty or blank input is returned as it came, without a + sign.
            if (string.IsNullOrWhiteSpace(phone))
                return phone;

            // Remove all non-digit characters
            var digits = new string(phone.Where(char.IsDigit).ToArray());

            // Add Uganda country code if needed
            if (digits.Length == 9 && digits.StartsWith("7"))
            {
                // Nine digits starting with 7 become 256 followed by those nine, twelve digits in
                // all.
                digits = "256" + digits;
            }
            else if (digits.Length == 10 && digits.StartsWith("0"))
            {
                // A ten-digit number with a leading 0 loses the 0 and gains 256, e.g. 07 followed
                // by eight digits gives 2567 followed by the same eight.
                digits = "256" + digits.Substring(1);
            }

            // Any other length keeps its digits with + in front; a number typed as +256 and so on
            // is stripped to digits and gets the + back, and text with no digits at all becomes
            // just +.
            return "+" + digits;
        }

        /// <summary>
        /// Waits 100 ms, then marks the message sent or failed at random; no network and no API
        /// settings are used.
        /// </summary>
        private async Task SimulateSmsSend(SmsMessage message)
        {
            // Simulate network delay
            await Task.Delay(100);

            // Simulate 95% success rate
            var random = new Random();
            // Next(100) yields 0 to 99, so the 95 values from 0 to 94 count as sent.
            message.IsSent = random.Next(100) < 95;
            // A failed message has SentTime cleared and a fixed error text, so a message sent
            // again carries no values from an earlier attempt.
            message.SentTime = message.IsSent ? DateTime.Now : null;
            message.ErrorMessage = message.IsSent ? null : "Simulated failure";
        }

        /// <summary>
        /// Cancel ongoing SMS sending
        /// </summary>
        public void CancelSending()
        {
            // Only requests cancellation; the running batch stops before its next message, while
            // IsSending and the status are set at once rather than when the loop stops.
            _cancellationTokenSource?.Cancel();
            IsSending = false;
            StatusMessage = "SMS sending cancelled";
        }

        /// <summary>
        /// Save settings to local storage
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // Same path as LoadSettings: smssettings.json in an ObvoTix folder under the
                // user's application data folder.
                var settingsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ObvoTix",
                    "smssettings.json");

                // CreateDirectory does nothing if the folder already exists; the ?? fallback only
                // matters if the path had no directory part.
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath) ?? ".");

                // Writes every serialisable property of the live settings object, indented,
                // replacing the whole file.
                var json = JsonSerializer.Serialize(_settings, new JsonSerializerOptions
                {
                    WriteIndented = true
                });

                File.WriteAllText(settingsPath, json);
            }
            catch (Exception ex)
            {
                // Write failures are reported only through StatusMessage; the method does not
                // throw.
                StatusMessage = $"Error saving settings: {ex.Message}";
            }
        }

        /// <summary>
        /// Load settings from local storage
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                var settingsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ObvoTix",
                    "smssettings.json");

                // With no file, the settings keep whatever the SmsSettings constructor set.
                if (File.Exists(settingsPath))
                {
                    var json = File.ReadAllText(settingsPath);
                    // The JSON literal null deserialises to null and leaves the settings
                    // unchanged.
                    var loaded = JsonSerializer.Deserialize<SmsSettings>(json);
                    if (loaded != null)
                    {
                        // Values are copied into the existing object instead of replacing
                        // _settings, so the reference handed out by Settings is still the same
                        // object after a load.
                        _settings.IsSmsEnabled = loaded.IsSmsEnabled;
                        _settings.AttendanceArrivalSmsEnabled = loaded.AttendanceArrivalSmsEnabled;
                        _settings.AttendanceDepartureSmsEnabled = loaded.AttendanceDepartureSmsEnabled;
                        _settings.AbsenceNotificationEnabled = loaded.AbsenceNotificationEnabled;
                        _settings.AbsenceNotificationEndOfDay = loaded.AbsenceNotificationEndOfDay;
                        _settings.AbsenceNotificationTime = loaded.AbsenceNotificationTime;
                        _settings.FeePaymentSmsEnabled = loaded.FeePaymentSmsEnabled;
                        _settings.FeeReminderEnabled = loaded.FeeReminderEnabled;
                        _settings.FeeReminderDaysBeforeDue = loaded.FeeReminderDaysBeforeDue;
                        _settings.FeeReminderFrequencyDays = loaded.FeeReminderFrequencyDays;
                        _settings.SchoolName = loaded.SchoolName;
                        _settings.SmsApiUrl = loaded.SmsApiUrl;
                        _settings.SmsApiKey = loaded.SmsApiKey;
                        _settings.SmsSenderId = loaded.SmsSenderId;
                        _settings.SmsBatchSize = loaded.SmsBatchSize;
                        _settings.SmsRateLimitPerSecond = loaded.SmsRateLimitPerSecond;
                    }
                }
            }
            catch (Exception ex)
            {
                // A malformed file or read error leaves the settings as they were, since
                // deserialising finishes before any field is copied, and is reported only through
                // StatusMessage.
                StatusMessage = $"Error loading settings: {ex.Message}";
            }
        }

        /// <summary>
        /// Reset settings to defaults
        /// </summary>
        public void ResetSettings()
        {
            // Turns every message type off and restores the numeric defaults; SchoolName,
            // SmsApiUrl, SmsApiKey and SmsSenderId are left as they are.
            _settings.IsSmsEnabled = false;
            _settings.AttendanceArrivalSmsEnabled = false;
            _settings.AttendanceDepartureSmsEnabled = false;
            _settings.AbsenceNotificationEnabled = false;
            _settings.AbsenceNotificationEndOfDay = true;
            // Read as an hour by ShouldSendEndOfDayAbsenceNotification, so 17 means from 5 pm.
            _settings.AbsenceNotificationTime = 17;
            _settings.FeePaymentSmsEnabled = false;
            _settings.FeeReminderEnabled = false;
            _settings.FeeReminderDaysBeforeDue = 7;
            _settings.FeeReminderFrequencyDays = 3;
            _settings.SmsBatchSize = 100;
            // 10 per second gives a 100 ms wait between batch messages.
            _settings.SmsRateLimitPerSecond = 10;

            // Persists the defaults at once, so they are what LoadSettings reads after a restart.
            SaveSettings();
            StatusMessage = "Settings reset to defaults";
        }

        /// <summary>
        /// Clear message history
        /// </summary>
        public void ClearMessageHistory()
        {
            // Empties both histories and zeroes the running totals that later sends add to.
            _sentMessages.Clear();
            _failedMessages.Clear();
            _totalSent = 0;
            _totalFailed = 0;
            StatusMessage = "Message history cleared";
        }

        // ========== INotifyPropertyChanged ==========

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged; CallerMemberName fills in
        /// the calling property's name, so setters pass only the field and the value.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // Raised after the field is written, so handlers that read the property see the new
            // value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
