/*
 * Declares receipt operations keyed by transaction, studentTermId or receipt number.
 * Single-receipt lookups have nullable results, while the history lookup returns a list.
 */
using ObvoTix.DTOs.Finance;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoTix.Services.Finance
{
    /// <summary>
    /// Receipt lookup, reprint and e-mail.
    /// </summary>
    public interface IReceiptService
    {
        Task<ReceiptDTO?> GenerateReceiptAsync(int transactionId);
        Task<ReceiptDTO?> GetReceiptForStudentAsync(int studentTermId, string year, string term);
        Task<bool> ReprintReceiptAsync(string receiptNumber);
        Task<bool> SendReceiptByEmailAsync(string receiptNumber, string email);
        Task<List<ReceiptDTO>> GetReceiptHistoryAsync(int studentTermId);
    }
}
