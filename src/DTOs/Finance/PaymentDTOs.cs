using System;
using System.Collections.Generic;

namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// A payment as entered in the payment dialog.
    /// </summary>
    public class PaymentDTO
    {
        public int StudentTermId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Left at default, the fee service uses the current time.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        public string PaymentMethod { get; set; } = "";
        public string? ReferenceNumber { get; set; }
        public string? Notes { get; set; }
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string? ReceivedBy { get; set; }
    }

    /// <summary>
    /// Request body of a single payment.
    /// </summary>
    public class PaymentRequestDTO
    {
        public int StudentTermId { get; set; }
        public decimal Amount { get; set; }
        public DateTime PaymentDate { get; set; }
        public string PaymentMethod { get; set; } = "";
        public string? ReferenceNumber { get; set; }
        public string? Notes { get; set; }
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string? ReceivedBy { get; set; }
    }

    /// <summary>
    /// Outcome of a payment; the server returns it without an envelope.
    /// </summary>
    public class PaymentResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public int TransactionId { get; set; }
    }

    /// <summary>
    /// One payment read from an imported sheet; it names the student, not the term.
    /// </summary>
    public class PaymentImportDTO
    {
        public string StudentNumber { get; set; } = "";
        public decimal Amount { get; set; }
        public DateTime PaymentDate { get; set; }
        public string PaymentMethod { get; set; } = "";
        public string? Reference { get; set; }
    }

    /// <summary>
    /// Request body of a bulk payment import.
    /// </summary>
    public class BulkPaymentRequestDTO
    {
        public List<PaymentImportDTO> Payments { get; set; } = new();
    }

    /// <summary>
    /// Outcome of a bulk payment import; the server returns it without an envelope.
    /// </summary>
    public class BulkPaymentResult
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public int ProcessedCount { get; set; }
    }

    /// <summary>
    /// One row of the dashboard's latest-payments ticker.
    /// </summary>
    public class LatestPaymentDto
    {
        public string ReceiptNumber { get; set; } = "";
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public decimal Amount { get; set; }
        public string PaymentMethod { get; set; } = "";
        public DateTime PaymentDate { get; set; }
        public string ReceivedBy { get; set; } = "";
        /// <summary>
        /// Set by the client when the receipt was not in the previous refresh.
        /// </summary>
        public bool IsNew { get; set; }
    }
}
