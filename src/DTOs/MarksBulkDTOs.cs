namespace ObvoTix.DTOs
{
    /// <summary>
    /// The name the students client uses for a subject of api/Students/marks/subjects.
    /// </summary>
    public class MarkSubjectOptionDto : SubjectOptionDto
    {
    }

    /// <summary>
    /// Request for api/Students/marks/by-subject/bulk.
    /// </summary>
    public class BulkSaveStudentMarksBySubjectRequest
    {
    }

    /// <summary>
    /// Reply of api/Students/marks/by-subject/bulk.
    /// </summary>
    public class BulkSaveStudentMarksResponseDto
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
