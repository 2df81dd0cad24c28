/*
 * Forwards fee, payment, ledger, discount, receipt and summary requests to a FinanceApiClient
 * built once per instance, and passes its results back as they are, with two exceptions.
 * ProcessPaymentAsync copies a PaymentDTO into a PaymentRequestDTO and fills in a missing payment
 * date. ProcessBulkPaymentAsync sends a single import row as a one-item bulk request and reduces
 * the bulk outcome to a PaymentResult. The client field is the only shared state, and no method
 * depends on another having been called first.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;
using System;
using System.Threading.Tasks;

namespace ObvoTix.Services.Finance
{
    public class FeeService : IFeeService
    {
        /// <summary>
        /// Every method forwards to this client; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly FinanceApiClient _apiClient;

        public FeeService()
        {
            // Each FeeService instance builds its own client through the factory rather than
            // receiving one from the caller.
            _apiClient = FinanceApiClient.CreateDefault();
        }

        public async Task<StudentFeeDTO> GetStudentFeeDetailsAsync(int studentTermId)
        {
            return await _apiClient.GetStudentFeeDetailsAsync(studentTermId);
        }

        public async Task<PaymentResult> ProcessPaymentAsync(PaymentDTO payment)
        {
            // Fields are copied one by one, so a field added to PaymentDTO is not sent until it is
            // mapped here. A PaymentDate left at default(DateTime), 0001-01-01, becomes
            // DateTime.Now in local time, so an unset date is recorded as the moment of
            // submission.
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

            return await _apiClient.ProcessPaymentAsync(request);
        }

        public async Task<PaymentResult> ProcessBulkPaymentAsync(PaymentImportDTO payment)
        {
            // The single PaymentImportDTO travels as a one-element list, so the bulk endpoint's
            // rules apply to it as to any bulk import.
            var request = new BulkPaymentRequestDTO
            {
                Payments = new System.Collections.Generic.List<PaymentImportDTO> { payment }
            };

            // The bulk result has counts rather than an id, so TransactionId becomes a flag: 1
            // when ProcessedCount is above zero, otherwise 0. Message is copied into ErrorMessage
            // whether or not Success is true.
            var result = await _apiClient.ProcessBulkPaymentsAsync(request);

            // Map bulk result to PaymentResult if needed, or return just success
            return new PaymentResult
            {
                Success = result.Success,
                ErrorMessage = result.Message,
                TransactionId = result.ProcessedCount > 0 ? 1 : 0
            };
        }

        public async Task<FeeStructureDTO> GetFeeStructureAsync(string year, string term, string className)
        {
            return await _apiClient.GetFeeStructureAsync(year, term, className);
        }

        public async Task<System.Collections.Generic.List<FeeTransactionDTO>> GetPaymentHistoryAsync(int studentTermId)
        {
            return await _apiClient.GetPaymentHistoryAsync(studentTermId);
        }

        public async Task<FeeSummaryDTO> GetFeeSummaryAsync(string year, string term, string className, string stream = null, string category = null)
        {
            return await _apiClient.GetFeeSummaryAsync(year, term, className, stream, category);
        }

        public async Task<ApiResponseDTO<object>> UpdateStudentFeeAsync(StudentFeeDTO dto)
        {
            return await _apiClient.UpdateStudentFeeAsync(dto);
        }

        /// <summary>
        /// Only status has a non-null default ("ACTIVE"); section, paymentCode and searchTerm
        /// default to null and reach the client unchanged.
        /// </summary>
        public async Task<System.Collections.Generic.List<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(string academicYear, string term, string className, string section = null, string paymentCode = null, string searchTerm = null, string status = "ACTIVE")
        {
            return await _apiClient.GetStudentFeeLedgerAsync(academicYear, term, className, section, paymentCode, searchTerm, status);
        }

        public async Task<System.Collections.Generic.List<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(string academicYear, string term, string className, string section = null, int? studentTermId = null)
        {
            return await _apiClient.GetStudentFeeChargesAsync(academicYear, term, className, section, studentTermId);
        }

        public async Task<System.Collections.Generic.List<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber)
        {
            return await _apiClient.GetStudentPaymentsAsync(academicYear, term, studentNumber);
        }

        /// <summary>
        /// top defaults to 10 and is not range-checked here, so zero or a negative value goes
        /// straight to the client.
        /// </summary>
        public async Task<System.Collections.Generic.List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10)
        {
            return await _apiClient.GetLatestPaymentsAsync(top);
        }

        /// <summary>
        /// The return type is nullable, so callers must handle a null receipt.
        /// </summary>
        public async Task<ReceiptDTO?> GetReceiptByNumberAsync(string receiptNumber)
        {
            return await _apiClient.GetReceiptByNumberAsync(receiptNumber);
        }

        public async Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO request)
        {
            return await _apiClient.PostPreviousTermBalancesToNewTermAsync(request);
        }

        public async Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO request)
        {
            return await _apiClient.SaveStudentFeeDiscountAsync(request);
        }

        public async Task<System.Collections.Generic.IEnumerable<StudentDiscountLedgerDTO>?> GetStudentDiscountLedgerAsync(string academicYear, string term, string className, string section, string searchTerm, string status = "ACTIVE")
        {
            return await _apiClient.GetStudentDiscountLedgerAsync(academicYear, term, className, section, searchTerm, status);
        }
    }
}
