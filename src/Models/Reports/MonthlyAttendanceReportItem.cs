using System;

namespace ObvoTix.Models.Reports
{
    /// <summary>
    /// One stored attendance mark of a month, as the monthly register report lists it.
    /// </summary>
    public class MonthlyAttendanceReportItem
    {
        public string StudentNumber { get; set; } = "";
        public string FullName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public DateTime? AttendanceDate { get; set; }
        /// <summary>
        /// The single letter P, A, H or W.
        /// </summary>
        public string AttendanceStatus { get; set; } = "";
    }
}
