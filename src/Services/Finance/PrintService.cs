/*
 * Builds WPF FlowDocuments for a payment receipt and for a fee-collection table, then sends them
 * to a printer chosen in the system print dialog. Each print method shows the dialog first and
 * builds the document only after the user confirms, then prints through the document's paginator
 * under a job name made from its inputs. A cancelled dialog and any exception both give false.
 * Shared static helpers build the label/value rows and the bordered cells used by both layouts.
 * The methods contain no await, so they run wholly on the calling thread, which must be the WPF UI
 * thread for the dialog to open.
 */
using ObvoTix.DTOs.Finance;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObvoTix.Services.Finance
{
    public class PrintService : IPrintService
    {
        /// <summary>
        /// True means only that the job was handed to the print system after the user confirmed,
        /// not that paper came out.
        /// </summary>
        public async Task<bool> PrintReceiptAsync(ReceiptDTO receipt)
        {
            try
            {
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    var document = CreateReceiptDocument(receipt);
                    // FlowDocument implements IDocumentPaginatorSource, and this cast exposes the
                    // paginator that PrintDocument needs to split the flowing content into pages.
                    var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                    // The job name shown in the print queue follows the receipt number, e.g. "R1"
                    // gives "Receipt_R1".
                    printDialog.PrintDocument(paginator, $"Receipt_{receipt.ReceiptNumber}");
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Every exception from the dialog, the document build or printing ends here, so
                // callers see the same false as for a cancelled dialog.
                return false;
            }
        }

        public async Task<bool> PrintFeeReportAsync(List<StudentFeeLedgerDTO> students, string year, string term, string className)
        {
            try
            {
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    var document = CreateFeeReportDocument(students, year, term, className);
                    var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                    // With year Y, term T and class C, the job is named "FeeReport_Y_T_C".
                    printDialog.PrintDocument(paginator, $"FeeReport_{year}_{term}_{className}");
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> ExportToPdfAsync(List<StudentFeeLedgerDTO> students, string filePath)
        {
            try
            {
                return await Task.FromResult(true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lays out a 40-unit padded page with a centred bold title, a two-column table of 13
        /// label/value rows and an italic thank-you line.
        /// </summary>
        private FlowDocument CreateReceiptDocument(ReceiptDTO receipt)
        {
            var document = new FlowDocument
            {
                PagePadding = new Thickness(40),
                FontFamily = new System.Windows.Media.FontFamily("Arial")
            };

            // Header
            var header = new Paragraph(new Run("PAYMENT RECEIPT"))
            {
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center
            };
            document.Blocks.Add(header);

            // Table
            var table = new Table();
            // The label column is 120 units wide and the value column 300.
            table.Columns.Add(new TableColumn { Width = new GridLength(120) });
            table.Columns.Add(new TableColumn { Width = new GridLength(300) });

            var rowGroup = new TableRowGroup();
            AddReceiptRow(rowGroup, "Receipt Number:", receipt.ReceiptNumber);
            // In a custom format, "/" and ":" are replaced by the current culture's date and time
            // separators; the day comes first and the hour uses the 24-hour clock.
            AddReceiptRow(rowGroup, "Date:", receipt.IssueDate.ToString("dd/MM/yyyy HH:mm"));
            AddReceiptRow(rowGroup, "Received From:", receipt.StudentFullName);
            AddReceiptRow(rowGroup, "Student Number:", receipt.StudentNumber);
            AddReceiptRow(rowGroup, "Class:", receipt.ClassName);
            AddReceiptRow(rowGroup, "Stream:", receipt.Stream);
            AddReceiptRow(rowGroup, "Payment Code:", receipt.PaymentCode);
            AddReceiptRow(rowGroup, "Payment Method:", receipt.PaymentMethod);
            AddReceiptRow(rowGroup, "Reference:", receipt.ReferenceNumber);
            // "N2" adds group separators and exactly two decimals in the current culture, e.g.
            // 1234.5 prints as "1,234.50" under en-US.
            AddReceiptRow(rowGroup, "Amount Paid:", receipt.AmountPaid.ToString("N2"));
            AddReceiptRow(rowGroup, "Previous Balance:", receipt.PreviousBalance.ToString("N2"));
            AddReceiptRow(rowGroup, "New Balance:", receipt.NewBalance.ToString("N2"));
            AddReceiptRow(rowGroup, "Received By:", receipt.ReceivedBy);

            table.RowGroups.Add(rowGroup);
            document.Blocks.Add(table);

            // Footer
            var footer = new Paragraph(new Run("Thank you for your payment!"))
            {
                FontSize = 12,
                FontStyle = FontStyles.Italic,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            document.Blocks.Add(footer);

            return document;
        }

        /// <summary>
        /// Builds a titled report whose eight-column table holds a grey header row followed by one
        /// row per student, in list order.
        /// </summary>
        private FlowDocument CreateFeeReportDocument(List<StudentFeeLedgerDTO> students, string year, string term, string className)
        {
            var document = new FlowDocument
            {
                PagePadding = new Thickness(30),
                FontFamily = new System.Windows.Media.FontFamily("Arial")
            };

            // Header
            var header = new Paragraph(new Run("FEE COLLECTION REPORT"))
            {
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center
            };
            document.Blocks.Add(header);

            // The generated date is the local time at printing, not a value taken from the student
            // data.
            var subHeader = new Paragraph(new Run($"{year} - {term} | Class: {className} | Generated: {DateTime.Now:dd/MM/yyyy}"))
            {
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };
            document.Blocks.Add(subHeader);

            // Table
            var table = new Table();
            // Widths follow the header cells in order: 40 for "#", 100 and 120 for number and
            // name, 120 for class, then 80 each for the three amounts and the status, 700 units in
            // total.
            table.Columns.Add(new TableColumn { Width = new GridLength(40) });
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            table.Columns.Add(new TableColumn { Width = new GridLength(120) });
            table.Columns.Add(new TableColumn { Width = new GridLength(120) });
            table.Columns.Add(new TableColumn { Width = new GridLength(80) });
            table.Columns.Add(new TableColumn { Width = new GridLength(80) });
            table.Columns.Add(new TableColumn { Width = new GridLength(80) });
            table.Columns.Add(new TableColumn { Width = new GridLength(80) });

            var headerRow = new TableRow
            {
                Background = System.Windows.Media.Brushes.LightGray
            };
            headerRow.Cells.Add(CreateHeaderCell("#"));
            headerRow.Cells.Add(CreateHeaderCell("Student No."));
            headerRow.Cells.Add(CreateHeaderCell("Student Name"));
            headerRow.Cells.Add(CreateHeaderCell("Class"));
            headerRow.Cells.Add(CreateHeaderCell("Expected"));
            headerRow.Cells.Add(CreateHeaderCell("Paid"));
            headerRow.Cells.Add(CreateHeaderCell("Outstanding"));
            headerRow.Cells.Add(CreateHeaderCell("Status"));

            var rowGroup = new TableRowGroup();
            // The header is only the first row of the same row group as the data rows, not a
            // separate header group.
            rowGroup.Rows.Add(headerRow);

            // RowNum is printed exactly as supplied, so numbering follows whatever order and
            // values the caller set.
            foreach (var student in students)
            {
                var row = new TableRow();

                // Color code by status
                if (student.PaymentStatus == "Overdue")
                    row.Background = System.Windows.Media.Brushes.LightPink;
                else if (student.PaymentStatus == "Partial")
                    row.Background = System.Windows.Media.Brushes.LightYellow;

                row.Cells.Add(CreateCell(student.RowNum.ToString()));
                row.Cells.Add(CreateCell(student.StudentNumber));
                row.Cells.Add(CreateCell(student.StudentName));
                row.Cells.Add(CreateCell(student.ClassName));
                // Amounts are right-aligned so their decimal places line up down the column.
                row.Cells.Add(CreateCell(student.ExpectedFee.ToString("N2"), TextAlignment.Right));
                row.Cells.Add(CreateCell(student.PaidAmount.ToString("N2"), TextAlignment.Right));
                row.Cells.Add(CreateCell(student.OutstandingBalance.ToString("N2"), TextAlignment.Right));
                // The status text is centred, matching the centred header above it.
                row.Cells.Add(CreateCell(student.PaymentStatus, TextAlignment.Center));

                rowGroup.Rows.Add(row);
            }

            table.RowGroups.Add(rowGroup);
            document.Blocks.Add(table);

            return document;
        }

        /// <summary>
        /// Appends one receipt line with the label in bold in the first cell and the value as plain
        /// text in the second.
        /// </summary>
        private static void AddReceiptRow(TableRowGroup group, string label, string value)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(new Paragraph(new Run(label))) { FontWeight = FontWeights.Bold });
            row.Cells.Add(new TableCell(new Paragraph(new Run(value))));
            group.Rows.Add(row);
        }

        /// <summary>
        /// A null text becomes an empty cell. Only Right and Center change the paragraph, so Left,
        /// Justify or any other value leaves the paragraph's default alignment.
        /// </summary>
        private static TableCell CreateCell(string text, TextAlignment alignment = TextAlignment.Left)
        {
            var paragraph = new Paragraph(new Run(text ?? ""));
            if (alignment == TextAlignment.Right)
                paragraph.TextAlignment = TextAlignment.Right;
            else if (alignment == TextAlignment.Center)
                paragraph.TextAlignment = TextAlignment.Center;

            return new TableCell(paragraph)
            {
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(5, 3, 5, 3)
            };
        }

        /// <summary>
        /// Header cells are bold and centred, with a Gray border instead of the LightGray used on
        /// data cells.
        /// </summary>
        private static TableCell CreateHeaderCell(string text)
        {
            var paragraph = new Paragraph(new Run(text))
            {
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center
            };

            return new TableCell(paragraph)
            {
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(5, 3, 5, 3)
            };
        }
    }
}
