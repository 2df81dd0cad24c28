namespace ObvoTix.DTOs
{
    /// <summary>
    /// One row per paper per student in a flat marks list.
    /// </summary>
    public class StudentMarkGridRowApi
    {
        /// <summary>
        /// StudentTermId with PaperId and ComponentId identifies one mark cell.
        /// </summary>
        public int StudentTermId { get; set; }
        public int PaperId { get; set; }
        public int ComponentId { get; set; }
        /// <summary>
        /// Null means no mark entered, distinct from a mark of zero.
        /// </summary>
        public decimal? Mark { get; set; }

        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string PaperName { get; set; } = "";
        public string ComponentCode { get; set; } = "";
        /// <summary>
        /// These subject lists are plain strings as sent by the server, with no parsing here.
        /// </summary>
        public string CompulsorySubjects { get; set; } = "";
        public string SelectedOptionalSubjects { get; set; } = "";
    }

    /// <summary>
    /// Request to load student marks for a given class/year/term/subject.
    /// </summary>
    public class LoadStudentMarksRequest
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string SubjectCode { get; set; } = "";
        /// <summary>
        /// Null stream means no stream filter.
        /// </summary>
        public string? Stream { get; set; }
        /// <summary>
        /// Defaults to loading only students with status "ACTIVE".
        /// </summary>
        public string Status { get; set; } = "ACTIVE";
    }

    /// <summary>
    /// Subject option for the subject selector dropdown.
    /// </summary>
    public class SubjectOptionDto
    {
        public string SubjectCode { get; set; } = "";
        public string SubjectName { get; set; } = "";
    }

    /// <summary>
    /// DTO for deserializing API JSON response containing student marks data (flat, one row per paper).
    /// </summary>
    public class MarksGridDto
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OtherName { get; set; }
        public int PaperId { get; set; }
        public string PaperName { get; set; }
        public int ComponentId { get; set; }
        public string ComponentCode { get; set; }
        /// <summary>
        /// Decimal and nullable, unlike the whole-number columns of StudentMarksDto.
        /// </summary>
        public decimal? Mark { get; set; }
    }

    /// <summary>
    /// DTO for deserializing API JSON response containing student marks data.
    /// </summary>
    public sealed class StudentMarksDto
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OtherName { get; set; }
        /// <summary>
        /// One nullable column per paper; a missing paper stays null rather than zero.
        /// </summary>
        public int? P1 { get; set; }
        public int? P2 { get; set; }
        public int? P3 { get; set; }
        public int? P4 { get; set; }
        public int? P5 { get; set; }
        /// <summary>
        /// Single-letter columns are kept as named by the server response.
        /// </summary>
        public int? A { get; set; }
        public int? C { get; set; }
        public int? E { get; set; }
        public int? T { get; set; }
        public int? G { get; set; }
        public int? R { get; set; }
        public int? I { get; set; }
    }
}
