/*
 * Data row for one class and stream pair; PassRate and TopPerformer are preformatted display
 * strings, not numbers or references.
 */
namespace ObvoTix
{
    public class ClassStreamSummary
    {
        public string ClassName { get; set; } = string.Empty;
        public string Stream { get; set; } = string.Empty;
        public int TotalStudents { get; set; }
        public double AverageScore { get; set; }
        public string PassRate { get; set; } = string.Empty;
        public string TopPerformer { get; set; } = string.Empty;
    }
}
