using System;
using System.Collections.Generic;

namespace ObvoTix.Models
{
    /// <summary>
    /// What an SMS is about; the message texts differ per type.
    /// </summary>
    public enum SmsMessageType
    {
        General,
        AttendanceArrival,
        AttendanceDeparture,
        AbsenceNotification,
        FeePayment,
        FeeReminder
    }

    /// <summary>
    /// One SMS, queued or sent, with its outcome.
    /// </summary>
    public class SmsMessage
    {
        public string PhoneNumber { get; set; } = "";
        public string Message { get; set; } = "";
        public SmsMessageType MessageType { get; set; }
        public DateTime ScheduledTime { get; set; }
        public int RetryCount { get; set; }
        public bool IsSent { get; set; }
        public DateTime? SentTime { get; set; }
        public string? ErrorMessage { get; set; }
        public string? StudentName { get; set; }
        public string? ParentName { get; set; }
    }

    /// <summary>
    /// Outcome of a batch send.
    /// </summary>
    public class SmsResult
    {
        public bool Success { get; set; }
        public string Summary { get; set; } = "";
        public int TotalMessages { get; set; }
        public int SuccessfulMessages { get; set; }
        public int FailedMessages { get; set; }
        public List<string> Errors { get; set; } = new();
        public TimeSpan Duration { get; set; }
    }

    /// <summary>
    /// A student and the parent to notify about attendance.
    /// </summary>
    public class StudentSmsInfo
    {
        public string StudentId { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string AdmissionNumber { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string ParentPhone { get; set; } = "";
        public string ParentName { get; set; } = "";
    }

    /// <summary>
    /// A student's fee position and the parent to notify about it.
    /// </summary>
    public class FeeSmsInfo
    {
        public string StudentName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string ParentName { get; set; } = "";
        public string ParentPhone { get; set; } = "";
        public string FeeName { get; set; } = "";
        public decimal AmountDue { get; set; }
        public decimal AmountPaid { get; set; }
        public decimal Balance { get; set; }
        public DateTime DueDate { get; set; }
    }
}
