/*
 * Moves the student basic-information grid to and from .xlsx files with ClosedXML, and merges
 * imported rows back into that grid. Export copies the grid through the clipboard as tab-separated
 * text and writes it to a styled worksheet table. It then locks the identity columns before
 * saving. Import reads the first worksheet into StudentBasicClientModel objects by matching header
 * text. PreviewAndHighlight then matches those objects to the grid's rows by StudentTermId,
 * records NEW, EDITED or UNCHANGED in ImportStatusStore, updates matched rows and appends
 * unmatched ones. BuildHeaderToPropertyMap links visible column headers to their bound property
 * names.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using ObvoTix.Models.Enrollment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvoTix.Helpers
{
    public static class BasicExcelHelper
    {
        /// <summary>
        /// Header fragments that mark identity columns. ProtectMasterDataColumns tests each
        /// upper-cased header with Contains against these entries, so matching is by substring and
        /// not by the set's comparer; for example, "STUDENT NUMBER (ADM)" still matches.
        /// </summary>
        private static readonly HashSet<string> MasterDataColumns = new(StringComparer.OrdinalIgnoreCase)
        {
            "STUDENT NUMBER", "LAST NAME", "FIRST NAME", "OTHER NAME",
            "GENDER", "L.I.N", "LIN", "PAYMENT CODE", "HOUSE"
        };

        private static readonly HashSet<string> TermDataColumns = new(StringComparer.OrdinalIgnoreCase)
        {
            "ID", "YEAR", "TERM", "CLASS", "STREAM", "SECTION", "STATUS", "ENTRY DATE"
        };

        /// <summary>
        /// Exports what the grid displays, header text included, rather than reading the model
        /// objects. Every cell is assigned a string, so numbers and dates are stored as text.
        /// Cancelling the dialog or getting empty clipboard text ends the method without a message.
        /// </summary>
        public static void ExportStyled(DataGrid dg, string fileName = "StudentsBasic")
        {
            // A null grid or a grid with no rows produces a warning and no file.
            if (dg == null || dg.Items.Count == 0)
            {
                MessageBox.Show("No DataGrid data to export.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dlg = new SaveFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = $"{fileName}_{DateTime.Now:yyyyMMdd}.xlsx"
            };

            if (dlg.ShowDialog() != true) return;

            // Selecting every cell and copying with IncludeHeader makes the first clipboard line
            // the column headers. The selection is cleared afterwards, but the user's clipboard
            // now holds this copy.
            dg.SelectAllCells();
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dg);
            dg.UnselectAllCells();

            string clip = Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(clip)) return;

            // "\r\n" is listed before "\n" so that Windows line endings split cleanly.
            // RemoveEmptyEntries drops blank lines, so the worksheet gets no empty rows.
            var rows = clip.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("BasicInformation");

            for (int r = 0; r < rows.Length; r++)
            {
                var cols = rows[r].Split('\t');
                for (int c = 0; c < cols.Length; c++)
                    ws.Cell(r + 1, c + 1).Value = cols[c];
            }

            // RangeUsed returns null when nothing was written, and then the file is saved with no
            // styling or protection.
            var used = ws.RangeUsed();
            if (used != null)
            {
                used.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                used.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                used.Style.Font.FontName = "Calibri";
                used.Style.Font.FontSize = 11;

                // Only row 1 gets the header look, across the full used width.
                var header = ws.Range(1, 1, 1, used.ColumnCount());
                header.Style.Font.Bold = true;
                header.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                header.Style.Fill.BackgroundColor = XLColor.FromHtml("#DBEAFE");

                // Freezing row 1 keeps the headers visible while scrolling. Column widths are
                // fitted after all values are in.
                ws.SheetView.FreezeRows(1);
                ws.Columns().AdjustToContents();

                // The table is built over the whole used range, with row 1 as its header row.
                var table = used.CreateTable();
                table.Theme = XLTableTheme.TableStyleMedium9;

                // Protection is applied last, after the table and all styling are in place.
                ProtectMasterDataColumns(ws, used);
            }

            // TrySaveWorkbook has already shown the error when saving fails, so the method just
            // returns here.
            if (!TrySaveWorkbook(wb, dlg.FileName))
                return;
            MessageBox.Show($"Excel export completed successfully.\n{dlg.FileName}",
                "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Saves the workbook, or tells the user why it could not be saved (for example, the file
        /// is open in another program). Returns whether it was saved.
        /// </summary>
        public static bool TrySaveWorkbook(XLWorkbook wb, string fileName)
        {
            try
            {
                wb.SaveAs(fileName);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Export failed: {ex.Message}", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private static void ProtectMasterDataColumns(IXLWorksheet ws, IXLRange used)
        {
            // Once the sheet is protected, each cell's Locked flag decides whether it can be
            // edited.
            ws.Protect("");

            var headerRow = ws.Row(1);
            var columnProtection = new Dictionary<int, bool>();

            // The first pass decides each column from its header. For example, "Student Number"
            // becomes "STUDENT NUMBER", which contains an entry, so it is locked; "Class" matches
            // nothing, so it stays editable.
            for (int col = 1; col <= used.ColumnCount(); col++)
            {
                string headerText = headerRow.Cell(col).GetString().Trim().ToUpperInvariant();
                bool isMasterData = MasterDataColumns.Any(m => headerText.Contains(m));
                columnProtection[col] = isMasterData;
            }

            for (int col = 1; col <= used.ColumnCount(); col++)
            {
                bool shouldLock = columnProtection[col];
                // Only data rows 2 to RowCount are set; the loop never touches the header row.
                // Both branches set the flag explicitly, so every data cell outside an identity
                // column is unlocked.
                for (int row = 2; row <= used.RowCount(); row++)
                {
                    if (shouldLock)
                        ws.Cell(row, col).Style.Protection.SetLocked(true);
                    else
                        ws.Cell(row, col).Style.Protection.SetLocked(false);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the dialog is cancelled. Every failure inside is caught and
        /// shown to the user. The grid parameter is not read here; merging into the grid is done by
        /// PreviewAndHighlight.
        /// </summary>
        public static List<StudentBasicClientModel> ImportFromExcel(DataGrid dg)
        {
            var imported = new List<StudentBasicClientModel>();

            var dlg = new OpenFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                Title = "Select Excel file to import"
            };

            if (dlg.ShowDialog() != true) return imported;

            try
            {
                using var wb = new XLWorkbook(dlg.FileName);
                // Only the first worksheet is read.
                var ws = wb.Worksheet(1);

                if (ws == null)
                    throw new Exception("No worksheet found in Excel file.");

                var usedRange = ws.RangeUsed();
                if (usedRange == null)
                    throw new Exception("No data found in Excel file.");

                // The first used row is taken as the header row. Each trimmed, non-blank header
                // text maps to its column number; when a header repeats, the last column with that
                // text wins.
                var headerRow = usedRange.FirstRowUsed();
                var headers = new Dictionary<string, int>();

                for (int c = 1; c <= headerRow.CellCount(); c++)
                {
                    string h = headerRow.Cell(c).GetString().Trim();
                    if (!string.IsNullOrWhiteSpace(h))
                        headers[h] = c;
                }

                bool hasValidData = false;

                // RowsUsed skips blank rows, and Skip(1) drops the header row.
                foreach (var row in usedRange.RowsUsed().Skip(1))
                {
                    // These lookups match by substring, so "Admission Number" or "Student Number
                    // (ADM)" both count. When no header matches, FirstOrDefault gives column 0 and
                    // the value becomes an empty string.
                    var studentNumberCol = headers.FirstOrDefault(h => h.Key.Contains("STUDENT NUMBER", StringComparison.OrdinalIgnoreCase) || h.Key.Contains("ADMISSION NUMBER", StringComparison.OrdinalIgnoreCase)).Value;
                    var lastNameCol = headers.FirstOrDefault(h => h.Key.Contains("LAST NAME", StringComparison.OrdinalIgnoreCase) || h.Key.Contains("SURNAME", StringComparison.OrdinalIgnoreCase)).Value;

                    string studentNumber = studentNumberCol > 0 ? row.Cell(studentNumberCol).GetString().Trim() : "";
                    string lastName = lastNameCol > 0 ? row.Cell(lastNameCol).GetString().Trim() : "";

                    // A row with neither a student number nor a last name is treated as filler and
                    // ignored.
                    if (string.IsNullOrWhiteSpace(studentNumber) && string.IsNullOrWhiteSpace(lastName))
                        continue;

                    // Skips summary or instruction rows. These are substring tests in any case, so
                    // any student number that merely contains one of these words is also skipped.
                    // For last names only the whole words "Total" and "rows" count.
                    if (studentNumber.Contains("Total", StringComparison.OrdinalIgnoreCase) ||
                        studentNumber.Contains("rows", StringComparison.OrdinalIgnoreCase) ||
                        studentNumber.Contains("New", StringComparison.OrdinalIgnoreCase) ||
                        studentNumber.Contains("Edited", StringComparison.OrdinalIgnoreCase) ||
                        studentNumber.Contains("Unchanged", StringComparison.OrdinalIgnoreCase) ||
                        studentNumber.Contains("Click", StringComparison.OrdinalIgnoreCase) ||
                        Regex.IsMatch(lastName, @"\bTotal\b", RegexOptions.IgnoreCase) ||
                        Regex.IsMatch(lastName, @"\brows\b", RegexOptions.IgnoreCase))
                        continue;

                    var item = new StudentBasicClientModel();
                    // Set as soon as a row passes the filters, even if the item is later left out
                    // by the final check.
                    hasValidData = true;

                    foreach (var header in headers.Keys)
                    {
                        int colIdx = headers[header];
                        string value = row.Cell(colIdx).GetString().Trim();

                        // Unlike the lookups above, this switch needs the exact header text in
                        // upper case. A header like "Student Number *" helps the skip test but
                        // never fills StudentNumber. Headers not listed here are ignored.
                        switch (header.ToUpperInvariant())
                        {
                            case "#": case "ROW": case "NO":
                                // For example, "12" gives RowNum 12, while "abc" leaves RowNum at
                                // its default.
                                if (int.TryParse(value, out int rn)) item.RowNum = rn;
                                break;
                            case "ID":
                                // StudentTermId is the key PreviewAndHighlight matches on. If a
                                // blank or non-numeric ID leaves it at zero or below, that row is
                                // treated as NEW.
                                if (int.TryParse(value, out int sid)) item.StudentTermId = sid;
                                break;
                            case "YEAR": case "ACADEMIC YEAR":
                                item.AcademicYear = value;
                                break;
                            case "TERM":
                                item.Term = value;
                                break;
                            case "CLASS":
                                item.Class = value;
                                break;
                            case "STREAM":
                                item.Stream = value;
                                break;
                            case "SECTION":
                                item.Section = value;
                                break;
                            case "STATUS":
                                item.Status = value;
                                break;
                            case "MODIFIED DATE": case "ENTRY DATE":
                                // DateTime.TryParse uses the current culture, and unparseable text
                                // leaves EntryDate unchanged.
                                if (DateTime.TryParse(value, out var ed)) item.EntryDate = ed;
                                break;
                            case "STUDENT NUMBER": case "ADMISSION NUMBER":
                                item.StudentNumber = value;
                                break;
                            case "SURNAME": case "LAST NAME":
                                item.LastName = value;
                                break;
                            case "FIRST NAME":
                                item.FirstName = value;
                                break;
                            case "OTHER NAME": case "MIDDLE NAME":
                                item.OtherName = value;
                                break;
                            case "HOUSE":
                                item.DefaultHouse = value;
                                break;
                            case "GENDER":
                                item.Gender = value;
                                break;
                            case "LIN": case "L.I.N":
                                item.LIN = value;
                                break;
                            case "PAYMENT CODE":
                                item.PaymentCode = value;
                                break;
                            case "CATEGORY":
                                item.Category = value;
                                break;
                        }
                    }

                    // The item is kept only if the exact-header switch filled at least one of
                    // student number, last name or first name.
                    if (!string.IsNullOrWhiteSpace(item.StudentNumber) ||
                        !string.IsNullOrWhiteSpace(item.LastName) ||
                        !string.IsNullOrWhiteSpace(item.FirstName))
                    {
                        imported.Add(item);
                    }
                }

                // No row got past the filters, so the user is warned and an empty list is
                // returned.
                if (!hasValidData)
                {
                    MessageBox.Show("No valid student data rows found in Excel file.",
                        "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return new List<StudentBasicClientModel>();
                }

                MessageBox.Show($"Successfully imported {imported.Count} student rows from Excel.",
                    "Import Excel", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // After a failure, the method returns whatever rows were built before the
                // exception.
                MessageBox.Show($"Error importing Excel: {ex.Message}",
                    "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return imported;
        }

        /// <summary>
        /// Classifies each imported row against the grid, then changes the grid. Matched rows that
        /// differ get their term fields overwritten, and unmatched rows are appended unless an
        /// equal row already exists. ItemsSource must enumerate StudentBasicClientModel items, or
        /// Cast throws.
        /// </summary>
        public static ImportPreviewResult PreviewAndHighlight(DataGrid dg, List<StudentBasicClientModel> imported)
        {
            var result = new ImportPreviewResult();
            if (imported == null || imported.Count == 0) return result;

            var currentData = dg.ItemsSource.Cast<StudentBasicClientModel>().Where(x => x != System.Windows.Data.CollectionView.NewItemPlaceholder).ToList();
            // Positive StudentTermId values in the grid must be unique, or ToDictionary throws
            // ArgumentException. Rows with an id of zero or below can only be matched by the
            // duplicate test further down.
            var existingByTermId = currentData.Where(x => x.StudentTermId > 0).ToDictionary(x => x.StudentTermId, x => x);

            // The status store is reset, so every grid row starts as UNCHANGED before imported
            // rows are classified.
            ImportStatusStore.Clear();
            foreach (var existing in currentData)
                ImportStatusStore.SetStatus(existing, "UNCHANGED");

            // For example, a grid row with id 5 and Class "S2" against an imported row with id 5
            // and Class "S3" gives EDITED and EditedCount 1. An imported row with id 0 gives NEW.
            foreach (var newItem in imported)
            {
                if (newItem.StudentTermId > 0 && existingByTermId.TryGetValue(newItem.StudentTermId, out var existing))
                {
                    var hasChanges = HasTermLevelChanges(existing, newItem);
                    ImportStatusStore.SetStatus(newItem, hasChanges ? "EDITED" : "UNCHANGED");
                    if (hasChanges) result.EditedCount++; else result.UnchangedCount++;
                }
                else
                {
                    ImportStatusStore.SetStatus(newItem, "NEW");
                    result.NewCount++;
                }
            }

            // When the source is not an IList, only the counts come back, the grid is left as it
            // was, and TotalRows is not set.
            if (dg.ItemsSource is not System.Collections.IList sourceList) return result;

            var processedTermIds = new HashSet<int>();
            foreach (var newItem in imported)
            {
                if (newItem.StudentTermId > 0 && existingByTermId.TryGetValue(newItem.StudentTermId, out var existingItem))
                {
                    processedTermIds.Add(newItem.StudentTermId);
                    if (ImportStatusStore.GetStatus(newItem) == "EDITED")
                    {
                        // Copies the imported term fields onto the grid's own object and marks
                        // that object EDITED, so the highlight applies to the row the grid shows.
                        CopyTermLevelProperties(newItem, existingItem);
                        ImportStatusStore.SetStatus(existingItem, "EDITED");
                    }
                }
                else if (newItem.StudentTermId == 0 || !existingByTermId.ContainsKey(newItem.StudentTermId))
                {
                    // A NEW row is dropped when the starting snapshot already has the same
                    // StudentNumber, Class and Term. NewCount already counted it, and rows
                    // appended in this loop are not checked against each other.
                    var duplicate = currentData.Any(e => e.StudentNumber == newItem.StudentNumber && e.Class == newItem.Class && e.Term == newItem.Term);
                    if (!duplicate) sourceList.Add(newItem);
                }
            }

            // TotalRows counts every imported row, whether or not it was applied.
            result.TotalRows = imported.Count;
            return result;
        }

        /// <summary>
        /// Compares the eight term-level fields with ordinal string equality, so "s2" against "S2"
        /// counts as a change. Names, gender, LIN and payment code are not compared.
        /// </summary>
        private static bool HasTermLevelChanges(StudentBasicClientModel existing, StudentBasicClientModel imported)
        {
            return existing.AcademicYear != imported.AcademicYear ||
                   existing.Term != imported.Term ||
                   existing.Class != imported.Class ||
                   existing.Stream != imported.Stream ||
                   existing.Section != imported.Section ||
                   existing.DefaultHouse != imported.DefaultHouse ||
                   existing.Status != imported.Status ||
                   existing.EntryDate != imported.EntryDate;
        }

        /// <summary>
        /// Copies the same eight fields that HasTermLevelChanges compares, then sets IsDirty on the
        /// target.
        /// </summary>
        private static void CopyTermLevelProperties(StudentBasicClientModel source, StudentBasicClientModel target)
        {
            target.AcademicYear = source.AcademicYear;
            target.Term = source.Term;
            target.Class = source.Class;
            target.Stream = source.Stream;
            target.Section = source.Section;
            target.DefaultHouse = source.DefaultHouse;
            target.Status = source.Status;
            target.EntryDate = source.EntryDate;
            target.IsDirty = true;
        }

        /// <summary>
        /// Maps each visible column's header text, ignoring case, to the property path its values
        /// come from. Hidden columns and columns with a blank header are skipped.
        /// </summary>
        public static Dictionary<string, string> BuildHeaderToPropertyMap(DataGrid dg)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var col in dg.Columns)
            {
                if (col.Visibility != Visibility.Visible) continue;
                var header = col.Header?.ToString()?.Trim() ?? "";
                // For a TextBlock header, ToString does not return the displayed text, so the
                // block's Text is used instead.
                if (col.Header is System.Windows.Controls.TextBlock tb)
                    header = tb.Text?.Trim() ?? "";
                if (string.IsNullOrWhiteSpace(header)) continue;

                string? prop = null;
                // The property is resolved in order: the bound column's Binding path, then a
                // template column's SortMemberPath, then the ClipboardContentBinding path.
                if (col is System.Windows.Controls.DataGridBoundColumn bound && bound.Binding is System.Windows.Data.Binding b && b.Path != null)
                    prop = b.Path.Path;
                if (string.IsNullOrWhiteSpace(prop) && col is System.Windows.Controls.DataGridTemplateColumn template)
                    prop = template.SortMemberPath;
                if (string.IsNullOrWhiteSpace(prop) && col.ClipboardContentBinding is System.Windows.Data.Binding cb)
                    prop = cb.Path?.Path;

                if (!string.IsNullOrWhiteSpace(prop))
                    map[header] = prop;
            }

            // A mapped "ID" header is always redirected to StudentTermId, whatever the column is
            // bound to.
            if (map.ContainsKey("ID")) map["ID"] = "StudentTermId";
            return map;
        }
    }
}
