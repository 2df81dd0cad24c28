namespace ObvoTix.Configuration
{
    /// <summary>
    /// School settings that the reports print.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Logo, school name and report title for report headers; blank until set.
        /// </summary>
        public class SchoolProfile
        {
            public string LogoPath { get; set; } = string.Empty;
            public string SchoolName { get; set; } = string.Empty;
            public string ReportTitle { get; set; } = string.Empty;
        }
    }
}
