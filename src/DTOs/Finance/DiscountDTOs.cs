namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// Request to record a fee discount for a student in a term.
    /// </summary>
    public class StudentFeeDiscountRequestDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string? Section { get; set; }
        public decimal Amount { get; set; }
        public string? Reason { get; set; }
        public string Username { get; set; } = "";
    }

    /// <summary>
    /// One student's allocated fee, discount and fee after discount; DiscountAmount and Reason are
    /// edited in the grid.
    /// </summary>
    public class StudentDiscountLedgerDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string? Section { get; set; }
        public decimal AllocatedFee { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ExpectedFee { get; set; }
        public string? Reason { get; set; }
    }
}
