/*
 * Runs the attendance register window: it builds an AttendanceViewModel over an attendance API
 * client, shows toast notifications, and lets the user load, edit, import, export and save a day's
 * attendance codes (P, A, H, W). Excel export copies the grid to the clipboard with its headers
 * and rebuilds that text as a styled, partly protected workbook. Import reads the same layout
 * back, title on row 1, class info on row 2, headers on row 3 and data from row 4, and merges the
 * codes into cloned register rows. The fields `_backupItemsSource` and `_importPreviewItems` hold
 * the rows before the import and the imported preview until the user applies or cancels. PDF
 * exports pass view model data to the daily, weekly and monthly report services. Keyboard handlers
 * on the grid type, copy, paste and fill codes by reflecting on the bound properties of each row.
 */
using System; using System.IO; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Net.Http.Json; using System.Reflection; using System.Text; using System.Text.RegularExpressions; using System.Threading.Tasks; using System.Windows; using System.Windows.Controls; using System.Windows.Data; using System.Windows.Input; using System.Windows.Media; using System.Windows.Threading; using ClosedXML.Excel; using Microsoft.Win32; using ObvoTix.Helpers; using ObvoTix.Models; using ObvoTix.Models.Attendance; using ObvoTix.Models.Reports; using ObvoTix.Services; using ObvoTix.Services.Attendance.PdfReports; using ObvoTix.ViewModels; using ObvoTix.ViewModels.Attendance; using ObvoTix.Pages.UserControls;

namespace ObvoTix.Pages.Attendance;

public partial class AttendanceBasic : Window
{
    /// <summary>
    /// Passed as the school heading to every PDF report service (daily, weekly and monthly).
    /// </summary>
    private const string SchoolName = "GREENFIELD ACADEMY - NORTHGATE";

    /// <summary>
    /// Set on the first Loaded event and never cleared, so the server session request in
    /// Window_Loaded runs once even if WPF raises Loaded again for this window.
    /// </summary>
    private bool _initialLoadStarted = false;
    /// <summary>
    /// Snapshot of the register rows taken just before an import replaces them. The import edits
    /// clones, so these original objects stay unchanged and RestoreOriginalData can put them back.
    /// It is cleared after a successful save or after a restore.
    /// </summary>
    private List<AttendanceRegisterRow> _backupItemsSource;
    /// <summary>
    /// The cloned rows that carry the imported values and are now shown in the grid.
    /// ApplyImport_Click acts only while this is non-null.
    /// </summary>
    private List<AttendanceRegisterRow> _importPreviewItems;
    /// <summary>
    /// While true, AttendanceGrid_MouseMove writes `_dragValue` into every checkbox the pointer
    /// passes over. AttendanceCheckBox_MouseUp sets it back to false.
    /// </summary>
    private bool _isDragging = false;
    private bool _dragValue = false;
    private IList _backupList;

    /// <summary>
    /// Matches exactly one attendance letter. DataGrid_CellEditEnding upper-cases the text before
    /// testing it, so the IgnoreCase option only adds tolerance.
    /// </summary>
    private static readonly Regex _attendanceRegex = new Regex("^[PAHW]$", RegexOptions.IgnoreCase);

    public AttendanceBasic()
    {
        InitializeComponent();
        // Subscribes to a static event. OnClosed removes the handler, so a closed window stops
        // receiving toasts and is not kept alive by the static event.
        NotificationService.OnNotification += ShowNotification;

        // Every handler below casts DataContext back to AttendanceViewModel, so this view model is
        // the single source of register, session and filter state for the window.
        var client = ApiClientFactory.CreateAttendanceClient();
        DataContext = new AttendanceViewModel(client);
    }

    /// <summary>
    /// Notifications may arrive from any thread, so the toast work is queued on this window's
    /// dispatcher. Each call adds its own toast, and several can be on the panel at the same time.
    /// </summary>
    private async void ShowNotification(NotificationMessage notification)
    {
        await Dispatcher.InvokeAsync(async () =>
        {
            var toast = new NotificationToast { DataContext = notification };
            toast.SetBackground(notification.Background);
            NotificationPanel.Children.Add(toast);
            toast.AnimateIn();
            // The toast stays on screen for 7000 ms. The delay is awaited, so the UI thread stays
            // free in the meantime.
            await Task.Delay(7000);
            toast.AnimateOut();
            // Waits 300 ms after AnimateOut starts so the exit animation has time to run before
            // the toast is removed from the panel.
            await Task.Delay(300);
            NotificationPanel.Children.Remove(toast);
        });
    }

    protected override void OnClosed(EventArgs e)
    {
        // Removes the handler added in the constructor. Without this step, later notifications
        // would still reach a window that has been closed.
        NotificationService.OnNotification -= ShowNotification;
        base.OnClosed(e);
    }

    // ---------------------------------------------------------------
    // LOADED EVENT
    // ---------------------------------------------------------------
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Guard against repeated Loaded events. The flag is set before the first await, so a
        // second Loaded raised during the request also returns here.
        if (_initialLoadStarted) return;
        _initialLoadStarted = true;

        var viewModel = (AttendanceViewModel)DataContext;

        try
        {
            // Only the server session is fetched here. Register rows are not loaded until the user
            // presses Load (btnLoad_Click), as the status text says.
            await viewModel.LoadServerSessionAsync();
            viewModel.StatusMessage = "Ready. Click Load to load attendance data.";
        }
        catch (Exception ex)
        {
            // A failed session request does not close the window. The error goes to the status
            // bar, and the user can still press Load or open the session manager.
            viewModel.StatusMessage = $"Initial load failed: {ex.Message}";
        }

