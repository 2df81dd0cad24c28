using System.Collections.Generic;
using System.IO;

namespace DradebexWpf068.Services.Reports
{
    /// <summary>
    /// Helper class for opening RDL reports with parameters
    /// </summary>
    public static class RdlReportHelper
    {
        /// <summary>
        /// Opens an RDL report with the specified path and title
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file</param>
        /// <param name="reportTitle">Title to display for the report</param>
        public static void OpenReport(string reportPath, string reportTitle)
        {
        }

        /// <summary>
        /// Opens an RDL report with the specified path, title, and parameters
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file</param>
        /// <param name="reportTitle">Title to display for the report</param>
        /// <param name="parameters">Parameters to pass to the report</param>
        public static void OpenReport(string reportPath, string reportTitle, Dictionary<string, string> parameters)
        {
        }
        
        /// <summary>
        /// Convenience method to open a student attendance report
        /// </summary>
        /// <param name="studentId">Student identifier</param>
        /// <param name="academicYear">Academic year</param>
        public static void OpenStudentAttendanceReport(string studentId, string academicYear)
        {
            // Values go in as given, including null or empty. Nothing is validated before the
            // report is opened.
            var parameters = new Dictionary<string, string>
            {
                { "StudentId", studentId },
                { "AcademicYear", academicYear }
            };
            
            // The path is server-relative, has no .rdl extension, and is passed on unchanged.
            OpenReport("/reports/StudentAttendance", "Student Attendance Report", parameters);
        }
        
        /// <summary>
        /// Convenience method to open a class assessment report
        /// </summary>
        /// <param name="classId">Class identifier</param>
        /// <param name="term">Academic term</param>
        public static void OpenAssessmentReport(string classId, string term)
        {
            var parameters = new Dictionary<string, string>
            {
                { "ClassId", classId },
                { "Term", term }
            };
            
            // classId and term stay strings; no numeric conversion happens before opening.
            OpenReport("/reports/ClassAssessment", "Class Assessment Report", parameters);
        }
        
        /// <summary>
        /// Convenience method to open an enrollment report
        /// </summary>
        /// <param name="academicYear">Academic year</param>
        public static void OpenEnrollmentReport(string academicYear)
        {
            var parameters = new Dictionary<string, string>
            {
                { "AcademicYear", academicYear }
            };
            
            // Only the academic year is sent, with no term or class filter.
            OpenReport("/reports/Enrollment", "Enrollment Report", parameters);
        }
        
        /// <summary>
        /// Convenience method to open a finance report
        /// </summary>
        /// <param name="startDate">Report start date</param>
        /// <param name="endDate">Report end date</param>
        public static void OpenFinanceReport(string startDate, string endDate)
        {
            // Dates stay as caller-formatted strings, so the caller must produce whatever format
            // the report expects.
            var parameters = new Dictionary<string, string>
            {
                { "StartDate", startDate },
                { "EndDate", endDate }
            };
            
            OpenReport("/reports/Finance", "Finance Report", parameters);
        }
    }
}
