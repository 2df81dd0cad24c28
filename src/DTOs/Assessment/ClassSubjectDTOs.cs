using System.Collections.Generic;
using ObvoTix.Models.Assessment;

namespace ObvoTix.DTOs.Assessment
{
    /// <summary>
    /// A subject in a class's saved configuration (api/OptionalSubjects/class-subjects).
    /// </summary>
    public class ClassSubjectDTO
    {
        public string SubjectCode { get; set; } = "";
        public string SubjectName { get; set; } = "";
        /// <summary>
        /// "Optional" for optional rows.
        /// </summary>
        public string SubjectType { get; set; } = "";
        public bool IsCompulsory { get; set; }
        public int? MaxStudents { get; set; }
    }

    /// <summary>
    /// Request for api/OptionalSubjects/configure-class: the full subject list of one class and term.
    /// </summary>
    public class ClassSubjectConfigDTO
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string? Stream { get; set; }
        public List<SubjectConfigItem> Subjects { get; set; } = new();
    }

    /// <summary>
    /// One subject of a <see cref="ClassSubjectConfigDTO"/>.
    /// </summary>
    public class SubjectConfigItem
    {
        public string SubjectCode { get; set; } = "";
        public string? SubjectName { get; set; }
        public bool IsCompulsory { get; set; }
        public int? MaxStudents { get; set; }
    }

    /// <summary>
    /// The name the optional-subjects client uses for a subject of api/Paper/subjects.
    /// </summary>
    public class SubjectDTO : Subject
    {
    }
}
