using System;

namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// A fee type (tuition, uniform, ...) as stored by the finance API.
    /// </summary>
    public class FeeTypeDTO
    {
        public int FeeTypeId { get; set; }
        public string? FeeCode { get; set; }
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public bool IsOptional { get; set; }
        public bool IsActive { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// The amount of one fee type charged to a class (and section) in a year and term.
    /// </summary>
    public class FeeStructureDTO
    {
        public int FeeStructureId { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Section { get; set; }
        public int FeeTypeId { get; set; }
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsOptional { get; set; }
        public string? Status { get; set; }
        public string? Username { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    /// <summary>
    /// Fee summary of a class; no member is read by the client.
    /// </summary>
    public class FeeSummaryDTO
    {
    }

    /// <summary>
    /// One entry of a student's payment history; no member is read by the client.
    /// </summary>
    public class FeeTransactionDTO
    {
    }

    /// <summary>
    /// Term fee statistics; no member is read by the client.
    /// </summary>
    public class FeeStatisticsDTO
    {
    }
}
