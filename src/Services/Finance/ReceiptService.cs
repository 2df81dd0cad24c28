/*
 * Handles receipt operations by passing generation, lookup, email and history requests straight to
 * a finance API client, and sends reprints to a print service. The constructor creates both
 * dependencies itself, so each instance owns its own client and printer.
 */
using ObvoTix.DTOs.Finance;

namespace ObvoTix.Services.Finance
{
    public class ReceiptService : IReceiptService
    {
        private readonly FinanceApiClient _apiClient;
        private readonly IPrintService _printService;

        public ReceiptService()
        {
            _apiClient = FinanceApiClient.CreateDefault();
            _printService = new PrintService();
        }

        public async Task<ReceiptDTO?> GenerateReceiptAsync(int transactionId)
        {
            return await _apiClient.GenerateReceiptAsync(transactionId);
        }

        public async Task<ReceiptDTO?> GetReceiptForStudentAsync(int studentTermId, string year, string term)
        {
            // The latest receipt is looked up by the student-term id alone.
            return await _apiClient.GetLatestReceiptAsync(studentTermId);
        }

        /// <summary>
        /// A receipt number the API does not return gives false without any dialog. Otherwise the
        /// result is the print outcome, which is also false when the user cancels the dialog.
        /// </summary>
        public async Task<bool> ReprintReceiptAsync(string receiptNumber)
        {
            var receipt = await _apiClient.GetReceiptByNumberAsync(receiptNumber);
            if (receipt == null) return false;

            return await _printService.PrintReceiptAsync(receipt);
        }

        public async Task<bool> SendReceiptByEmailAsync(string receiptNumber, string email)
        {
            return await _apiClient.SendReceiptByEmailAsync(receiptNumber, email);
        }

        public async Task<List<ReceiptDTO>> GetReceiptHistoryAsync(int studentTermId)
        {
            return await _apiClient.GetReceiptHistoryAsync(studentTermId);
        }
    }
}
