/*
 * Shows students' optional subject choices for the year, term and class selected in the view
 * model, and moves that data to Excel, PDF or a printer. Export writes a protected sheet where
 * only the subjects column can be edited. Import reads that same sheet back, matches rows to
 * loaded students by student number, and keeps only changed rows in _previewData. The preview
 * overlay then applies those rows to the grid, applies and bulk-saves them, or drops them, and
 * each path empties the list. Export, print and import all read _viewModel.Students, so data must
 * be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ClosedXML.Excel;
using Microsoft.Win32;
using ObvoTix.Helpers;
using ObvoTix.ViewModels.Assessment;
using ObvoTix.DTOs.Assessment;

namespace ObvoTix.Pages.Assessment
{
    public partial class OptionalSubjectsPage : Window
    {
        /// <summary>
        /// Created once in the constructor and used as the DataContext, so bindings and these
        /// handlers share the same student list and selections.
        /// </summary>
        private readonly OptionalSubjectsViewModel _viewModel;
        
        /// <summary>
        /// Holds preview data while user selects Import or Import & Save
        /// </summary>
        private List<StudentEnrollmentDTO> _previewData = new();

        public OptionalSubjectsPage()
        {
            InitializeComponent();
            // The view model is built before DataContext is set so that bindings resolve against a
            // live instance from the first layout pass.
            _viewModel = new OptionalSubjectsViewModel();
            DataContext = _viewModel;
            // The status text is set on Loaded rather than in the constructor, so it is applied
            // after the view model has been attached to the window.
            Loaded += OptionalSubjectsPage_Loaded;
        }
        
        private void OptionalSubjectsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only sets the initial status prompt and loads no data; the user still has to pick
            // filters and press Load.
            _viewModel.StatusMessage = "Ready. Select Year, Term and Class, then click Load.";
        }
        
        // ==================== CONFIGURE SUBJECTS ====================
        
        private void ConfigureSubjects_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace stream is passed as null, so the dialog sees "no stream"
            // rather than an empty string.
            var dialog = new ConfigureClassSubjectsDialog
            {
                AcademicYear = _viewModel.SelectedYear,
                Term = _viewModel.SelectedTerm,
                ClassName = _viewModel.SelectedClass,
                Stream = string.IsNullOrWhiteSpace(_viewModel.SelectedStream) ? null : _viewModel.SelectedStream,
                Owner = this
            };
            
            // Class subjects are reloaded only when the dialog returns true; a cancelled or closed
            // dialog leaves the grid as it was.
            if (dialog.ShowDialog() == true)
            {
                _viewModel.LoadClassSubjectsCommand.Execute(null);
            }
        }
        
        // ==================== FILTER SCROLL BUTTONS ====================
        
        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // The null guard keeps the handler from touching the named scroll viewer before it has
            // been set.
            if (FilterScrollViewer != null)
            {
                // Moves 100 units left; at the left edge the ScrollViewer clamps a negative offset
                // to zero.
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset - 100);
            }
        }
        
        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (FilterScrollViewer != null)
            {
                // Moves 100 units right; WPF clamps the offset to ScrollableWidth, so repeated
                // clicks at the end do nothing.
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset + 100);
            }
        }
        
        /// <summary>
        /// Keeps the arrow buttons in step with the scroll position; it runs on every scroll
        /// change, including ones caused by the buttons above.
        /// </summary>
        private void FilterScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LeftScrollButton != null && RightScrollButton != null && FilterScrollViewer != null)
            {
                // The left arrow appears only once the view has moved away from the start.
                LeftScrollButton.Visibility = FilterScrollViewer.HorizontalOffset > 0 
                    ? Visibility.Visible : Visibility.Collapsed;
                
                // When the content fits, ScrollableWidth and the offset are both 0, so both arrows
                // collapse.
                RightScrollButton.Visibility = FilterScrollViewer.HorizontalOffset < FilterScrollViewer.ScrollableWidth 
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ==================== SCHOOL INFORMATION SCROLL BUTTONS ====================

        private void SchoolScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Same visibility rule as the filter bar, applied to the school information strip.
            if (LeftScrollButtonSchool != null && RightScrollButtonSchool != null && SchoolScrollViewer != null)
            {
                LeftScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset > 0 
                    ? Visibility.Visible : Visibility.Collapsed;
                
                RightScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset < SchoolScrollViewer.ScrollableWidth 
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void SchoolScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
            {
                // The school strip moves in smaller steps of 50 units than the filter bar's 100.
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset - 50);
            }
        }

        private void SchoolScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
            {
                // Clamped by the ScrollViewer at ScrollableWidth, like the left step is clamped at
                // zero.
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset + 50);
            }
        }
        
        // ==================== EXPORT TO EXCEL ====================
        
        /// <summary>
        /// Exports data to Excel with formatted headers and column spacing.
        /// Allows editing Selected Optional Subjects column and calculates Count from selections.
        /// </summary>
        private void ExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty list returns before the file dialog opens, so the sheet always has at
                // least one data row and the formatting block below always has a range to work on.
                if (_viewModel.Students == null || _viewModel.Students.Count == 0)
                {
                    MessageBox.Show("No data to export. Please load data first.", 
                        "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                
                // The suggested file name carries today's date as yyyyMMdd, so exports on
                // different days do not overwrite each other by default.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                    FileName = $"OptionalSubjects_{DateTime.Now:yyyyMMdd}.xlsx"
                };
                
                // A cancelled dialog exits before any workbook is built.
                if (saveFileDialog.ShowDialog() != true)
                    return;
                
                using var workbook = new ClosedXML.Excel.XLWorkbook();
                // Import looks for a sheet by this exact name, so renaming it here breaks the
                // round trip unless ImportFromExcel_Click changes too.
                var ws = workbook.Worksheets.Add("Optional Subjects");
                
                // ===== REPORT TITLE =====
                ws.Cell(1, 1).Value = "OPTIONAL SUBJECTS REPORT";
                // Rows 1 to 5 hold the title and filter info and row 6 stays blank; the import
                // step depends on this layout.
                ws.Cell(1, 1).Style.Font.Bold = true;
                ws.Cell(1, 1).Style.Font.FontSize = 14;
                ws.Cell(1, 1).Style.Font.FontColor = ClosedXML.Excel.XLColor.FromHtml("#1E88E5");
                // The title is merged across all six data columns so it spans the table width.
                ws.Range(1, 1, 1, 6).Merge();
                
                // ===== FILTER INFO =====
                ws.Cell(2, 1).Value = $"Academic Year: {_viewModel.SelectedYear}";
                ws.Cell(3, 1).Value = $"Term: {_viewModel.SelectedTerm}";
                ws.Cell(4, 1).Value = $"Class: {_viewModel.SelectedClass}";
                // Only year, term and class are written here; the stream is not recorded in the
                // sheet.
                ws.Cell(5, 1).Value = $"Total Students: {_viewModel.Students.Count}";
                ws.Range(2, 1, 5, 2).Style.Font.FontSize = 11;
                
                // ===== COLUMN HEADERS =====
                int headerRow = 7;
                // The column order is fixed: import reads student number from column 2 and
                // subjects from column 5.
                string[] headers = { "#", "Student Number", "First Name", "Last Name", 
                                    "Selected Optional Subjects", "Count" };
                for (int i = 0; i < headers.Length; i++)
                {
                    ws.Cell(headerRow, i + 1).Value = headers[i];
                }
                
                // ===== DATA ROWS =====
                int row = headerRow + 1;
                // Rows follow the view model's current order, starting at row 8 right under the
                // header.
                foreach (var student in _viewModel.Students)
                {
                    ws.Cell(row, 1).Value = student.RowNum;
                    ws.Cell(row, 2).Value = student.StudentNumber;
                    ws.Cell(row, 3).Value = student.FirstName;
                    ws.Cell(row, 4).Value = student.LastName;
                    // This is the one column left unlocked below, so user edits here are what
                    // import picks up.
                    ws.Cell(row, 5).Value = student.SelectedOptionalSubjects;
                    
                    // Count formula: If blank → 0, else count commas + 1
                    string countFormula = $"IF(E{row}=\"\",0,LEN(E{row})-LEN(SUBSTITUTE(E{row},\",\",\"\"))+1)";
                    // A formula is used instead of a fixed number so the count follows edits in
                    // Excel. Import does not read this column and recounts on its own.
                    ws.Cell(row, 6).FormulaA1 = countFormula;
                    
                    row++;
                }
                
                // ===== FORMAT DATA RANGE =====
                if (ws.RangeUsed() != null)
                {
                    // Banding: alternate row colors (even: white, odd: #F0F0F0)
                    for (int r = headerRow + 1; r < row; r++)
                    {
                        // Parity comes from the absolute sheet row: data starts at row 8 (even,
                        // white), then row 9 is grey, and so on.
                        var bgColor = (r % 2 == 0) ? ClosedXML.Excel.XLColor.FromHtml("#FFFFFF") : ClosedXML.Excel.XLColor.FromHtml("#F0F0F0");
                        ws.Range(r, 1, r, headers.Length).Style.Fill.BackgroundColor = bgColor;
                    }
                    
                    // The bordered block runs from the header row to the last data row, since row
                    // was advanced once past the final student.
                    var range = ws.Range(headerRow, 1, row - 1, headers.Length);
                    range.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.InsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.TopBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.LeftBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    range.Style.Border.TopBorderColor = ClosedXML.Excel.XLColor.Black;
                    range.Style.Border.BottomBorderColor = ClosedXML.Excel.XLColor.Black;
                    range.Style.Border.LeftBorderColor = ClosedXML.Excel.XLColor.Black;
                    range.Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                    
                    range.Style.Font.FontName = "Calibri";
                    range.Style.Font.FontSize = 11;
                    
                    // Header styling is applied after the whole-range font settings, so its bold
                    // white-on-black look and medium bottom border take precedence.
                    var headerRange = ws.Range(headerRow, 1, headerRow, headers.Length);
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    headerRange.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.Black;
                    headerRange.Style.Font.FontColor = ClosedXML.Excel.XLColor.White;
                    headerRange.Style.Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Medium;
                    headerRange.Style.Border.BottomBorderColor = ClosedXML.Excel.XLColor.Black;
                    
                    // Fixed widths, with the subjects column widest because it holds
                    // comma-separated lists.
                    ws.Column(1).Width = 8;
                    ws.Column(2).Width = 18;
                    ws.Column(3).Width = 20;
                    ws.Column(4).Width = 20;
                    ws.Column(5).Width = 40;
                    ws.Column(6).Width = 10;
                    
                    // Unlock only the optional subjects column for editing
                    for (int r = headerRow + 1; r < row; r++)
                    {
                        // Cells are locked by default in Excel; setting it here for columns 1-4
                        // and 6 makes the intent explicit, and only column 5 is opened for
                        // editing.
                        ws.Cell(r, 1).Style.Protection.Locked = true;
                        ws.Cell(r, 2).Style.Protection.Locked = true;
                        ws.Cell(r, 3).Style.Protection.Locked = true;
                        ws.Cell(r, 4).Style.Protection.Locked = true;
                        ws.Cell(r, 6).Style.Protection.Locked = true;
                        ws.Cell(r, 5).Style.Protection.Locked = false;
                    }
                    // The header row is locked as a whole so its labels, which the layout depends
                    // on, cannot be changed.
                    ws.Row(headerRow).Style.Protection.Locked = true;
                    // Freezing at the header row keeps rows 1 to 7 (title, info and headers) in
                    // view while scrolling data.
                    ws.SheetView.FreezeRows(headerRow);
                }
                
                // Protection is what makes the Locked flags take effect; no password is passed, so
                // a user can unprotect the sheet in Excel.
                ws.Protect(ClosedXML.Excel.XLProtectionAlgorithm.Algorithm.SimpleHash);
                workbook.SaveAs(saveFileDialog.FileName);
                
                MessageBox.Show($"Excel export completed.\n{saveFileDialog.FileName}", 
                    "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to Excel: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // ==================== IMPORT FROM EXCEL ====================
        
        /// <summary>
        /// Imports data from Excel file and shows preview grid
        /// </summary>
        private async void ImportFromExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                    Title = "Select Excel file to import"
                };
                
                if (openFileDialog.ShowDialog() != true)
                    return;
                
                // The workbook is disposed when the method exits, after all needed strings have
                // been copied into DTOs.
                using var workbook = new XLWorkbook(openFileDialog.FileName);
                
                // The name must match the sheet created by export; a workbook without it fails
                // here and is reported by the catch block.
                var ws = workbook.Worksheet("Optional Subjects");
                if (ws.RangeUsed() == null)
                {
                    MessageBox.Show("No data found in Excel file.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Earlier preview contents are dropped, so each import shows only the current
                // file's changes.
                _previewData.Clear();

                // RowsUsed returns only rows with content, and blank row 6 is not among them.
                // Skipping six used rows therefore passes rows 1 to 5 and header row 7, leaving
                // only data rows.
                var rows = ws.RangeUsed().RowsUsed().Skip(6).ToList();
                foreach (var row in rows)
                {
                    var studentNumber = row.Cell(2).GetString();
                    var newSubjects = row.Cell(5).GetString();
                    // The count is recomputed here instead of read from the formula column;
                    // RemoveEmptyEntries makes "Maths,,Art" count 2.
                    var optionalCount = string.IsNullOrWhiteSpace(newSubjects) ? 0 : newSubjects.Split(',', StringSplitOptions.RemoveEmptyEntries).Length;
                    
                    // Rows whose student number is not among the loaded students are skipped
                    // without notice. With duplicate numbers, only the first match is used.
                    var student = _viewModel.Students.FirstOrDefault(s => s.StudentNumber == studentNumber);
                    if (student != null)
                    {
                        // Store in preview
                        if ((student.SelectedOptionalSubjects ?? string.Empty).Trim() != (newSubjects ?? string.Empty).Trim())
                        {
                            // Each entry is a separate copy that carries the current selection as
                            // OriginalSubjects, so the grid rows stay untouched until a preview
                            // button applies them.
                            _previewData.Add(new StudentEnrollmentDTO
                            {
                                StudentTermId = student.StudentTermId,
                                StudentNumber = student.StudentNumber,
                                FirstName = student.FirstName,
                                LastName = student.LastName,
                                OtherName = student.OtherName,
                                SelectedOptionalSubjects = newSubjects,
                                OptionalCount = optionalCount,
                                OriginalSubjects = student.SelectedOptionalSubjects,
                                CompulsorySubjects = student.CompulsorySubjects,
                                RowNum = student.RowNum,
                                IsModified = true
                            });
                        }
                    }
                }
                
                // If nothing differs from the loaded data, the overlay is never shown and the
                // preview list stays empty.
                if (_previewData.Count == 0)
                {
                    MessageBox.Show("No matching student updates were found in Excel.", "Import", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                // Show preview
                PreviewDataGrid.ItemsSource = _previewData;
                // The grid is bound straight to the _previewData list, so that list must not be
                // cleared while the grid still shows it.
                PreviewCountText.Text = $"Found {_previewData.Count} student(s) to update";
                ImportPreviewOverlay.Visibility = Visibility.Visible;
                MessageBox.Show("Preview loaded. Use Import Only to stage changes in the grid, or Import & Save to commit them to the database.", "Import Preview", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error importing from Excel: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Updates preview items in the visible students grid.
        /// </summary>
        private void ApplyPreviewToStudents()
        {
            // Returning early on an empty list makes repeated or late calls harmless.
            if (_previewData == null || _previewData.Count == 0)
                return;
            
            foreach (var preview in _previewData)
            {
                // Preview entries are copies, so the live student is found again by student
                // number; a student removed since the import (for example by a reload) is simply
                // skipped.
                var student = _viewModel.Students.FirstOrDefault(s => s.StudentNumber == preview.StudentNumber);
                if (student != null)
                {
                    // ??= keeps the first original value across several imports, so the recorded
                    // original is the value from before any import.
                    student.OriginalSubjects ??= student.SelectedOptionalSubjects;
                    student.SelectedOptionalSubjects = preview.SelectedOptionalSubjects;
                    student.OptionalCount = preview.OptionalCount;
                    // IsModified marks the row for a later save; nothing is written to the
                    // database here.
                    student.IsModified = true;
                }
            }
        }
        
        // ==================== IMPORT PREVIEW BUTTONS ====================
        
        /// <summary>
        /// Import Only - Apply preview to grid without saving to database
        /// </summary>
        private async void ImportOnlyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Changes are applied before the preview list is cleared, since clearing first would
            // leave nothing to apply.
            ApplyPreviewToStudents();
            ImportPreviewOverlay.Visibility = Visibility.Collapsed;
            // The grid is detached before the clear because it is bound to the same list instance,
            // which raises no change notifications.
            PreviewDataGrid.ItemsSource = null;
            _previewData.Clear();
            
            MessageBox.Show("Preview changes have been applied to the grid. Review modified rows and click Save to persist them to the database.", 
                "Preview Applied", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        
        /// <summary>
        /// Import & Save - Apply preview and save to database immediately
        /// </summary>
        private async void ImportSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same apply-then-clear order as Import Only, followed by a save through the view
            // model.
            ApplyPreviewToStudents();
            ImportPreviewOverlay.Visibility = Visibility.Collapsed;
            PreviewDataGrid.ItemsSource = null;
            _previewData.Clear();
            
            // Save to database
            if (_viewModel.BulkSaveStudentSubjectsCommand.CanExecute(null))
            {
                _viewModel.BulkSaveStudentSubjectsCommand.Execute(null);
            }
        }
        
        /// <summary>
        /// Cancel - Close preview without importing
        /// </summary>
        private void CancelImportBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling discards the preview entries without touching the student rows.
            ImportPreviewOverlay.Visibility = Visibility.Collapsed;
            PreviewDataGrid.ItemsSource = null;
            _previewData.Clear();
            
            MessageBox.Show("Import preview cancelled.", "Import Cancelled", 
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        
        // ==================== EXPORT TO PDF ====================
        
        private void ExportPdf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same empty-data guard as the Excel export, checked before any file dialog
                // opens.
                if (_viewModel.Students == null || _viewModel.Students.Count == 0)
                {
                    MessageBox.Show("No data to export. Please load data first.", 
                        "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "PDF File (*.pdf)|*.pdf",
                    FileName = $"OptionalSubjects_{DateTime.Now:yyyyMMdd}.pdf"
                };
                
                if (saveFileDialog.ShowDialog() == true)
                {
                    // ToList passes a snapshot, so later changes to the collection do not affect
                    // this export. The helper's own failures are reported by the catch below.
                    PdfGridHelper.ExportOptionalSubjects(
                        _viewModel.Students.ToList(),
                        saveFileDialog.FileName,
                        _viewModel.SelectedYear,
                        _viewModel.SelectedTerm,
                        _viewModel.SelectedClass
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to PDF: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // ==================== PRINT PREVIEW ====================
        
        private void PrintPreview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_viewModel.Students == null || _viewModel.Students.Count == 0)
                {
                    MessageBox.Show("No data to print. Please load data first.", 
                        "Print", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                
                // Printing starts only when the user confirms a printer in the system dialog.
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    // The helper receives a snapshot of the students and the filter labels, so it
                    // does not depend on the view model while building the document.
                    var helper = new PrintHelper
                    {
                        Students = _viewModel.Students.ToList(),
                        Year = _viewModel.SelectedYear,
                        Term = _viewModel.SelectedTerm,
                        ClassName = _viewModel.SelectedClass
                    };
                    helper.Print(printDialog);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error printing: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // ==================== HELPER CLASS FOR PRINTING ====================
        
        private class PrintHelper
        {
            /// <summary>
            /// Printed counts come from each DTO's OptionalCount, which ApplyPreviewToStudents
            /// updates after an import.
            /// </summary>
            public List<StudentEnrollmentDTO> Students { get; set; } = new();
            public string Year { get; set; } = "";
            public string Term { get; set; } = "";
            public string ClassName { get; set; } = "";
            
            /// <summary>
            /// Builds a FlowDocument with a centred title, a year/term/class line and one table,
            /// then sends it to the printer chosen in the dialog.
            /// </summary>
            public void Print(PrintDialog dialog)
            {
                var doc = new FlowDocument { PagePadding = new Thickness(30) };
                
                var headerP = new Paragraph(new Run("Optional Subjects Report"))
                {
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center
                };
                doc.Blocks.Add(headerP);
                
                var infoP = new Paragraph(new Run($"{Year} {Term} - {ClassName}"))
                {
                    FontSize = 12,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 15)
                };
                doc.Blocks.Add(infoP);
                
                var table = new Table();
                // Fixed widths of 25, 80, 100, 100, 180 and 40 add up to 525 units, which fits
                // inside the 700-unit column set below.
                table.Columns.Add(new TableColumn { Width = new GridLength(25) });
                table.Columns.Add(new TableColumn { Width = new GridLength(80) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100) });
                table.Columns.Add(new TableColumn { Width = new GridLength(180) });
                table.Columns.Add(new TableColumn { Width = new GridLength(40) });
                
                var headerRow = new TableRow { Background = Brushes.LightGray };
                headerRow.Cells.Add(CreateHeaderCell("#"));
                headerRow.Cells.Add(CreateHeaderCell("No."));
                headerRow.Cells.Add(CreateHeaderCell("First Name"));
                headerRow.Cells.Add(CreateHeaderCell("Last Name"));
                headerRow.Cells.Add(CreateHeaderCell("Optional Subjects"));
                headerRow.Cells.Add(CreateHeaderCell("Cnt"));
                // The header and all data rows share one row group, which is created here and then
                // reached as RowGroups[0].
                table.RowGroups.Add(new TableRowGroup());
                table.RowGroups[0].Rows.Add(headerRow);
                
                foreach (var student in Students)
                {
                    var row = new TableRow();
                    // Cells are added in the same six-column order as the header row above.
                    row.Cells.Add(CreateCell(student.RowNum.ToString()));
                    row.Cells.Add(CreateCell(student.StudentNumber));
                    row.Cells.Add(CreateCell(student.FirstName));
                    row.Cells.Add(CreateCell(student.LastName));
                    row.Cells.Add(CreateCell(student.SelectedOptionalSubjects));
                    row.Cells.Add(CreateCell(student.OptionalCount.ToString()));
                    table.RowGroups[0].Rows.Add(row);
                }
                
                doc.Blocks.Add(table);
                // A wide ColumnWidth stops the paginator from splitting the page into several
                // narrow text columns.
                doc.ColumnWidth = 700;
                
                // The FlowDocument is printed through its paginator; the string is the job
                // description shown in the print queue.
                dialog.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, "Optional Subjects Report");
            }
            
            private static TableCell CreateCell(string text)
            {
                // Data cells get thin light-grey borders and small padding so the rows line up
                // into a grid.
                return new TableCell(new Paragraph(new Run(text)))
                {
                    BorderBrush = Brushes.LightGray,
                    BorderThickness = new Thickness(0.5),
                    Padding = new Thickness(3)
                };
            }
            
            /// <summary>
            /// Same layout as CreateCell but with bold text and a darker grey border, used only for
            /// the header row.
            /// </summary>
            private static TableCell CreateHeaderCell(string text)
            {
                var p = new Paragraph(new Run(text))
                {
                    FontWeight = FontWeights.Bold
                };
                return new TableCell(p)
                {
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(0.5),
                    Padding = new Thickness(3)
                };
            }
        }
    }
}
