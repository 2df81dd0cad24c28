/*
 * Builds PDF reports with QuestPDF. Export turns a DataGrid's visible columns and items into plain
 * string headers and rows and hands them to ExportRows, while ExportOptionalSubjects and
 * ExportFeesReport lay out fixed-column tables straight from their DTO lists. The three writers
 * share ComposeTitle for a title block printed on the first page only, ComposeFooter for page
 * numbering, and HeaderCell and BodyCell for cell styling in the shared colours. Each writer sets
 * the QuestPDF Community license before Document.Create and writes the file with GeneratePdf. Only
 * Export catches exceptions; the other writers let them reach their caller.
 */
using Microsoft.Win32;
using ObvoTix.DTOs.Assessment;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services.Finance.PdfReports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObvoTix.Helpers
{
    /// <summary>
    /// Writes grid-shaped PDF reports: the visible columns of a DataGrid, the optional-subjects
    /// list and the fee collection report.
    /// </summary>
    public static class PdfGridHelper
    {
        /// <summary>
        /// Colours used by every table: Primary for titles, header cells and the totals line,
        /// Border for cell borders, Stripe for odd-index rows and Text as the default font colour.
        /// </summary>
        private const string Primary = "#1D4ED8";
        private const string Border = "#CBD5E1";
        private const string Stripe = "#F8FBFF";
        private const string Text = "#0F172A";

        /// <summary>
        /// Asks for a file name, then writes the grid's visible columns (in display order) and all
        /// of its rows to a PDF. Errors are shown in a message box rather than thrown, because the
        /// caller does not catch them.
        /// </summary>
        public static void Export(DataGrid grid, string title)
        {
            // The try also covers the save dialog and the PDF write, so a failure while writing
            // the file, such as a locked target, ends in the error message box below.
            try
            {
                var columns = grid.Columns
                    .Where(c => c.Visibility == Visibility.Visible)
                    .OrderBy(c => c.DisplayIndex)
                    .ToList();

                // The new-item placeholder row is skipped; every other item is printed, not just
                // the rows scrolled into view.
                var items = grid.Items.Cast<object>()
                    .Where(i => i != CollectionView.NewItemPlaceholder)
                    .ToList();

                // This check runs before the save dialog, so an empty grid never prompts for a
                // file name. A grid whose columns are all hidden counts as empty too.
                if (columns.Count == 0 || items.Count == 0)
                {
                    MessageBox.Show("No data to export. Please load data first.", "Export PDF",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The suggested name is the title with its spaces removed, then a yyyyMMdd_HHmmss
                // stamp. For example, "Student List" becomes "StudentList_" followed by the stamp
                // and ".pdf".
                var dialog = new SaveFileDialog
                {
                    Filter = "PDF File (*.pdf)|*.pdf",
                    FileName = $"{title.Replace(" ", "")}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"
                };

                // ShowDialog returns a nullable bool. Cancel gives false and closing the dialog
                // can give null, and both leave without writing anything.
                if (dialog.ShowDialog() != true)
                    return;

                // A TextBlock header's ToString gives its type name, so its text is read instead.
                var headers = columns
                    .Select(c => c.Header is TextBlock tb ? tb.Text ?? "" : c.Header?.ToString() ?? "")
                    .ToList();

                // Each cell is read through the column's clipboard binding, which is the bound
                // value for the auto-generated and bound columns.
                var rows = items
                    .Select(item => columns
                        .Select(c => Convert.ToString(c.OnCopyingCellClipboardContent(item), CultureInfo.CurrentCulture) ?? "")
                        .ToList())
                    .ToList();

                // Every row was built from the same column list as the headers, so each row here
                // has exactly as many cells as there are headers.
                ExportRows(dialog.FileName, title, headers, rows);

                // This message appears only after GeneratePdf has returned, because any exception
                // skips it and goes to the catch.
                MessageBox.Show($"PDF exported successfully.\n{dialog.FileName}", "Export PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to PDF: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes a titled table of the given headers and rows. A row shorter than the headers gets
        /// empty cells. More than six columns turns the page to landscape.
        /// </summary>
        public static void ExportRows(string filePath, string title, List<string> headers, List<List<string>> rows)
        {
            // The license is set on every call, so no other code has to set it before these
            // writers run.
            QuestPDF.Settings.License = LicenseType.Community;

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    // Only the data headers are counted, not the "#" column. Six data columns stay
                    // on portrait A4, and seven turn the page to landscape.
                    page.Size(headers.Count > 6 ? PageSizes.A4.Landscape() : PageSizes.A4);
                    page.Margin(20);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(7).FontColor(Text));

                    // ShowOnce keeps the title block to the first page. The table header below
                    // repeats on each page. The record count is the number of rows passed in.
                    page.Header().ShowOnce().Element(c => ComposeTitle(c, title, null, rows.Count));

                    page.Content().PaddingTop(8).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            // The row-number column is a fixed 24 points wide, and each data
                            // column takes an equal share of the remaining width.
                            cols.ConstantColumn(24);
                            foreach (var _ in headers)
                                cols.RelativeColumn();
                        });

                        table.Header(header =>
                        {
                            HeaderCell(header, "#");
                            foreach (var h in headers)
                                HeaderCell(header, h);
                        });

                        // Rows alternate colours by index: index 0 is white, index 1 is Stripe,
                        // and so on. The printed number is i + 1, so numbering starts at 1.
                        for (int i = 0; i < rows.Count; i++)
                        {
                            var bg = i % 2 == 1 ? Stripe : Colors.White;
                            BodyCell(table, (i + 1).ToString(), bg, center: true);
                            // The loop runs over the header count, not the row length, so every
                            // row fills exactly headers + 1 cells and the table grid stays
                            // aligned. A row longer than the headers prints only its first
                            // headers.Count cells.
                            for (int c = 0; c < headers.Count; c++)
                                BodyCell(table, c < rows[i].Count ? rows[i][c] : "", bg);
                        }
                    });

                    page.Footer().Element(ComposeFooter);
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// Writes the optional-subjects list of one class: number, student number, name, the
        /// compulsory and chosen optional subjects and the optional count, in the list's order.
        /// </summary>
        public static void ExportOptionalSubjects(List<StudentEnrollmentDTO> students, string filePath, string year, string term, string className)
        {
            QuestPDF.Settings.License = LicenseType.Community;

            // A null list is treated as empty, which gives a report with just the header row and
            // "Records: 0".
            students ??= new List<StudentEnrollmentDTO>();

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(20);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(7).FontColor(Text));

                    page.Header().ShowOnce().Element(c =>
                        ComposeTitle(c, "OPTIONAL SUBJECTS REPORT", $"{year} {term} - {className}", students.Count));

                    page.Content().PaddingTop(8).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            cols.ConstantColumn(24);    // #
                            cols.ConstantColumn(70);    // Student No
                            cols.RelativeColumn(2);     // Student Name
                            cols.RelativeColumn(2);     // Compulsory
                            cols.RelativeColumn(2);     // Optional
                            cols.ConstantColumn(30);    // Count
                        });

                        table.Header(header =>
                        {
                            HeaderCell(header, "#");
                            HeaderCell(header, "Student No");
                            HeaderCell(header, "Student Name");
                            HeaderCell(header, "Compulsory Subjects");
                            HeaderCell(header, "Optional Subjects");
                            HeaderCell(header, "Cnt");
                        });

                        for (int i = 0; i < students.Count; i++)
                        {
                            var s = students[i];
                            var bg = i % 2 == 1 ? Stripe : Colors.White;
                            // An empty middle part leaves a double space, and that double space is
                            // collapsed once. For example, last "A", first empty and other "C"
                            // gives "A  C", which becomes "A C". If both first and other are
                            // empty, "A  " becomes "A " and then "A" after Trim.
                            var name = $"{s.LastName} {s.FirstName} {s.OtherName}".Replace("  ", " ").Trim();

                            // Unlike ExportRows, the number printed here is the DTO's RowNum, not
                            // the loop position, so the order and numbering come from the caller.
                            BodyCell(table, s.RowNum.ToString(), bg, center: true);
                            BodyCell(table, s.StudentNumber, bg);
                            BodyCell(table, name, bg);
                            // Both subject lists are joined with a comma and a space into one cell
                            // each. The Cnt column shows OptionalCount as given and does not count
                            // the joined list.
                            BodyCell(table, string.Join(", ", s.CompulsorySubjectsList), bg);
                            BodyCell(table, string.Join(", ", s.SelectedOptionalSubjectsList), bg);
                            BodyCell(table, s.OptionalCount.ToString(), bg, center: true);
                        }
                    });

                    page.Footer().Element(ComposeFooter);
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// Writes the fee collection report of one class: the four totals the page shows, then one
        /// line per student with the expected, paid and outstanding amounts and the status, and a
        /// closing line summing the three amount columns.
        /// </summary>
        public static void ExportFeesReport(List<StudentFeeLedgerDTO> students, string filePath, string year, string term, string className,
            decimal totalExpected, decimal totalCollected, decimal totalOutstanding, decimal totalOverdue)
        {
            QuestPDF.Settings.License = LicenseType.Community;

            // A null list is treated as empty. The totals line then sums to zero, while the
            // summary boxes still show the caller's figures.
            students ??= new List<StudentFeeLedgerDTO>();

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(20);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(7).FontColor(Text));

                    // The title and the four summary boxes sit in one header column, so together
                    // they print on the first page only.
                    page.Header().ShowOnce().Column(col =>
                    {
                        col.Item().Element(c => ComposeTitle(c, "FEE COLLECTION REPORT", $"Academic Year: {year} | Term: {term} | Class: {className}", students.Count));

                        col.Item().PaddingTop(6).Row(row =>
                        {
                            // The four boxes show the totals passed in by the caller. The TOTAL
                            // line at the foot of the table is summed here from the listed rows.
                            row.RelativeItem().Element(c => PaymentsLedgerPdfService.SummaryBox(c, "TOTAL EXPECTED", totalExpected, "#EFF6FF", "#1D4ED8"));
                            row.RelativeItem().PaddingLeft(6).Element(c => PaymentsLedgerPdfService.SummaryBox(c, "TOTAL COLLECTED", totalCollected, "#ECFDF5", "#047857"));
                            row.RelativeItem().PaddingLeft(6).Element(c => PaymentsLedgerPdfService.SummaryBox(c, "TOTAL OUTSTANDING", totalOutstanding, "#FFF7ED", "#C2410C"));
                            row.RelativeItem().PaddingLeft(6).Element(c => PaymentsLedgerPdfService.SummaryBox(c, "TOTAL OVERDUE", totalOverdue, "#FEF2F2", "#B91C1C"));
                        });
                    });

                    page.Content().PaddingTop(8).Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            cols.ConstantColumn(24);    // #
                            cols.ConstantColumn(62);    // Student Number
                            cols.RelativeColumn(2.4f);  // Student Name
                            cols.ConstantColumn(50);    // Class
                            cols.ConstantColumn(52);    // Payment Code
                            cols.ConstantColumn(58);    // Expected
                            cols.ConstantColumn(58);    // Paid
                            cols.ConstantColumn(58);    // Outstanding
                            cols.ConstantColumn(46);    // Status
                        });

                        table.Header(header =>
                        {
                            // These nine headers match the nine column definitions above, in the
                            // same order.
                            foreach (var h in new[] { "#", "Student Number", "Student Name", "Class", "Payment Code", "Expected Fee", "Paid Amount", "Outstanding", "Status" })
                                HeaderCell(header, h);
                        });

                        for (int i = 0; i < students.Count; i++)
                        {
                            var s = students[i];
                            var bg = i % 2 == 1 ? Stripe : Colors.White;

                            BodyCell(table, s.RowNum.ToString(), bg, center: true);
                            BodyCell(table, s.StudentNumber, bg);
                            BodyCell(table, s.StudentName, bg);
                            BodyCell(table, s.ClassName, bg);
                            BodyCell(table, s.PaymentCode, bg);
                            BodyCell(table, PaymentsLedgerPdfService.Money(s.TotalExpected), bg, right: true);
                            BodyCell(table, PaymentsLedgerPdfService.Money(s.TotalPaid), bg, right: true);
                            BodyCell(table, PaymentsLedgerPdfService.Money(s.OutstandingBalance), bg, right: true);
                            // The status is shown normalised: null becomes empty, and " paid "
                            // becomes "PAID".
                            BodyCell(table, (s.PaymentStatus ?? "").Trim().ToUpperInvariant(), bg, center: true);
                        }

                        // The label spans five columns: #, Student Number, Student Name, Class and
                        // Payment Code. This puts the three sums that follow under Expected Fee,
                        // Paid Amount and Outstanding.
                        table.Cell().ColumnSpan(5).Border(0.5f).BorderColor(Border).Background("#DBEAFE")
                            .PaddingVertical(4).PaddingHorizontal(3).AlignRight()
                            .Text("TOTAL").Bold().FontColor(Primary);
                        foreach (var amount in new[] { students.Sum(s => s.TotalExpected), students.Sum(s => s.TotalPaid), students.Sum(s => s.OutstandingBalance) })
                        {
                            table.Cell().Border(0.5f).BorderColor(Border).Background("#DBEAFE")
                                .PaddingVertical(4).PaddingHorizontal(3).AlignRight()
                                .Text(PaymentsLedgerPdfService.Money(amount)).Bold().FontColor(Primary);
                        }
                        // This empty cell fills the Status column, so the totals line has the
                        // table's full nine cells.
                        table.Cell().Border(0.5f).BorderColor(Border).Background("#DBEAFE");
                    });

                    page.Footer().Element(ComposeFooter);
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// The title is upper-cased and the subtitle line is left out when it is blank. The record
        /// count uses N0 in the current culture, so 1234 prints as "1,234" under an English
        /// culture. The timestamp is the local time at generation.
        /// </summary>
        private static void ComposeTitle(IContainer container, string title, string? subtitle, int recordCount)
        {
            container.Column(col =>
            {
                col.Item().Text(title.ToUpper()).FontSize(14).Bold().FontColor(Primary);

                if (!string.IsNullOrWhiteSpace(subtitle))
                    col.Item().Text(subtitle).FontSize(9).SemiBold();

                col.Item().Row(row =>
                {
                    row.RelativeItem().Text($"Records: {recordCount:N0}").FontSize(7);
                    row.RelativeItem().AlignRight().Text($"Generated: {DateTime.Now:dd MMM yyyy HH:mm}").FontSize(7).FontColor("#64748B");
                });

                col.Item().PaddingTop(4).LineHorizontal(1).LineColor(Primary);
            });
        }

        /// <summary>
        /// CurrentPageNumber and TotalPages are placeholders that QuestPDF fills in when it
        /// renders, giving a footer such as "Page 2 of 5".
        /// </summary>
        private static void ComposeFooter(IContainer container)
        {
            container.PaddingTop(6).AlignCenter().Text(t =>
            {
                t.Span("Page ").FontSize(7);
                t.CurrentPageNumber().FontSize(7);
                t.Span(" of ").FontSize(7);
                t.TotalPages().FontSize(7);
            });
        }

        /// <summary>
        /// Header cells use white bold text on the Primary background, with the same border and
        /// 7-point size as body cells.
        /// </summary>
        private static void HeaderCell(TableCellDescriptor header, string text)
        {
            header.Cell().Border(0.5f).BorderColor(Border).Background(Primary)
                .PaddingVertical(4).PaddingHorizontal(3).AlignMiddle()
                .Text(text).Bold().FontColor(Colors.White).FontSize(7);
        }

        /// <summary>
        /// If both right and center are true, right alignment wins. A null text is drawn as an
        /// empty cell, so the table keeps its cell count.
        /// </summary>
        private static void BodyCell(TableDescriptor table, string? text, string bg, bool center = false, bool right = false)
        {
            var cell = table.Cell().Border(0.5f).BorderColor(Border).Background(bg)
                .PaddingVertical(3).PaddingHorizontal(3).AlignMiddle();

            if (right)
                cell.AlignRight().Text(text ?? "").FontSize(7);
            else if (center)
                cell.AlignCenter().Text(text ?? "").FontSize(7);
            else
                cell.Text(text ?? "").FontSize(7);
        }
    }
}
