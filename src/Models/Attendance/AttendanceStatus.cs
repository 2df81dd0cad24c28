namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// A student's attendance status; the members match the register codes P, A, H and W.
    /// </summary>
    public enum AttendanceStatus
    {
        Present,
        Absent,
        Holiday,
        Weekend
    }
}
