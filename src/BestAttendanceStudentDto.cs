/*
 * Holds the class name of a best-attendance student, empty by default.
 */
namespace ObvoTix
{
    public class BestAttendanceStudentDto
    {
        public string ClassName { get; set; } = string.Empty;
    }
}
