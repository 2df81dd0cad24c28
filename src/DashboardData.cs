/*
 * Headline dashboard totals and averages with their change values; StudentsChangeText is a ready
 * display string, while the other changes stay numeric.
 */
namespace ObvoTix
{
    public class DashboardData
    {
        public int TotalStudents { get; set; }
        public int TotalClasses { get; set; }
        public double AverageScore { get; set; }
        public double PassRate { get; set; }
        public double StudentsChange { get; set; }
        public string StudentsChangeText { get; set; } = string.Empty;
        public int NewClasses { get; set; }
        public double ScoreChange { get; set; }
        public double PassRateChange { get; set; }
    }
}
