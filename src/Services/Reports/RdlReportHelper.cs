/*
 * Builds fixed-name string parameters for four report paths and hands each set, with a display
 * title, to the three-argument OpenReport overload. Each wrapper creates its own dictionary, so
 * the calls share no state and can run in any order.
 */
using System.Windows;
using System.Collections.Generic;

namespace ObvoTix.Services.Reports
{
    /// <summary>
    /// Helper class for RDL report operations
    /// </summary>
    public static class RdlReportHelper
    {
        public static void OpenReport(string reportPath, string reportTitle)
        {
        }

        public static void OpenReport(string reportPath, string reportTitle, Dictionary<string, string> parameters)
        {
        }

        /// <summary>
        /// Opens a student attendance report
        /// </summary>
        public static void OpenStudentAttendanceReport(string studentId, string academicYear)
        {
            // Values go in unchecked, so a null studentId is stored as a null entry under
            // "StudentId".
            var parameters = new Dictionary<string, string>
            {
                { "StudentId", studentId },
                { "AcademicYear", academicYear }
            };
            OpenReport("/reports/StudentAttendance", "Student Attendance Report", parameters);
        }

        /// <summary>
        /// Opens an assessment report for a class
        /// </summary>
        public static void OpenAssessmentReport(string classId, string term)
        {
            // Only the class and term identify the report; no academic year is passed, unlike the
            // other wrappers.
            var parameters = new Dictionary<string, string>
            {
                { "ClassId", classId },
                { "Term", term }
            };
            OpenReport("/reports/ClassAssessment", "Class Assessment Report", parameters);
        }

        /// <summary>
        /// Opens an enrollment report
        /// </summary>
        public static void OpenEnrollmentReport(string academicYear)
        {
            // The only wrapper with a single parameter; the key name "AcademicYear" matches the
            // attendance report's key.
            var parameters = new Dictionary<string, string>
            {
                { "AcademicYear", academicYear }
            };
            OpenReport("/reports/Enrollment", "Enrollment Report", parameters);
        }

        /// <summary>
        /// Opens the finance report
        /// </summary>
        public static void OpenFinanceReport(string startDate, string endDate)
        {
            // The dates stay strings, so their format is whatever the caller supplies; nothing
            // here parses them or checks that the start comes before the end.
            var parameters = new Dictionary<string, string>
            {
                { "StartDate", startDate },
                { "EndDate", endDate }
            };
            OpenReport("/reports/Finance", "Finance Report", parameters);
        }
    }
}
