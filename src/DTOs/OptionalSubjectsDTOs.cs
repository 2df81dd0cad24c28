using System.Collections.Generic;

namespace ObvoTix.DTOs
{
    /// <summary>
    /// One optional subject of a student with its selection flag
    /// (api/Students/{studentNumber}/optional-subjects).
    /// </summary>
    public class StudentSubjectSelectionDto
    {
        public string SubjectCode { get; set; } = "";
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Body of PUT api/Students/{studentNumber}/optional-subjects.
    /// </summary>
    public class UpsertStudentOptionalSubjectsRequest
    {
        public string StudentNumber { get; set; } = "";
        public List<StudentSubjectSelectionDto> Subjects { get; set; } = new();
    }

    /// <summary>
    /// Body of PUT api/Students/optional-subjects/bulk-per-student: one row per student and
    /// subject, unselected subjects included.
    /// </summary>
    public class BulkUpdateOptionalSubjectsPerStudentRequest
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        /// <summary>
        /// Null stream means the whole class.
        /// </summary>
        public string? Stream { get; set; }
        public List<StudentOptionalSubjectRow> Rows { get; set; } = new();
    }

    /// <summary>
    /// One (student, subject) flag of a bulk optional-subjects request.
    /// </summary>
    public class StudentOptionalSubjectRow
    {
        public string StudentNumber { get; set; } = "";
        public string SubjectCode { get; set; } = "";
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Reply of api/Students/optional-subjects/bulk-per-student.
    /// </summary>
    public class BulkUpdateOptionalSubjectsResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
