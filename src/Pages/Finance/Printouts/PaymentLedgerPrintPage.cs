/*
 * Builds the data behind one printed page of the payments ledger. The page constructor maps its
 * slice of fee-ledger DTOs into display rows with preformatted amount strings. It computes the
 * header totals from the full row list, so every page repeats the same grand totals. Status
 * colours are computed on each read from the row's status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using ObvoTix.DTOs.Finance;

namespace ObvoTix.Pages.Finance.Printouts
{
    /// <summary>
    /// All values are preformatted strings, so the page's bindings only display them.
    /// </summary>
    public class PaymentsLedgerPrintPageVm
    {
        public string SchoolName { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string SectionDisplay { get; set; } = "";
        public string PrintedText { get; set; } = "";
        public string TotalExpectedText { get; set; } = "";
        public string TotalPaidText { get; set; } = "";
        public string TotalOutstandingText { get; set; } = "";
        public string TotalStudentsText { get; set; } = "";
        public string PageText { get; set; } = "";
        public List<PaymentsLedgerPrintRowVm> Rows { get; set; } = new List<PaymentsLedgerPrintRowVm>();
    }

    public class PaymentsLedgerPrintRowVm
    {
        public int RowNum { get; set; }
        public string StudentNumber { get; set; } = "";
        public string StudentName { get; set; } = "";
        public string SectionShort { get; set; } = "";
        public string PaymentCode { get; set; } = "";
        public string ExpectedText { get; set; } = "";
        public string PaidText { get; set; } = "";
        public string BalanceText { get; set; } = "";
        public string PaymentStatus { get; set; } = "";

        /// <summary>
        /// The comparison ignores case because the status is upper-cased first. PAID and PARTIAL
        /// each get their own colour, and any other value, including null or empty, gets the third.
        /// A new brush is created on every read.
        /// </summary>
        public Brush StatusBrush
        {
            get
            {
                string status = PaymentStatus?.ToUpper() ?? "";
                if (status == "PAID") return new SolidColorBrush(Color.FromRgb(22, 101, 52));
                if (status == "PARTIAL") return new SolidColorBrush(Color.FromRgb(194, 65, 12));
                return new SolidColorBrush(Color.FromRgb(220, 38, 38));
            }
        }

        /// <summary>
        /// Follows the same three-way status split as StatusBrush, giving the background tint
        /// behind the status text.
        /// </summary>
        public Brush StatusBackground
        {
            get
            {
                string status = PaymentStatus?.ToUpper() ?? "";
                if (status == "PAID") return new SolidColorBrush(Color.FromRgb(240, 253, 244));
                if (status == "PARTIAL") return new SolidColorBrush(Color.FromRgb(255, 247, 237));
                return new SolidColorBrush(Color.FromRgb(254, 242, 242));
            }
        }
    }

    public partial class PaymentsLedgerPrintPage : UserControl
    {
        public PaymentsLedgerPrintPage(
            List<StudentFeeLedgerDTO> pageRows,
            List<StudentFeeLedgerDTO> allRows,
            string schoolName,
            string year,
            string term,
            string className,
            string section,
            int pageNo,
            int totalPages)
        {
            InitializeComponent();

            // Totals use allRows while Rows uses pageRows, so page 2 of 3 still shows the totals
            // for the whole ledger. N0 gives group separators and no decimals in the current
            // culture, e.g. 1234567.4 becomes "1,234,567".
            DataContext = new PaymentsLedgerPrintPageVm
            {
                SchoolName = string.IsNullOrWhiteSpace(schoolName)
                    ? "GREENFIELD COLLEGE"
                    : schoolName.ToUpper(),
                AcademicYear = year,
                Term = term,
                ClassName = className,
                SectionDisplay = string.IsNullOrWhiteSpace(section)
                    ? "BOARDING & DAY"
                    : section,
                PrintedText = $"Printed: {DateTime.Now:dd MMM yyyy, hh:mm tt}",
                TotalExpectedText = allRows.Sum(x => x.TotalExpected).ToString("N0"),
                TotalPaidText = allRows.Sum(x => x.TotalPaid).ToString("N0"),
                TotalOutstandingText = allRows.Sum(x => x.OutstandingBalance).ToString("N0"),
                TotalStudentsText = allRows.Count.ToString("N0"),
                PageText = $"Page {pageNo} of {totalPages}",

                Rows = pageRows.Select((x, index) => new PaymentsLedgerPrintRowVm
                {
                    RowNum = x.RowNum,
                    StudentNumber = x.StudentNumber,
                    StudentName = x.StudentName,
                    SectionShort = AbbrevSection(x.Section),
                    PaymentCode = x.PaymentCode ?? "",
                    ExpectedText = x.TotalExpected.ToString("N0"),
                    PaidText = x.TotalPaid.ToString("N0"),
                    BalanceText = x.OutstandingBalance.ToString("N0"),
                    PaymentStatus = x.PaymentStatus
                }).ToList()
            };
        }

        /// <summary>
        /// Trims and upper-cases the section, then shortens it. For example, " boarding" becomes
        /// "B", "Day" becomes "D", "Evening" becomes "EVE", "AB" stays "AB" and a blank section
        /// becomes "".
        /// </summary>
        private static string AbbrevSection(string section)
        {
            if (string.IsNullOrWhiteSpace(section)) return "";
            section = section.Trim().ToUpper();

            return section switch
            {
                "BOARDING" => "B",
                "DAY" => "D",
                _ when section.Length > 3 => section.Substring(0, 3),
                _ => section
            };
        }
    }
}
