/*
 * Data shapes for an enrollment dashboard: one flat set of counters, plus small label-and-count
 * records grouped by year, class, stream and gender. None of them contain logic.
 */
namespace ObvoTix
{
    public class EnrollmentDashboardStats
    {
        public int TotalStudents { get; set; }
        public int ActiveStudents { get; set; }
        public int InactiveStudents { get; set; }
        public int MaleStudents { get; set; }
        public int FemaleStudents { get; set; }
        public int AdmissionsToday { get; set; }
        public int AdmissionsThisMonth { get; set; }
    }

    public class EnrollmentByYear
    {
        /// <summary>
        /// The year is an integer here, unlike the string AcademicYear in DashboardFilter.
        /// </summary>
        public int AcademicYear { get; set; }
        public int EnrollmentCount { get; set; }
    }

    public class StudentsByClass
    {
        public string ClassName { get; set; } = string.Empty;
        public int StudentCount { get; set; }
    }

    public class StudentsByStream
    {
        public string Stream { get; set; } = string.Empty;
        public int StudentCount { get; set; }
    }

    public class GenderDistribution
    {
        public string Gender { get; set; } = string.Empty;
        public int Count { get; set; }
        /// <summary>
        /// Stored alongside Count rather than computed from it, so nothing here keeps the two
        /// consistent.
        /// </summary>
        public double Percentage { get; set; }
    }
}
