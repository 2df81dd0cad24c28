/*
 * Holds the SMS switches, the absence and fee-reminder timings, the gateway address, key and
 * sender, and the batch and rate numbers as bindable properties. Each property pairs a private
 * field with a setter that goes through SetField, which stores the value and then raises
 * PropertyChanged with that property's name. The fields that start non-zero hold the defaults:
 * absence time 17, reminders 7 days before due every 3 days, batches of 100 and 10 per second.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models
{
    /// <summary>
    /// SMS settings, stored as JSON by SmsService. The defaults are those ResetSettings restores;
    /// every setter raises PropertyChanged so the settings window follows a load or reset.
    /// </summary>
    public class SmsSettings : INotifyPropertyChanged
    {
        private bool _isSmsEnabled;
        public bool IsSmsEnabled { get => _isSmsEnabled; set => SetField(ref _isSmsEnabled, value); }

        private bool _attendanceArrivalSmsEnabled;
        public bool AttendanceArrivalSmsEnabled { get => _attendanceArrivalSmsEnabled; set => SetField(ref _attendanceArrivalSmsEnabled, value); }

        private bool _attendanceDepartureSmsEnabled;
        public bool AttendanceDepartureSmsEnabled { get => _attendanceDepartureSmsEnabled; set => SetField(ref _attendanceDepartureSmsEnabled, value); }

        private bool _absenceNotificationEnabled;
        public bool AbsenceNotificationEnabled { get => _absenceNotificationEnabled; set => SetField(ref _absenceNotificationEnabled, value); }

        /// <summary>
        /// The only switch that starts true; every other bool setting starts false.
        /// </summary>
        private bool _absenceNotificationEndOfDay = true;
        public bool AbsenceNotificationEndOfDay { get => _absenceNotificationEndOfDay; set => SetField(ref _absenceNotificationEndOfDay, value); }

        private int _absenceNotificationTime = 17;
        public int AbsenceNotificationTime { get => _absenceNotificationTime; set => SetField(ref _absenceNotificationTime, value); }

        private bool _feePaymentSmsEnabled;
        public bool FeePaymentSmsEnabled { get => _feePaymentSmsEnabled; set => SetField(ref _feePaymentSmsEnabled, value); }

        private bool _feeReminderEnabled;
        public bool FeeReminderEnabled { get => _feeReminderEnabled; set => SetField(ref _feeReminderEnabled, value); }

        private int _feeReminderDaysBeforeDue = 7;
        public int FeeReminderDaysBeforeDue { get => _feeReminderDaysBeforeDue; set => SetField(ref _feeReminderDaysBeforeDue, value); }

        private int _feeReminderFrequencyDays = 3;
        public int FeeReminderFrequencyDays { get => _feeReminderFrequencyDays; set => SetField(ref _feeReminderFrequencyDays, value); }

        private string _schoolName = "";
        public string SchoolName { get => _schoolName; set => SetField(ref _schoolName, value); }

        private string _smsApiUrl = "";
        public string SmsApiUrl { get => _smsApiUrl; set => SetField(ref _smsApiUrl, value); }

        private string _smsApiKey = "";
        public string SmsApiKey { get => _smsApiKey; set => SetField(ref _smsApiKey, value); }

        private string _smsSenderId = "";
        public string SmsSenderId { get => _smsSenderId; set => SetField(ref _smsSenderId, value); }

        /// <summary>
        /// Batch size and rate limit are stored as given; nothing here checks them, so zero or
        /// negative values are kept.
        /// </summary>
        private int _smsBatchSize = 100;
        public int SmsBatchSize { get => _smsBatchSize; set => SetField(ref _smsBatchSize, value); }

        private int _smsRateLimitPerSecond = 10;
        public int SmsRateLimitPerSecond { get => _smsRateLimitPerSecond; set => SetField(ref _smsRateLimitPerSecond, value); }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter passes only
        /// the field and the value. There is no equality check, so assigning the same value still
        /// raises PropertyChanged.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            field = value;
            // The event is raised after the field is written, so a handler that reads the property
            // sees the new value; with no subscriber the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
