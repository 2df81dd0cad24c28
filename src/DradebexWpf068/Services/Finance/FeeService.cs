using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DradebexWpf068.DTOs;
using DradebexWpf068.DTOs.Finance;

namespace DradebexWpf068.Services.Finance
{
    /// <summary>
    /// Service for fee-related operations with improved consistency
    /// </summary>
    public class FeeService : DradebexWpf068.Services.Finance.IFeeService
    {
        /// <summary>
        /// Every method forwards to this client. Nothing here catches, so its exceptions reach the
        /// caller unchanged.
        /// </summary>
        private readonly FinanceApiClient _apiClient;

        /// <summary>
        /// Initializes a new instance of the FeeService class
        /// </summary>
        public FeeService()
        {
            // Created here rather than passed in, so every FeeService uses whatever
            // FinanceApiClient.CreateDefault returns.
            _apiClient = FinanceApiClient.CreateDefault();
        }

        /// <summary>
        /// Calculates a student's current fee balance
        /// </summary>
        /// <param name="studentTermId">Student term identifier</param>
        /// <returns>Student fee details</returns>
        public async Task<StudentFeeDTO> GetStudentFeeDetailsAsync(int studentTermId)
        {
            // Forwarded unchanged; a zero or negative studentTermId is not checked here.
            var result = await _apiClient.GetStudentFeeDetailsAsync(studentTermId);
            return result;
        }

        /// <summary>
        /// Processes a fee payment
        /// </summary>
        /// <param name="payment">Payment details</param>
        /// <returns>Payment processing result</returns>
        public async Task<PaymentResult> ProcessPaymentAsync(PaymentDTO payment)
        {
            // Convert PaymentDTO to PaymentRequestDTO
            var request = new PaymentRequestDTO
            {
                StudentTermId = payment.StudentTermId,
                Amount = payment.Amount,
                PaymentDate = payment.PaymentDate == default ? DateTime.Now : payment.PaymentDate,
                PaymentMethod = payment.PaymentMethod,
                ReferenceNumber = payment.ReferenceNumber,
                Notes = payment.Notes,
                AcademicYear = payment.AcademicYear,
                Term = payment.Term,
                ReceivedBy = payment.ReceivedBy
            };

            // The request is copied field by field, so a property added to PaymentDTO is not sent
            // until it is mapped above. An unset PaymentDate (DateTime's default) becomes the
            // local clock time at the moment of mapping.
            var result = await _apiClient.ProcessPaymentAsync(request);
            return result;
        }

        /// <summary>
        /// Processes a bulk payment
        /// </summary>
        /// <param name="payment">Payment details</param>
        /// <returns>Payment processing result</returns>
        public async Task<PaymentResult> ProcessBulkPaymentAsync(PaymentImportDTO payment)
        {
            // Convert PaymentImportDTO to BulkPaymentRequestDTO
            var request = new BulkPaymentRequestDTO
            {
                Payments = new List<PaymentImportDTO> { payment }
            };

            // The single payment is wrapped in a one-item list so the bulk endpoint can serve it.
            // In the result below, TransactionId is 1 when ProcessedCount is above zero and 0
            // otherwise, and carries no server identifier. ErrorMessage takes the server message
            // even when Success is true.
            var result = await _apiClient.ProcessBulkPaymentsAsync(request);
            
            // Convert BulkPaymentResult to PaymentResult
            return new PaymentResult
            {
                Success = result.Success,
                ErrorMessage = result.Message,
                TransactionId = result.ProcessedCount > 0 ? 1 : 0
            };
        }

        /// <summary>
        /// Gets fee structure for a specific year and term
        /// </summary>
        /// <param name="year">Academic year</param>
        /// <param name="term">Term</param>
        /// <param name="className">Class name</param>
        /// <returns>Fee structure</returns>
        public async Task<FeeStructureDTO> GetFeeStructureAsync(string year, string term, string className)
        {
            // Year, term and class go out as given, with no trimming or null check.
            var result = await _apiClient.GetFeeStructureAsync(year, term, className);
            return result;
        }

        /// <summary>
        /// Gets payment history for a student
        /// </summary>
        /// <param name="studentTermId">Student term identifier</param>
        /// <returns>List of fee transactions</returns>
        public async Task<List<FeeTransactionDTO>> GetPaymentHistoryAsync(int studentTermId)
        {
            var result = await _apiClient.GetPaymentHistoryAsync(studentTermId);
            return result;
        }

