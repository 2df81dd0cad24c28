/*
 * Renders a fee-payments ledger for one year, term, class and section as an A4 PDF with QuestPDF
 * and writes it to the given file path. Generate computes the totals once from the rows and passes
 * them to the header builder. It then lays out a one-time header, a nine-column table with one row
 * per student, and a footer repeated on every page. The small cell, box and formatting helpers are
 * shared by both the header and the table, and several are internal so other report builders can
 * reuse them.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ObvoTix.DTOs.Finance;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvoTix.Services.Finance.PdfReports
{
    public static class PaymentsLedgerPdfService
    {
        private const string Primary = "#073B73";
        private const string Border = "#D9E2EC";

        public static void Generate(
            string filePath,
            List<StudentFeeLedgerDTO> rows,
            string year,
            string term,
            string className,
            string section)
        {
            // QuestPDF needs a license type before a document is generated; this sets the
            // process-wide setting again on every call.
            QuestPDF.Settings.License = LicenseType.Community;

            // A null list becomes empty, so the sums below give 0, the student count gives 0 and
            // the table prints only its header row.
            if (rows == null)
                rows = new List<StudentFeeLedgerDTO>();

            // Totals are summed from the rows as given, not recomputed from paid versus expected,
            // so the header always matches the table body.
            decimal totalExpected = rows.Sum(x => x.TotalExpected);
            decimal totalPaid = rows.Sum(x => x.TotalPaid);
            decimal totalOutstanding = rows.Sum(x => x.OutstandingBalance);
            int totalStudents = rows.Count;

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(24);

                    page.DefaultTextStyle(x =>
                        x.FontSize(8).FontFamily("Arial"));

                    // ShowOnce keeps this large header to the first page; the table's own header
                    // row is what repeats on later pages.
                    page.Header().ShowOnce().Element(c =>
                        ComposeMainHeader(
                            c,
                            year,
                            term,
                            className,
                            section,
                            totalExpected,
                            totalPaid,
                            totalOutstanding,
                            totalStudents));

                    page.Content().PaddingTop(8).Element(c =>
                        ComposeTable(c, rows));

                    // The footer text is fixed here; ComposeFooter takes it as a parameter so
                    // other reports can pass their own note.
                    page.Footer().Element(c => ComposeFooter(c, "SchoolEasy Finance System"));
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// Builds a two-column top band with branding on the left and the title and metadata on the
        /// right. Below it come a horizontal rule and four equal-width summary boxes. The totals
        /// arrive precomputed from Generate.
        /// </summary>
        private static void ComposeMainHeader(
            IContainer container,
            string year,
            string term,
            string className,
            string section,
            decimal totalExpected,
            decimal totalPaid,
            decimal totalOutstanding,
            int totalStudents)
        {
            container.Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem().Row(left =>
                    {
                        left.ConstantItem(70).Height(70)
                            .Border(1.5f)
                            .BorderColor(Primary)
                            .Background("#EEF6FF")
                            .AlignCenter()
                            .AlignMiddle()
                            .Text("🏫")
                            .FontSize(28);

                        left.RelativeItem().PaddingLeft(14).Column(c =>
                        {
                            c.Item().Text("MAPLEWOOD ACADEMY")
                                .FontSize(18).Bold().FontColor(Primary);

                            c.Item().Text("Excellence in Learning, Integrity in Character")
                                .FontSize(9).Italic().FontColor("#1F2937");

                            c.Item().PaddingTop(6).Text("📍 Example Town")
                                .FontSize(7);

                            c.Item().Text("☎ +000 000 000 001  |  +000 000 000 002")
                                .FontSize(7);

                            c.Item().Text("✉ info@school.example  |  www.school.example")
                                .FontSize(7);
                        });
                    });

                    row.RelativeItem().AlignRight().Column(c =>
                    {
                        c.Item().AlignRight().Text("SCHOOL FEES PAYMENTS LEDGER")
                            .FontSize(16).Bold()
                            .FontColor(Primary);

                        // Two fixed columns of 80 and 100 points; each AddMetaRow call adds
                        // exactly two cells, so each call fills one label/value row.
                        c.Item().PaddingTop(10).Table(t =>
                        {
                            t.ColumnsDefinition(cols =>
                            {
                                cols.ConstantColumn(80);
                                cols.ConstantColumn(100);
                            });

                            AddMetaRow(t, "ACADEMIC YEAR:", year);
                            AddMetaRow(t, "TERM:", term);
                            AddMetaRow(t, "CLASS:", className);
                            // A blank section is shown here as "BOARDING & DAY", while the table
                            // shows blank sections as empty cells.
                            AddMetaRow(t, "SECTION:", FormatSection(section));
                        });
                    });
                });

                col.Item().PaddingVertical(12).LineHorizontal(1.5f).LineColor(Primary);

                col.Item().Row(row =>
                {
                    // The first three boxes bind to the decimal overload and go through Money.
                    row.RelativeItem().Element(c => SummaryBox(c, "TOTAL EXPECTED", totalExpected, "#EFF6FF", "#1D4ED8"));
                    row.RelativeItem().PaddingLeft(8).Element(c => SummaryBox(c, "TOTAL PAID", totalPaid, "#ECFDF5", "#047857"));
                    row.RelativeItem().PaddingLeft(8).Element(c => SummaryBox(c, "TOTAL OUTSTANDING", totalOutstanding, "#FFF7ED", "#C2410C"));
                    // totalStudents is an int, so this call binds to the int overload, which
                    // formats with "N0" instead of Money.
                    row.RelativeItem().PaddingLeft(8).Element(c => SummaryBox(c, "TOTAL STUDENTS", totalStudents, "#F5F3FF", "#4C1D95"));
                });

                // An empty item whose only job is to add space below the summary boxes.
                col.Item().PaddingTop(10);
            });
        }

        /// <summary>
        /// Cells fill the table left to right and wrap after nine, so each student must add exactly
        /// nine cells in the header's order. The eight fixed columns total 424 points. On A4, about
        /// 595 points wide, less 48 points of margins, that leaves roughly 123 points for the name
        /// column.
        /// </summary>
        private static void ComposeTable(IContainer container, List<StudentFeeLedgerDTO> rows)
        {
            container.Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(24);     // #
                    columns.ConstantColumn(62);     // Student No
                    columns.RelativeColumn(2.4f);   // Student Name
                    columns.ConstantColumn(28);     // Sec
                    columns.ConstantColumn(56);     // Pay Code
                    columns.ConstantColumn(62);     // Expected
                    columns.ConstantColumn(58);     // Paid
                    columns.ConstantColumn(62);     // Balance
                    columns.ConstantColumn(72);     // Status
                });

                table.Header(header =>
                {
                    HeaderCell(header, "#", center: true);
                    HeaderCell(header, "Student No");
                    HeaderCell(header, "Student Name");
                    HeaderCell(header, "Sec", center: true);
                    HeaderCell(header, "Pay Code");
                    HeaderCell(header, "Expected", right: true);
                    HeaderCell(header, "Paid", right: true);
                    HeaderCell(header, "Balance", right: true);
                    HeaderCell(header, "Status", center: true);
                });

                // Rows print in list order. The number column shows the DTO's RowNum rather than
                // the position in the list. Null text fields become empty strings.
                foreach (var row in rows)
                {
                    BodyCell(table, row.RowNum.ToString(), center: true);
                    BodyCell(table, row.StudentNumber ?? "");
                    BodyCell(table, row.StudentName ?? "");
                    // Shortens known section names, for example "Boarding" becomes "B", so they
                    // fit the 28-point column.
                    BodyCell(table, AbbreviateSection(row.Section), center: true);
                    BodyCell(table, row.PaymentCode ?? "");
                    BodyCell(table, Money(row.TotalExpected), right: true);
                    BodyCell(table, Money(row.TotalPaid), right: true);
                    BodyCell(table, Money(row.OutstandingBalance), right: true);
                    StatusCell(table, row.PaymentStatus);
                }
            });
        }

        /// <summary>
        /// The footer on every page: a rule, the note on the left and "Page X of Y" on the right.
        /// </summary>
        internal static void ComposeFooter(IContainer container, string note)
        {
            container
                .PaddingTop(8)
                .BorderTop(1)
                .BorderColor(Primary)
                .Row(row =>
                {
                    row.RelativeItem()
                        .AlignLeft()
                        .Text(note)
                        .FontSize(7)
                        .Italic()
                        .FontColor(Primary);

                    row.RelativeItem()
                        .AlignRight()
                        .Text(text =>
                        {
                            text.Span("Page ").FontSize(8).SemiBold();
                            text.CurrentPageNumber().FontSize(8).SemiBold();
                            text.Span(" of ").FontSize(8).SemiBold();
                            text.TotalPages().FontSize(8).SemiBold();
                        });
                });
        }

        /// <summary>
        /// Writes one header cell in white bold text on the primary background. If both flags are
        /// true, right alignment wins over centring.
        /// </summary>
        internal static void HeaderCell(TableCellDescriptor table, string text, bool center = false, bool right = false)
        {
            table.Cell()
                .Background(Primary)
                .PaddingVertical(6)
                .PaddingHorizontal(4)
                .AlignMiddle()
                .Element(c =>
                {
                    if (right)
                        c.AlignRight().Text(text).FontColor(Colors.White).Bold().FontSize(7);
                    else if (center)
                        c.AlignCenter().Text(text).FontColor(Colors.White).Bold().FontSize(7);
                    else
                        c.Text(text).FontColor(Colors.White).Bold().FontSize(7);
                });
        }

        /// <summary>
        /// Writes one body cell with a thin bottom border and the same alignment precedence as
        /// HeaderCell: right is checked before center.
        /// </summary>
        internal static void BodyCell(TableDescriptor table, string text, bool center = false, bool right = false)
        {
            table.Cell()
                .BorderBottom(0.5f)
                .BorderColor(Border)
                .PaddingVertical(4)
                .PaddingHorizontal(4)
                .AlignMiddle()
                .Element(c =>
                {
                    if (right)
                        c.AlignRight().Text(text).FontSize(7);
                    else if (center)
                        c.AlignCenter().Text(text).FontSize(7);
                    else
                        c.Text(text).FontSize(7);
                });
        }

        /// <summary>
        /// Writes the status cell in the normalised text. For example " paid " prints as "PAID" in
        /// the colour for paid.
        /// </summary>
        private static void StatusCell(TableDescriptor table, string status)
        {
            string value = (status ?? "").Trim().ToUpperInvariant();

            // Any value not listed, including an empty status, gets the same colour as UNPAID. An
            // empty status still prints an empty, coloured cell.
            string color = value switch
            {
                "PAID" => "#047857",
                "PARTIAL" => "#B45309",
                "UNPAID" => "#DC2626",
                "OVERDUE" => "#B91C1C",
                _ => "#DC2626"
            };

            table.Cell()
                .BorderBottom(0.5f)
                .BorderColor(Border)
                .PaddingVertical(3)
                .PaddingHorizontal(4)
                .AlignCenter()
                .AlignMiddle()
                .Text(value)
                .FontSize(6)
                .Bold()
                .FontColor(color);
        }

        /// <summary>
        /// Writes a summary tile with a small title above a large amount formatted by Money. It is
        /// internal, so other reports can reuse it with their own colours.
        /// </summary>
        internal static void SummaryBox(IContainer container, string title, decimal value, string bg, string color)
        {
            container
                .Background(bg)
                .Border(0.8f)
                .BorderColor("#C7D2FE")
                .Padding(8)
                .Column(x =>
                {
                    x.Item().Text(title).FontSize(7).Bold().FontColor(color);
                    x.Item().Text(Money(value)).FontSize(15).Bold().FontColor(color);
                });
        }

        /// <summary>
        /// The int overload is used for counts. "N0" adds group separators without decimals, so
        /// 1250 shows as "1,250" under an English culture.
        /// </summary>
        private static void SummaryBox(IContainer container, string title, int value, string bg, string color)
        {
            container
                .Background(bg)
                .Border(0.8f)
                .BorderColor("#DDD6FE")
                .Padding(8)
                .Column(x =>
                {
                    x.Item().Text(title).FontSize(7).Bold().FontColor(color);
                    x.Item().Text(value.ToString("N0")).FontSize(15).Bold().FontColor(color);
                });
        }

        /// <summary>
        /// A null value prints as an empty cell, so the row still holds two cells and the grid
        /// stays aligned.
        /// </summary>
        internal static void AddMetaRow(TableDescriptor table, string label, string value)
        {
            table.Cell().PaddingBottom(4).Text(label).FontSize(7).Bold();
            table.Cell().PaddingBottom(4).Text(value ?? "").FontSize(7);
        }

        /// <summary>
        /// The pattern drops all decimals by rounding and uses the current culture's group
        /// separator. For example 1234567.6 gives "1,234,568" and -1500 gives "-1,500" under an
        /// English culture.
        /// </summary>
        internal static string Money(decimal value)
        {
            return value.ToString("#,##0");
        }

        /// <summary>
        /// Trims and uppercases first, so " day " matches "DAY" and gives "D". Both orderings of
        /// the combined section map to "B/D". Any other value comes back trimmed and uppercased,
        /// and null becomes "".
        /// </summary>
        private static string AbbreviateSection(string section)
        {
            string value = (section ?? "").Trim().ToUpperInvariant();

            return value switch
            {
                "BOARDING" => "B",
                "DAY" => "D",
                "BOARDING & DAY" => "B/D",
                "DAY & BOARDING" => "B/D",
                _ => value
            };
        }

        /// <summary>
        /// Used only for the header metadata. Unlike AbbreviateSection, it substitutes the combined
        /// section name for null or whitespace instead of returning an empty string.
        /// </summary>
        private static string FormatSection(string section)
        {
            if (string.IsNullOrWhiteSpace(section))
                return "BOARDING & DAY";

            return section.Trim().ToUpperInvariant();
        }
    }
}
