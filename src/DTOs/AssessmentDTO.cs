using System;

namespace ObvoTix.DTOs
{
    /// <summary>
    /// Assessment DTO for Assessment Module (Marks management).
    /// Combines student info with assessment context: class codes, LIN, payment code, username.
    /// Used for searching/displaying students in the Assessment context.
    /// </summary>
    public sealed class AssessmentDTO
    {
        /// <summary>
        /// StudentTermId keys the per-term row; StudentId is nullable and may be absent.
        /// </summary>
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OtherName { get; set; }
        public string Gender { get; set; }
        public string DefaultClass { get; set; }
        public string DefaultStream { get; set; }
        public string DefaultSection { get; set; }
        public string DefaultHouse { get; set; }
        public string AcademicYear { get; set; }
        public string Term { get; set; }
        /// <summary>
        /// Kept under its short name as it stands.
        /// </summary>
        public string LIN { get; set; }
        public DateTime? EntryDate { get; set; }
        public string Status { get; set; }
        public string PaymentCode { get; set; }
        public string Username { get; set; }
        public int? StudentId { get; set; }
    }
}
