/*
 * Carries one student's term statement to a PDF report: header text, three totals and a status,
 * followed by charge and payment lines. Both line lists start empty rather than null, so a
 * statement with no charges or payments still has lists to iterate.
 */
using System;
using System.Collections.Generic;

namespace ObvoTix.Services.Finance.PdfReports
{
    /// <summary>
    /// One student's fee statement for a term: the balance figures with the charges and payments
    /// listed under them.
    /// </summary>
    public class IndividualStudentLedgerPrintDTO
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string Section { get; set; } = "";
        public string PaymentCode { get; set; } = "";
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        /// <summary>
        /// The totals are stored as given; nothing here works out OutstandingBalance from
        /// TotalExpected and TotalPaid.
        /// </summary>
        public decimal TotalExpected { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal OutstandingBalance { get; set; }
        public string Status { get; set; } = "";
        public string GeneratedBy { get; set; } = "";

        public List<StudentFeeChargePrintDTO> Charges { get; set; } = new();
        public List<StudentLedgerPaymentPrintDTO> Payments { get; set; } = new();
    }

    /// <summary>
    /// One row of Payments, identified by its receipt number and dated by PaymentDate.
    /// </summary>
    public class StudentLedgerPaymentPrintDTO
    {
        public string ReceiptNumber { get; set; } = "";
        public DateTime PaymentDate { get; set; }
        public string Description { get; set; } = "";
        public string PaymentMethod { get; set; } = "";
        public decimal Amount { get; set; }
    }
}
