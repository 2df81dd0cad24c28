using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs
{
    /// <summary>
    /// One Student_Term row joined with the student's master fields, as the term load endpoints
    /// return it.
    /// </summary>
    public class StudentLoadClientDto
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public int? StudentId { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? Section { get; set; }
        public string? DefaultHouse { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Status { get; set; }
        public string? Username { get; set; }
        public DateTime? EntryDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// A master student with no row in a term, with the default placement fields.
    /// </summary>
    public class MissingInTermStudentDto
    {
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// Adds the listed students to a year/term, in the given class and stream.
    /// </summary>
    public class AddStudentsToTermDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<AddStudentToTermItemDTO> Students { get; set; } = new List<AddStudentToTermItemDTO>();
    }

    /// <summary>
    /// One student of an add-to-term or exclude-from-term request.
    /// </summary>
    public class AddStudentToTermItemDTO
    {
        public string StudentNumber { get; set; } = string.Empty;
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Section { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// Marks the listed students INACTIVE for a year/term; same shape as AddStudentsToTermDTO.
    /// </summary>
    public class ExcludeStudentFromTermDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<AddStudentToTermItemDTO> Students { get; set; } = new List<AddStudentToTermItemDTO>();
    }

    public class AddStudentsToTermResponseDTO
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// One Student_Term row to upsert. StudentTermId above zero updates that row; otherwise the
    /// row is found by student number, year and term.
    /// </summary>
    public class UpsertStudentTermRequestDTO
    {
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? House { get; set; }
        public string? Status { get; set; }
        public string? SUB8 { get; set; }
        public string? SUB9 { get; set; }
        public string? SUB10 { get; set; }
        public string? SUB11 { get; set; }
        public string? SUB12 { get; set; }
        public string? SUB13 { get; set; }
        public string? SUB14 { get; set; }
        public string? SUB15 { get; set; }
        public string? SUB16 { get; set; }
        public string? SUB17 { get; set; }
        public string? SUB18 { get; set; }
    }

    /// <summary>
    /// Term-level fields of one Student_Term row, keyed by StudentTermId.
    /// </summary>
    public class StudentAssessmentEditDto
    {
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? DefaultHouse { get; set; }
        public string? Status { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? LIN { get; set; }
        public string? Username { get; set; }
        public DateTime? EntryDate { get; set; }
        public string? ImportStatus { get; set; }
    }

    /// <summary>
    /// Body of api/Basic/bulk: the rows plus the year and term that rows without their own use.
    /// </summary>
    public class BulkUpsertStudentBasicRequestDTO
    {
        public List<StudentBasicBulkRowDTO> Rows { get; set; } = new List<StudentBasicBulkRowDTO>();
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
    }

    /// <summary>
    /// One term row with the master fields; EntryDate is text in "yyyy-MM-dd" form.
    /// </summary>
    public class StudentBasicBulkRowDTO
    {
        public int StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultSection { get; set; }
        public string? DefaultHouse { get; set; }
        public string? Stream { get; set; }
        public string? Class { get; set; }
        public string? Section { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Status { get; set; }
        public string? Category { get; set; }
        public string? EntryDate { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
    }

    public class UpsertStudentBasicResponseDTO
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
