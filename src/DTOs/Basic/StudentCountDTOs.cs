using System.Collections.Generic;

namespace ObvoTix.DTOs.Basic
{
    /// <summary>
    /// Envelope of api/Basic/count-by-year-term.
    /// </summary>
    public class StudentCountByYearTermResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public StudentCountData? Data { get; set; }
    }

    /// <summary>
    /// Active term students for a year and term, in total, per class and per class and stream.
    /// </summary>
    public class StudentCountData
    {
        public int TotalStudents { get; set; }
        public List<ClassCountItem>? ByClass { get; set; }
        public List<ClassStreamCountItem>? ByClassAndStream { get; set; }
    }

    public class ClassCountItem
    {
    }

    public class ClassStreamCountItem
    {
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public int StudentCount { get; set; }
    }

    /// <summary>
    /// Body of the term-only bulk post.
    /// </summary>
    public class BulkStudentTermDTO
    {
        public List<StudentTermEditDTO> Rows { get; set; } = new List<StudentTermEditDTO>();
    }

    /// <summary>
    /// Term fields of one student, keyed by student number, year and term.
    /// </summary>
    public class StudentTermEditDTO
    {
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? PaymentCode { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? Status { get; set; }
    }
}
