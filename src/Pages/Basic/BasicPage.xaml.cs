/*
 * Code-behind for a WPF window that shows a student register in a DataGrid bound to a
 * StudentBasicViewModel, which it creates and then reads back from DataContext. Data loads once on
 * the first Loaded event and reloads after a confirmed edit dialog, after the missing-students
 * dialog shrinks its list, and after an import is applied or cancelled. The grid handlers add
 * single-click editing, Ctrl+C copy as tab-separated text, and Ctrl+V, which writes one value into
 * every selected cell of a column through reflection on the column's binding path. An Excel import
 * fills _importPreviewItems and shows an overlay. Applying it saves only rows that
 * ImportStatusStore marks NEW or EDITED, then reloads, and ResetImportState closes the preview.
 * The btnLoad.IsEnabled flag and _missingDialogOpen together keep the missing-students dialog from
 * opening twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ObvoTix.Helpers;
using ObvoTix.Pages;
using ObvoTix.Pages.Enrollment;
using ObvoTix.ViewModels;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using System.IO;

namespace ObvoTix.Pages.Basic
{
    public partial class BasicPage : Window
    {
        /// <summary>
        /// Set on the first Loaded event so the initial LoadDataAsync runs only once, since WPF can
        /// raise Loaded again when the window is re-added to a visual tree.
        /// </summary>
        private bool _initialLoadStarted;
        /// <summary>
        /// Captures the grid's ItemsSource when an import preview opens; ResetImportState sets it
        /// back to null.
        /// </summary>
        private IEnumerable? _backupItemsSource;
        private IList? _backupList;
        /// <summary>
        /// Rows read from Excel for the active preview, or null when no preview is open;
        /// ApplyImport_Click filters these, and ResetImportState clears them.
        /// </summary>
        private List<object>? _importPreviewItems;
        /// <summary>
        /// True while ShowMissingStudentsDialogAsync is running, so a second call returns at once
        /// instead of opening another dialog.
        /// </summary>
        private bool _missingDialogOpen;

        public BasicPage()
        {
            InitializeComponent();
            // The edit-request subscription made here is paired with the unsubscription in
            // BasicPage_Closed.
            DataContext = new StudentBasicViewModel();
            ((StudentBasicViewModel)DataContext).EditStudentRequested += OnEditStudentRequested;
            
            // Loading is deferred to the Loaded event instead of running in the constructor.
            Loaded += BasicPage_Loaded;
            Closed += BasicPage_Closed;
        }

        // ══════════════════════════════════════════════════════════════════════
        // DATAGRID CELL EDITING
        // ══════════════════════════════════════════════════════════════════════

        /// <summary>
        /// Handle single left-click to begin editing of a DataGrid cell without making the row selected.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Find the cell that was clicked using the visual tree
            DependencyObject? depObject = (DependencyObject?)e.OriginalSource;
            
            // The click usually lands on an element inside the cell template, so this walks up the
            // visual parents until it reaches a DataGridCell or runs out of parents.
            while (depObject != null && !(depObject is DataGridCell))
            {
                depObject = VisualTreeHelper.GetParent(depObject);
            }

            DataGridCell? cell = depObject as DataGridCell;
            // Clicks outside any cell, or on a cell that is already editing, are left to the
            // grid's normal mouse handling.
            if (cell != null && !cell.IsEditing)
            {
                DataGrid dataGrid = sender as DataGrid;
                
                // Don't change selection, just focus and enter edit mode
                if (!cell.IsFocused)
                {
                    // Focusing the cell makes it the grid's current cell, which is the cell
                    // BeginEdit puts into edit mode.
                    cell.Focus();
                }

                dataGrid.BeginEdit();
                
                // Open ComboBox dropdown if it's a combo box column
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued at Background priority so the editing template has been generated
                    // before this searches it for a ComboBox; cells without one are left as they
                    // are.
                    ComboBox combo = FindVisualChild<ComboBox>(cell);
                    if (combo != null)
                    {
                        combo.IsDropDownOpen = true;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Helper to find visual child of type T in the visual tree
        /// </summary>
        private T? FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search in which each child is tested before its own descendants, so the
            // first match in child order wins at any depth; returns null when nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                
                if (child is T t)
                {
                    return t;
                }
                
                T? childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// The guard flag is set before the await, so a Loaded event raised during the first load
        /// also returns early.
        /// </summary>
        private async void BasicPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initialLoadStarted)
            {
                return;
            }

            _initialLoadStarted = true;

            if (DataContext is StudentBasicViewModel vm)
            {
                await vm.LoadDataAsync();
            }
        }

        /// <summary>
        /// Removing the handler drops the view model's delegate reference to this window once it
        /// closes.
        /// </summary>
        private void BasicPage_Closed(object? sender, EventArgs e)
        {
            if (DataContext is StudentBasicViewModel vm)
            {
                vm.EditStudentRequested -= OnEditStudentRequested;
            }
        }

        /// <summary>
        /// Opens the edit form in a new modal window owned by this one, pre-filled from the row
        /// that raised the request.
        /// </summary>
        private async void OnEditStudentRequested(StudentBasicClientModel student)
        {
            var form = new StudentBasicForm();
            form.LoadStudentData(student);

            var dialog = new Window
            {
                Title = $"Edit Student - {student.FirstName} {student.LastName}",
                Content = form,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.SingleBorderWindow,
                Width = 1200,
                Height = 700
            };

            // ShowDialog blocks until the dialog closes; only a true result reloads the grid, so
            // cancelling or closing the window leaves the data untouched.
            if (dialog.ShowDialog() == true)
            { 
                // refresh data after edit
                var vm = DataContext as StudentBasicViewModel;
                if (vm != null)
                {
                    await vm.LoadDataAsync();
                }
            }
        }

        /// <summary>
        /// The three key checks are independent. Down is not marked handled, so the grid still
        /// moves the selection after the commit, whereas Ctrl+C and Ctrl+V replace the grid's own
        /// handling.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handle Down key to commit the edit on the last row
            if (sender is DataGrid dataGrid && e.Key == Key.Down)
            {
                // This applies only when the selected row is the last item, for example
                // SelectedIndex 9 of 10 items; the whole row's edit is committed there before the
                // key is processed.
                if (dataGrid.Items.Count > 0 && dataGrid.SelectedIndex == dataGrid.Items.Count - 1)
                {
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                }
            }

            // Handle Ctrl+C to copy selected cells
            if (sender is DataGrid dataGridCopy && e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CopySelectedCellsToClipboard(dataGridCopy);
                e.Handled = true;
            }

            // Handle Ctrl+V paste to multiple cells
            if (sender is DataGrid dataGridPaste && e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                HandlePasteToMultipleCells(dataGridPaste);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds clipboard text with one line per row and tab-separated cell values, and leaves
        /// the clipboard unchanged when nothing is selected.
        /// </summary>
        private void CopySelectedCellsToClipboard(DataGrid dataGrid)
        {
            var selectedCells = dataGrid.SelectedCells;
            if (selectedCells.Count == 0)
            {
                return;
            }

            var rows = new List<string>();
            // Rows keep the order of their first appearance in SelectedCells, while cells within a
            // row are sorted by grid column index. Selecting Name and then Id in a grid where Id
            // comes first gives "Id\tName".
            var distinctRows = selectedCells.Select(c => c.Item).Distinct().ToList();

            foreach (var row in distinctRows)
            {
                var cellsInRow = selectedCells
                    .Where(c => c.Item == row)
                    .OrderBy(c => dataGrid.Columns.IndexOf(c.Column))
                    .Select(c => GetCellDisplayValue(c));
                
                rows.Add(string.Join("\t", cellsInRow));
            }

            // Rows are joined with CRLF; two rows of two cells give "a\tb\r\nc\td".
            string clipboardText = string.Join("\r\n", rows);
            // A single selected cell with an empty value produces empty text, and the clipboard is
            // then left as it was.
            if (!string.IsNullOrEmpty(clipboardText))
            {
                System.Windows.Clipboard.SetText(clipboardText);
            }
        }

        /// <summary>
        /// Reads the bound property straight from the row by reflection instead of the displayed
        /// text, so converters and StringFormat are not applied. A dotted path such as "A.B"
        /// matches no property and gives "", as do template columns and null values.
        /// </summary>
        private string GetCellDisplayValue(DataGridCellInfo cell)
        {
            if (cell.Column is DataGridBoundColumn boundColumn)
            {
                if (boundColumn.Binding is Binding binding)
                {
                    if (binding.Path?.Path != null)
                    {
                        var item = cell.Item;
                        if (item != null)
                        {
                            var prop = item.GetType().GetProperty(binding.Path.Path);
                            return prop?.GetValue(item)?.ToString() ?? "";
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Writes the first line of the clipboard text into every selected cell that shares the
        /// first selected cell's column.
        /// </summary>
        private void HandlePasteToMultipleCells(DataGrid dataGrid)
        {
            try
            {
                if (!System.Windows.Clipboard.ContainsText())
                {
                    return;
                }

                string clipboardText = System.Windows.Clipboard.GetText();
                if (string.IsNullOrWhiteSpace(clipboardText))
                {
                    return;
                }

                var selectedCells = dataGrid.SelectedCells;
                if (selectedCells.Count == 0)
                {
                    return;
                }

                // Get the column of the first selected cell; a read-only column takes no paste
                var firstCell = selectedCells[0];
                // Only the column of SelectedCells[0] is filled; selected cells in other columns
                // are skipped by the loop below.
                var column = firstCell.Column;
                if (column.IsReadOnly)
                {
                    return;
                }

                // Get the property name from binding
                string? propertyName = GetBindingPropertyName(column);
                if (propertyName == null)
                {
                    return;
                }

                // Get value from clipboard (take first line if multiline)
                string pasteValue = clipboardText.Split('\n')[0].Split('\r')[0].Trim();
                
                // Apply to all selected cells in this same column
                int appliedCount = 0;
                // For example, 8 selected cells with 5 in the first column and 3 in another write
                // 5 cells and report "Pasted value to 5 cell(s)".
                foreach (var cell in selectedCells)
                {
                    if (cell.Column == column && cell.Item != null)
                    {
                        object? rowData = cell.Item;
                        var prop = rowData.GetType().GetProperty(propertyName);
                        
                        if (prop != null && prop.CanWrite)
                        {
                            // Text that cannot be parsed for the property type converts to null
                            // before it is written.
                            object? convertedValue = ConvertValue(pasteValue, prop.PropertyType);
                            // The value is set directly on the row object, so it does not go
                            // through the grid's edit and commit cycle.
                            prop.SetValue(rowData, convertedValue);
                            appliedCount++;
                        }
                    }
                }

                // Update status
                var viewModel = DataContext as StudentBasicViewModel;
                if (viewModel != null)
                {
                    viewModel.StatusMessage = $"Pasted value to {appliedCount} cell(s)";
                }
            }
            catch (Exception ex)
            {
                // Any exception in the paste path, including clipboard access errors, is reported
                // in a message box instead of propagating.
                System.Windows.MessageBox.Show(
                    $"Paste failed: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns null for columns that are not bound columns, and for bindings other than a plain
        /// Binding such as a MultiBinding.
        /// </summary>
        private string? GetBindingPropertyName(DataGridColumn column)
        {
            if (column is DataGridBoundColumn boundColumn)
            {
                if (boundColumn.Binding is Binding binding)
                {
                    return binding.Path?.Path;
                }
            }
            return null;
        }

        /// <summary>
        /// An empty string gives null. Strings pass through unchanged; int, int?, DateTime and
        /// DateTime? use TryParse and give null on failure; other types use Convert.ChangeType, so
        /// "12" becomes 12m for decimal.
        /// </summary>
        private object? ConvertValue(string value, Type targetType)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                if (targetType == typeof(string))
                {
                    return value;
                }
                else if (targetType == typeof(int) || targetType == typeof(int?))
                {
                    if (int.TryParse(value, out int intVal))
                    {
                        return intVal;
                    }
                    return null;
                }
                else if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
                {
                    // DateTime.TryParse reads the text with the current culture's date format.
                    if (DateTime.TryParse(value, out DateTime dateVal))
                    {
                        return dateVal;
                    }
                    return null;
                }
                else
                {
                    // Convert.ChangeType throws for Nullable targets such as double?, and the
                    // catch below turns that into null.
                    return Convert.ChangeType(value, targetType);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Auto-populate AcademicYear and Term in new rows
        /// </summary>
        private void DataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            // Only StudentBasicClientModel rows are pre-filled: the current year as text, term "1"
            // and status "ACTIVE".
            if (e.NewItem is StudentBasicClientModel newStudent)
            {
                newStudent.AcademicYear = DateTime.Now.Year.ToString();
                newStudent.Term = "1";
                newStudent.Status = "ACTIVE";
            }
        }

        private void btnToggleRibbon_Click(object sender, RoutedEventArgs e)
        {
            // The ribbon is found by name at run time; if either the ribbon or the button is
            // missing, the click does nothing.
            var ribbon = this.FindName("ribbonTabControl") as TabControl;
            var btn = sender as Button;
            if (ribbon != null && btn != null)
            {
                bool isVisible = ribbon.Visibility == Visibility.Visible;
                ribbon.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
                // The button text names the action the next click will perform.
                btn.Content = isVisible ? "Show Ribbon" : "Hide Ribbon";
            }
        }

        private void tabToggle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ribbon = this.FindName("ribbonTabControl") as TabControl;
            var icon = this.FindName("toggleIcon") as TextBlock;
            if (ribbon != null)
            {
                // Toggles the same ribbon visibility as btnToggleRibbon_Click, so the two controls
                // stay consistent with each other.
                ribbon.Visibility = ribbon.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                if (icon != null)
                {
                    // ▲ is shown while the ribbon is visible and ▼ while it is collapsed.
                    icon.Text = ribbon.Visibility == Visibility.Visible ? "▲" : "▼";
                }
            }
            e.Handled = true; // Prevent tab expansion from hiding if clicked on the icon
        }

        private void cmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (StudentBasicViewModel)DataContext;
            // Resetting to page 1 makes the reload start from the first page under the new page
            // size; the load is not awaited, so the handler returns before it finishes.
            vm.CurrentPage = 1; // Reset to page 1
            vm.LoadDataAsync();
        }

        private void txtPageNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter with text that parses as an integer triggers navigation; the page task is
            // started but not awaited.
            if (e.Key == Key.Enter && sender is TextBox tb && int.TryParse(tb.Text, out int pageNum))
            {
                ((StudentBasicViewModel)DataContext).GoToPageAsync(pageNum);
            }
        }

        // ====================== EXISTING EVENT HANDLERS ======================

        private void NavigateToSubjectsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Save goes first to the AssessmentSubjectsViewModel hosted in MainContentControl when
            // its SaveCommand can run. Any missing link in the null-conditional chain falls
            // through to this window's own SaveCommand.
            if ((((FindName("MainContentControl") as ContentControl)?.Content as FrameworkElement)?.DataContext as AssessmentSubjectsViewModel)?.SaveCommand is System.Windows.Input.ICommand cmd && cmd.CanExecute(null))
            {
                cmd.Execute(null);
                return;
            }
            if (DataContext is StudentBasicViewModel vm && vm.SaveCommand.CanExecute(null))
                vm.SaveCommand.Execute(null);
        }

        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // The filter bar moves 100 units per click, while the school bar below moves 50.
            if (FilterScrollViewer != null)
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset - 100);
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (FilterScrollViewer != null)
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset + 100);
        }

        private void FilterScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LeftScrollButton != null && RightScrollButton != null && FilterScrollViewer != null)
            {
                // The left button shows only when scrolled away from the start, and the right
                // button only while more content remains. When the content fits, ScrollableWidth
                // is 0 and both buttons collapse.
                LeftScrollButton.Visibility = FilterScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
                RightScrollButton.Visibility = FilterScrollViewer.HorizontalOffset < FilterScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void SchoolScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LeftScrollButtonSchool != null && RightScrollButtonSchool != null && SchoolScrollViewer != null)
            {
                // Same visibility rule as the filter bar, applied to the school scroller and its
                // own buttons.
                LeftScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
                RightScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset < SchoolScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void SchoolScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset - 50);
        }

        private void SchoolScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset + 50);
        }

        private void ExportPdf_Click(object sender, RoutedEventArgs e)
        {
            PdfGridHelper.Export(dataGrid, "Students Basic Information");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks repeated clicks; the finally block in
            // ShowMissingStudentsDialogAsync enables it again on every path.
            if (!btnLoad.IsEnabled)
            {
                return;
            }

            btnLoad.IsEnabled = false;

            // The task is discarded, but the method catches its own exceptions and reports them in
            // the status message.
            _ = ShowMissingStudentsDialogAsync();
        }

        private async Task ShowMissingStudentsDialogAsync()
        {
            if (_missingDialogOpen)
            {
                return;
            }

            try
            {
                _missingDialogOpen = true;

                var viewModel = DataContext as StudentBasicViewModel;
                if (viewModel is null)
                {
                    btnLoad.IsEnabled = true;
                    return;
                }

                // An empty year or term falls back to the PickerDataService defaults, while an
                // empty class or stream becomes "".
                var year = string.IsNullOrWhiteSpace(viewModel.SelectedYear)
                    ? viewModel.PickerDataService.DefaultYear
                    : viewModel.SelectedYear;
                var term = string.IsNullOrWhiteSpace(viewModel.SelectedTerm)
                    ? viewModel.PickerDataService.DefaultTerm
                    : viewModel.SelectedTerm;
                var className = string.IsNullOrWhiteSpace(viewModel.SelectedClass)
                    ? ""
                    : viewModel.SelectedClass;
                var stream = string.IsNullOrWhiteSpace(viewModel.SelectedStream)
                    ? ""
                    : viewModel.SelectedStream;

                // If year or term is still empty after the fallback, no dialog opens.
                if (string.IsNullOrWhiteSpace(year) || string.IsNullOrWhiteSpace(term))
                {
                    btnLoad.IsEnabled = true;
                    return;
                }

                var api = StudentsBasicApiClient.CreateDefault();

                // Trimming and upper-casing let values such as " term two" match the switch.
                var currentTerm = term?.Trim().ToUpperInvariant();
                // "TERM TWO" maps to "TERM ONE" and "TERM THREE" maps to "TERM TWO". Anything
                // else, including "TERM ONE", maps to "", and the check below then returns without
                // calling the API.
                var previousTerm = currentTerm switch
                {
                    "TERM TWO" => "TERM ONE",
                    "TERM THREE" => "TERM TWO",
                    _ => ""
                };

                if (string.IsNullOrWhiteSpace(previousTerm))
                {
                    btnLoad.IsEnabled = true;
                    return;
                }

                // Requests, for the chosen year, the students the API reports as missing between
                // the previous and current terms.
                var missing = await api.GetStudentsMissingBetweenTermsAsync(year, previousTerm, currentTerm);
                // The dialog works on its own ObservableCollection copy of the result and receives
                // the term as selected, not the upper-cased form.
                var dlg = new MissingStudentsDialog(new System.Collections.ObjectModel.ObservableCollection<ObvoTix.DTOs.StudentLoadClientDto>(missing), year, term, className, stream);
                if (this.IsLoaded)
                {
                    dlg.Owner = this;
                }
                dlg.ShowDialog();
                // Added or excluded students leave the dialog's list; the register then reloads.
                if (dlg.MissingStudents.Count < missing.Count)
                {
                    // Reloads only when the dialog's list ends up shorter than the fetched list,
                    // for example 12 down to 9.
                    await viewModel.LoadDataAsync();
                }
            }
            catch (Exception ex)
            {
                var vm = DataContext as StudentBasicViewModel;
                if (vm != null)
                {
                    // Errors are reported in the status bar instead of a message box.
                    vm.StatusMessage = "Missing-students dialog error: " + ex.Message;
                }
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so the guard and
                // the button are always restored.
                _missingDialogOpen = false;
                btnLoad.IsEnabled = true;
            }
        }

        private void ExportExcelStyled_Click(object sender, RoutedEventArgs e)
        {
            BasicExcelHelper.ExportStyled(dataGrid, "StudentsBasic");
        }

        private void ImportExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or empty result stops here and leaves the grid and the preview state
                // unchanged.
                var importedList = BasicExcelHelper.ImportFromExcel(dataGrid);
                if (importedList == null || importedList.Count == 0) return;

                _backupItemsSource = dataGrid.ItemsSource;
                _importPreviewItems = importedList.Cast<object>().ToList();

                // The New, Edited and Unchanged counts come from PreviewAndHighlight; the overlay
                // grid shows the imported rows themselves.
                var preview = BasicExcelHelper.PreviewAndHighlight(dataGrid, importedList);
                PreviewDataGrid.ItemsSource = _importPreviewItems;
                // For example, 10 imported rows might read as 3 New, 2 Edited and 5 Unchanged.
                PreviewCountText.Text = $"Found {preview.TotalRows} record(s) to update (🟢 {preview.NewCount} New, 🟡 {preview.EditedCount} Edited, ⚪ {preview.UnchangedCount} Unchanged)";
                ImportPreviewOverlay.Visibility = Visibility.Visible;

                MessageBox.Show(
                    "Preview loaded. Use Import Only to stage changes in the grid, or Import & Save to commit them to the database.",
                    "Import Preview",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error importing Excel: {ex.Message}", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenDirectDbPreview_Click(object sender, RoutedEventArgs e)
        {
            // Opens a non-modal window, so this page stays usable while it is open.
            var preview = new StudentBasicDirectDbPage();
            if (this.IsLoaded)
            {
                preview.Owner = this;
            }
            preview.Show();
        }

        /// <summary>
        /// Saves only the preview rows that ImportStatusStore marks NEW or EDITED; unchanged rows
        /// are never sent.
        /// </summary>
        private async void ApplyImport_Click(object sender, RoutedEventArgs e)
        {
            if (_importPreviewItems == null || _importPreviewItems.Count == 0)
            {
                MessageBox.Show("No imported preview found. Import Excel first.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Get ONLY NEW and EDITED records
            var changesToApply = _importPreviewItems
                .Where(x => ImportStatusStore.GetStatus(x) == "NEW" || 
                           ImportStatusStore.GetStatus(x) == "EDITED")
                .Cast<StudentBasicClientModel>()
                .ToList();

            // When nothing qualifies, the preview is closed and cleared anyway.
            if (changesToApply.Count == 0)
            {
                MessageBox.Show("No NEW or EDITED rows to apply.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Information);
                ResetImportState();
                return;
            }

            int newCount = changesToApply.Count(x => ImportStatusStore.GetStatus(x) == "NEW");
            int editedCount = changesToApply.Count(x => ImportStatusStore.GetStatus(x) == "EDITED");

            var result = MessageBox.Show(
                $"Apply {changesToApply.Count} changes?\n\n🟢 New: {newCount}\n🟡 Edited: {editedCount}",
                "Confirm Apply Import",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Answering No keeps the preview open so the user can still choose another action.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            var viewModel = DataContext as StudentBasicViewModel;
            if (viewModel == null)
            {
                return;
            }

            try
            {
                // IsLoading is set before saving, and the finally block clears it whether the save
                // succeeds or fails.
                viewModel.IsLoading = true;
                viewModel.StatusMessage = $"Saving {changesToApply.Count} records...";
                
                // Apply ONLY the changes
                await viewModel.ApplyImportedRowsAsync(changesToApply);

                // Refresh from database
                await viewModel.LoadDataAsync();
                
                // Clear preview
                ResetImportState();
                
                // Show success toast
                viewModel.ShowToast($"✅ Successfully applied {changesToApply.Count} changes", "success", 3000);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error: {ex.Message}",
                    "Apply Import Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Errors are shown both as a modal message and as a longer-lived error toast.
                viewModel?.ShowToast($"❌ Error: {ex.Message}", "error", 5000);
            }
            finally
            {
                viewModel.IsLoading = false;
            }
        }

        private void CancelImport_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Cancel import preview? All unsaved changes will be lost.",
                "Cancel Import",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Choosing No leaves the preview and the staged rows in place.
                ResetImportState();
                // The preview merged edits and new rows into the live list; reloading drops them.
                _ = (DataContext as StudentBasicViewModel)?.LoadDataAsync();
                (DataContext as StudentBasicViewModel)?.ShowToast("Import cancelled", "info", 2000);
            }
        }

        // Preview overlay buttons
        private void ImportOnlyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the previewed rows staged in the grid without saving them.
            ImportPreviewOverlay.Visibility = Visibility.Collapsed;
            (DataContext as StudentBasicViewModel)?.ShowToast("Import staged in grid", "info", 2000);
        }

        private void ImportSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Redirects to ApplyImport_Click
            ApplyImport_Click(sender, e);
        }

        private void CancelImportBtn_Click(object sender, RoutedEventArgs e)
        {
            // Redirects to CancelImport_Click
            CancelImport_Click(sender, e);
        }

        private void ResetImportState()
        {
            // The grid keeps its binding to the view model's live list; the overlay closes and the
            // status store and preview list are cleared.
            ImportPreviewOverlay.Visibility = Visibility.Collapsed;
            ImportStatusStore.Clear();
            // Once this is null, ApplyImport_Click reports that no preview exists until another
            // Excel import runs.
            _importPreviewItems = null;
            _backupItemsSource = null;
        }

        private void OpenPhotoAlbum_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as StudentBasicViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only the rows currently in PagedStudentBasic go to the album, copied into a list; an
            // empty page shows a prompt to load students first.
            var students = viewModel.PagedStudentBasic.ToList();
            if (students.Count == 0)
            {
                MessageBox.Show(
                    "Please load students first.",
                    "Photo Album",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The album receives the current year, term, class, stream and section selections
            // along with the rows, and opens modally over this window.
            var photosPage = new StudentPhotosPage(
                students,
                viewModel.SelectedYear,
                viewModel.SelectedTerm,
                viewModel.SelectedClass,
                viewModel.SelectedStream,
                viewModel.SelectedSection)
            {
                Owner = this
            };
            photosPage.ShowDialog();
        }
    }
}
