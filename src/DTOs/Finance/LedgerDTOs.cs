using System;
using System.Collections.ObjectModel;

namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// One student's fee position for a term: expected, paid, discount, carried-forward and
    /// outstanding amounts, with the charges and payments loaded separately.
    /// </summary>
    public class StudentFeeLedgerDTO
    {
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string? OtherName { get; set; }
        public string ClassName { get; set; } = "";
        public string Section { get; set; } = "";
        public string? PaymentCode { get; set; }
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal CarriedForwardAmount { get; set; }
        /// <summary>
        /// PAID, PARTIAL, UNPAID or OVERDUE.
        /// </summary>
        public string PaymentStatus { get; set; } = "";
        public ObservableCollection<StudentFeeChargeDTO> Charges { get; set; } = new();
        public ObservableCollection<StudentPaymentLineDTO> Payments { get; set; } = new();

        public decimal ExpectedFee => TotalExpected;
        public decimal PaidAmount => TotalPaid;
    }

    /// <summary>
    /// One fee charged to a student in a term.
    /// </summary>
    public class StudentFeeChargeDTO
    {
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// One payment on a student's statement.
    /// </summary>
    public class StudentPaymentLineDTO
    {
        public string? ReceiptNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public string? PaymentMethod { get; set; }
        public string? ReferenceNumber { get; set; }
        public string? ReceivedBy { get; set; }
    }

    /// <summary>
    /// The student and balance the payment and receipt dialogs take.
    /// </summary>
    public class StudentFeeDTO
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";
        public string Section { get; set; } = "";
        public string Category { get; set; } = "";
        public string PaymentCode { get; set; } = "";
        public decimal ExpectedFee { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal OutstandingBalance { get; set; }
        public string PaymentStatus { get; set; } = "";
    }
}
