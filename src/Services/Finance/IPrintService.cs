/*
 * Declares receipt printing, a fee report for a year, term and class, and PDF export of ledger
 * rows, each answering with a bool that callers show as printed or not printed.
 */
using ObvoTix.DTOs.Finance;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoTix.Services.Finance
{
    /// <summary>
    /// Printing of receipts and fee reports.
    /// </summary>
    public interface IPrintService
    {
        Task<bool> PrintReceiptAsync(ReceiptDTO receipt);
        Task<bool> PrintFeeReportAsync(List<StudentFeeLedgerDTO> students, string year, string term, string className);
        Task<bool> ExportToPdfAsync(List<StudentFeeLedgerDTO> students, string filePath);
    }
}
