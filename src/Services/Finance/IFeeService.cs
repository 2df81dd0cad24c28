/*
 * Declares the finance operations the fee screens call. These cover fee details, payment history
 * and ledger rows looked up by studentTermId or by year, term and class; single and bulk payments
 * returning a PaymentResult; receipt lookup by number; carrying balances into a new term; and
 * discounts.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoTix.Services.Finance
{
    /// <summary>
    /// Fee ledger, payment, receipt, balance and discount operations of the finance screens.
    /// </summary>
    public interface IFeeService
    {
        Task<StudentFeeDTO> GetStudentFeeDetailsAsync(int studentTermId);
        Task<PaymentResult> ProcessPaymentAsync(PaymentDTO payment);
        Task<PaymentResult> ProcessBulkPaymentAsync(PaymentImportDTO payment);
        Task<FeeStructureDTO> GetFeeStructureAsync(string year, string term, string className);
        Task<List<FeeTransactionDTO>> GetPaymentHistoryAsync(int studentTermId);
        /// <summary>
        /// Optional filters default to null, and the ledger queries also default status to
        /// "ACTIVE".
        /// </summary>
        Task<FeeSummaryDTO> GetFeeSummaryAsync(string year, string term, string className, string stream = null, string category = null);
        Task<ApiResponseDTO<object>> UpdateStudentFeeAsync(StudentFeeDTO dto);
        Task<List<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(string academicYear, string term, string className, string section = null, string paymentCode = null, string searchTerm = null, string status = "ACTIVE");
        Task<List<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(string academicYear, string term, string className, string section = null, int? studentTermId = null);
        Task<List<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber);
        /// <summary>
        /// Returns 10 rows unless top says otherwise.
        /// </summary>
        Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10);
        /// <summary>
        /// The nullable return means callers must handle a receipt number with no receipt.
        /// </summary>
        Task<ReceiptDTO?> GetReceiptByNumberAsync(string receiptNumber);
        Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO request);
        Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO request);
        Task<IEnumerable<StudentDiscountLedgerDTO>?> GetStudentDiscountLedgerAsync(string academicYear, string term, string className, string section, string searchTerm, string status = "ACTIVE");
    }
}
