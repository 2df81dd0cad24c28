using System;

namespace ObvoTix.DTOs.Attendance
{
    /// <summary>
    /// One attendance session as listed by the server. Times are times of day ("07:00:00").
    /// </summary>
    public class AttendanceSessionClientDTO
    {
        public int SessionNo { get; set; }
        public string? SessionName { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Body for creating or updating a session; the server assigns the session number.
    /// </summary>
    public class AttendanceSessionCreateClientDTO
    {
        public string SessionName { get; set; } = "";
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// The server's date and clock and the session running now; no current session means null.
    /// </summary>
    public class ServerSessionDTO
    {
        public DateTime? ServerDate { get; set; }
        public TimeSpan? ServerTime { get; set; }
        public int? CurrentSessionNo { get; set; }
        public string? CurrentSessionName { get; set; }
    }
}