        dgAttendance.Focusable = true;
        // Focus is given to the grid once it has loaded, so the keyboard shortcuts in
        // DataGrid_KeyDown work without first clicking into the grid.
        dgAttendance.Loaded += (s, args) =>
        {
            dgAttendance.Focus();
            Keyboard.Focus(dgAttendance);
        };
    }

    // ---------------------------------------------------------------
    // TOGGLE RIBBON
    // ---------------------------------------------------------------
    private void btnToggleRibbon_Click(object sender, RoutedEventArgs e)
    {
        // The ribbon is found by name at run time. If it is missing, or the sender is not a
        // Button, the click does nothing. The button caption is set to describe the next action.
        if (FindName("ribbonTabControl") is TabControl ribbon && sender is Button btn)
        {
            bool isVisible = ribbon.Visibility == Visibility.Visible;
            ribbon.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
            btn.Content = isVisible ? "Show Ribbon" : "Hide Ribbon";
        }
    }

    /// <summary>
    /// Toggles the ribbon from the tab strip and shows ▲ while the ribbon is visible and ▼ while it
    /// is collapsed.
    /// </summary>
    private void tabToggle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (FindName("ribbonTabControl") is TabControl ribbon)
        {
            ribbon.Visibility = ribbon.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (FindName("toggleIcon") is TextBlock ti) ti.Text = ribbon.Visibility == Visibility.Visible ? "▲" : "▼";
        }
        // Marking the preview event as handled stops the mouse press from reaching the tab itself,
        // so clicking the toggle does not also switch tabs.
        e.Handled = true;
    }

    // ---------------------------------------------------------------
    // GET CURRENT SESSION
    // ---------------------------------------------------------------
    private int GetCurrentSession()
    {
        if (DataContext is AttendanceViewModel vm)
            if (vm.CurrentSessionNo.HasValue)
                return vm.CurrentSessionNo.Value;

        var hour = DateTime.Now.Hour;
        if (hour < 12) return 1;
        if (hour < 17) return 2;
        return 3;
    }

    private void AttendanceCheckBox_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // Ends any drag paint started on a checkbox and releases mouse capture, so the grid
        // receives mouse events normally again.
        _isDragging = false;
        dgAttendance.ReleaseMouseCapture();
    }

    /// <summary>
    /// Walks up the visual tree starting from the element itself and returns the first ancestor of
    /// type T. It returns null when there is none or when the input is null.
    /// </summary>
    private T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        while (child != null)
        {
            if (child is T parent) return parent;
            child = VisualTreeHelper.GetParent(child);
        }
        return null;
    }

    private void AttendanceGrid_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_isDragging) return;

        // Hit-tests the element under the pointer. Requiring a DataGridRow ancestor skips headers
        // and empty grid space, and only a checkbox inside a row is changed.
        var hit = dgAttendance.InputHitTest(e.GetPosition(dgAttendance)) as DependencyObject;
        if (FindParent<DataGridRow>(hit) == null) return;

        var checkBox = FindParent<CheckBox>(hit);
        if (checkBox == null) return;

        checkBox.IsChecked = _dragValue;
    }

    // ---------------------------------------------------------------
    // SAVE BUTTON
    // ---------------------------------------------------------------
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Try to find SubjectsViewModel
        var hostedContent = (FindName("MainContentControl") as ContentControl)?.Content as FrameworkElement;
        // Prefers the save command of a hosted AssessmentSubjectsViewModel when MainContentControl
        // holds one. Otherwise it falls back to the window's own AttendanceViewModel.
        ICommand saveCmd = (hostedContent?.DataContext as AssessmentSubjectsViewModel)?.SaveCommand;
        saveCmd ??= (DataContext as AttendanceViewModel)?.SaveCommand;

        // CanExecute is checked first, so the button does nothing while the chosen command reports
        // that it cannot run.
        if (saveCmd != null && saveCmd.CanExecute(null))
        {
            saveCmd.Execute(null);
        }
    }

    // ---------------------------------------------------------------
    // MANAGE SESSIONS
    // ---------------------------------------------------------------
    private async void ManageSessions_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var client = ApiClientFactory.CreateAttendanceClient();
            // ShowDialog blocks until the session manager closes. The server session is then
            // reloaded, so session changes made in the dialog reach this window.
            var win = new AttendanceSessionManagerWindow(client) { Owner = this };
            win.ShowDialog();

            if (DataContext is AttendanceViewModel vm)
                await vm.LoadServerSessionAsync();
        }
        catch (Exception ex)
        {
            // Covers failures both in opening the dialog and in the reload that follows it.
            MessageBox.Show($"Unable to open session manager: {ex.Message}", "Session Management", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ---------------------------------------------------------------
    // SHOW ONLY ACTIVE SESSION COLUMN
    // ---------------------------------------------------------------
    private void ShowOnlyActiveSessionColumn(AttendanceViewModel vm)
    {
        colMorning.Visibility = Visibility.Collapsed;
        colAfternoon.Visibility = Visibility.Collapsed;
        colEvening.Visibility = Visibility.Collapsed;
        colNight.Visibility = Visibility.Collapsed;

        switch (vm.CurrentSessionNo)
        {
            case 1: colMorning.Visibility = Visibility.Visible; break;
            case 2: colAfternoon.Visibility = Visibility.Visible; break;
            case 3: colEvening.Visibility = Visibility.Visible; break;
            case 4: colNight.Visibility = Visibility.Visible; break;
        }
    }

    /// <summary>
    /// Makes all four session columns visible again, whatever their state was before
    /// ShowOnlyActiveSessionColumn ran.
    /// </summary>
    private void RestoreAllSessionColumns()
    {
        colMorning.Visibility = Visibility.Visible;
        colAfternoon.Visibility = Visibility.Visible;
        colEvening.Visibility = Visibility.Visible;
        colNight.Visibility = Visibility.Visible;
    }

    // ---------------------------------------------------------------
    // EXPORT EXCEL - CLEAN & PROFESSIONAL
    // ---------------------------------------------------------------
    private void ExportExcelStyled_Click(object sender, RoutedEventArgs e)
    {
        var dg = dgAttendance;
        var vm = DataContext as AttendanceViewModel;

        // Stops before any column is hidden, so nothing needs to be restored on this path.
        if (dg == null || dg.Items.Count == 0 || vm == null)
        {
            MessageBox.Show("No DataGrid data to export.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Narrowed before the save dialog so the copy made later holds the current session's
        // column. The cancel path below restores all session columns.
        ShowOnlyActiveSessionColumn(vm);

        // Spaces are removed so the session name fits the file name, for example "Late Evening"
        // becomes "LateEvening". The date part uses the server date, or today's date when that is
        // null, formatted as yyyyMMdd.
        string sessionName = vm.CurrentSessionName?.Replace(" ", "") ?? "Session";
        DateTime exportDate = vm.ServerDate ?? DateTime.Today;

        var dialog = new SaveFileDialog
        {
            Filter = "Excel Workbook (*.xlsx)|*.xlsx",
            FileName = $"DailyAttendance_{sessionName}_{exportDate:yyyyMMdd}.xlsx"
        };

        // If the user cancels the dialog, all session columns are restored before returning, so
        // the grid is not left showing only one session.
        if (dialog.ShowDialog() != true) { RestoreAllSessionColumns(); return; }

        // Selecting every cell and copying with IncludeHeader puts tab-separated text on the
        // clipboard, with the header line first. The selection is cleared and the columns restored
        // straight after, so the grid is back to normal before the workbook is built.
        dg.SelectAllCells();
        dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        ApplicationCommands.Copy.Execute(null, dg);
        dg.UnselectAllCells();
        RestoreAllSessionColumns();

        var clipboardText = Clipboard.GetText();
        // An empty copy ends the export silently and writes no file.
        if (string.IsNullOrWhiteSpace(clipboardText)) return;

        // Splits on both CRLF and LF and drops empty entries, so a trailing newline does not
        // become a blank data row. Element 0 is the header line and elements 1 onward are
        // students.
        var clipboardRows = clipboardText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Attendance");

        // The title carries the full weekday, month name, day and year. When a session name is
        // known, it is appended in upper case followed by " SESSION".
        string title = $"ATTENDANCE REGISTER - {exportDate:dddd, MMMM d, yyyy}";
        if (vm.CurrentSessionName != null)
            title += $" - {vm.CurrentSessionName.ToUpper()} SESSION";

        // Column count comes from the header line. For example, "Row No\tStudent
        // Number\tName\tMorning" gives 4, and that count sets the width of the merged title, info
        // and footer rows and of each border range.
        int totalColumns = clipboardRows[0].Split('\t').Length;

        // Title (Row 1)
        ws.Cell(1, 1).Value = title;
        ws.Cell(1, 1).Style.Font.Bold = true;
        ws.Cell(1, 1).Style.Font.FontSize = 12;
        ws.Cell(1, 1).Style.Font.FontColor = XLColor.DarkBlue;
        ws.Range(1, 1, 1, totalColumns).Merge().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

        // School Info (Row 2) - Class & Stream
        string classInfo = $"Class: {vm.SelectedClass}";
        // The stream is added only when one is selected. Term and year are always appended, even
        // when they are null.
        if (!string.IsNullOrWhiteSpace(vm.SelectedStream))
            classInfo += $" - Stream: {vm.SelectedStream}";
        classInfo += $" | Term: {vm.SelectedTerm} | Year: {vm.SelectedYear}";

        ws.Cell(2, 1).Value = classInfo;
        ws.Cell(2, 1).Style.Font.Italic = true;
        ws.Cell(2, 1).Style.Font.FontColor = XLColor.DarkGreen;
        ws.Range(2, 1, 2, totalColumns).Merge().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

        // Headers (Row 3)
        var headerCells = clipboardRows[0].Split('\t');
        // Headers go to row 3. ImportExcel_Click expects them at exactly this row.
        for (int col = 0; col < headerCells.Length; col++)
            ws.Cell(3, col + 1).Value = headerCells[col];

        var headerRange = ws.Range(3, 1, 3, totalColumns);
        headerRange.Style.Font.Bold = true;
        headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#DBEAFE");
        headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        headerRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;

        // Data Rows with colorful P, A, H, W
        for (int rowIdx = 1; rowIdx < clipboardRows.Length; rowIdx++)
        {
            var cells = clipboardRows[rowIdx].Split('\t');
            // Clipboard line n becomes sheet row n + 3, so the first student (n = 1) lands on row
            // 4 under the headers.
            int excelRow = rowIdx + 3;

            for (int col = 0; col < cells.Length; col++)
            {
                var cell = ws.Cell(excelRow, col + 1);
                string value = cells[col];

                // Even data lines (2, 4, 6 and so on) get a shaded fill. A cell holding an
                // attendance code has this fill replaced by its own colour just below.
                if (rowIdx % 2 == 0)
                    cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#E6F0FA");

                // Color code P, A, H, W
                if (value.Equals("P", StringComparison.OrdinalIgnoreCase))
                {
                    cell.Value = "P";
                    cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#DCFCE7");
                    cell.Style.Font.FontColor = XLColor.FromHtml("#166534");
                    cell.Style.Font.Bold = true;
                    cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                }
                else if (value.Equals("A", StringComparison.OrdinalIgnoreCase))
                {
                    cell.Value = "A";
                    cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#FEE2E2");
                    cell.Style.Font.FontColor = XLColor.FromHtml("#991B1B");
                    cell.Style.Font.Bold = true;
                    cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                }
                else if (value.Equals("H", StringComparison.OrdinalIgnoreCase))
                {
                    cell.Value = "H";
                    cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#FFF3CD");
                    cell.Style.Font.FontColor = XLColor.FromHtml("#856404");
                    cell.Style.Font.Bold = true;
                    cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                }
                else if (value.Equals("W", StringComparison.OrdinalIgnoreCase))
                {
                    cell.Value = "W";
                    cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#E6E6FA");
                    cell.Style.Font.FontColor = XLColor.FromHtml("#4B0082");
                    cell.Style.Font.Bold = true;
                    cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                }
                else
                {
                    cell.Value = value;
                }
            }

            // Borders span the full header width even when a line has fewer tab-separated cells
            // than the header.
            var dataRange = ws.Range(excelRow, 1, excelRow, totalColumns);
            dataRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            dataRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
        }

        // Auto-incrementing No. column
        int rowNoIndex = -1;
        // The first header named "Row No", "Row" or "#" (ignoring case) is treated as a numbering
        // column. rowNoIndex is 1-based, and -1 means no such column, so numbering is skipped.
        for (int col = 0; col < headerCells.Length; col++)
        {
            if (headerCells[col].Equals("Row No", StringComparison.OrdinalIgnoreCase) ||
                headerCells[col].Equals("Row", StringComparison.OrdinalIgnoreCase) ||
                headerCells[col].Equals("#", StringComparison.OrdinalIgnoreCase))
            {
                rowNoIndex = col + 1;
                break;
            }
        }
        if (rowNoIndex > 0)
        {
            // Overwrites the copied numbers with a fresh 1-based sequence that follows the
            // clipboard order. For example, the third student line goes to sheet row 6 with the
            // value 3.
            for (int rowIdx = 1; rowIdx < clipboardRows.Length; rowIdx++)
            {
                int excelRow = rowIdx + 3;
                ws.Cell(excelRow, rowNoIndex).Value = rowIdx;
            }
        }

        // Freezes rows 1 to 3 (title, class info, headers) so they stay visible while scrolling.
        // Column widths are fitted only after every value has been written.
        ws.SheetView.FreezeRows(3);
        ws.Columns().AdjustToContents();

        // Attendance column unlocked, rest protected
        int attendanceColumn = 0;
        // The first header that contains MORNING, AFTERNOON, EVENING or NIGHT after upper-casing
        // becomes the editable column. Only that first match counts.
        for (int c = 1; c <= totalColumns; c++)
        {
            var headerValue = ws.Cell(3, c).GetString().ToUpper();
            if (headerValue.Contains("MORNING") || headerValue.Contains("AFTERNOON") ||
                headerValue.Contains("EVENING") || headerValue.Contains("NIGHT"))
            {
                attendanceColumn = c;
                break;
            }
        }

        // Protection is set only when a session column and at least one data line exist. With 31
        // clipboard lines (header plus 30 students), the data range runs from row 4 to row 33.
        if (attendanceColumn > 0 && clipboardRows.Length > 1)
        {
            // Every data cell is locked first, and then only the session column is unlocked, so
            // after protection that column is the only one the user can edit.
            ws.Range(4, 1, 3 + clipboardRows.Length - 1, totalColumns).Style.Protection.Locked = true;
            var editableRange = ws.Range(4, attendanceColumn, 3 + clipboardRows.Length - 1, attendanceColumn);
            editableRange.Style.Protection.Locked = false;

            // Adds an in-cell dropdown limited to the four codes. If creating the validation
            // throws, the exception is swallowed and the workbook is still saved without the
            // dropdown.
            try { editableRange.CreateDataValidation().List("P,A,H,W", true); } catch { }

            // Protects the sheet and allows unlocked cells to be selected, so the session column
            // stays editable.
            ws.Protect("school", XLProtectionAlgorithm.Algorithm.SimpleHash).AllowElement(XLSheetProtectionElements.SelectUnlockedCells, true);
        }

        // The footer goes on row clipboard lines + 4. With 31 lines that is row 35, which leaves
        // row 34 blank after the last student on row 33. The student total there is clipboard
        // lines − 1.
        int footerRow = 3 + clipboardRows.Length + 1;
        ws.Cell(footerRow, 1).Value = $"Report generated on {DateTime.Now:dd MMM yyyy HH:mm:ss} | Total Students: {clipboardRows.Length - 1}";
        ws.Cell(footerRow, 1).Style.Font.Italic = true;
        ws.Cell(footerRow, 1).Style.Font.FontSize = 9;
        ws.Cell(footerRow, 1).Style.Font.FontColor = XLColor.DarkGray;
        ws.Range(footerRow, 1, footerRow, totalColumns).Merge().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

        // When the helper returns false, the method returns before the success message.
        if (!BasicExcelHelper.TrySaveWorkbook(wb, dialog.FileName))
            return;

        // The student count in this message comes from the grid's item count, not from the parsed
        // clipboard lines.
        MessageBox.Show($"Attendance exported successfully ✅\n" +
                       $"Date: {exportDate:dd MMM yyyy}\n" +
                       $"Session: {vm.CurrentSessionName}\n" +
                       $"Total Students: {dg.Items.Count}\n" +
                       $"Only attendance column is editable.",
            "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // ---------------------------------------------------------------
    // IMPORT EXCEL WITH STREAM ADAPTATION
    // ---------------------------------------------------------------
    private async void ImportExcel_Click(object sender, RoutedEventArgs e)
    {
        var dg = dgAttendance;
        var vm = DataContext as AttendanceViewModel;
        if (dg == null || vm == null)
        {
            MessageBox.Show("DataGrid or ViewModel not found.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // A selected stream turns on stream filtering. Only Excel rows whose Stream cell equals
        // it, ignoring case, are imported. Rows with a blank or different stream are counted and
        // skipped.
        string currentStream = vm.SelectedStream ?? "";
        bool adaptToStream = !string.IsNullOrWhiteSpace(currentStream);

        var dialog = new OpenFileDialog
        {
            Filter = "Excel Workbook (*.xlsx)|*.xlsx",
            Title = "Select Excel file to import"
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            // Only these four bound property names can be written by an import. Student numbers,
            // names and other columns in the file are used for matching or ignored, never copied
            // into the rows.
            var editableProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Morning", "Afternoon", "Evening", "Night"
            };

            // Maps grid header text to bound property names, using only columns that are visible
            // at this moment.
            var allHeaderMap = BuildColumnMap(dg);
            if (allHeaderMap.Count == 0)
            {
                MessageBox.Show("No importable columns found.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Keeps only headers bound to a session property. ToDictionary is called without a
            // comparer, so the Excel header lookup against this map is case-sensitive after
            // trimming, even though the grid map ignores case.
            var headerMap = allHeaderMap.Where(x => editableProperties.Contains(x.Value))
                                        .ToDictionary(x => x.Key, x => x.Value);

            if (headerMap.Count == 0)
            {
                MessageBox.Show("No editable attendance columns found in Excel file.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var importedRows = new List<(string StudentNumber, string Stream, Dictionary<string, string> Attendance)>();

            // Only the first worksheet is read.
            using (var wb = new XLWorkbook(dialog.FileName))
            {
                var ws = wb.Worksheet(1);
                var usedRange = ws.RangeUsed();
                // Fewer than four used rows cannot hold the title, info and header rows plus at
                // least one student.
                if (usedRange == null || usedRange.RowCount() < 4)
                {
                    MessageBox.Show("Excel file is empty or has no data rows.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The header row is fixed at 3 to match the layout written by
                // ExportExcelStyled_Click. The file's headers are not searched for elsewhere.
                int headerRowIndex = 3;
                if (ws.Row(headerRowIndex).IsEmpty())
                {
                    MessageBox.Show("Header row not found at row 3. Please ensure your Excel file has the header at row 3.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var headerRow = ws.Row(headerRowIndex);
                var excelColumnMap = new Dictionary<int, string>();
                int studentNumberCol = -1;
                int streamCol = -1;

                // Each header cell is tested against three things. The student number column
                // accepts any of three spellings, and the last matching cell wins. The stream
                // column is found by name. Session columns come from headerMap.
                for (int c = 1; c <= headerRow.CellCount(); c++)
                {
                    string headerText = headerRow.Cell(c).GetString().Trim();

                    if (headerText.Equals("Student Number", StringComparison.OrdinalIgnoreCase) ||
                        headerText.Equals("Student No", StringComparison.OrdinalIgnoreCase) ||
                        headerText.Equals("Admission No", StringComparison.OrdinalIgnoreCase))
                    {
                        studentNumberCol = c;
                    }

                    if (headerText.Equals("Stream", StringComparison.OrdinalIgnoreCase))
                    {
                        streamCol = c;
                    }

                    if (headerMap.TryGetValue(headerText, out string propName))
                        excelColumnMap[c] = propName;
                }

                // Stops when the file has no session column whose header matches a visible grid
                // header.
                if (excelColumnMap.Count == 0)
                {
                    MessageBox.Show("No matching attendance columns found in Excel.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (studentNumberCol == -1)
                {
                    MessageBox.Show("Could not find Student Number column in Excel.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                int lastRow = usedRange.LastRowUsed().RowNumber();
                int validRows = 0;
                int skippedDifferentStream = 0;
                int skippedNoStream = 0;

                // Rows that are empty or have no student number are skipped and not counted
                // anywhere.
                for (int r = headerRowIndex + 1; r <= lastRow; r++)
                {
                    var row = ws.Row(r);
                    if (row.IsEmpty()) continue;

                    string studentNumber = row.Cell(studentNumberCol).GetValue<string>()?.Trim() ?? "";
                    if (string.IsNullOrWhiteSpace(studentNumber)) continue;

                    string rowStream = "";
                    if (streamCol != -1)
                    {
                        rowStream = row.Cell(streamCol).GetValue<string>()?.Trim() ?? "";
                    }

                    // Stream filtering runs before any cell value is read. A skipped row
                    // contributes only to the two skip counters.
                    if (adaptToStream)
                    {
                        if (string.IsNullOrWhiteSpace(rowStream))
                        {
                            skippedNoStream++;
                            continue;
                        }
                        if (!rowStream.Equals(currentStream, StringComparison.OrdinalIgnoreCase))
                        {
                            skippedDifferentStream++;
                            continue;
                        }
                    }

                    var rowData = new Dictionary<string, string>();

                    foreach (var col in excelColumnMap)
                    {
                        int colIndex = col.Key;
                        string propertyName = col.Value;
                        // Each mapped cell is trimmed and converted. For example, "present"
                        // becomes "P", while an unrecognised value such as "late" becomes empty
                        // and is left out of rowData.
                        string cellValue = row.Cell(colIndex).GetValue<string>()?.Trim() ?? "";

                        if (!string.IsNullOrWhiteSpace(cellValue))
                        {
                            string mappedValue = ConvertExcelToUiCode(cellValue);
                            if (!string.IsNullOrWhiteSpace(mappedValue))
                            {
                                rowData[propertyName] = mappedValue;
                            }
                        }
                    }

                    // A row with no usable codes in any session column is not imported, even if
                    // its student number is valid.
                    if (rowData.Count > 0)
                    {
                        importedRows.Add((studentNumber, rowStream, rowData));
                        validRows++;
                    }
                }

                // When nothing is importable, the message explains the most likely cause. A
                // different-stream count takes precedence over a no-stream count.
                if (importedRows.Count == 0)
                {
                    string message = "No valid attendance data found in Excel.";
                    if (adaptToStream)
                    {
                        if (skippedDifferentStream > 0)
                        {
                            message = $"Found {skippedDifferentStream} rows from different streams.\n";
                            message += $"Current stream: {currentStream}\n";
                            message += $"Only data for the current stream can be imported.";
                        }
                        else if (skippedNoStream > 0)
                        {
                            message = $"Found {skippedNoStream} rows without stream information.\n";
                            message += $"Stream column is required for import.";
                        }
                    }
                    MessageBox.Show(message, "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (adaptToStream)
                {
                    // When some rows were skipped by the stream filter, the user is asked to
                    // confirm. Answering No returns before the grid or the snapshot is touched.
                    if (skippedDifferentStream > 0 || skippedNoStream > 0)
                    {
                        var warningMsg = $"Import Summary:\n";
                        warningMsg += $"• Valid rows for {currentStream}: {importedRows.Count}\n";
                        if (skippedDifferentStream > 0)
                            warningMsg += $"• Skipped (different stream): {skippedDifferentStream}\n";
                        if (skippedNoStream > 0)
                            warningMsg += $"• Skipped (no stream): {skippedNoStream}\n";
                        warningMsg += $"\nContinue with import?";

                        var result = MessageBox.Show(warningMsg, "Stream Validation",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning);

                        if (result == MessageBoxResult.No) return;
                    }
                }

                // Holds the original row objects for RestoreOriginalData. They stay unchanged
                // because every edit below goes to a clone.
                _backupItemsSource = vm.RegisterRows.ToList();

                int updatedStudents = 0;
                var updatedItems = new List<AttendanceRegisterRow>();

                foreach (var existingRow in vm.RegisterRows)
                {
                    // Each register row is cloned, and only the first Excel row with the same
                    // student number (ignoring case) supplies its values. Later duplicates in the
                    // file are ignored.
                    var updatedRow = CloneRow(existingRow);
                    var importedRow = importedRows.FirstOrDefault(x =>
                        x.StudentNumber.Equals(existingRow.StudentNumber, StringComparison.OrdinalIgnoreCase));

                    // A register row with no match gets the default tuple, whose Attendance is
                    // null, so the clone keeps its original codes and is not counted.
                    if (importedRow.Attendance != null)
                    {
                        foreach (var kvp in importedRow.Attendance)
                        {
                            // Writes each code through reflection by property name. A name that is
                            // not a writable property of the row type is skipped silently.
                            var prop = typeof(AttendanceRegisterRow).GetProperty(kvp.Key);
                            if (prop != null && prop.CanWrite)
                            {
                                prop.SetValue(updatedRow, kvp.Value);
                            }
                        }
                        // Counts register rows that matched. It can be lower than validRows when
                        // the file lists students who are not in the loaded register.
                        updatedStudents++;
                    }

                    updatedItems.Add(updatedRow);
                }

                _importPreviewItems = updatedItems;

                // The collection is refilled in place rather than replaced, so the grid shows the
                // imported values as a preview before the user decides.
                vm.RegisterRows.Clear();
                foreach (var item in updatedItems)
                    vm.RegisterRows.Add(item);

                string summary = $"Import Summary:\n";
                summary += $"• Rows processed: {validRows}\n";
                summary += $"• Students updated: {updatedStudents}\n";
                summary += $"• Current stream: {(adaptToStream ? currentStream : "All Streams")}\n\n";

                if (adaptToStream)
                    summary += $"Only data for {currentStream} stream was imported.";

                var resultMsg = MessageBox.Show(summary + "\n\nDo you want to APPLY these changes?",
                    "Import Excel",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultMsg == MessageBoxResult.Yes)
                {
                    // The result is not checked here. If the save stops at one of its checks, the
                    // preview and snapshot stay in place for ApplyImport_Click or
                    // CancelImport_Click. An exception during the save restores the snapshot
                    // instead.
                    await SaveImportedDataAsync(vm, updatedItems);
                }
                else
                {
                    // Declining puts the snapshot rows back and clears both import fields.
                    RestoreOriginalData(vm);
                    MessageBox.Show("Import cancelled. Original data restored.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        catch (Exception ex)
        {
            // Catches any failure in the import, including a workbook that cannot be opened or
            // read, and reports it without changing the grid further.
            MessageBox.Show($"Import failed: {ex.Message}", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ---------------------------------------------------------------
    // BUILD COLUMN MAP
    // ---------------------------------------------------------------
    private Dictionary<string, string> BuildColumnMap(DataGrid dg)
    {
        // Header text comes from a string header, or from the Text of a TextBlock header. The
        // property comes from the first source that gives one: the bound column's binding path, a
        // template column's SortMemberPath, or the clipboard binding path.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var col in dg.Columns)
        {
            // Hidden columns and blank headers are left out. When two columns share a header text,
            // the later one overwrites the earlier one in the map.
            if (col.Visibility != Visibility.Visible) continue;

            string headerText = col.Header?.ToString()?.Trim() ?? "";
            if (col.Header is TextBlock tb)
                headerText = tb.Text?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(headerText)) continue;

            string propName = null;

            if (col is DataGridBoundColumn boundCol && boundCol.Binding is Binding b)
                propName = b.Path.Path;
            else if (col is DataGridTextColumn textCol && textCol.Binding is Binding tb2)
                propName = tb2.Path.Path;
            else if (col is DataGridTemplateColumn templateCol && !string.IsNullOrEmpty(templateCol.SortMemberPath))
                propName = templateCol.SortMemberPath;
            else if (col.ClipboardContentBinding is Binding clipBinding)
                propName = clipBinding.Path.Path;

            if (!string.IsNullOrEmpty(propName))
                map[headerText] = propName;
        }

        return map;
    }

    // ---------------------------------------------------------------
    // CONVERT EXCEL VALUE TO UI CODE
    // ---------------------------------------------------------------
    private string ConvertExcelToUiCode(string excelValue)
    {
        // Input is trimmed and upper-cased, then matched against synonyms. For example, "yes" and
        // "1" become "P", "0" becomes "A", "Holiday" becomes "H" and "weekend" becomes "W".
        if (string.IsNullOrWhiteSpace(excelValue)) return "";

        string value = excelValue.Trim().ToUpper();

        string result = value switch
        {
            "PRESENT" or "TRUE" or "YES" or "1" or "P" or "X" or "✓" => "P",
            "ABSENT" or "FALSE" or "NO" or "0" or "A" => "A",
            "HOLIDAY" or "H" => "H",
            "WEEKEND" or "W" => "W",
            _ => ""
        };

        // Any other non-blank value returns "" and is logged as a warning, so the caller drops it
        // instead of writing it into the row.
        if (string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(excelValue))
        {
            Logger.LogWarning($"Unrecognized attendance value in Excel: '{excelValue}' at import time. Skipping this value.");
        }

        return result;
    }

    // ---------------------------------------------------------------
    // RESTORE ORIGINAL DATA
    // ---------------------------------------------------------------
    private void RestoreOriginalData(AttendanceViewModel vm)
    {
        // With no snapshot, the collection is left as it is. Both import fields are cleared either
        // way, so a later cancel does nothing.
        if (_backupItemsSource != null)
        {
            vm.RegisterRows.Clear();
            foreach (var row in _backupItemsSource)
                vm.RegisterRows.Add(row);
        }
        _backupItemsSource = null;
        _importPreviewItems = null;
    }

    // ---------------------------------------------------------------
    // SAVE IMPORTED DATA TO DATABASE
    // ---------------------------------------------------------------
    private async Task<bool> SaveImportedDataAsync(AttendanceViewModel vm, List<AttendanceRegisterRow> importedRows)
    {
        // Without a session number the code cannot tell which of the four session properties to
        // check, so nothing is saved.
        if (!vm.CurrentSessionNo.HasValue)
        {
            MessageBox.Show("No active session. Cannot save attendance data.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        try
        {
            bool hasDataToSave = false;
            // Session numbers 1 to 4 map to themselves. Anything else becomes 0 and is rejected
            // below.
            int currentSessionIndex = vm.CurrentSessionNo switch
            {
                1 => 1, // Morning
                2 => 2, // Afternoon  
                3 => 3, // Evening
                4 => 4, // Night
                _ => 0
            };

            if (currentSessionIndex == 0)
            {
                MessageBox.Show("Invalid session number. Cannot determine which column to save.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Check if we have attendance data for the current session
            foreach (var row in importedRows)
            {
                var attendanceForCurrentSession = vm.CurrentSessionNo switch
                {
                    1 => row.Morning,    // Morning session
                    2 => row.Afternoon,  // Afternoon session
                    3 => row.Evening,    // Evening session  
                    4 => row.Night,      // Night session
                    _ => null
                };

                if (!string.IsNullOrWhiteSpace(attendanceForCurrentSession))
                {
                    hasDataToSave = true;
                    break;
                }
            }

            if (!hasDataToSave)
            {
                MessageBox.Show("No attendance data found in imported rows for the current session.",
                    "Save Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Save to server - only for current session
            await vm.SaveCurrentSessionAsync();

            // The row count shown is every row passed in, not only the rows the import changed.
            MessageBox.Show($"✅ Attendance data saved successfully!\n\n" +
                           $"Session: {vm.CurrentSessionName}\n" +
                           $"Date: {vm.SelectedDate:dd MMM yyyy}\n" +
                           $"Class: {vm.SelectedClass}\n" +
                           $"Rows: {importedRows.Count}",
                           "Save Success", MessageBoxButton.OK, MessageBoxImage.Information);

            // Cleared after success so a later cancel cannot bring back the rows from before the
            // import.
            _backupItemsSource = null;
            _importPreviewItems = null;
            return true;
        }
        catch (Exception ex)
        {
            // On any failure during the save, the snapshot is restored before the error is shown,
            // so the grid no longer shows unsaved imported values.
            RestoreOriginalData(vm);
            MessageBox.Show($"❌ Failed to save attendance data to database.\n\n" +
                           $"Error: {ex.Message}\n\n" +
                           $"Original data has been restored.\n" +
                           $"Please check if the WebAPI server is running.",
                           "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            Logger.LogError(ex);
            return false;
        }
    }

    // ---------------------------------------------------------------
    // HELPER METHODS
    // ---------------------------------------------------------------
    private int FindHeaderRow(IXLWorksheet ws, IEnumerable<string> expectedHeaders)
    {
        int lastRow = ws.LastRowUsed()?.RowNumber() ?? 0;

        for (int r = 1; r <= Math.Min(20, lastRow); r++)
        {
            var row = ws.Row(r);
            int matchCount = 0;
            List<string> foundHeaders = new List<string>();

            for (int c = 1; c <= row.CellCount(); c++)
            {
                string cellText = row.Cell(c).GetString().Trim();
                if (!string.IsNullOrWhiteSpace(cellText))
                {
                    foreach (var exp in expectedHeaders)
                    {
                        if (cellText.Equals(exp, StringComparison.OrdinalIgnoreCase))
                        {
                            matchCount++;
                            foundHeaders.Add(cellText);
                            break;
                        }
                    }
                }
            }

            if (matchCount >= 2)
            {
                return r;
            }
        }

        var commonHeaderRow = ws.Row(1);
        for (int c = 1; c <= commonHeaderRow.CellCount(); c++)
        {
            var cellValue = commonHeaderRow.Cell(c).GetString().Trim();
            if (!string.IsNullOrWhiteSpace(cellValue) &&
                expectedHeaders.Any(h => cellValue.Equals(h, StringComparison.OrdinalIgnoreCase)))
            {
                return 1;
            }
        }

        return -1;
    }

    private int GetStreamColumn(IXLWorksheet ws, int headerRowIndex)
    {
        var headerRow = ws.Row(headerRowIndex);

        for (int c = 1; c <= headerRow.CellCount(); c++)
        {
            string headerText = headerRow.Cell(c).GetString().Trim();
            if (headerText.Equals("Stream", StringComparison.OrdinalIgnoreCase))
            {
                return c;
            }
        }
        return -1;
    }

    private AttendanceRegisterRow CloneRow(AttendanceRegisterRow original)
    {
        // Copies only the properties listed below into a new row. A null input returns null.
        if (original == null) return null;

        return new AttendanceRegisterRow
        {
            RowNo = original.RowNo,
            StudentNumber = original.StudentNumber,
            FirstName = original.FirstName,
            LastName = original.LastName,
            OtherName = original.OtherName,
            Stream = original.Stream,
            Category = original.Category,
            Section = original.Section,
            Morning = original.Morning,
            Afternoon = original.Afternoon,
            Evening = original.Evening,
            Night = original.Night
        };
    }

    private List<AttendanceRegisterRow> CloneRowList(IEnumerable<AttendanceRegisterRow> originalList)
    {
        if (originalList == null) return new List<AttendanceRegisterRow>();

        var result = new List<AttendanceRegisterRow>();
        foreach (var row in originalList)
        {
            result.Add(CloneRow(row));
        }
        return result;
    }

    /// <summary>
    /// Works only while an import preview is pending. If the save returns false, the preview stays
    /// so the user can try again or cancel.
    /// </summary>
    private async void ApplyImport_Click(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as AttendanceViewModel;
        if (vm == null || _importPreviewItems == null) return;

        var msg = MessageBox.Show("Apply imported changes?", "Apply Import", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (msg == MessageBoxResult.Yes)
        {
            if (!await SaveImportedDataAsync(vm, _importPreviewItems)) return;
            _backupItemsSource = null;
            _importPreviewItems = null;
            MessageBox.Show("Import applied successfully!", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void CancelImport_Click(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as AttendanceViewModel;
        if (vm == null) return;

        // Puts back the snapshot if there is one. The message is shown even when no import was
        // pending.
        RestoreOriginalData(vm);
        MessageBox.Show("Import cancelled.", "Cancel Import", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    #region Legacy compatibility methods
    private Type GetItemTypeFromItemsSource(object itemsSource)
    {
        var enumerableType = itemsSource.GetType();
        if (enumerableType.IsGenericType)
        {
            return enumerableType.GetGenericArguments().FirstOrDefault();
        }
        return null;
    }

    private Dictionary<string, string> BuildGridHeaderToPropertyMap(DataGrid dg)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var col in dg.Columns)
        {
            if (col.Visibility != Visibility.Visible) continue;

            string headerText = col.Header?.ToString()?.Trim() ?? "";
            if (col.Header is TextBlock tb) headerText = tb.Text?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(headerText)) continue;

            string propName = null;

            if (col is DataGridBoundColumn boundCol && boundCol.Binding is Binding b && b.Path != null)
                propName = b.Path.Path;

            if (string.IsNullOrWhiteSpace(propName) && col is DataGridTemplateColumn tmpl)
            {
                if (!string.IsNullOrWhiteSpace(tmpl.SortMemberPath))
                    propName = tmpl.SortMemberPath;
            }

            if (string.IsNullOrWhiteSpace(propName) && col.ClipboardContentBinding is Binding cb && cb.Path != null)
                propName = cb.Path.Path;

            if (!string.IsNullOrWhiteSpace(propName))
                map[headerText] = propName;
        }

        return map;
    }

    private List<object> LoadExcelIntoObjects(string filePath, Type itemType, Dictionary<string, string> gridMap)
    {
        var result = new List<object>();

        using (var wb = new XLWorkbook(filePath))
        {
            var ws = wb.Worksheet(1);
            var range = ws.RangeUsed();
            if (range == null) return result;

            var headerRow = range.FirstRowUsed();
            var excelHeaderIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int c = 1; c <= headerRow.CellCount(); c++)
            {
                var h = headerRow.Cell(c).GetString().Trim();
                if (!string.IsNullOrWhiteSpace(h))
                    excelHeaderIndex[h] = c;
            }

            foreach (var row in range.RowsUsed().Skip(1))
            {
                var obj = Activator.CreateInstance(itemType);
                if (obj == null) continue;

                foreach (var kv in excelHeaderIndex)
                {
                    string excelHeader = kv.Key;
                    int colIndex = kv.Value;

                    if (!gridMap.TryGetValue(excelHeader, out var propName)) continue;

                    string rawVal = row.Cell(colIndex).GetString().Trim();
                    SetPropertyValue(obj, propName, rawVal);
                }

                result.Add(obj);
            }
        }

        return result;
    }

    private void SetPropertyValue(object obj, string propName, string rawValue)
    {
        var pi = obj.GetType().GetProperty(propName);
        if (pi == null || !pi.CanWrite) return;

        try
        {
            if (pi.PropertyType == typeof(string))
                pi.SetValue(obj, rawValue);
            else if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
            {
                if (int.TryParse(rawValue, out int iv)) pi.SetValue(obj, iv);
            }
            else if (pi.PropertyType == typeof(double) || pi.PropertyType == typeof(double?))
            {
                if (double.TryParse(rawValue, out double dv)) pi.SetValue(obj, dv);
            }
            else if (pi.PropertyType == typeof(DateTime) || pi.PropertyType == typeof(DateTime?))
            {
                if (DateTime.TryParse(rawValue, out DateTime dt)) pi.SetValue(obj, dt);
            }
            else
            {
                pi.SetValue(obj, rawValue);
            }
        }
        catch { }
    }

    private void PreviewAndHighlight(DataGrid dg, List<object> imported, Dictionary<string, string> gridMap)
    {
        string keyProp = gridMap.Values.Contains("StudentNumber") ? "StudentNumber" : gridMap.Values.First();
        var existingList = dg.ItemsSource.Cast<object>().Where(x => x != CollectionView.NewItemPlaceholder).ToList();
        // Rows with an empty key are left out. When existing rows share a key, the first one is
        // kept.
        var existingDict = existingList.Select(x => new { Obj = x, Key = GetPropertyValue(x, keyProp)?.ToString()?.Trim() }).Where(x => !string.IsNullOrEmpty(x.Key)).GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Obj);

        ImportStatusStore.Clear();
        foreach (var obj in imported)
        {
            string key = GetPropertyValue(obj, keyProp)?.ToString()?.Trim();
            if (string.IsNullOrWhiteSpace(key) || !existingDict.TryGetValue(key, out var oldObj))
            {
                ImportStatusStore.SetStatus(obj, "NEW");
                continue;
            }

            bool changed = HasChanges(oldObj, obj, gridMap.Values.ToList());
            ImportStatusStore.SetStatus(obj, changed ? "EDITED" : "UNCHANGED");
        }

        var tempList = Activator.CreateInstance(typeof(System.Collections.ObjectModel.ObservableCollection<>).MakeGenericType(imported[0].GetType())) as System.Collections.IList;
        if (tempList != null)
        {
            foreach (var item in imported) tempList.Add(item);
            dg.ItemsSource = tempList;
        }
    }

    private object GetPropertyValue(object obj, string propName)
    {
        var pi = obj.GetType().GetProperty(propName);
        return pi?.GetValue(obj);
    }

    private bool HasChanges(object oldObj, object newObj, List<string> props)
    {
        foreach (var p in props)
        {
            string oldVal = GetPropertyValue(oldObj, p)?.ToString()?.Trim() ?? "";
            string newVal = GetPropertyValue(newObj, p)?.ToString()?.Trim() ?? "";
            if (!oldVal.Equals(newVal, StringComparison.Ordinal)) return true;
        }
        return false;
    }
    #endregion

    // ---------------------------------------------------------------
    // ATTENDANCE EXPORT/IMPORT
    // ---------------------------------------------------------------
    private bool AskExportMode(out bool currentSessionOnly)
    {
        var res = MessageBox.Show(
            "YES = Export CURRENT SESSION\n" +
            "NO = Export WHOLE DAY (All Sessions)",
            "Export Attendance",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);

        if (res == MessageBoxResult.Cancel) { currentSessionOnly = false; return false; }
        currentSessionOnly = (res == MessageBoxResult.Yes);
        return true;
    }

    private void ExportFullDayPdf_Click(object sender, RoutedEventArgs e)
    {
        if (!(DataContext is AttendanceViewModel vm)) return;
        var dialog = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = $"Attendance_FullDay_{vm.ServerDate:yyyyMMdd}.pdf" };
        dialog.ShowDialog();
    }

    private string GetClassStreamCode(AttendanceViewModel vm)
    {
        // Maps the six named classes to S1 to S6, ignoring case and surrounding spaces. Any other
        // class is upper-cased with spaces removed, and a null class gives "CLASS".
        string classPart = vm.SelectedClass?.Trim().ToUpper() switch
        {
            "SENIOR ONE" => "S1",
            "SENIOR TWO" => "S2",
            "SENIOR THREE" => "S3",
            "SENIOR FOUR" => "S4",
            "SENIOR FIVE" => "S5",
            "SENIOR SIX" => "S6",
            _ => (vm.SelectedClass ?? "CLASS").Replace(" ", "").ToUpper()
        };

        string streamPart = "";
        // A selected stream is appended after an underscore, upper-cased with spaces removed. For
        // example, class "Senior Three" and stream "North Wing" give "S3_NORTHWING".
        if (!string.IsNullOrWhiteSpace(vm.SelectedStream))
            streamPart = "_" + vm.SelectedStream.Trim().Replace(" ", "").ToUpper();

        return classPart + streamPart;
    }

    private void ExportPdf_Click(object sender, RoutedEventArgs e)
    {
        // The PDF type follows the selected tab: 0 daily, 1 weekly, 2 monthly. Any other index,
        // including −1 when no tab is selected, falls back to the daily report.
        switch (AttendanceTabs.SelectedIndex)
        {
            case 0: ExportDailyPdf_Click(sender, e); break;
            case 1: ExportWeeklyRegisterPdf_Click(sender, e); break;
            case 2: ExportMonthlyPdf_Click(sender, e); break;
            default: ExportDailyPdf_Click(sender, e); break;
        }
    }

    private async void ExportDailyPdf_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AttendanceViewModel vm) return;

        // The date comes from the picker first, then the server date, then today.
        var date = UnifiedDatePicker.SelectedDate ?? vm.ServerDate ?? DateTime.Today;
        // With no current session, session number 1 is passed to the report.
        int currentSessionNo = vm.CurrentSessionNo ?? 1;
        string sessionName = string.IsNullOrWhiteSpace(vm.CurrentSessionName) ? "CurrentSession" : vm.CurrentSessionName;
        string classStreamCode = GetClassStreamCode(vm);

        var dialog = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf",
            FileName = $"DailyAttendance_{vm.SelectedClass}_{vm.SelectedStream}{vm.SelectedCategory}{vm.SelectedSection}_{sessionName}_{date:yyyyMMdd}.pdf"
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var sourceRows = vm.RegisterRows.ToList();
            // Classes SENIOR FIVE and SENIOR SIX get their category in the report. Every other
            // class gets its stream. This comparison is exact and case-sensitive.
            string streamOrCategory = (vm.SelectedClass == "SENIOR FIVE" || vm.SelectedClass == "SENIOR SIX") ? vm.SelectedCategory : vm.SelectedStream;

            DailyAttendanceRegisterPdfService.Generate(dialog.FileName, sourceRows, SchoolName, vm.SelectedYear, vm.SelectedTerm, vm.SelectedClass, streamOrCategory, date, vm.CurrentSessionName ?? "Current Session", currentSessionNo);
            // UseShellExecute opens the finished PDF in the program Windows associates with .pdf
            // files.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dialog.FileName, UseShellExecute = true });
            MessageBox.Show($"Daily attendance PDF generated successfully.\n\nFile: {Path.GetFileName(dialog.FileName)}", "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) { MessageBox.Show($"Error generating daily PDF: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        finally { Mouse.OverrideCursor = null; }
    }

    private async void ExportWeeklyRegisterPdf_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AttendanceViewModel vm) return;

        // The weekly report uses rows that btnLoad_Click already loaded, so Load has to run before
        // this export. The rows are not reloaded for a different anchor date.
        if (vm.WeeklyRows == null || vm.WeeklyRows.Count == 0)
        {
            MessageBox.Show("No weekly attendance data loaded. Click Load first.", "Weekly PDF", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var anchorDate = UnifiedDatePicker.SelectedDate ?? vm.SelectedWeekDate;
        // SelectedWeekDate is set before WeekStartDate and WeekEndDate are read, so the week range
        // used in the file name and the report is the view model's range for this anchor.
        vm.SelectedWeekDate = anchorDate;

        var weekStart = vm.WeekStartDate;
        var weekEnd = vm.WeekEndDate;
        string classStreamCode = GetClassStreamCode(vm);

        var dialog = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf",
            FileName = $"WeeklyAttendance_{vm.SelectedClass}_{vm.SelectedStream}{vm.SelectedCategory}{vm.SelectedSection}_{weekStart:yyyyMMdd}_to_{weekEnd:yyyyMMdd}.pdf"
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var weeklyRows = vm.WeeklyRows.ToList();
            string streamOrCategory = (vm.SelectedClass == "SENIOR FIVE" || vm.SelectedClass == "SENIOR SIX") ? vm.SelectedCategory : vm.SelectedStream;

            WeeklyAttendanceRegisterPdfService.Generate(dialog.FileName, weeklyRows, SchoolName, vm.SelectedYear, vm.SelectedTerm, vm.SelectedClass, streamOrCategory, weekStart, vm.WeeklySessionTitle);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dialog.FileName, UseShellExecute = true });
            MessageBox.Show($"Weekly attendance PDF generated successfully.\n\nFile: {Path.GetFileName(dialog.FileName)}", "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) { MessageBox.Show($"Error generating weekly PDF: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        finally { Mouse.OverrideCursor = null; }
    }

    private async void ExportMonthlyPdf_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AttendanceViewModel vm) return;

        // The month comes from the picker, or from today when no date is picked. The server date
        // is not used here, unlike the daily report.
        var monthDate = UnifiedDatePicker.SelectedDate ?? DateTime.Today;
        vm.SelectedMonthDate = monthDate;

        var monthStart = new DateTime(monthDate.Year, monthDate.Month, 1);
        // Last day of the month: the first of the next month minus one day. For example, a
        // February in a leap year gives the 29th.
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);
        string classStreamCode = GetClassStreamCode(vm);

        var dialog = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf",
            FileName = $"MonthlyAttendance_{vm.SelectedClass}_{vm.SelectedStream}{vm.SelectedCategory}{vm.SelectedSection}_{monthDate:yyyyMM}.pdf"
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var apiClient = ApiClientFactory.CreateAttendanceClient();
            // Monthly data is fetched fresh from the API. Only the stream is passed as a filter,
            // never the category.
            List<MonthlyAttendanceReportItem> reportData = await apiClient.GetMonthlyAttendanceReportAsync(vm.SelectedYear, vm.SelectedTerm, vm.SelectedClass, vm.SelectedStream, monthDate);

            // When there is no data, an information message is shown and no file is written, even
            // though a file name was already chosen.
            if (reportData == null || !reportData.Any())
            {
                MessageBox.Show($"No monthly attendance records found for {monthStart:MMMM yyyy}.", "Monthly Report", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string streamOrCategory = (vm.SelectedClass == "SENIOR FIVE" || vm.SelectedClass == "SENIOR SIX") ? vm.SelectedCategory : vm.SelectedStream;
            MonthlyAttendanceRegisterPdfService.Generate(dialog.FileName, reportData, SchoolName, vm.SelectedYear, vm.SelectedTerm, vm.SelectedClass, streamOrCategory, monthStart, vm.CurrentSessionName ?? "ALL SESSIONS");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dialog.FileName, UseShellExecute = true });
            MessageBox.Show($"Monthly attendance PDF generated successfully.\n\nMonth: {monthStart:MMMM yyyy}\nClass: {vm.SelectedClass}\nFile: {Path.GetFileName(dialog.FileName)}", "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) { MessageBox.Show($"Error generating monthly PDF: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        finally { Mouse.OverrideCursor = null; }
    }

    private DateTime GetWeekStart(DateTime date)
    {
        int weekday = (int)date.DayOfWeek;
        int daysToSubtract = (weekday + 7 - 1) % 7;
        return date.AddDays(-daysToSubtract).Date;
    }

    /// <summary>
    /// Each click moves the filter strip 100 pixels. ScrollChanged below then updates which arrow
    /// buttons are visible.
    /// </summary>
    private void ScrollLeft_Click(object sender, RoutedEventArgs e) { if (FilterScrollViewer != null) FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset - 100); }
    private void ScrollRight_Click(object sender, RoutedEventArgs e) { if (FilterScrollViewer != null) FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset + 100); }
    private void FilterScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (LeftScrollButton != null && RightScrollButton != null && FilterScrollViewer != null)
        {
            // The left arrow appears only once the strip has moved from 0. The right arrow stays
            // visible while the offset is below ScrollableWidth, so each arrow shows only when
            // there is more content that way.
            LeftScrollButton.Visibility = FilterScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            RightScrollButton.Visibility = FilterScrollViewer.HorizontalOffset < FilterScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    private void SchoolScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (LeftScrollButtonSchool != null && RightScrollButtonSchool != null && SchoolScrollViewer != null)
        {
            // Same rule as the filter strip, for the school strip, whose buttons scroll 50 pixels
            // per click.
            LeftScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            RightScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset < SchoolScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    private void SchoolScrollLeft_Click(object sender, RoutedEventArgs e) { if (SchoolScrollViewer != null) SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset - 50); }
    private void SchoolScrollRight_Click(object sender, RoutedEventArgs e) { if (SchoolScrollViewer != null) SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset + 50); }

    /// <summary>
    /// Any character other than P, A, H or W is rejected. A valid code replaces the whole text box
    /// content in upper case with the caret at the end, so typing "p" into a box holding "A" leaves
    /// "P".
    /// </summary>
    private void AttendanceKey_Validate(object sender, TextCompositionEventArgs e)
    {
        string ch = e.Text.ToUpper();
        if (ch != "P" && ch != "A" && ch != "H" && ch != "W") { e.Handled = true; return; }
        if (sender is TextBox tb) { tb.Text = ch; tb.SelectionStart = tb.Text.Length; }
        // Always marked handled, so the typed character is not inserted a second time after the
        // text has been set above.
        e.Handled = true;
    }

    // ---------------------------------------------------------------
    // DATAGRID KEYBOARD HANDLING
    // ---------------------------------------------------------------
    private void DataGrid_KeyDown(object sender, KeyEventArgs e)
    {
        if (!(sender is DataGrid dataGrid)) return;

        bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        // A plain letter key with no modifier is tested as a code. e.Key.ToString() gives the
        // letter name for Key.A to Key.Z.
        if (!isCtrlDown && !isShiftDown && e.Key >= Key.A && e.Key <= Key.Z)
        {
            string attendanceChar = e.Key.ToString().ToUpper();
            if (attendanceChar == "P" || attendanceChar == "A" || attendanceChar == "H" || attendanceChar == "W")
            {
                var currentCell = dataGrid.CurrentCell;
                if (currentCell.Column != null && currentCell.Item != null)
                {
                    // The write is queued on the dispatcher at Input priority, so it runs after
                    // this key event finishes. The event is not marked handled, so the grid's own
                    // key handling still runs.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SetCellValue(currentCell.Item, currentCell.Column, attendanceChar);
                    }), DispatcherPriority.Input);
                }
                // Returns for any code letter, even when there is no current cell, so the shortcut
                // checks below are skipped.
                return;
            }
        }

        // Ctrl+C copies only the current cell's value. This check does not exclude Shift.
        if (isCtrlDown && e.Key == Key.C)
        {
            CopyCurrentCellToClipboard(dataGrid);
            e.Handled = true;
            return;
        }

        if (isCtrlDown && !isShiftDown && e.Key == Key.V)
        {
            PasteToSelectedCells(dataGrid);
            e.Handled = true;
            return;
        }

        // Ctrl+Shift+V copies the current cell's value, not the clipboard, into the selection.
        if (isCtrlDown && isShiftDown && e.Key == Key.V)
        {
            CopyOneCellToAllSelected(dataGrid);
            e.Handled = true;
            return;
        }

        if (isShiftDown)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                ShiftArrowFill(dataGrid, e);
            }
        }
    }

    private void ShiftArrowFill(DataGrid dataGrid, KeyEventArgs e)
    {
        // Fills from the current cell to the grid edge in the arrow's direction, including both
        // ends. If the current cell has no readable value, nothing is filled and the key is left
        // to the grid's default Shift+arrow handling.
        string sourceValue = null;
        int fromRow = -1, toRow = -1, fromCol = -1, toCol = -1;

        var currentCell = dataGrid.CurrentCell;
        if (currentCell.Column == null || currentCell.Item == null) return;

        int currentRowIndex = dataGrid.Items.IndexOf(currentCell.Item);
        int currentColIndex = dataGrid.Columns.IndexOf(currentCell.Column);

        sourceValue = GetCellValue(currentCell);

        switch (e.Key)
        {
            case Key.Up:
                if (sourceValue != null)
                {
                    fromRow = 0; toRow = currentRowIndex;
                    fromCol = currentColIndex; toCol = currentColIndex;
                }
                break;

            case Key.Down:
                if (sourceValue != null)
                {
                    // Example: with the current cell on row 5 of a 40-row grid, Down fills rows 5
                    // to 39 in that column.
                    fromRow = currentRowIndex; toRow = dataGrid.Items.Count - 1;
                    fromCol = currentColIndex; toCol = currentColIndex;
                }
                break;

            case Key.Left:
                if (sourceValue != null)
                {
                    fromRow = currentRowIndex; toRow = currentRowIndex;
                    // Left and Right cover every column up to the grid edge in the current row,
                    // not only session columns. Each cell is written only if its bound property is
                    // writable.
                    fromCol = 0; toCol = currentColIndex;
                }
                break;

            case Key.Right:
                if (sourceValue != null)
                {
                    fromRow = currentRowIndex; toRow = currentRowIndex;
                    fromCol = currentColIndex; toCol = dataGrid.Columns.Count - 1;
                }
                break;
        }

        if (fromRow >= 0 && toRow >= 0 && fromCol >= 0 && toCol >= 0 && sourceValue != null)
        {
            FillCells(dataGrid, fromRow, toRow, fromCol, toCol, sourceValue);
            e.Handled = true;
        }
    }

    private void FillCells(DataGrid dataGrid, int startRow, int endRow, int startCol, int endCol, string value)
    {
        // Bounds are normalised, so callers can pass the start and end in either order.
        int minRow = Math.Min(startRow, endRow);
        int maxRow = Math.Max(startRow, endRow);
        int minCol = Math.Min(startCol, endCol);
        int maxCol = Math.Max(startCol, endCol);

        dataGrid.BeginEdit();
        try
        {
            for (int row = minRow; row <= maxRow; row++)
            {
                for (int col = minCol; col <= maxCol; col++)
                {
                    var item = dataGrid.Items[row];
                    var column = dataGrid.Columns[col];

                    if (item != null && column != null)
                    {
                        // Code values are stored in upper case, so "p" becomes "P". Any other
                        // value is written exactly as it came in.
                        string valueToSet = value.ToUpper();
                        if (valueToSet == "P" || valueToSet == "A" || valueToSet == "H" || valueToSet == "W")
                        {
                            SetCellValue(item, column, valueToSet);
                        }
                        else
                        {
                            SetCellValue(item, column, value);
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs even if a write throws. Commits the edit and refreshes so the grid re-reads
            // every item after the properties were set directly.
            dataGrid.CommitEdit();
            dataGrid.Items.Refresh();
        }
    }

    private void CopyCurrentCellToClipboard(DataGrid dataGrid)
    {
        var cellInfo = dataGrid.CurrentCell;
        if (cellInfo.Column == null || cellInfo.Item == null) return;

        string cellValue = GetCellValue(cellInfo);
        // A null value, meaning the cell's property could not be read, leaves the clipboard
        // unchanged.
        if (cellValue != null)
        {
            Clipboard.SetText(cellValue);
            ShowCopyFeedback(dataGrid, "Copied: " + cellValue);
        }
    }

    private void PasteToSelectedCells(DataGrid dataGrid)
    {
        // Reduces the clipboard to a single code: trim, upper-case, remove whitespace, keep only
        // P, A, H and W, then take the first one. For example, "absent" gives "A", "HOLIDAY" gives
        // "H" (from H…A) and "xp" gives "P".
        string clipboardValue = Clipboard.GetText()?.Trim().ToUpper() ?? "";
        string cleanValue = Regex.Replace(clipboardValue, @"\s+", "");
        string attendanceValue = "";
        foreach (char c in cleanValue)
        {
            if (c == 'P' || c == 'A' || c == 'H' || c == 'W')
                attendanceValue += c;
        }
        string valueToPaste = attendanceValue.Length > 0 ? attendanceValue[0].ToString() : "";

        if (string.IsNullOrWhiteSpace(valueToPaste))
        {
            return;
        }

        var selectedCells = dataGrid.SelectedCells;

        // With no selected cells, the current cell receives the code. Otherwise every selected
        // cell does.
        if (selectedCells.Count == 0)
        {
            var currentCell = dataGrid.CurrentCell;
            if (currentCell.Column != null && currentCell.Item != null)
            {
                SetCellValue(currentCell.Item, currentCell.Column, valueToPaste);
            }
        }
        else
        {
            foreach (var cellInfo in selectedCells)
            {
                if (cellInfo.Column != null && cellInfo.Item != null)
                {
                    SetCellValue(cellInfo.Item, cellInfo.Column, valueToPaste);
                }
            }
        }

        dataGrid.Items.Refresh();
        // The count shown is the number of selected cells, which is 0 when only the current cell
        // was pasted into.
        ShowCopyFeedback(dataGrid, $"Pasted '{valueToPaste}' to {selectedCells.Count} cells");
    }

    private void CopyOneCellToAllSelected(DataGrid dataGrid)
    {
        var cellInfo = dataGrid.CurrentCell;
        if (cellInfo.Column == null || cellInfo.Item == null) return;

        string sourceValue = GetCellValue(cellInfo);
        if (sourceValue == null) return;

        var selectedCells = dataGrid.SelectedCells;

        // With nothing selected, the current cell's value is copied down its whole column.
        // Otherwise it goes to each selected cell.
        if (selectedCells.Count == 0)
        {
            int columnIndex = dataGrid.Columns.IndexOf(cellInfo.Column);
            CopyToColumn(dataGrid, columnIndex, sourceValue);
            ShowCopyFeedback(dataGrid, "Copied to entire column");
        }
        else
        {
            int cellsCopied = 0;
            foreach (var cell in selectedCells)
            {
                if (cell.Column != null && cell.Item != null)
                {
                    SetCellValue(cell.Item, cell.Column, sourceValue);
                    cellsCopied++;
                }
            }

            dataGrid.Items.Refresh();
            ShowCopyFeedback(dataGrid, $"Copied to {cellsCopied} selected cells");
        }
    }

    private void CopyToColumn(DataGrid dataGrid, int columnIndex, string value)
    {
        // An out-of-range column index, for example −1 from IndexOf when the column is not in the
        // grid, does nothing.
        if (columnIndex < 0 || columnIndex >= dataGrid.Columns.Count) return;

        var column = dataGrid.Columns[columnIndex];

        for (int rowIndex = 0; rowIndex < dataGrid.Items.Count; rowIndex++)
        {
            var item = dataGrid.Items[rowIndex];
            if (item != null)
            {
                SetCellValue(item, column, value);
            }
        }

        dataGrid.Items.Refresh();
    }

    private void ShowCopyFeedback(DataGrid dataGrid, string message)
    {
        // The tooltip opens at the mouse position straight away. Because StaysOpen is false, it
        // closes on the next click outside it.
        var tooltip = new ToolTip
        {
            Content = message,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
            IsOpen = true,
            StaysOpen = false
        };

        tooltip.Closed += (s, e) => tooltip = null;
    }

    private string GetCellValue(DataGridCellInfo cellInfo)
    {
        if (cellInfo.Item == null || cellInfo.Column == null) return null;

        var item = cellInfo.Item;
        var column = cellInfo.Column;

        // Only a plain property name can be read. A dotted binding path finds no property, and the
        // method returns null. Null is also returned when the column has no usable binding, and
        // callers treat null as nothing to copy or fill.
        if (column is DataGridTextColumn textColumn && textColumn.Binding is Binding binding)
        {
            string propertyPath = binding.Path.Path;
            var property = item.GetType().GetProperty(propertyPath);
            return property?.GetValue(item)?.ToString();
        }
        else if (column is DataGridBoundColumn boundColumn && boundColumn.Binding is Binding boundBinding)
        {
            string propertyPath = boundBinding.Path.Path;
            var property = item.GetType().GetProperty(propertyPath);
            return property?.GetValue(item)?.ToString();
        }
        else if (column is DataGridTemplateColumn templateColumn && !string.IsNullOrEmpty(templateColumn.SortMemberPath))
        {
            var property = item.GetType().GetProperty(templateColumn.SortMemberPath);
            return property?.GetValue(item)?.ToString();
        }

        return null;
    }

    private void SetCellValue(object item, DataGridColumn column, string value)
    {
        // The value is converted to the property's type before it is written. An unknown or
        // read-only property is ignored without any error.
        string propertyName = GetPropertyNameFromColumn(column);

        if (!string.IsNullOrEmpty(propertyName))
        {
            var property = item.GetType().GetProperty(propertyName);
            if (property != null && property.CanWrite)
            {
                object convertedValue = ConvertValueToPropertyType(value, property.PropertyType);
                property.SetValue(item, convertedValue);
            }
        }
    }

    private string GetPropertyNameFromColumn(DataGridColumn column)
    {
        // Tries the bound column's binding path, then a template column's SortMemberPath. Last, it
        // reads a Path member from the clipboard binding through reflection, and returns "" when
        // none of these gives a name.
        if (column is DataGridBoundColumn boundColumn && boundColumn.Binding is Binding binding)
        {
            return binding.Path.Path;
        }
        else if (column is DataGridTextColumn textColumn && textColumn.Binding is Binding textBinding)
        {
            return textBinding.Path.Path;
        }
        else if (column is DataGridTemplateColumn templateColumn && !string.IsNullOrEmpty(templateColumn.SortMemberPath))
        {
            return templateColumn.SortMemberPath;
        }

        return column.ClipboardContentBinding?.GetType().GetProperty("Path")?.GetValue(column.ClipboardContentBinding)?.ToString() ?? "";
    }

    private object ConvertValueToPropertyType(string value, Type targetType)
    {
        if (targetType == typeof(string)) return value;

        if (targetType == typeof(bool) || targetType == typeof(bool?))
        {
            // For bool properties, "p" and similar words give true, while "a" and "h" give false.
            // "w" or any unknown text gives null.
            return value.ToLower() switch
            {
                "present" or "true" or "yes" or "1" or "p" => true,
                "absent" or "false" or "no" or "0" or "a" => false,
                "holiday" or "h" => false,
                _ => null
            };
        }

        if (targetType == typeof(int) || targetType == typeof(int?))
        {
            // Text that does not parse as a number or date becomes null rather than throwing.
            if (int.TryParse(value, out int intValue)) return intValue;
            return null;
        }

        if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
        {
            if (DateTime.TryParse(value, out DateTime dateValue)) return dateValue;
            return null;
        }

        // Any other property type receives the raw string.
        return value;
    }

    private void OpenDateTimeDialog_Click(object sender, RoutedEventArgs e) { }

    // ---------------------------------------------------------------
    // DATAGRID CELL EDIT ENDING
    // ---------------------------------------------------------------
    private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditingElement is TextBox tb)
        {
            // Applies to every cell edited through a TextBox. The text is upper-cased, and
            // anything that is not a single code becomes "A". For example, "h" is kept as "H", but
            // "x", "PA" and an empty cell all become "A".
            tb.Text = tb.Text.ToUpper();
            if (!_attendanceRegex.IsMatch(tb.Text))
            {
                tb.Text = "A";
            }
        }
    }

    // ---------------------------------------------------------------
    // ATTENDANCE CODE VALIDATION - PROTECTED CLIPBOARD
    // ---------------------------------------------------------------
    private void AttendanceCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only the four code letters get through. Unlike AttendanceKey_Validate, the existing text
        // is kept and the letter is inserted normally.
        string ch = e.Text?.ToUpperInvariant() ?? "";
        e.Handled = !(ch == "P" || ch == "A" || ch == "H" || ch == "W");
    }

    private void AttendanceCode_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        // Pastes with no text format are cancelled.
        if (!e.DataObject.GetDataPresent(typeof(string)))
        {
            e.CancelCommand();
            return;
        }

        // The test uses a trimmed, upper-cased copy, so " p " is accepted. The paste itself still
        // inserts the clipboard text as it was.
        string text = (e.DataObject.GetData(typeof(string)) as string ?? "").Trim().ToUpperInvariant();
        if (!(text == "P" || text == "A" || text == "H" || text == "W"))
            e.CancelCommand();
    }

    // ---------------------------------------------------------------
    // LOAD BUTTON
    // ---------------------------------------------------------------
    private async void btnLoad_Click(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as AttendanceViewModel;
        if (vm == null) return;
        // Column visibility is applied first, so the stream and category columns match the
        // selected class before the rows arrive.
        ApplyClassColumnVisibility();
        var date = UnifiedDatePicker.SelectedDate ?? DateTime.Today;
        // The one date from the picker, or today, is copied into the daily, weekly and monthly
        // date properties, so all three loads use the same anchor.
        vm.SelectedDate = date;
        vm.SelectedWeekDate = date;
        vm.SelectedMonthDate = date;

        // The three loads run in sequence. The first failure stops the rest and is shown both in
        // the status bar and in a message box. The wait cursor is always cleared.
        try { Mouse.OverrideCursor = Cursors.Wait; await vm.LoadRegisterAsync(); await vm.LoadWeeklyAttendanceAsync(); await vm.LoadMonthlyAttendanceAsync(); vm.StatusMessage = "Attendance loaded successfully."; }
        catch (Exception ex) { vm.StatusMessage = $"Load failed: {ex.Message}"; MessageBox.Show("Failed to load attendance.\n\n" + ex.Message, "Load Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        finally { Mouse.OverrideCursor = null; }
    }

    private void ClassComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { ApplyClassColumnVisibility(); }

    private void ApplyClassColumnVisibility()
    {
        var vm = DataContext as AttendanceViewModel;
        if (vm == null) return;

        // The class is compared after trimming and upper-casing, so case does not matter here.
        string selectedClass = (vm.SelectedClass ?? "").Trim().ToUpperInvariant();
        bool isOLevel = selectedClass == "SENIOR ONE" || selectedClass == "SENIOR TWO" || selectedClass == "SENIOR THREE" || selectedClass == "SENIOR FOUR";
        bool isALevel = selectedClass == "SENIOR FIVE" || selectedClass == "SENIOR SIX";

        // Senior One to Four show the stream columns and hide the category columns. Senior Five
        // and Six do the reverse. Any other class, or none, hides both.
        Visibility oLevelVisibility = isOLevel ? Visibility.Visible : Visibility.Collapsed;
        Visibility aLevelVisibility = isALevel ? Visibility.Visible : Visibility.Collapsed;

        // Each named column is checked for null before it is changed, across the daily, weekly and
        // monthly grids.
        if (colStream != null) colStream.Visibility = oLevelVisibility;
        if (colCategory != null) colCategory.Visibility = aLevelVisibility;
        if (colWeeklyStream != null) colWeeklyStream.Visibility = oLevelVisibility;
        if (colWeeklyCategory != null) colWeeklyCategory.Visibility = aLevelVisibility;
        if (colMonthlyStream != null) colMonthlyStream.Visibility = oLevelVisibility;
        if (colMonthlyCategory != null) colMonthlyCategory.Visibility = aLevelVisibility;
    }
}
