/*
 * Drives a fee ledger window. A view model created in the constructor holds the selected year,
 * term and class, the loaded student rows and the fee totals, and every handler here reads from or
 * calls into that one instance. Row buttons pass their ledger row through the button's Tag, and
 * that row is mapped to the record type the payment and receipt dialogs take. After a payment, a
 * discount change or a carried-down balance, the view model records or reloads data. The export,
 * print and import handlers write the loaded rows to an Excel sheet, a PDF or a printed flow
 * document, or read such a sheet back as payments, relying on a shared sheet name, header row 13,
 * and columns 2 and 7.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using Microsoft.Win32;
using ObvoTix.DTOs.Finance;
using ObvoTix.Helpers;
using ObvoTix.ViewModels.Finance;

namespace ObvoTix.Pages.Finance;

public partial class FeesManagementPage : Window
{
    /// <summary>
    /// Created once per window and set as DataContext, so the XAML bindings and the handlers below
    /// act on the same state.
    /// </summary>
    private readonly FeesManagementViewModel _viewModel;

    public FeesManagementPage()
    {
        InitializeComponent();
        _viewModel = new FeesManagementViewModel();
        // DataContext is assigned before Loaded can fire, so the status message written in the
        // Loaded handler reaches the bound view.
        DataContext = _viewModel;

        Loaded += FeesManagementPage_Loaded;
    }

    private void FeesManagementPage_Loaded(object sender, RoutedEventArgs e)
    {
        // The window opens with a prompt and does not load any students itself.
        _viewModel.StatusMessage = "Ready. Select Year, Term and Class, then click Load.";
    }

    private void ScrollLeft_Click(object sender, RoutedEventArgs e)
    {
        // Steps the filter strip 100 units to the left. The null check covers a click that arrives
        // before the named element is assigned.
        if (FilterScrollViewer != null) FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset - 100);
    }

    private void ScrollRight_Click(object sender, RoutedEventArgs e)
    {
        if (FilterScrollViewer != null) FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset + 100);
    }

    private void FilterScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // ScrollChanged can fire while the XAML is still being built, before every named element
        // is assigned, which is why all three are checked.
        if (LeftScrollButton != null && RightScrollButton != null && FilterScrollViewer != null)
        {
            // The left arrow shows only when scrolled away from the start, and the right arrow
            // only while more content lies to the right. When everything fits, ScrollableWidth and
            // the offset are both 0, so both arrows collapse.
            LeftScrollButton.Visibility = FilterScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            RightScrollButton.Visibility = FilterScrollViewer.HorizontalOffset < FilterScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void SchoolScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Applies the same visibility rule as the filter strip to the school strip and its own
        // pair of buttons.
        if (LeftScrollButtonSchool != null && RightScrollButtonSchool != null && SchoolScrollViewer != null)
        {
            LeftScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            RightScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset < SchoolScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void SchoolScrollLeft_Click(object sender, RoutedEventArgs e)
    {
        // The school strip moves in steps of 50 units, half the filter strip's step.
        if (SchoolScrollViewer != null) SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset - 50);
    }

    private void SchoolScrollRight_Click(object sender, RoutedEventArgs e)
    {
        if (SchoolScrollViewer != null) SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset + 50);
    }

    /// <summary>
    /// Copies a ledger row into the record the payment and receipt dialogs take. TotalExpected
    /// becomes ExpectedFee and TotalPaid becomes PaidAmount, and a null OtherName or PaymentCode
    /// becomes an empty string. All other fields are copied as they are.
    /// </summary>
    private StudentFeeDTO MapLedgerToStudentFee(StudentFeeLedgerDTO student)
    {
        return new StudentFeeDTO
        {
            StudentTermId = student.StudentTermId,
            StudentNumber = student.StudentNumber,
            FirstName = student.FirstName,
            LastName = student.LastName,
            OtherName = student.OtherName ?? "",
            ClassName = student.ClassName,
            Section = student.Section,
            PaymentCode = student.PaymentCode ?? "",
            ExpectedFee = student.TotalExpected,
            PaidAmount = student.TotalPaid,
            OutstandingBalance = student.OutstandingBalance,
            PaymentStatus = student.PaymentStatus
        };
    }

    private async void MakePayment_Click(object sender, RoutedEventArgs e)
    {
        // Each row's button carries its ledger row in Tag. A sender that is not a Button, or a Tag
        // of another type, yields null and ends at the warning.
        var btn = sender as Button;
        var student = btn?.Tag as StudentFeeLedgerDTO;

        if (student == null)
        {
            MessageBox.Show("No student selected.", "Payment", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var studentFee = MapLedgerToStudentFee(student);
        // Owner keeps the modal dialog with this window, and ShowDialog blocks until it closes.
        var dialog = new PaymentDialog(studentFee) { Owner = this };
        // Only a true result, meaning the dialog was accepted, leads on to recording. False or
        // null records nothing.
        bool? result = dialog.ShowDialog();

        // The dialog only collects the payment. The view model records it, as it does for
        // CollectFeeCommand, and then reloads and re-selects this student.
        if (result == true)
        {
            await _viewModel.RecordPaymentAsync(dialog.PaymentData);
        }
    }

    private void ViewReceipt_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        // Uses the same Tag lookup as the payment button. The receipt dialog's result is ignored
        // and no reload follows.
        var student = btn?.Tag as StudentFeeLedgerDTO;

        if (student == null)
        {
            MessageBox.Show("No student selected.", "Receipt", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var studentFee = MapLedgerToStudentFee(student);
        var dialog = new ReceiptViewerDialog(studentFee) { Owner = this };
        dialog.ShowDialog();
    }

    private async void OpenStudentDiscounts_Click(object sender, RoutedEventArgs e)
    {
        // The discount page is modal. The refresh runs however the page closes, since its result
        // is not checked.
        var dialog = new StudentDiscountPage() { Owner = this };
        dialog.ShowDialog();
        await _viewModel.RefreshDataAsync();
    }

    private async void BalanceCarriedDown_Click(object sender, RoutedEventArgs e)
    {
        // As with discounts, data is reloaded after the carried-down balance page closes, whatever
        // its outcome.
        var dialog = new PreviousTermBalanceActionPage() { Owner = this };
        dialog.ShowDialog();
        await _viewModel.RefreshDataAsync();
    }

    #region Export/Import/Print

    private void ExportToExcel_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Nothing is exported without loaded rows, so the sheet always has at least one data
            // row below its header.
            if (_viewModel.Students == null || _viewModel.Students.Count == 0)
            {
                MessageBox.Show("No data to export. Please load data first.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The suggested file name is stamped with the current date and time down to the
            // second, so exports made in different seconds get different default names.
            var saveDialog = new SaveFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = $"FeesReport_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx"
            };

            if (saveDialog.ShowDialog() == true)
            {
                using (var wb = new XLWorkbook())
                {
                    // ImportFromExcel_Click looks up this exact sheet name, so renaming it here
                    // stops exported files from being imported.
                    var ws = wb.Worksheets.Add("Fee Collection Report");

                    ws.Cell(1, 1).Value = "FEE COLLECTION REPORT";
                    ws.Cell(1, 1).Style.Font.Bold = true;
                    ws.Cell(1, 1).Style.Font.FontSize = 16;
                    ws.Cell(1, 1).Style.Font.FontColor = XLColor.FromHtml("#1E88E5");
                    // The title is merged across columns 1 to 9, the width of the nine-column
                    // table written further down.
                    ws.Range(1, 1, 1, 9).Merge();

                    ws.Cell(2, 1).Value = $"Academic Year: {_viewModel.SelectedYear}";
                    ws.Cell(3, 1).Value = $"Term: {_viewModel.SelectedTerm}";
                    ws.Cell(4, 1).Value = $"Class: {_viewModel.SelectedClass}";
                    ws.Cell(5, 1).Value = $"Generated: {DateTime.Now:dd/MM/yyyy HH:mm:ss}";
                    // Rows 2 to 5 hold the filter context. Row 6 stays blank and rows 7 to 11 hold
                    // the summary.
                    ws.Range(2, 1, 5, 2).Style.Font.FontSize = 11;

                    ws.Cell(7, 1).Value = "SUMMARY";
                    ws.Cell(7, 1).Style.Font.Bold = true;
                    ws.Cell(8, 1).Value = "Total Expected Fees:";
                    ws.Cell(8, 2).Value = _viewModel.TotalExpectedFees;
                    // The format #,##0.00 shows thousands separators and two decimals, so 1234.5
                    // appears as 1,234.50.
                    ws.Cell(8, 2).Style.NumberFormat.Format = "#,##0.00";
                    ws.Cell(9, 1).Value = "Total Collected:";
                    ws.Cell(9, 2).Value = _viewModel.TotalCollectedFees;
                    ws.Cell(9, 2).Style.NumberFormat.Format = "#,##0.00";
                    ws.Cell(10, 1).Value = "Total Outstanding:";
                    ws.Cell(10, 2).Value = _viewModel.TotalOutstandingFees;
                    ws.Cell(10, 2).Style.NumberFormat.Format = "#,##0.00";
                    ws.Cell(11, 1).Value = "Total Overdue:";
                    ws.Cell(11, 2).Value = _viewModel.TotalOverdueFees;
                    ws.Cell(11, 2).Style.NumberFormat.Format = "#,##0.00";

                    // Row 13 is fixed: the import treats only rows above 13 as data, and the
                    // freeze pane below keeps rows 1 to 13 in view. Moving the header means
                    // changing both.
                    int headerRow = 13;
                    var headers = new[] { "#", "Student Number", "Student Name", "Class", "Payment Code", "Expected Fee", "Paid Amount", "Outstanding", "Status" };
                    for (int i = 0; i < headers.Length; i++)
                    {
                        ws.Cell(headerRow, i + 1).Value = headers[i];
                    }

                    int row = headerRow + 1;
                    // Data starts at row 14, one row per student in the view model's order. After
                    // the loop, row is one past the last row written: three students fill rows 14
                    // to 16 and leave row at 17.
                    foreach (var s in _viewModel.Students)
                    {
                        ws.Cell(row, 1).Value = s.RowNum;
                        ws.Cell(row, 2).Value = s.StudentNumber;
                        ws.Cell(row, 3).Value = s.StudentName;
                        ws.Cell(row, 4).Value = s.ClassName;
                        ws.Cell(row, 5).Value = s.PaymentCode ?? "";
                        ws.Cell(row, 6).Value = s.TotalExpected;
                        // Column 7 (paid) and column 2 (student number) are the cells the import
                        // reads back.
                        ws.Cell(row, 7).Value = s.TotalPaid;
                        ws.Cell(row, 8).Value = s.OutstandingBalance;
                        ws.Cell(row, 9).Value = s.PaymentStatus;

                        ws.Cell(row, 6).Style.NumberFormat.Format = "#,##0.00";
                        ws.Cell(row, 7).Style.NumberFormat.Format = "#,##0.00";
                        ws.Cell(row, 8).Style.NumberFormat.Format = "#,##0.00";

                        row++;
                    }

                    if (ws.RangeUsed() != null)
                    {
                        // Fill alternates by sheet row number, white on even rows and grey on odd
                        // ones, so row 14 is white, 15 grey and 16 white again.
                        for (int r = headerRow + 1; r < row; r++)
                        {
                            var bgColor = r % 2 == 0 ? XLColor.FromHtml("#FFFFFF") : XLColor.FromHtml("#F0F0F0");
                            ws.Range(r, 1, r, headers.Length).Style.Fill.BackgroundColor = bgColor;
                        }

                        // Borders and font cover the header and every data row, for example rows
                        // 13 to 16 for three students.
                        var dataRange = ws.Range(headerRow, 1, row - 1, headers.Length);
                        dataRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        dataRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                        dataRange.Style.Font.FontName = "Calibri";
                        dataRange.Style.Font.FontSize = 11;

                        // The header gets its own black fill and white bold text, set after the
                        // shared border settings so its bottom border ends up medium rather than
                        // thin.
                        var headerRange = ws.Range(headerRow, 1, headerRow, headers.Length);
                        headerRange.Style.Font.Bold = true;
                        headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        headerRange.Style.Fill.BackgroundColor = XLColor.Black;
                        headerRange.Style.Font.FontColor = XLColor.White;
                        headerRange.Style.Border.BottomBorder = XLBorderStyleValues.Medium;

                        // Status text is read back from column 9 and matched ignoring case.
                        // Overdue and Unpaid share red, and any other status keeps the default
                        // font colour.
                        var statusCells = ws.Range(headerRow + 1, 9, row - 1, 9).Cells();
                        foreach (var cell in statusCells)
                        {
                            var statusText = cell.GetString();
                            if (statusText.Equals("Paid", StringComparison.OrdinalIgnoreCase))
                                cell.Style.Font.FontColor = XLColor.FromHtml("#22C55E");
                            else if (statusText.Equals("Partial", StringComparison.OrdinalIgnoreCase))
                                cell.Style.Font.FontColor = XLColor.FromHtml("#F97316");
                            else if (statusText.Equals("Overdue", StringComparison.OrdinalIgnoreCase) || statusText.Equals("Unpaid", StringComparison.OrdinalIgnoreCase))
                                cell.Style.Font.FontColor = XLColor.FromHtml("#DC2626");
                        }

                        // Fixed widths in character units for the nine columns, in header order.
                        ws.Column(1).Width = 6;
                        ws.Column(2).Width = 18;
                        ws.Column(3).Width = 28;
                        ws.Column(4).Width = 15;
                        ws.Column(5).Width = 16;
                        ws.Column(6).Width = 16;
                        ws.Column(7).Width = 16;
                        ws.Column(8).Width = 16;
                        ws.Column(9).Width = 14;

                        // Freezing 13 rows keeps the title, filters, summary and header in place
                        // while the data scrolls.
                        ws.SheetView.FreezeRows(headerRow);
                    }

                    // The save and the success message happen inside the using block, before the
                    // workbook is disposed. Any failure while building or saving the sheet goes to
                    // the catch below.
                    wb.SaveAs(saveDialog.FileName);
                    MessageBox.Show($"Fee report exported successfully.\n{saveDialog.FileName}", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure ends in this one message box and nothing is rethrown.
            MessageBox.Show($"Error exporting to Excel: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void ImportFromExcel_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only .xlsx files are offered, the format the export writes.
            var openDialog = new OpenFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                Title = "Select Excel file with payment data to import"
            };

            if (openDialog.ShowDialog() == true)
            {
                using (var wb = new XLWorkbook(openDialog.FileName))
                {
                    // The sheet must carry the exact name the export uses. A workbook without it
                    // raises an exception that ends in the catch below.
                    var ws = wb.Worksheet("Fee Collection Report");
                    var range = ws.RangeUsed();
                    // RangeUsed is null for an empty sheet, which ends the import with a warning.
                    if (range == null)
                    {
                        MessageBox.Show("No data found in Excel file.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var importedPayments = new List<PaymentImportDTO>();

                    // Skip header rows (rows with labels)
                    var dataRows = range.RowsUsed().Where(r => r.RowNumber() > 13);
                    // Rows numbered above 13 are taken as data, matching the export's header at
                    // row 13. RowsUsed leaves out empty rows, and ToList fixes the set before the
                    // loop runs.
                    foreach (var row in dataRows.ToList())
                    {
                        // The student number is read from column 2 as text and the amount from
                        // column 7. A column 7 value that cannot be read as a decimal raises an
                        // exception, and because payments are only sent after this loop, nothing
                        // is recorded in that case.
                        var studentNumber = row.Cell(2).GetString();
                        var paidAmount = row.Cell(7).GetValue<decimal>();

                        // Rows with a zero or negative amount are dropped, so unpaid students in
                        // an exported sheet produce no records. Each record is dated now, marked
                        // as Cash and given a reference stamped to the second.
                        if (paidAmount > 0)
                        {
                            importedPayments.Add(new PaymentImportDTO
                            {
                                StudentNumber = studentNumber,
                                Amount = paidAmount,
                                PaymentDate = DateTime.Now,
                                PaymentMethod = "Cash",
                                Reference = $"IMPORT_{DateTime.Now:yyyyMMddHHmmss}"
                            });
                        }
                    }

                    // An empty list ends here, before any confirmation or call to the view model.
                    if (importedPayments.Count == 0)
                    {
                        MessageBox.Show("No payment data found to import.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var result = MessageBox.Show($"Found {importedPayments.Count} payment records to import.\n\nDo you want to proceed with import?",
                        "Confirm Import", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Payments are processed in sheet order, one after the other, and the view
                        // model is refreshed once after all of them rather than after each one.
                        int imported = 0;
                        foreach (var payment in importedPayments)
                        {
                            // Each true result from ProcessPayment counts as one import, so the
                            // final message reports successes out of the records found, for
                            // example 8 of 10 when two fail.
                            if (await _viewModel.ProcessPayment(payment)) imported++;
                        }

                        await _viewModel.RefreshDataAsync();
                        MessageBox.Show($"Successfully imported {imported} of {importedPayments.Count} payment records.",
                            "Import Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error importing from Excel: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExportPdf_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Uses the same guard as the Excel export. PdfGridHelper builds the PDF layout from
            // the values passed here.
            if (_viewModel.Students == null || _viewModel.Students.Count == 0)
            {
                MessageBox.Show("No data to export. Please load data first.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var saveDialog = new SaveFileDialog
            {
                Filter = "PDF File (*.pdf)|*.pdf",
                FileName = $"FeesReport_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"
            };

            if (saveDialog.ShowDialog() == true)
            {
                // ToList hands the helper a separate list of the current rows, so later changes to
                // the view model's collection do not change which rows are written.
                PdfGridHelper.ExportFeesReport(
                    _viewModel.Students.ToList(),
                    saveDialog.FileName,
                    _viewModel.SelectedYear,
                    _viewModel.SelectedTerm,
                    _viewModel.SelectedClass,
                    _viewModel.TotalExpectedFees,
                    _viewModel.TotalCollectedFees,
                    _viewModel.TotalOutstandingFees,
                    _viewModel.TotalOverdueFees
                );

                MessageBox.Show($"PDF report exported successfully.\n{saveDialog.FileName}", "Export PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error exporting to PDF: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void PrintPreview_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Printing needs loaded rows. The rows and totals are copied into a helper that builds
            // and prints its own document.
            if (_viewModel.Students == null || _viewModel.Students.Count == 0)
            {
                MessageBox.Show("No data to print. Please load data first.", "Print", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var printDialog = new System.Windows.Controls.PrintDialog();
            // Only a confirmed print dialog leads to printing. The printer and settings chosen
            // there travel with the dialog passed to Print.
            if (printDialog.ShowDialog() == true)
            {
                var printHelper = new FeeReportPrintHelper
                {
                    Students = _viewModel.Students.ToList(),
                    Year = _viewModel.SelectedYear,
                    Term = _viewModel.SelectedTerm,
                    ClassName = _viewModel.SelectedClass,
                    TotalExpected = _viewModel.TotalExpectedFees,
                    TotalCollected = _viewModel.TotalCollectedFees,
                    TotalOutstanding = _viewModel.TotalOutstandingFees,
                    TotalOverdue = _viewModel.TotalOverdueFees
                };
                printHelper.Print(printDialog);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error printing: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Holds a copy of the report data, set through property initializers, and turns it into a
    /// FlowDocument when Print is called. The empty list and empty strings used as defaults mean an
    /// unset property still gives Print rows and text to work with.
    /// </summary>
    private class FeeReportPrintHelper
    {
        public List<StudentFeeLedgerDTO> Students { get; set; } = new();
        public string Year { get; set; } = "";
        public string Term { get; set; } = "";
        public string ClassName { get; set; } = "";
        public decimal TotalExpected { get; set; }
        public decimal TotalCollected { get; set; }
        public decimal TotalOutstanding { get; set; }
        public decimal TotalOverdue { get; set; }

        /// <summary>
        /// Builds a title, a filter line, a four-row summary table, a spacer and an eight-column
        /// data table, then prints through the dialog's printer. Unlike the Excel sheet, the
        /// printed table has no Payment Code column.
        /// </summary>
        public void Print(System.Windows.Controls.PrintDialog dialog)
        {
            // A wide ColumnWidth keeps the flow in one column across the page, rather than letting
            // FlowDocument split it into several narrower ones.
            var document = new System.Windows.Documents.FlowDocument
            {
                PagePadding = new Thickness(30),
                FontFamily = new System.Windows.Media.FontFamily("Calibri"),
                ColumnWidth = 900
            };

            // Title
            var title = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("FEE COLLECTION REPORT"));
            title.FontSize = 18;
            title.FontWeight = FontWeights.Bold;
            title.TextAlignment = TextAlignment.Center;
            document.Blocks.Add(title);

            // Header info
            var header = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run($"{Year} - {Term} | Class: {ClassName}"));
            // The filter line reads as Year - Term | Class: ClassName, with a 10-unit gap below it
            // before the summary.
            header.FontSize = 12;
            header.TextAlignment = TextAlignment.Center;
            header.Margin = new Thickness(0, 0, 0, 10);
            document.Blocks.Add(header);

            // Summary table
            var summaryTable = new System.Windows.Documents.Table();
            // The summary uses two fixed columns: 140 units for the bold label and 120 for the
            // amount.
            summaryTable.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(140) });
            summaryTable.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(120) });

            var summaryGroup = new System.Windows.Documents.TableRowGroup();
            // N2 formats with the current culture's grouping and two decimals, so 1234.5 prints as
            // 1,234.50 under an English culture.
            AddSummaryRow(summaryGroup, "Total Expected:", TotalExpected.ToString("N2"));
            AddSummaryRow(summaryGroup, "Total Collected:", TotalCollected.ToString("N2"));
            AddSummaryRow(summaryGroup, "Total Outstanding:", TotalOutstanding.ToString("N2"));
            AddSummaryRow(summaryGroup, "Total Overdue:", TotalOverdue.ToString("N2"));

            summaryTable.RowGroups.Add(summaryGroup);
            document.Blocks.Add(summaryTable);

            // A paragraph holding a single line break separates the summary from the data table.
            var spacer = new System.Windows.Documents.Paragraph(new System.Windows.Documents.LineBreak());
            document.Blocks.Add(spacer);

            // Data table
            var table = new System.Windows.Documents.Table();

            // Eight fixed widths summing to 800 units, in the same order as the header and data
            // cells added below.
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(40) });   // #
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(100) });  // Student No
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(180) });  // Name
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(90) });   // Class
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(100) });  // Expected
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(100) });  // Paid
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(100) });  // Outstanding
            table.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(90) });   // Status

            var group = new System.Windows.Documents.TableRowGroup();

            // Header row
            var headerRow = new System.Windows.Documents.TableRow
            {
                Background = System.Windows.Media.Brushes.LightGray
            };
            // The header is an ordinary row in the same row group as the data, added first so it
            // sits above every student row.
            headerRow.Cells.Add(CreateHeaderCell("#"));
            headerRow.Cells.Add(CreateHeaderCell("Student No."));
            headerRow.Cells.Add(CreateHeaderCell("Student Name"));
            headerRow.Cells.Add(CreateHeaderCell("Class"));
            headerRow.Cells.Add(CreateHeaderCell("Expected"));
            headerRow.Cells.Add(CreateHeaderCell("Paid"));
            headerRow.Cells.Add(CreateHeaderCell("Outstanding"));
            headerRow.Cells.Add(CreateHeaderCell("Status"));

            group.Rows.Add(headerRow);

            foreach (var s in Students)
            {
                var tr = new System.Windows.Documents.TableRow();
                // Overdue rows print pink and Partial rows yellow, matched ignoring case. Every
                // other status keeps the default background.
                if (s.PaymentStatus.Equals("Overdue", StringComparison.OrdinalIgnoreCase))
                    tr.Background = System.Windows.Media.Brushes.LightPink;
                else if (s.PaymentStatus.Equals("Partial", StringComparison.OrdinalIgnoreCase))
                    tr.Background = System.Windows.Media.Brushes.LightYellow;

                // Text columns align left, the three amounts align right and the status is
                // centred.
                tr.Cells.Add(CreateCell(s.RowNum.ToString(), "Left"));
                tr.Cells.Add(CreateCell(s.StudentNumber, "Left"));
                tr.Cells.Add(CreateCell(s.StudentName, "Left"));
                tr.Cells.Add(CreateCell(s.ClassName, "Left"));
                tr.Cells.Add(CreateCell(s.TotalExpected.ToString("N2"), "Right"));
                tr.Cells.Add(CreateCell(s.TotalPaid.ToString("N2"), "Right"));
                tr.Cells.Add(CreateCell(s.OutstandingBalance.ToString("N2"), "Right"));
                tr.Cells.Add(CreateCell(s.PaymentStatus, "Center"));

                group.Rows.Add(tr);
            }

            table.RowGroups.Add(group);
            document.Blocks.Add(table);

            // A FlowDocument is paginated through its IDocumentPaginatorSource interface. The
            // string is the job description shown in the print queue.
            var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)document).DocumentPaginator;
            dialog.PrintDocument(paginator, "Fee Collection Report");
        }

        /// <summary>
        /// Adds one label-and-value row to the summary group, making only the label cell bold.
        /// </summary>
        private static void AddSummaryRow(System.Windows.Documents.TableRowGroup group, string label, string value)
        {
            var row = new System.Windows.Documents.TableRow();
            row.Cells.Add(new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(label)))
            {
                FontWeight = FontWeights.Bold
            });
            row.Cells.Add(new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(value))));
            group.Rows.Add(row);
        }

        /// <summary>
        /// Alignment is chosen by exact string: Right and Center change it, and any other value,
        /// including the default Left, keeps the paragraph's default alignment.
        /// </summary>
        private static System.Windows.Documents.TableCell CreateCell(string text, string alignment = "Left")
        {
            var p = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text));
            if (alignment == "Right")
                p.TextAlignment = TextAlignment.Right;
            else if (alignment == "Center")
                p.TextAlignment = TextAlignment.Center;

            return new System.Windows.Documents.TableCell(p)
            {
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(5, 3, 5, 3)
            };
        }

        /// <summary>
        /// Header cells are bold and centred, with a darker grey border than data cells. Their
        /// padding matches CreateCell, so text lines up between header and data rows.
        /// </summary>
        private static System.Windows.Documents.TableCell CreateHeaderCell(string text)
        {
            var p = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text));
            p.FontWeight = FontWeights.Bold;
            p.TextAlignment = TextAlignment.Center;

            return new System.Windows.Documents.TableCell(p)
            {
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(5, 3, 5, 3)
            };
        }
    }

    #endregion
}
