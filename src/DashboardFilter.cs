namespace ObvoTix
{
    /// <summary>
    /// Holds the current Dashboard filters (Academic Year + Term).
    /// </summary>
    public class DashboardFilter
    {
        /// <summary>
        /// Selected academic year (e.g. "2025-2026" or "2025").
        /// </summary>
        public string AcademicYear { get; set; } = string.Empty;

        /// <summary>
        /// Selected term (e.g. "Term 1").
        /// </summary>
        public string Term { get; set; } = string.Empty;
    }
}