        /// <summary>
        /// Gets fee summary for a specific academic year, term, and class
        /// </summary>
        /// <param name="year">Academic year</param>
        /// <param name="term">Term</param>
        /// <param name="className">Class name</param>
        /// <param name="stream">Stream (optional)</param>
        /// <param name="category">Category (optional)</param>
        /// <returns>Fee summary</returns>
        public async Task<FeeSummaryDTO> GetFeeSummaryAsync(string year, string term, string className, string? stream = null, string? category = null)
        {
            // Null stream and category are forwarded as null, not as empty strings.
            var result = await _apiClient.GetFeeSummaryAsync(year, term, className, stream, category);
            return result;
        }
        /// <param name="dto">Student fee update details</param>
        /// <returns>Response indicating success or failure</returns>
        public async Task<ApiResponseDTO<object>> UpdateStudentFeeAsync(StudentFeeDTO dto)
        {
            // The response wrapper is returned unchanged, so callers read success or failure from
            // it.
            return await _apiClient.UpdateStudentFeeAsync(dto);
        }

        /// <summary>
        /// Gets student fee ledger data based on filter criteria
        /// </summary>
        /// <param name="academicYear">Academic year filter</param>
        /// <param name="term">Term filter</param>
        /// <param name="className">Class filter</param>
        /// <param name="section">Section filter (optional)</param>
        /// <param name="paymentCode">Payment code filter (optional)</param>
        /// <param name="searchTerm">Search term (optional)</param>
        /// <param name="status">Student status filter (ACTIVE, COMPLETED, etc.)</param>
        /// <returns>List of student fee ledger entries</returns>
        public async Task<List<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(string academicYear, string term, string className, string section = null, string paymentCode = null, string searchTerm = null, string status = "ACTIVE")
        {
            // status defaults to "ACTIVE"; pass another value explicitly to get students in other
            // states.
            return await _apiClient.GetStudentFeeLedgerAsync(academicYear, term, className, section, paymentCode, searchTerm, status);
        }

        /// <summary>
        /// Gets fee charges (bills) for a specific scope
        /// </summary>
        /// <param name="academicYear">Academic year filter</param>
        /// <param name="term">Term filter</param>
        /// <param name="className">Class filter</param>
        /// <param name="section">Section filter (optional)</param>
        /// <param name="studentTermId">Student Term ID for individual student</param>
        /// <returns>List of fee charges</returns>
        public async Task<List<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(string academicYear, string term, string className, string section = null, int? studentTermId = null)
        {
            // A null studentTermId leaves the scope at class and section level. A value narrows it
            // to one student.
            return await _apiClient.GetStudentFeeChargesAsync(academicYear, term, className, section, studentTermId);
        }

        /// <summary>
        /// Gets payment lines for a specific student and term
        /// </summary>
        /// <param name="academicYear">Academic year</param>
        /// <param name="term">Term</param>
        /// <param name="studentNumber">Student Number</param>
        /// <returns>List of student payment lines</returns>
        public async Task<List<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber)
        {
            // Keyed by student number, unlike the methods above that take a studentTermId.
            return await _apiClient.GetStudentPaymentsAsync(academicYear, term, studentNumber);
        }

        /// <summary>
        /// Gets the latest payment transactions for dashboard display
        /// </summary>
        /// <param name="top">Number of top transactions to retrieve (default: 10)</param>
        /// <returns>List of latest payment transactions</returns>
        public async Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10)
        {
            // top is forwarded without bounds; zero or negative values reach the client as given.
            return await _apiClient.GetLatestPaymentsAsync(top);
        }

        /// <summary>
        /// Gets receipt details by receipt number
        /// </summary>
        /// <param name="receiptNumber">Unique receipt number (e.g., "0025")</param>
        /// <returns>Complete receipt information</returns>
        public async Task<ReceiptDTO> GetReceiptByNumberAsync(string receiptNumber)
        {
            // Receipt numbers are strings so leading zeros, as in "0025", are kept.
            return await _apiClient.GetReceiptByNumberAsync(receiptNumber);
        }

        /// <summary>
        /// Posts previous term balances to the new term by transferring outstanding balances to the new academic year, term, and class
        /// </summary>
        /// <param name="request">Request containing current and new academic years, terms, class, and optional section</param>
        /// <returns>True if operation was successful, false otherwise</returns>
        public async Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO request)
        {
            // Only a bool comes back, so no reason for a failed transfer is available at this
            // layer.
            return await _apiClient.PostPreviousTermBalancesToNewTermAsync(request);
        }
        
        /// <summary>
        /// Save a specific student's fee discount and calculate net fee
        /// </summary>
        /// <param name="request">Discount request containing studentTermId and discountPercentage</param>
        /// <returns>True if operation was successful, false otherwise</returns>
        public async Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO request)
        {
            // Same bool-only result as the balance transfer above.
            return await _apiClient.SaveStudentFeeDiscountAsync(request);
        }

        /// <summary>
        /// Unlike the fee ledger, section and searchTerm have no defaults here and must be passed,
        /// even if as null.
        /// </summary>
        public async Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(
            string academicYear, 
            string term, 
            string className, 
            string section, 
            string searchTerm,
            string status = "ACTIVE")
        {
            return await _apiClient.GetStudentDiscountLedgerAsync(academicYear, term, className, section, searchTerm, status);
        }
    }
}
