namespace ObvoTix.DTOs.Attendance
{
    /// <summary>
    /// Response of the attendance dashboard; Summary is never null.
    /// </summary>
    public class AttendanceApiResponse
    {
        public AttendanceDashboardSummaryDTO Summary { get; set; } = new();
    }

    /// <summary>
    /// Day figures for the dashboard tiles. Each Change is the difference from the previous day.
    /// </summary>
    public class AttendanceDashboardSummaryDTO
    {
        public int TotalStudents { get; set; }
        public int TotalStudentsChange { get; set; }
        public double PresentTodayPercentage { get; set; }
        public double PresentTodayChange { get; set; }
        public int AbsentToday { get; set; }
        public int AbsentTodayChange { get; set; }
        public int LateArrivals { get; set; }
        public int LateArrivalsChange { get; set; }
        public int ActiveParents { get; set; }
        public int ActiveParentsChange { get; set; }
        public int SmsSentToday { get; set; }
        public int SmsSentTodayChange { get; set; }
    }
}
