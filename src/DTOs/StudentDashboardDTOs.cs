namespace ObvoTix.DTOs
{
    /// <summary>
    /// Student count for a year and term. The lower-case name is the one the callers use.
    /// </summary>
    public class DashboardTotalResponseDTO
    {
        public int totalStudents { get; set; }
    }

    /// <summary>
    /// One stream's row of the by-stream dashboard.
    /// </summary>
    public class DashboardByStreamItemDTO
    {
    }

    /// <summary>
    /// Day and boarding summary for a year and term.
    /// </summary>
    public class DayBoardingSummaryResponseDto
    {
    }
}
