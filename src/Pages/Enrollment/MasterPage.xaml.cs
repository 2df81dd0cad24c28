/*
 * Code-behind for a student master window whose grid is bound to a StudentMasterViewModel, which
 * the constructor creates and sets as DataContext. Most buttons call that view model's commands
 * and loaders, or open modal windows and reload the grid once they close. Scrolling near the
 * bottom pulls further pages after a short debounce, and a flag set while a cell is being edited
 * holds that back. Excel export copies the grid's cells through the clipboard into a styled
 * workbook. Import reads a workbook into new row objects by matching its headers to the grid's
 * column bindings, and swaps the grid's ItemsSource for a preview marked NEW, EDITED or UNCHANGED
 * against the loaded rows. The original source is kept in a field until Apply, Cancel or a direct
 * upsert puts it back and clears the marks.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using QuestPDF.Fluent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace ObvoTix.Pages.Enrollment
{
    public partial class MasterPage : Window
    {
        /// <summary>
        /// Set when a cell enters edit mode and cleared when the edit ends. While it is set,
        /// scrolling never asks for more rows, so a page load cannot land in the middle of an edit.
        /// </summary>
        private bool _isEditing = false;
        /// <summary>
        /// Guards the debounced load-more call. It is set on the UI thread just before
        /// LoadMoreStudentsAsync is awaited and reset in a finally block, so a timer tick that
        /// arrives meanwhile does nothing.
        /// </summary>
        private bool _isLoadingMore = false;
        /// <summary>
        /// Last vertical offset seen by the scroll handler, used only to tell downward scrolls from
        /// upward ones.
        /// </summary>
        private double _lastVerticalOffset = 0;
        /// <summary>
        /// Replaced with a new 150 ms timer on every qualifying scroll, after the previous one is
        /// stopped, so only the last of a burst of scroll events leads to a load.
        /// </summary>
        private System.Timers.Timer _scrollDebounceTimer;
        /// <summary>
        /// The grid's ItemsSource as it was before the first open import preview. It is non-null
        /// while a preview is shown, and Apply, Cancel or a direct upsert put it back before
        /// clearing it.
        /// </summary>
        private System.Collections.IEnumerable _backupItemsSource;
        private System.Collections.IList _backupList;
        /// <summary>
        /// Row objects read from the last imported workbook. Apply picks from them the rows whose
        /// stored status is NEW or EDITED.
        /// </summary>
        private List<object> _importPreviewItems;
        
        /// <summary>
        /// Opens the edit form as a modal window over this one, in answer to the view model's
        /// EditStudentRequested event.
        /// </summary>
        private void OnEditStudentRequested(ObvoTix.Models.Enrollment.StudentMasterClientModel student)
        {
            var editForm = new ObvoTix.Enrollment.EditStudentForm();
            editForm.LoadStudentData(student);
            var window = new Window
            {
                Title = $"Edit Student - {student.FirstName} {student.LastName}",
                Content = editForm,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.SingleBorderWindow
            };
            // ShowDialog blocks until the edit window closes, so the reload below runs after every
            // edit window, whether or not anything was saved.
            window.ShowDialog();
            
            // Reload grid after edit window closes
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel != null)
            {
                // Not awaited: the handler returns at once and the grid refills when the view
                // model finishes loading.
                viewModel.LoadStudentsAsync();
            }
        }
        
        /// <summary>
        /// Builds the view model, subscribes to its two navigation events before anything can raise
        /// them, and starts the first page load without waiting for it.
        /// </summary>
        public MasterPage()
        {
            // Must run first so that named elements such as dataGrid exist before the data context
            // and handlers are set.
            InitializeComponent();
            
            // Set DataContext to StudentMasterViewModel
            DataContext = new ObvoTix.ViewModels.StudentMasterViewModel();
            
            // Wire up the edit event handler
            var viewModel = (ObvoTix.ViewModels.StudentMasterViewModel)DataContext;
            viewModel.EditStudentRequested += OnEditStudentRequested;
            viewModel.NavigateToNewStudentRequested += NavigateToNewStudentForm; // Wire up the navigate event
            
            // Initiate loading the first page
            viewModel.LoadStudentsAsync();
        }

        /// <summary>
        /// Shows an assessment form for the given student as a modal window. Unlike
        /// OnEditStudentRequested, it reloads nothing after the window closes.
        /// </summary>
        private void OnEditStudentRequestedOld(ObvoTix.Models.AssessmentBasicModel student)
        {
            // Create and show the edit form in a new window
            var editForm = new ObvoTix.Assessment.AssessmentBasicForm();
            editForm.LoadStudentData(student);
            
            var window = new Window
            {
                Title = $"Edit Student - {student.FirstName} {student.LastName}",
                Content = editForm,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.SingleBorderWindow,
                Width = 1200,
                Height = 700
            };
            
            window.ShowDialog();
        }

        public void NavigateToStudentPhotos()
        {
        }

        /// <summary>
        /// Asks the view model for the next page when the user scrolls down to the bottom of the
        /// grid, after a debounce.
        /// </summary>
        private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Don't trigger load while editing
            if (_isEditing) return;
            
            // Detect scroll direction - only trigger on downward scroll
            bool isScrollingDown = e.VerticalOffset > _lastVerticalOffset;
            // The offset is stored before the direction check returns, so an upward scroll still
            // becomes the reference point for the next event.
            _lastVerticalOffset = e.VerticalOffset;
            
            // Upward scrolls never trigger a load, and neither do events whose offset is
            // unchanged, such as the extent growing when new rows arrive.
            if (!isScrollingDown) return;
            
            // Check if scrolled near bottom
            if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - 10 && !_isLoadingMore)
            {
                // The bottom test allows a margin of 10 units. With offset 490, viewport 300 and
                // extent 800, 490 + 300 = 790 >= 790, so a load is scheduled; at offset 489 it is
                // not. IsLoading is checked so a page load already running is not doubled.
                var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
                if (viewModel != null && !viewModel.IsLoading)
                {
                    // Debounce to prevent multiple triggers
                    _scrollDebounceTimer?.Stop();
                    // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by
                    // default. That is why the handler stops it and hops to the dispatcher before
                    // touching the view model.
                    _scrollDebounceTimer = new System.Timers.Timer(150);
                    _scrollDebounceTimer.Elapsed += async (s, args) =>
                    {
                        _scrollDebounceTimer.Stop();
                        // The flag and the view model are only touched on the UI thread here, so
                        // the check and set of _isLoadingMore cannot race with another tick.
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            if (!_isLoadingMore)
                            {
                                _isLoadingMore = true;
                                try
                                {
                                    await viewModel.LoadMoreStudentsAsync();
                                }
                                finally
                                {
                                    _isLoadingMore = false;
                                }
                            }
                        });
                    };
                    _scrollDebounceTimer.Start();
                }
            }
        }

        /// <summary>
        /// Fires when a cell switches into edit mode. CellEditEnding clears the flag again.
        /// </summary>
        private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            _isEditing = true;
        }

        /// <summary>
        /// Clears the editing flag first, so infinite scroll resumes even when the row is not a
        /// student model. No call to the server is made here; the edited row is left for the Save
        /// button.
        /// </summary>
        private async void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            _isEditing = false;
            
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel == null) return;
            
            var studentModel = e.Row.Item as ObvoTix.Models.Enrollment.StudentMasterClientModel;
            if (studentModel != null)
            {
                // Only mark as dirty, don't auto-save
                if (!studentModel.IsNewRecord || string.IsNullOrWhiteSpace(studentModel.FirstName) || 
                    string.IsNullOrWhiteSpace(studentModel.LastName))
                {
                    // Update record - mark as modified
                    if (studentModel.IsDirty && !studentModel.IsNewRecord)
                    {
                        // Just mark as modified, batch save will handle it
                        studentModel.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the ribbon tab control found by name and relabels the clicked button to
        /// match the new state. If the lookup fails or the sender is not a Button, nothing happens.
        /// </summary>
        private void btnToggleRibbon_Click(object sender, RoutedEventArgs e)
        {
            // Original simple toggle button version
            if (FindName("ribbonTabControl") is TabControl tabControl && sender is Button button)
            {
                bool isCurrentlyVisible = tabControl.Visibility == Visibility.Visible;
                tabControl.Visibility = isCurrentlyVisible ? Visibility.Collapsed : Visibility.Visible;
                button.Content = isCurrentlyVisible ? "Show Ribbon" : "Hide Ribbon";
            }
        }

        /// <summary>
        /// The same toggle driven from a tab header, with an arrow glyph that shows the new
        /// visibility.
        /// </summary>
        private void tabToggle_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (FindName("ribbonTabControl") is TabControl tabControl)
            {
                tabControl.Visibility = tabControl.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                
                // Update icon based on visibility
                if (FindName("toggleIcon") is System.Windows.Controls.TextBlock icon)
                {
                    icon.Text = tabControl.Visibility == Visibility.Visible ? "▲" : "▼";
                }
            }
            // Marking the preview event handled stops the press from going on to the element
            // underneath, so toggling is its only effect.
            e.Handled = true;
        }

        private void cmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A direct cast, which throws if the DataContext is not the student master view model.
            // The load below is not awaited.
            var viewModel = (ObvoTix.ViewModels.StudentMasterViewModel)DataContext;
            viewModel.LoadStudentsAsync(); // Reloads from page 1
        }

        private void txtPageNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter acts. Text that is not a whole number is ignored, and e.Handled stays
            // false, so the key still reaches the text box.
            if (e.Key == Key.Enter)
            {
                var textBox = sender as TextBox;
                if (textBox != null && int.TryParse(textBox.Text, out int page))
                {
                    var viewModel = (ObvoTix.ViewModels.StudentMasterViewModel)DataContext;
                    // The page number is passed as a boxed int; any range check is left to the
                    // command.
                    viewModel.GoToPageCommand.Execute(page);
                }
            }
        }

        // Navigate to NewStudentForm in a separate window
        public void NavigateToNewStudentForm()
        {
            var newStudentVm = new ObvoTix.ViewModels.NewStudentViewModel();
            var newStudentForm = new ObvoTix.Enrollment.NewStudentForm
            {
                DataContext = newStudentVm
            };
            // A modal window owned by this one, centered over it and sized to the form.
            var window = new Window
            {
                Title = "Add New Student",
                Content = newStudentForm,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.SingleBorderWindow
            };
            // Blocks until the dialog closes. The master grid is then reloaded so that a student
            // saved from the form shows up.
            window.ShowDialog();
            // Refresh the master page grid after the dialog closes
            var masterVm = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (masterVm != null)
            {
                masterVm.LoadStudentsAsync();
            }
        }

        public void NavigateToMarks()
        {
        }

        private void NavigateToSubjectsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Defers to the view model's SaveCommand and honours CanExecute, so a disabled command is
        /// not run from code-behind.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel == null) return;

            // Execute the command binding
            if (viewModel.SaveCommand?.CanExecute(null) == true)
            {
                viewModel.SaveCommand.Execute(null);
            }
        }

        private void StudentPhotosButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateToStudentPhotos();
        }

        /// <summary>
        /// Owner keeps the delete window above this one and centers it there. ShowDialog blocks
        /// until it closes, and the grid is not reloaded afterwards.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Open as modal window
            var deleteWindow = new DeleteStudentPage
            {
                Owner = Window.GetWindow(this)
            };
            deleteWindow.ShowDialog();
        }

        // Excel Export / Import for DataGrid

        private void ExportExcelStyled_Click(object sender, RoutedEventArgs e)
        {
            var dg = this.dataGrid;
            
            // Items.Count counts only the rows the grid currently holds, so the export covers the
            // pages loaded so far, not the whole server list.
            if (dg == null || dg.Items.Count == 0)
            {
                MessageBox.Show("No DataGrid data to export.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The default file name carries the current date formatted as yyyyMMdd.
            var sfd = new SaveFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = $"MasterData_{DateTime.Now:yyyyMMdd}.xlsx"
            };

            if (sfd.ShowDialog() != true) return;

            // The grid's own copy command produces the cell text: all cells are selected, copied
            // with the header line, then unselected. This replaces whatever the user had on the
            // clipboard.
            dg.SelectAllCells();
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dg);
            dg.UnselectAllCells();

            // The grid's copy output has one line per row with tab-separated cells, and the header
            // line comes first.
            string clipboard = Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(clipboard))
            {
                MessageBox.Show("Nothing copied from the grid.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Blank lines are dropped. Every value below is written as text, so numbers and dates
            // land in Excel as strings.
            string[] rows = clipboard.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Assessment");

                for (int r = 0; r < rows.Length; r++)
                {
                    string[] cols = rows[r].Split('\t');
                    for (int c = 0; c < cols.Length; c++)
                    {
                        // ClosedXML cells are 1-based, hence r + 1 and c + 1. The header line,
                        // clipboard row 0, becomes sheet row 1.
                        ws.Cell(r + 1, c + 1).Value = cols[c];
                    }
                }

                // RangeUsed is null for an empty sheet. Styling and the table are then skipped and
                // the empty workbook is still saved.
                var used = ws.RangeUsed();
                if (used != null)
                {
                    used.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    used.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                    used.Style.Font.FontName = "Calibri";
                    used.Style.Font.FontSize = 11;

                    // Header format
                    var header = ws.Range(1, 1, 1, used.ColumnCount());
                    header.Style.Font.Bold = true;
                    header.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    header.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                    header.Style.Fill.BackgroundColor = XLColor.FromHtml("#DBEAFE");

                    // Row bands
                    for (int r = 2; r <= used.RowCount(); r++)
                    {
                        // Even sheet rows from 2 onward get the band fill. With a header and five
                        // data rows, rows 2, 4 and 6 are shaded and 3 and 5 are not. The used
                        // range starts at row 1, so its row count equals the last sheet row
                        // number.
                        if (r % 2 == 0)
                            ws.Row(r).Style.Fill.BackgroundColor = XLColor.FromHtml("#F8FAFC");
                    }

                    // Freezing row 1 keeps the header visible while scrolling in Excel.
                    ws.SheetView.FreezeRows(1);
                    ws.Columns().AdjustToContents();

                    // CreateTable turns the used range into an Excel table whose headers come from
                    // row 1, and the theme is applied on top of the fills set above.
                    var xlTable = used.CreateTable();
                    xlTable.Theme = XLTableTheme.TableStyleMedium9;
                }

                // A false result returns without the success message.
                if (!ObvoTix.Helpers.BasicExcelHelper.TrySaveWorkbook(wb, sfd.FileName))
                    return;
            }

            MessageBox.Show("Master Data Excel export completed ✅", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Loads a workbook as a preview inside the grid. Each row becomes a new object of the
        /// grid's item type, is marked against the loaded rows, and is shown in their place until
        /// Apply or Cancel.
        /// </summary>
        private void ImportExcel_Click(object sender, RoutedEventArgs e)
        {
            var dg = this.dataGrid;
            if (dg == null)
            {
                MessageBox.Show("No DataGrid found in the current view.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (dg.ItemsSource == null)
            {
                MessageBox.Show("This DataGrid has no ItemsSource.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // For ObservableCollection<T> this yields T, the type every Excel row is created as.
            Type itemType = GetItemTypeFromItemsSource(dg.ItemsSource);
            if (itemType == null)
            {
                MessageBox.Show("Unsupported ItemsSource type. Use ObservableCollection<T>.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var ofd = new OpenFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx"
            };

            if (ofd.ShowDialog() != true) return;

            // Maps the header texts of the grid's visible columns to property names. Workbook
            // headers must match these texts, ignoring case.
            var headerMap = BuildGridHeaderToPropertyMap(dg);
            if (headerMap.Count == 0)
            {
                MessageBox.Show("No importable columns found.\nEnsure columns have ClipboardContentBinding or SortMemberPath.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            List<object> imported;
            try
            {
                // Only IOException is caught here, for example when the file cannot be opened.
                imported = LoadExcelIntoObjects(ofd.FileName, itemType, headerMap);
            }
            catch (IOException ex)
            {
                MessageBox.Show($"Import failed: {ex.Message}", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // An empty first sheet, or one holding only a header row, gives zero rows.
            if (imported.Count == 0)
            {
                MessageBox.Show("No valid rows found in Excel.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Store original state for Cancel option; a preview still open gives way to it first,
            // so the new file is compared with the loaded rows.
            if (_backupItemsSource != null)
                dg.ItemsSource = _backupItemsSource;
            _backupItemsSource = dg.ItemsSource;
            _importPreviewItems = imported;

            // Apply directly in DataGrid and highlight rows (NEW/EDITED)
            PreviewAndHighlight(dg, imported, headerMap);

            MessageBox.Show("Excel imported into the current grid (Preview Mode) ✅", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds the same preview as ImportExcel_Click, then offers to save every imported student
        /// row at once with one API upsert per row, whatever its NEW, EDITED or UNCHANGED mark.
        /// </summary>
        private async void ImportExcelDirectUpsert_Click(object sender, RoutedEventArgs e)
        {
            // Direct Import - loads rows into grid + offers immediate upsert
            var dg = this.dataGrid;
            if (dg == null)
            {
                MessageBox.Show("No DataGrid found in the current view.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (dg.ItemsSource == null)
            {
                MessageBox.Show("This DataGrid has no ItemsSource.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Type itemType = GetItemTypeFromItemsSource(dg.ItemsSource);
            if (itemType == null)
            {
                MessageBox.Show("Unsupported ItemsSource type. Use ObservableCollection<T>.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var ofd = new OpenFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                Title = "Select Excel file to import"
            };

            if (ofd.ShowDialog() != true) return;

            // The whole flow sits inside one catch-all that shows and logs the error, so failures
            // while reading the workbook or building the preview are reported too.
            try
            {
                var headerMap = BuildGridHeaderToPropertyMap(dg);
                if (headerMap.Count == 0)
                {
                    MessageBox.Show("No importable columns found.\nEnsure columns have ClipboardContentBinding or SortMemberPath.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Step 1: Load Excel into rows in the grid (preview)
                var imported = LoadExcelIntoObjects(ofd.FileName, itemType, headerMap);
                if (imported.Count == 0)
                {
                    MessageBox.Show("No valid rows found in Excel.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Store backup and preview rows; a preview still open gives way to the backup
                // first, so the new file is compared with the loaded rows.
                if (_backupItemsSource != null)
                    dg.ItemsSource = _backupItemsSource;
                _backupItemsSource = dg.ItemsSource;
                _importPreviewItems = imported;

                // Show rows inside DataGrid with highlighting (NEW/EDITED/UNCHANGED)
                PreviewAndHighlight(dg, imported, headerMap);

                // Shown before the Yes/No question. Answering No leaves the preview in the grid,
                // so Apply or Cancel can still be used.
                MessageBox.Show(
                    "Import preview has been loaded. Review the rows in the grid, then click Apply to commit or Cancel to discard.",
                    "Import Preview",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Step 2: Ask user to save directly (upsert) from previewed rows
                var studentModels = imported.OfType<ObvoTix.Models.Enrollment.StudentMasterClientModel>().ToList();
                
                // OfType drops rows of any other item type, so on a grid of another model the flow
                // stops here with the preview already shown.
                if (studentModels.Count == 0)
                {
                    MessageBox.Show("No valid student records found in imported data.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var result = MessageBox.Show(
                    "Preview loaded. Save these previewed rows directly to the database now?",
                    "Confirm Direct Import",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                // On No, the backup and the preview rows are kept as they are.
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                // Rows are sent as they stand, unchanged ones included. Restoring the saved
                // ItemsSource below makes the list reloaded by the upsert visible again.
                await UpsertStudentMasterDataAsync(studentModels);

                // Clear preview state after direct save; the grid shows the reloaded list again
                if (_backupItemsSource != null)
                    dg.ItemsSource = _backupItemsSource;
                ObvoTix.Helpers.ImportStatusStore.Clear();
                _importPreviewItems = null;
                _backupItemsSource = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Import failed: {ex.Message}", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                ObvoTix.Helpers.Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Sends each student in its own awaited call, one after another, and counts the results.
        /// Afterwards it reloads the view model's list and reports the totals.
        /// </summary>
        private async Task UpsertStudentMasterDataAsync(List<ObvoTix.Models.Enrollment.StudentMasterClientModel> studentModels)
        {
            var vm = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (vm == null)
            {
                MessageBox.Show("ViewModel not found.", "Upsert Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // A new client is created for each run of the upsert.
                var api = ObvoTix.Services.ApiClientFactory.CreateMasterClient();
                
                int successCount = 0;
                int failureCount = 0;
                var errors = new List<string>();

                // Process each student
                foreach (var student in studentModels)
                {
                    // A per-row try. An exception from one upsert counts as a failure for that
                    // student number and the remaining rows still go out.
                    try
                    {
                        // Create StudentUpsertDto
                        var upsertDto = new ObvoTix.DTOs.StudentUpsertDto
                        {
                            StudentNumber = student.StudentNumber,
                            FirstName = student.FirstName,
                            LastName = student.LastName,
                            OtherName = student.OtherName,
                            Gender = student.Gender,
                            Status = student.Status,
                            DefaultClass = student.DefaultClass,
                            DefaultHouse = student.DefaultHouse,
                            DefaultSection = student.DefaultSection,
                            Category = student.Category,
                            PaymentCode = student.PaymentCode,
                            LIN = student.LIN,
                            Section = student.Section,
                            Username = student.Username
                        };

                        // Call API upsert
                        var response = await api.UpsertMasterStudentAsync(upsertDto);

                        // A response with Success false is recorded under the student number,
                        // together with the server's message.
                        if (response.Success)
                        {
                            successCount++;
                        }
                        else
                        {
                            failureCount++;
                            errors.Add($"{student.StudentNumber}: {response.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        failureCount++;
                        errors.Add($"{student.StudentNumber}: {ex.Message}");
                    }
                }

                // Reload students from API and refresh grid
                await vm.LoadStudentsAsync();

                // Show result
                string resultMessage = $"✅ Import & Upsert Complete!\n\n" +
                    $"Successfully upserted: {successCount}\n" +
                    $"Failed: {failureCount}\n\n" +
                    $"DataGrid reloaded with latest data.";

                // At most five errors are listed. With eight failures, five lines are shown,
                // followed by "... and 3 more".
                if (failureCount > 0 && errors.Count > 0)
                {
                    resultMessage += $"\n\nErrors:\n{string.Join("\n", errors.Take(5))}";
                    if (errors.Count > 5)
                        resultMessage += $"\n... and {errors.Count - 5} more";
                }

                // The icon is a warning when any row failed and information otherwise.
                MessageBox.Show(
                    resultMessage,
                    "Import & Upsert Success",
                    MessageBoxButton.OK,
                    failureCount > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Reached when creating the client or reloading the list throws; per-row errors
                // never get here.
                MessageBox.Show(
                    $"❌ Failed to upsert student data.\n\n" +
                    $"Error: {ex.Message}\n\n" +
                    $"Please check if the WebAPI server is running.",
                    "Upsert Failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                ObvoTix.Helpers.Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Returns the first generic type argument of the source's runtime type, so
        /// ObservableCollection&lt;Student&gt; gives Student. A non-generic collection gives null
        /// and the import stops with a message.
        /// </summary>
        private Type GetItemTypeFromItemsSource(object itemsSource)
        {
            var t = itemsSource.GetType();
            if (t.IsGenericType)
                return t.GetGenericArguments().FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Builds the header-to-property map used by import. Hidden columns and blank headers are
        /// skipped, and a later column with the same header, in any letter case, overwrites an
        /// earlier one.
        /// </summary>
        private Dictionary<string, string> BuildGridHeaderToPropertyMap(System.Windows.Controls.DataGrid dg)
        {
            // returns: HeaderText -> PropertyPath
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var col in dg.Columns)
            {
                if (col.Visibility != Visibility.Visible) continue;

                // Headers given as TextBlocks are read from their Text, because ToString on the
                // element would not give the caption.
                string header = col.Header?.ToString()?.Trim() ?? "";
                if (col.Header is TextBlock tx)
                    header = tx.Text?.Trim() ?? "";

                if (string.IsNullOrWhiteSpace(header)) continue;

                string property = null;

                // 1) Try binding first (DataGridBoundColumn)
                if (col is DataGridBoundColumn bound)
                {
                    // The binding path is used as a property name exactly as written. A dotted
                    // path names a nested property that SetPropertyValue cannot find, so such a
                    // column imports nothing.
                    if (bound.Binding is System.Windows.Data.Binding b && b.Path != null)
                        property = b.Path.Path;
                }

                // 2) Try SortMemberPath (Template columns)
                if (string.IsNullOrWhiteSpace(property))
                {
                    // Template columns carry no Binding, so their SortMemberPath stands in for it.
                    if (col is DataGridTemplateColumn tmpl && !string.IsNullOrWhiteSpace(tmpl.SortMemberPath))
                        property = tmpl.SortMemberPath;
                }

                // 3) Fallback ClipboardContentBinding
                if (string.IsNullOrWhiteSpace(property))
                {
                    // Last resort for any kind of column.
                    if (col.ClipboardContentBinding is System.Windows.Data.Binding cb && cb.Path != null)
                        property = cb.Path.Path;
                }

                if (!string.IsNullOrWhiteSpace(property))
                    map[header] = property;
            }

            return map;
        }

        /// <summary>
        /// Reads the first worksheet. The first used row supplies the headers, and each later
        /// non-empty row becomes a new instance of itemType, filled from the columns whose header
        /// appears in gridMap.
        /// </summary>
        private List<object> LoadExcelIntoObjects(string filePath, Type itemType, Dictionary<string, string> gridMap)
        {
            var result = new List<object>();

            using (var wb = new XLWorkbook(filePath))
            {
                var ws = wb.Worksheet(1);
                var used = ws.RangeUsed();
                // An empty sheet gives an empty list.
                if (used == null) return result;

                var headerRow = used.FirstRowUsed();
                var colLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                
                // Column numbers here are relative to the used range, as is row.Cell below, so a
                // sheet whose data starts in column C still lines up. If the sheet repeats a
                // header, its right-most column wins.
                for (int c = 1; c <= headerRow.CellCount(); c++)
                {
                    var header = headerRow.Cell(c).GetString().Trim();
                    if (!string.IsNullOrWhiteSpace(header))
                        colLookup[header] = c;
                }

                // RowsUsed skips blank rows, and Skip(1) drops the header row.
                foreach (var row in used.RowsUsed().Skip(1))
                {
                    // The item type needs a public parameterless constructor.
                    var obj = Activator.CreateInstance(itemType);
                    if (obj == null) continue;

                    // Excel columns whose header is not in the grid are ignored. Grid columns
                    // missing from the sheet keep whatever value the constructor gave.
                    foreach (var header in colLookup.Keys)
                    {
                        if (!gridMap.TryGetValue(header, out var propName))
                            continue;

                        int colIndex = colLookup[header];
                        // Every cell is read as trimmed text, so values go through
                        // SetPropertyValue's parsing rather than keeping Excel's own cell types.
                        var cellVal = row.Cell(colIndex).GetString().Trim();

                        SetPropertyValue(obj, propName, cellVal);
                    }

                    result.Add(obj);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one cell's text into a property found by exact, case-sensitive name. A missing or
        /// read-only property is skipped without notice.
        /// </summary>
        private void SetPropertyValue(object obj, string propName, string rawValue)
        {
            var prop = obj.GetType().GetProperty(propName);
            if (prop == null || !prop.CanWrite) return;

            try
            {
                if (prop.PropertyType == typeof(string))
                {
                    prop.SetValue(obj, rawValue);
                }
                else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
                {
                    // A failed parse leaves the property at its current value; a blank cell simply
                    // fails to parse. Parsing uses the current culture, so "1,5" and "1.5" read
                    // differently depending on regional settings.
                    if (int.TryParse(rawValue, out var i)) prop.SetValue(obj, i);
                }
                else if (prop.PropertyType == typeof(double) || prop.PropertyType == typeof(double?))
                {
                    if (double.TryParse(rawValue, out var d)) prop.SetValue(obj, d);
                }
                else if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                {
                    if (DateTime.TryParse(rawValue, out var dt)) prop.SetValue(obj, dt);
                }
                else
                {
                    // Any other type receives the raw string. When the property cannot hold a
                    // string, SetValue throws and the catch below drops the value, so such columns
                    // keep their defaults.
                    prop.SetValue(obj, rawValue);
                }
            }
            catch
            {
                // ignore convert errors in this page
            }
        }

        /// <summary>
        /// Marks each imported row against the grid's current rows, then shows the imported rows in
        /// the grid instead. Marks are kept in ImportStatusStore for each row object.
        /// </summary>
        private void PreviewAndHighlight(
            System.Windows.Controls.DataGrid dg,
            List<object> imported,
            Dictionary<string, string> gridMap)
        {
            // Determine key field used by your item (required for compare)
            // For Master: StudentNumber is the key
            string keyProp = gridMap.Values.Contains("StudentNumber") ? "StudentNumber" : gridMap.Values.First();

            // snapshot of existing rows
            var existing = dg.ItemsSource.Cast<object>()
                .Where(x => x != System.Windows.Data.CollectionView.NewItemPlaceholder)
                .Where(x => GetPropertyValue(x, keyProp) != null)
                .GroupBy(x => GetPropertyValue(x, keyProp)?.ToString()?.Trim())
                .ToDictionary(g => g.Key, g => g.First());

            // The snapshot above skips the new-item placeholder and rows whose key is null, and
            // keeps the first row for each trimmed key. Marks from any earlier import are cleared
            // here before new ones are set.
            ObvoTix.Helpers.ImportStatusStore.Clear();

            foreach (var row in imported)
            {
                var key = GetPropertyValue(row, keyProp)?.ToString()?.Trim();

                // Both sides are trimmed, so an imported "0042" matches an existing " 0042 ". A
                // row with a blank key can never match and is marked NEW.
                if (string.IsNullOrWhiteSpace(key) || !existing.TryGetValue(key, out var oldItem))
                {
                    ObvoTix.Helpers.ImportStatusStore.SetStatus(row, "NEW");
                    continue;
                }

                // Every mapped column is compared, so a difference in any imported column marks
                // the row EDITED.
                bool changed = HasChanges(oldItem, row, gridMap.Values.ToList());
                ObvoTix.Helpers.ImportStatusStore.SetStatus(row, changed ? "EDITED" : "UNCHANGED");
            }

            // Replace grid content with imported preview rows
            var listType = typeof(ObservableCollection<>).MakeGenericType(imported[0].GetType());
            // imported[0] exists because both callers return early on an empty list. The
            // collection's element type is that first row's type.
            var newCol = (System.Collections.IList)Activator.CreateInstance(listType);

            foreach (var item in imported)
                newCol.Add(item);

            // Assigning ItemsSource here replaces the XAML binding to Students. From now on the
            // grid shows this collection until ItemsSource is assigned again, as Cancel Import,
            // Apply Import and a direct upsert do with the saved source.
            dg.ItemsSource = newCol;
        }

        /// <summary>
        /// Looks up a public property by exact name and returns null when none exists, so
        /// HasChanges treats a missing property as empty text.
        /// </summary>
        private object GetPropertyValue(object obj, string propName)
        {
            var p = obj.GetType().GetProperty(propName);
            return p?.GetValue(obj);
        }

        /// <summary>
        /// Compares values as trimmed, ordinal, case-sensitive text, with null read as empty. "Ann
        /// " against "Ann" is unchanged, "ann" against "Ann" is changed, and null against "" is
        /// unchanged.
        /// </summary>
        private bool HasChanges(object oldObj, object newObj, List<string> props)
        {
            foreach (var p in props)
            {
                var oldV = GetPropertyValue(oldObj, p)?.ToString()?.Trim() ?? "";
                var newV = GetPropertyValue(newObj, p)?.ToString()?.Trim() ?? "";
                if (!string.Equals(oldV, newV, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hands only the NEW and EDITED preview rows to the view model, reloads from the server,
        /// then restores the grid's original source.
        /// </summary>
        private async void ApplyImport_Click(object sender, RoutedEventArgs e)
        {
            var dg = this.dataGrid;
            if (dg == null)
            {
                MessageBox.Show("No DataGrid found in current view.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_importPreviewItems == null || _importPreviewItems.Count == 0)
            {
                MessageBox.Show("No imported preview found. Import Excel first.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only apply rows with NEW/EDITED status
            var rowsToApply = _importPreviewItems
                .Where(x =>
                {
                    // Marks are looked up by row object, so these must be the same instances that
                    // PreviewAndHighlight marked.
                    var status = ObvoTix.Helpers.ImportStatusStore.GetStatus(x);
                    return status == "NEW" || status == "EDITED";
                })
                .ToList();

            if (rowsToApply.Count == 0)
            {
                MessageBox.Show("No NEW or EDITED rows to apply.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // For Master page the model type is StudentMasterClientModel
            var firstRow = rowsToApply.First();
            
            // Only the first row's type is checked; all rows come from a single import of one item
            // type.
            if (!(firstRow is ObvoTix.Models.Enrollment.StudentMasterClientModel))
            {
                MessageBox.Show("Apply Import is only implemented for Master Datagrid for now.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Typed path
            var vm = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (vm == null)
            {
                MessageBox.Show("StudentMasterViewModel not found.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var typedRows = rowsToApply.Cast<ObvoTix.Models.Enrollment.StudentMasterClientModel>().ToList();
            try
            {
                // If this throws, the message is shown and the preview with its marks stays in
                // place, so Apply can be tried again or the import cancelled.
                await vm.ApplyImportedRowsAsync(typedRows);
                await vm.LoadStudentsAsync(); // refresh from API
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error applying import: {ex.Message}", "Apply Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Clear highlight/status and preview state; the grid shows the reloaded list again
            if (_backupItemsSource != null)
                dg.ItemsSource = _backupItemsSource;
            ObvoTix.Helpers.ImportStatusStore.Clear();
            _importPreviewItems = null;
            _backupItemsSource = null;
        }

        /// <summary>
        /// Puts back the saved ItemsSource and drops the marks and preview rows. With no preview
        /// open, only the marks are cleared and the message shown.
        /// </summary>
        private void CancelImport_Click(object sender, RoutedEventArgs e)
        {
            var dg = this.dataGrid;
            if (dg == null) return;

            if (_backupItemsSource != null)
                dg.ItemsSource = _backupItemsSource;

            ObvoTix.Helpers.ImportStatusStore.Clear();
            _importPreviewItems = null;
            _backupItemsSource = null;

            MessageBox.Show("Import preview cancelled.", "Cancel Import", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void PrintPreview_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the view model's PDF export command if it exists and can execute; otherwise the
        /// click does nothing.
        /// </summary>
        private void ExportPdf_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel?.ExportPdfCommand != null && viewModel.ExportPdfCommand.CanExecute(null))
                viewModel.ExportPdfCommand.Execute(null);
        }
        
        // Load button click handler - fetches students and updates grid
        private async void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other reload paths, this one resets paging, clears the rows and awaits
            // the load before reporting the count.
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel != null)
            {
                try
                {
                    // IsLoading covers the whole sequence and is reset in finally, and while it is
                    // set the scroll handler does not ask for more rows.
                    viewModel.IsLoading = true;
                    viewModel.ResetPagination();
                    viewModel.Students.Clear();
                    
                    // Load students - this will update the grid via ItemsSource binding
                    await viewModel.LoadStudentsAsync();
                    
                    // The count is taken after the awaited load, so it is the number of rows now
                    // held, not the server's total.
                    viewModel.StatusMessage = $"Loaded {viewModel.Students.Count} {viewModel.StatusFilter} students";
                    
                    // Show success toast notification
                    await viewModel.ShowToast($"Loaded {viewModel.Students.Count} records", "success", 2000);
                }
                catch (Exception ex)
                {
                    viewModel.StatusMessage = $"Error loading data: {ex.Message}";
                    await viewModel.ShowToast($"Error: {ex.Message}", "error", 3000);
                }
                finally
                {
                    viewModel.IsLoading = false;
                }
            }
        }

        private void StudentPhotos_Click(object sender, RoutedEventArgs e)
        {
            new StudentPhotosPage { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Adds numbered, unsaved rows to the top of the grid, one per confirmation, and loops
        /// while "Add another" is ticked.
        /// </summary>
        private async void AddNewRowAtTop_Click(object sender, RoutedEventArgs e)
        {
            // Step-by-step flow with OK confirmation first
            var vm = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (vm == null) return;

            bool addAnother = true;
            while (addAnother)
            {
                try
                {
                    // IsLoading stays true while the number is fetched and the confirmation dialog
                    // is open.
                    vm.IsLoading = true;
                    vm.StatusMessage = "Creating new student...";

                    // Step 1: Generate next student number first
                    string newStudentNumber = await GenerateNextStudentNumberAsync(vm);

                    // Step 2: Simple OK/Cancel confirmation with add-another option
                    var confirmDialog = new Window
                    {
                        Title = "Confirm New Student",
                        Width = 420,
                        Height = 340,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this,
                        ResizeMode = ResizeMode.NoResize,
                        WindowStyle = WindowStyle.SingleBorderWindow
                    };

                    var panel = new StackPanel { Margin = new Thickness(20) };
                    
                    var headerText = new TextBlock
                    {
                        Text = "Create New Student?",
                        FontSize = 18,
                        FontWeight = FontWeights.Bold,
                        Margin = new Thickness(0, 0, 0, 15)
                    };
                    
                    var infoText = new TextBlock
                    {
                        Text = $"Student Number: {newStudentNumber}\nStatus: ACTIVE\n\nClick OK to create and add to grid for editing.",
                        FontSize = 13,
                        Margin = new Thickness(0, 0, 0, 10)
                    };
                    
                    var addAnotherCheck = new CheckBox
                    {
                        Content = "Add another after this",
                        Margin = new Thickness(0, 10, 0, 20),
                        IsChecked = false
                    };

                    var btnPanel = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right
                    };

                    var btnOk = new System.Windows.Controls.Button
                    {
                        Content = "OK - Create Student",
                        Width = 140,
                        Height = 35,
                        Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80)),
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = FontWeights.Bold,
                        Margin = new Thickness(0, 0, 10, 0)
                    };

                    var btnCancel = new System.Windows.Controls.Button
                    {
                        Content = "Cancel",
                        Width = 80,
                        Height = 35
                    };

                    // Setting DialogResult on a window shown with ShowDialog closes it and makes
                    // ShowDialog return that value.
                    btnOk.Click += (s, args) =>
                    {
                        confirmDialog.DialogResult = true;
                    };

                    btnCancel.Click += (s, args) =>
                    {
                        confirmDialog.DialogResult = false;
                    };

                    btnPanel.Children.Add(btnOk);
                    btnPanel.Children.Add(btnCancel);

                    panel.Children.Add(headerText);
                    panel.Children.Add(infoText);
                    panel.Children.Add(addAnotherCheck);
                    panel.Children.Add(btnPanel);

                    confirmDialog.Content = panel;

                    // Cancel, or closing the window with its close button, ends the loop without
                    // adding a row.
                    if (confirmDialog.ShowDialog() != true)
                    {
                        vm.StatusMessage = "Cancelled";
                        break;
                    }

                    // Ticking the box makes the loop fetch a new number and ask again. The
                    // inserted row is in vm.Students, so the next number takes it into account: if
                    // the highest sequence is 41, the first pass inserts 0042 and the second 0043,
                    // although neither is saved yet.
                    addAnother = addAnotherCheck.IsChecked == true;

                    // The numbered row goes to the top of the grid, unsaved (dirty), so Save
                    // creates it once the names are filled in.
                    vm.Students.Insert(0, new ObvoTix.Models.Enrollment.StudentMasterClientModel { StudentNumber = newStudentNumber, Status = "ACTIVE", IsNewRecord = true });
                    vm.StatusMessage = $"Added {newStudentNumber} at the top; fill in the names, then Save";
                }
                catch (Exception ex)
                {
                    // Any error shows a toast and ends the loop.
                    vm.StatusMessage = $"✗ Error: {ex.Message}";
                    await vm.ShowToast($"Error: {ex.Message}", "error", 3000);
                    addAnother = false;
                }
                finally
                {
                    vm.IsLoading = false;
                }
            }
        }
        
        /// <summary>
        /// The next number is one past the highest trailing sequence among the grid's rows and the
        /// server's master list (the grid holds only the pages loaded so far), skipping empty and
        /// "NEW" numbers, with the current year's two digits in front. The year part of existing
        /// numbers is not compared, so the highest sequence of any year wins.
        /// </summary>
        private async Task<string> GenerateNextStudentNumberAsync(ObvoTix.ViewModels.StudentMasterViewModel vm)
        {
            // Any exception here, including a failed server call, falls back to sequence 0001 for
            // the current year.
            try
            {
                // Grid rows come first, then the full master list from the server; empty numbers
                // and the "NEW" marker are left out.
                var existingNumbers = vm.Students
                    .Select(s => s.StudentNumber)
                    .Concat((await ObvoTix.Services.StudentsApiClient.CreateDefault().LoadMasterStudentsAsync()).Select(s => s.StudentNumber))
                    .Where(n => !string.IsNullOrEmpty(n) && n != "NEW")
                    .ToList();

                if (existingNumbers.Count > 0)
                {
                    // Numbers without a readable last part drop out, and OrderByDescending
                    // followed by FirstOrDefault picks the largest sequence.
                    var maxSequence = existingNumbers
                        .Select(n => ExtractSequencePart(n))
                        .Where(n => n.HasValue)
                        .OrderByDescending(n => n ?? 0)
                        .FirstOrDefault();

                    if (maxSequence.HasValue)
                    {
                        // CYVIVAN-YY-XXXX format with current year suffix
                        var yearSuffix = DateTime.Now.ToString("yy");
                        // Example: "CYVIVAN-24-0041" and "CYVIVAN-25-0007" give a sequence of
                        // 42, written as "0042". D4 pads to at least four digits, so 10000 stays
                        // five digits.
                        return $"CYVIVAN-{yearSuffix}-{(maxSequence.Value + 1):D4}";
                    }
                }

                // Fallback to the first number of the year
                var defaultYear = DateTime.Now.ToString("yy");
                // Reached when no existing number has a readable sequence.
                return $"CYVIVAN-{defaultYear}-0001";
            }
            catch
            {
                // Fallback to the first number of the year
                var year = DateTime.Now.ToString("yy");
                return $"CYVIVAN-{year}-0001";
            }
        }

        /// <summary>
        /// Returns the integer after the last dash when the number has at least three
        /// dash-separated parts. "X-25-0041" gives 41, while "X-0041" and "X-25-00A1" give null.
        /// </summary>
        private int? ExtractSequencePart(string studentNumber)
        {
            if (string.IsNullOrEmpty(studentNumber))
                return null;

            var parts = studentNumber.Split('-');
            if (parts.Length >= 3 && int.TryParse(parts[^1], out int seq))
                return seq;

            return null;
        }

        /// <summary>
        /// Takes over Ctrl+C and Ctrl+V in the grid. Modifiers must be exactly Control, so
        /// Ctrl+Shift+C falls through to the default handling. Marking the event handled keeps the
        /// grid's built-in copy and paste from also running.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var dg = sender as System.Windows.Controls.DataGrid;
            if (dg == null) return;

            // Handle Ctrl+C
            if (e.Key == System.Windows.Input.Key.C && 
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                CopySelectedCellsToClipboard(dg);
                e.Handled = true;
            }
            // Handle Ctrl+V
            else if (e.Key == System.Windows.Input.Key.V && 
                     System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                PasteFromClipboard(dg);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the selected cells as tab-separated rows with CRLF between them, without a header
        /// row.
        /// </summary>
        private void CopySelectedCellsToClipboard(System.Windows.Controls.DataGrid dataGrid)
        {
            var selectedCells = dataGrid.SelectedCells;
            if (selectedCells.Count == 0) return;

            // Group cells by row
            var rowGroups = new System.Collections.Generic.List<string>();
            // Rows come out in the order their first cell appears in SelectedCells. Within a row,
            // cells follow the column collection's order, not the display order after columns are
            // reordered.
            foreach (var row in selectedCells.Select(c => c.Item).Distinct())
            {
                var rowCells = selectedCells.Where(c => c.Item == row)
                    .OrderBy(c => dataGrid.Columns.IndexOf(c.Column))
                    .Select(c => GetCellDisplayValue(c));
                rowGroups.Add(string.Join("\t", rowCells));
            }

            string clipboardText = string.Join("\r\n", rowGroups);
            if (!string.IsNullOrEmpty(clipboardText))
            {
                System.Windows.Clipboard.SetText(clipboardText);
            }
        }

        /// <summary>
        /// Returns the raw bound property value as text, ignoring any StringFormat or converter on
        /// the binding. Template columns and dotted paths give an empty string.
        /// </summary>
        private string GetCellDisplayValue(System.Windows.Controls.DataGridCellInfo cell)
        {
            // Get the display value of the cell
            var column = cell.Column as System.Windows.Controls.DataGridBoundColumn;
            if (column?.Binding is System.Windows.Data.Binding binding)
            {
                var path = binding.Path?.Path;
                if (!string.IsNullOrEmpty(path) && cell.Item != null)
                {
                    var prop = cell.Item.GetType().GetProperty(path);
                    return prop?.GetValue(cell.Item)?.ToString() ?? "";
                }
            }
            return "";
        }

        /// <summary>
        /// Pastes only the first clipboard line. Its tab-separated values go onto the selected
        /// cells by column offset from the first selected cell, and the same values go into every
        /// selected row.
        /// </summary>
        private void PasteFromClipboard(System.Windows.Controls.DataGrid dataGrid)
        {
            if (!System.Windows.Clipboard.ContainsText()) return;

            var clipboardText = System.Windows.Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(clipboardText)) return;

            var selectedCells = dataGrid.SelectedCells;
            if (selectedCells.Count == 0) return;

            // Split clipboard into rows and columns
            var rows = clipboardText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length == 0) return;

            var firstRowCells = rows[0].Split('\t');
            
            // Get the first selected cell
            var firstCell = selectedCells[0];
            // firstRowIndex only confirms that the cell's item is in the grid; row offsets are
            // never used.
            var firstRowIndex = dataGrid.Items.IndexOf(firstCell.Item);
            var firstColIndex = dataGrid.Columns.IndexOf(firstCell.Column);

            if (firstRowIndex < 0 || firstColIndex < 0) return;

            // Apply paste value to all selected cells
            int pastedCount = 0;
            var columns = dataGrid.Columns.ToList();
            
            for (int i = 0; i < selectedCells.Count; i++)
            {
                var cellInfo = selectedCells[i];
                var cellRowIndex = dataGrid.Items.IndexOf(cellInfo.Item);
                var cellColIndex = columns.IndexOf(cellInfo.Column);

                if (cellRowIndex < 0 || cellColIndex < 0) continue;

                // Calculate offset from first selected cell
                int colOffset = cellColIndex - firstColIndex;
                
                // Check if offset is within pasted values range
                if (colOffset < 0 || colOffset >= firstRowCells.Length) continue;

                // Example of the offset test above: clipboard "A\tB", first selected cell in
                // column 2, selection over columns 2 to 4 on three rows. Column 2 cells get "A"
                // and column 3 cells get "B" on all three rows. Column 4 has offset 2, past the
                // two values, and is skipped, as are cells left of the first selected cell.
                var item = cellInfo.Item;
                if (item == null) continue;

                var column = columns[cellColIndex];
                var propertyName = GetBindingPropertyName(column);

                if (propertyName != null)
                {
                    var prop = item.GetType().GetProperty(propertyName);
                    if (prop != null && prop.CanWrite)
                    {
                        // The pasted text is trimmed and converted to the property's type; blank
                        // text becomes null.
                        var newValue = ConvertPasteValue(firstRowCells[colOffset].Trim(), prop.PropertyType);
                        // Written straight to the model by reflection, not through a cell edit, so
                        // the edit events and the editing flag play no part.
                        prop.SetValue(item, newValue);
                        pastedCount++;
                    }
                }
            }

            // Update the ViewModel
            var viewModel = this.DataContext as ObvoTix.ViewModels.StudentMasterViewModel;
            if (viewModel != null)
            {
                viewModel.StatusMessage = $"Pasted value to {pastedCount} cell(s)";
            }
        }

        /// <summary>
        /// Resolves a column's property like the import map's first two steps, but without the
        /// ClipboardContentBinding fallback. A template column yields its SortMemberPath, which may
        /// be empty.
        /// </summary>
        private string? GetBindingPropertyName(System.Windows.Controls.DataGridColumn column)
        {
            if (column is System.Windows.Controls.DataGridBoundColumn boundColumn)
            {
                if (boundColumn.Binding is System.Windows.Data.Binding binding)
                {
                    return binding.Path?.Path;
                }
            }
            if (column is System.Windows.Controls.DataGridTemplateColumn templateColumn)
            {
                return templateColumn.SortMemberPath;
            }
            return null;
        }

        /// <summary>
        /// Empty text gives null, and int, double and DateTime values that fail to parse give null
        /// as well. Any other type gets the trimmed string unchanged. Parsing uses the current
        /// culture.
        /// </summary>
        private object? ConvertPasteValue(string value, Type targetType)
        {
            if (string.IsNullOrEmpty(value)) return null;
            
            try
            {
                if (targetType == typeof(string))
                    return value;

                if (targetType == typeof(int) || targetType == typeof(int?))
                {
                    return int.TryParse(value, out int i) ? i : null;
                }

                if (targetType == typeof(double) || targetType == typeof(double?))
                {
                    return double.TryParse(value, out double d) ? d : null;
                }

                if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
                {
                    return DateTime.TryParse(value, out DateTime dt) ? dt : null;
                }

                return value;
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Opens the bulk insert window modally; the master grid is not reloaded when it closes.
        /// </summary>
        private void BulkInsertButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new BulkInsertPage
            {
                Owner = Window.GetWindow(this)
            };
            window.ShowDialog(); // Modal - user must complete before returning
        }
    }
}
