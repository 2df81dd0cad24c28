using System;

namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// A payment receipt with the balance before and after the payment.
    /// </summary>
    public class ReceiptDTO
    {
        public string ReceiptNumber { get; set; } = "";
        public DateTime IssueDate { get; set; }
        public string StudentNumber { get; set; } = "";
        public string StudentFullName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string? Stream { get; set; }
        public string PaymentCode { get; set; } = "";
        public string PaymentMethod { get; set; } = "";
        public string ReferenceNumber { get; set; } = "";
        public decimal AmountPaid { get; set; }
        public decimal PreviousBalance { get; set; }
        public decimal NewBalance { get; set; }
        public string ReceivedBy { get; set; } = "";
        public string VerificationCode { get; set; } = "";
    }

    /// <summary>
    /// Answer to a receipt verification code check; the server returns it without an envelope.
    /// </summary>
    public class ReceiptVerificationDTO
    {
        public bool IsValid { get; set; }
        public string? Message { get; set; }
    }
}
