using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs
{
    /// <summary>
    /// Master record sent to the upsert endpoints. Null means the field is not changed;
    /// EntryDate is text in "yyyy-MM-dd" form.
    /// </summary>
    public class StudentUpsertDto
    {
        public string? StudentNumber { get; set; }
        public string? EntryDate { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? PaymentCode { get; set; }
        public string? Gender { get; set; }
        public string? LIN { get; set; }
        public string? Section { get; set; }
        public string? Username { get; set; }
        public string? Status { get; set; }
        public string? Category { get; set; }
    }

    /// <summary>
    /// Result of a master upsert; Operation says what the server did.
    /// </summary>
    public class UpsertStudentMasterResponseDTO
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string? StudentNumber { get; set; }
        public string? Operation { get; set; }
    }

    /// <summary>
    /// One master row as the Master endpoints return it. StudentId is the keyset cursor for paging.
    /// </summary>
    public class MasterStudentData
    {
        public int StudentId { get; set; }
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
        public string? DefaultStream { get; set; }
        public string? Username { get; set; }
        public string? Section { get; set; }
    }

    /// <summary>
    /// One page of a paged load.
    /// </summary>
    public class PagedResult<T>
    {
    }

    /// <summary>
    /// Request body for creating a student.
    /// </summary>
    public class StudentCreateDTO
    {
    }

    /// <summary>
    /// One master row as api/students/master/load returns it.
    /// </summary>
    public class StudentMasterClientDTOs
    {
        public int StudentId { get; set; }
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? LIN { get; set; }
        public string? PaymentCode { get; set; }
        public string? Username { get; set; }
        public string? Status { get; set; }
        public DateTime? EntryDate { get; set; }
    }

    /// <summary>
    /// Body of the master bulk update.
    /// </summary>
    public class BulkUpsertStudentMasterRequestDTO
    {
        public List<StudentMasterBulkRowDTO> Rows { get; set; } = new List<StudentMasterBulkRowDTO>();
    }

    /// <summary>
    /// One row of the master bulk update, keyed by StudentNumber.
    /// </summary>
    public class StudentMasterBulkRowDTO
    {
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? DefaultSection { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultClass { get; set; }
        public string? PaymentCode { get; set; }
        public string? LIN { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// Request to change a student's status (student number, status, and term info).
    /// </summary>
    public class UpdateStudentStatusDTO
    {
    }

    public class UpdateStudentStatusResponseDTO
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// Plain result of the bulk endpoints (not wrapped in an envelope).
    /// </summary>
    public class BulkResponseDTO
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
