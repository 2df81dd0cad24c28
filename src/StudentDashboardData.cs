namespace ObvoTix
{
    /// <summary>
    /// Student count of one class for a year and term; Percentage is its share of the total.
    /// </summary>
    public class ClassDashboardData
    {
        public string ClassName { get; set; } = string.Empty;
        public int TotalStudents { get; set; }
        public double Percentage { get; set; }
    }

    /// <summary>
    /// Student count of one class and section (DAY or BOARDING).
    /// </summary>
    public class DashboardBySectionItemDTO
    {
        public string? Class { get; set; }
        public string? Section { get; set; }
        public int StudentCount { get; set; }
    }
}
