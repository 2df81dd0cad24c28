/*
 * Holds print-ready data for per-student fee charges: each student row carries identifying fields,
 * a payment code, an expected total and a nested list of fee lines, each with a name, description
 * and amount.
 */
using QuestPDF.Fluent;
using ObvoTix.DTOs.Finance;
using QuestPDF.Infrastructure;
using QuestPDF;

namespace ObvoTix.Services.Finance.PdfReports
{
    // ---------------------------------------------------------
    // DATA TRANSFER OBJECTS (DTOs)
    // ---------------------------------------------------------

    public class StudentFeeChargePrintDTO
    {
        /// <summary>
        /// Text properties start as empty strings, so they stay non-null unless a caller assigns
        /// null.
        /// </summary>
        public string FeeName { get; set; } = "";
        public string Description { get; set; } = "";
        public decimal Amount { get; set; }
    }

    public class StudentGroupedChargesPrintDTO
    {
        public int RowNum { get; set; }
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string Section { get; set; } = "";
        public string PaymentCode { get; set; } = "";
        /// <summary>
        /// Nothing here computes this from Charges, so whoever fills the object decides whether the
        /// two agree.
        /// </summary>
        public decimal TotalExpected { get; set; }

        // Fee charges nested under the student
        public List<StudentFeeChargePrintDTO> Charges { get; set; } = new();
    }
}
