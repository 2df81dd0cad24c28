using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs.Attendance
{
    /// <summary>
    /// One register record: a student with the mark of one session on the requested date.
    /// </summary>
    public class AttendanceRegisterRecordDTO
    {
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public string Stream { get; set; } = "";
        public string Category { get; set; } = "";
        public string Section { get; set; } = "";
        /// <summary>
        /// P, A, H or W (or the full words); blank when unmarked.
        /// </summary>
        public string Status { get; set; } = "";
        public int SessionNo { get; set; }
    }

    /// <summary>
    /// Saves one session of one date for a class: one record per student.
    /// </summary>
    public class BulkSessionSaveDTO
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string Stream { get; set; } = "";
        public DateTime AttendanceDate { get; set; }
        public int SessionNo { get; set; }
        public List<StudentSessionAttendanceDTO> Records { get; set; } = new();
    }

    /// <summary>
    /// A student's status code in a bulk session save.
    /// </summary>
    public class StudentSessionAttendanceDTO
    {
        public string StudentNumber { get; set; } = "";
        public string Status { get; set; } = "";
    }
}
