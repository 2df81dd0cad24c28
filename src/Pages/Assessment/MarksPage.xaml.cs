/*
 * Shows students' marks per assessment component in a DataGrid, rebuilding the component columns
 * whenever the view model raises a change for Components. Typed marks reach row.SetMark from two
 * places, CellEditEnding and the edit TextBox's LostFocus, and both find the component through an
 * id attached to each column by DataGridColumnHelper. Keyboard, mouse and focus handlers keep the
 * grid in edit mode as the current cell moves. Export copies the whole grid as tab-separated text,
 * headers included, into a styled ClosedXML workbook. Import reads a workbook into new items by
 * reflection and swaps them in as a preview tagged in ImportStatusStore, keeping the old
 * ItemsSource so cancel can restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Reporting.WinForms;
using ClosedXML.Excel;
using Microsoft.Win32;
using ObvoTix.Models;
using ObvoTix.Models.Enrollment;
using ObvoTix.ViewModels.Assessment;
using ObvoTix.Helpers;

namespace ObvoTix.Pages.Assessment
{
    public partial class MarksPage : Window
    {
        /// <summary>
        /// Set on the first Loaded event so that any later Loaded event does not run LoadCommand
        /// again.
        /// </summary>
        private bool _initialLoadStarted;
        /// <summary>
        /// Drag-to-check state: SubjectCheckBox_MouseDown sets both fields, SubjectsGrid_MouseMove
        /// applies _dragValue to each checkbox passed over, and SubjectCheckBox_MouseUp clears
        /// _isDragging.
        /// </summary>
        private bool _isDragging;
        private bool _dragValue;
        /// <summary>
        /// Count of leading columns that GenerateColumns keeps; every column past them is treated
        /// as a component column and removed on each rebuild.
        /// </summary>
        private const int FixedColumnCount = 7;


        /// <summary>
        /// ItemsSource that was in place when an import preview started; CancelImport_Click puts it
        /// back. Each import overwrites it with whatever the grid shows at that moment.
        /// </summary>
        private IEnumerable _backupItemsSource;
        private IList _backupList;
        /// <summary>
        /// Items read by the last import, in file order; ApplyImport_Click reads their statuses and
        /// CancelImport_Click sets this back to null.
        /// </summary>
        private List<object> _importPreviewItems;

        public MarksPage()
        {
            // Must run first so that named elements such as dataGrid exist before any handler
            // touches them.
            InitializeComponent();

            // Every handler below casts DataContext back to this view model, so it has to be set
            // before any event can fire.
            DataContext = new StudentMarksViewModel();

            var vm = (StudentMarksViewModel)DataContext;

            // The first load is put off until the window is shown, rather than being run in the
            // constructor.
            Loaded += MarksPage_Loaded;
            Closed += MarksPage_Closed;

            // ✅ لما Components يتغير أعيدي الأعمدة
            vm.PropertyChanged += Vm_PropertyChanged;
        }

        /// <summary>
        /// Only a change to Components rebuilds the columns; every other property change is
        /// ignored.
        /// </summary>
        private void Vm_PropertyChanged(object? sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StudentMarksViewModel.Components))
            {
                var vm = (StudentMarksViewModel)DataContext;
                GenerateColumns(vm.Components);
            }
        }

        private async void MarksPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Guard for the flag above; it is set before the command runs, so a Loaded event
            // raised while loading is still ignored.
            if (_initialLoadStarted)
                return;

            _initialLoadStarted = true;

            // صفحة بدون برمترات
            if (DataContext is StudentMarksViewModel vm)
            {
                vm.LoadCommand.Execute(null);
            }
        }

        private void MarksPage_Closed(object? sender, EventArgs e)
        {
            if (DataContext is not StudentMarksViewModel vm)
                return;
        }

        // ---------------- DataGrid Edit ----------------
        private void DataGrid_CellEditEnding(object sender,
            DataGridCellEditEndingEventArgs e)
        {
            // Only GridRowModel rows are stored; other items, such as the new-item placeholder,
            // leave the edit alone.
            if (e.Row.Item is not GridRowModel row)
                return;

            // The id comes from the attached value set in GenerateColumns; a result of 0 is
            // treated as no component, so the leading columns pass through untouched.
            int componentId =
                DataGridColumnHelper.GetComponentId(e.Column);

            if (componentId == 0)
                return;

            if (e.EditingElement is TextBox tb)
            {
                // Parses with the current culture. For example "12.5" stores 12.5 where '.' is the
                // decimal separator, while "" or "abc" fail and store null, which clears the mark.
                if (decimal.TryParse(tb.Text, out decimal val))
                {
                    row.SetMark(componentId, val);
                }
                else
                {
                    row.SetMark(componentId, null);
                }
            }
        }

        /// <summary>
        /// Handler attached to every editing TextBox by CreateEditingTemplate. It stores the text
        /// even when focus leaves without a commit, for example when SaveButton_Click clears focus.
        /// For one edit it may run together with CellEditEnding, which calls SetMark with the same
        /// parsed value.
        /// </summary>
        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            var row = tb?.DataContext as GridRowModel;

            if (row != null)
            {
                // The TextBox's DataContext is the row, but the column is only reachable from the
                // DataGridCell that hosts it, so the visual tree is walked upward.
                var cell = FindParent<DataGridCell>(tb);
                if (cell == null)
                    return;

                int componentId =
                    DataGridColumnHelper.GetComponentId(cell.Column);

                if (decimal.TryParse(tb.Text, out decimal val))
                {
                    row.SetMark(componentId, val);
                }
                else
                    row.SetMark(componentId, null);
            }
        }

        /// <summary>
        /// Navigation keys commit the current edit and then re-enter edit mode on the cell the grid
        /// moves to. Digit and decimal-point keys start an edit and insert the typed character.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null)
                return;

            // 🔹 Navigation keys → نفذي Commit ثم Move ثم Edit
            if (e.Key == Key.Enter || e.Key == Key.Down || e.Key == Key.Up
                || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
            {
                // Commit any active edit (which will parse and save the value)
                grid.CommitEdit(DataGridEditingUnit.Cell, true);
                // The row is committed as well as the cell so that the row's edit transaction is
                // closed before the grid moves.
                grid.CommitEdit(DataGridEditingUnit.Row, true);

                // Let default navigation move the cell, then begin editing the new cell
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued at Background priority so that it runs after the grid's own key
                    // handling has moved the current cell; e.Handled stays false so that handling
                    // still happens.
                    grid.BeginEdit();
                }), System.Windows.Threading.DispatcherPriority.Background);

                // Navigation keys never reach the input-key branch below.
                return;
            }

            // 🔹 لو المستخدم ضغط حرف أو رقم
            if (IsInputKey(e.Key))
            {
                e.Handled = true;   // نمنع default behavior (select-all)
                // Begins editing the current cell; the character is added only after the editor
                // exists.
                grid.BeginEdit();

                // Queued at Render priority so that the editing TextBox has been created and
                // focused before text is inserted. For example, with text "7" and the caret at 1,
                // pressing D5 gives "75" with the caret at 2.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Keyboard.FocusedElement is TextBox tb)
                    {
                        // e is captured by the closure, so the pressed key is still read when the
                        // queued action runs.
                        string input = KeyToChar(e.Key);

                        int caret = tb.CaretIndex;
                        tb.Text = tb.Text.Insert(caret, input);
                        tb.CaretIndex = caret + input.Length;
                    }
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
        /// <summary>
        /// Only the two rows of digit keys and the two decimal-point keys count as input; modifier
        /// keys are not checked. Every other key falls through to the grid's default handling.
        /// </summary>
        private bool IsInputKey(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) ||
                   (key >= Key.NumPad0 && key <= Key.NumPad9) ||
                   key == Key.Decimal ||
                   key == Key.OemPeriod;
        }

        /// <summary>
        /// Digit keys are contiguous enums, so subtracting the first one gives the digit: Key.D7 -
        /// Key.D0 is 7, giving "7". Both decimal keys give "." whatever the culture's separator.
        /// Any other key gives an empty string, but IsInputKey already excludes those.
        /// </summary>
        private string KeyToChar(Key key)
        {
            if (key >= Key.D0 && key <= Key.D9)
                return (key - Key.D0).ToString();

            if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return (key - Key.NumPad0).ToString();

            if (key == Key.Decimal || key == Key.OemPeriod)
                return ".";

            return "";
        }

        private void DataGrid_PreparingCellForEdit(object sender,
            DataGridPreparingCellForEditEventArgs e)
        {
            var element = e.EditingElement;

            if (element is TextBox tb)
            {
                // SelectAll is queued so that it runs after the grid has finished preparing and
                // focusing the editor.
                tb.Dispatcher.BeginInvoke(new Action(() => tb.SelectAll()));
            }
        }

        // ---------------- UI Events ----------------

        private async void OnEditStudentRequested(StudentBasicClientModel student)
        {
            // Create form and load student data
            var form = new Pages.Basic.StudentBasicForm();
            // The form is filled with the chosen student before being placed in the dialog window.
            form.LoadStudentData(student);

            // Create window
            var win = new Window
            {
                Title = "Edit Student - " + student.FirstName + " " + student.LastName,
                Content = form,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.SingleBorderWindow,
                Width = 1200,
                Height = 700
            };

            // Show dialog
            var result = win.ShowDialog();

            // Refresh data if saved
            if (result == true)
            {
                // Data is reloaded only when the dialog returns true; cancelling or closing it
                // leaves the grid as it is.
                var vm = DataContext as StudentMarksViewModel;
                if (vm != null)
                {
                    vm.LoadCommand.Execute(null);
                }
            }
        }

        private void OnDataLoaded()
        {
        }

        /// <summary>
        /// The button's label names what the next click will do. For example, a visible ribbon is
        /// collapsed and the label becomes "Show Ribbon".
        /// </summary>
        private void btnToggleRibbon_Click(object sender,
            RoutedEventArgs e)
        {
            if (FindName("ribbonTabControl") is TabControl tab &&
                sender is Button btn)
            {
                bool visible = tab.Visibility == Visibility.Visible;
                tab.Visibility =
                    visible ? Visibility.Collapsed : Visibility.Visible;

                btn.Content =
                    visible ? "Show Ribbon" : "Hide Ribbon";
            }
        }

        /// <summary>
        /// The same ribbon toggle, driven by a mouse-down. The icon shows ▲ while the ribbon is
        /// shown and ▼ while it is hidden.
        /// </summary>
        private void tabToggle_PreviewMouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            var tab = FindName("ribbonTabControl") as TabControl;
            var icon = FindName("toggleIcon") as TextBlock;

            if (tab != null)
            {
                tab.Visibility =
                    tab.Visibility == Visibility.Visible ?
                    Visibility.Collapsed : Visibility.Visible;

                if (icon != null)
                {
                    icon.Text =
                        tab.Visibility == Visibility.Visible ? "▲" : "▼";
                }
            }

            // Marked handled so that the mouse-down does not reach the element underneath.
            e.Handled = true;
        }

        /// <summary>
        /// No value is passed on; LoadCommand runs with a null parameter after any change of page
        /// size.
        /// </summary>
        private void cmbPageSize_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (DataContext is StudentMarksViewModel vm)
            {
                vm.LoadCommand.Execute(null);
            }
        }

        private void txtPageNumber_PreviewKeyDown(object sender,
            KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var tb = sender as TextBox;

                // A reload happens only on Enter with text that parses as an int; the parsed
                // number is discarded, and text such as "abc" does nothing.
                if (tb != null &&
                    int.TryParse(tb.Text, out int _))
                {
                    if (DataContext is StudentMarksViewModel vm)
                    {
                        vm.LoadCommand.Execute(null);
                    }
                }
            }
        }

        private void NavigateToSubjectsButton_Click(object sender,
            RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Commits any open edit, then clears keyboard focus so that an editor that still has focus
        /// raises LostFocus and passes its text through SetMark. Only after that does SaveCommand
        /// run, and only if CanExecute allows it.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            Keyboard.ClearFocus();
            var vm = DataContext as StudentMarksViewModel;
            var cmd = vm?.SaveCommand;

            if (cmd != null && cmd.CanExecute(null))
                cmd.Execute(null);
        }

        /// <summary>
        /// The first checkbox pressed flips, and its new state becomes the value applied to every
        /// checkbox dragged over.
        /// </summary>
        private void SubjectCheckBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                _isDragging = true;

                // An unchecked box (false or null) becomes true, and a checked one becomes false.
                _dragValue = cb.IsChecked != true;

                cb.IsChecked = _dragValue;

                // The grid captures the mouse so that MouseMove and MouseUp keep arriving while
                // the pointer crosses other elements.
                dataGrid.CaptureMouse();
            }
        }

        private void SubjectCheckBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            dataGrid.ReleaseMouseCapture();
        }
        /// <summary>
        /// Returns child itself if it is already a T, otherwise the nearest visual ancestor of type
        /// T, or null when there is none.
        /// </summary>
        private T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T parent)
                    return parent;

                child = VisualTreeHelper.GetParent(child);
            }

            return null;
        }
        /// <summary>
        /// Because the grid has captured the mouse, the element under the pointer is found by
        /// hit-testing. For example, a drag started on an unchecked box checks every box it then
        /// crosses inside a row.
        /// </summary>
        private void SubjectsGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
                return;

            var pos = e.GetPosition(dataGrid);
            var hit = dataGrid.InputHitTest(pos) as DependencyObject;

            if (FindParent<DataGridRow>(hit) == null)
                return;

            var cb = FindParent<CheckBox>(hit);
            if (cb == null)
                return;

            cb.IsChecked = _dragValue;
        }
        /// <summary>
        /// Gives single-click editing. Cells that are read-only or already editing pass through, so
        /// clicks inside an active editor still place the caret.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This local is taken from sender and hides the field of the same name within this
            // method.
            var dataGrid = sender as DataGrid;
            if (dataGrid == null) return;

            // البحث عن الخلية تحت الماوس
            var dep = e.OriginalSource as DependencyObject;
            var cell = FindVisualParent<DataGridCell>(dep);

            if (cell == null || cell.IsEditing || cell.IsReadOnly)
                return;

            // تحديد الخلية
            cell.Focus();
            // CurrentCell is set before BeginEdit, since BeginEdit acts on the current cell.
            dataGrid.CurrentCell = new DataGridCellInfo(cell);

            // بدء التعديل فوراً
            dataGrid.BeginEdit();

            // Marked handled so that the grid's own mouse-down selection does not run after the
            // edit has begun.
            e.Handled = true; // منع السيطرة على السيلكت الافتراضي
        }
        /// <summary>
        /// Same upward walk as FindParent, in static form.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T parent)
                    return parent;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
        /// <summary>
        /// Depth-first search that returns the first T met in child order, or null when there is
        /// none.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                    return result;

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
        /// <summary>
        /// Does nothing when there is no current cell. Otherwise it scrolls the cell into view so
        /// that its content exists, begins editing, and then, at Render priority, focuses the
        /// cell's TextBox and selects all of its text.
        /// </summary>
        private void FocusEditingElement(DataGrid grid)
        {
            if (!grid.CurrentCell.IsValid)
                return;

            grid.ScrollIntoView(grid.CurrentCell.Item, grid.CurrentCell.Column);

            // نحاول نأخذ الـ editing element
            grid.BeginEdit();

            grid.Dispatcher.InvokeAsync(() =>
            {
                var container = grid.CurrentCell.Column?
                    .GetCellContent(grid.CurrentCell.Item);

                if (container == null) return;

                // لو العمود Template → جوا الـ cell عندنا TextBox
                var tb = FindVisualChild<TextBox>(container);
                if (tb != null)
                {
                    tb.Focus();
                    tb.SelectAll();
                }

            }, System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Every change of current cell, whether by keyboard or by code, puts the new cell into
        /// edit mode.
        /// </summary>
        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (sender is DataGrid grid)
            {
                FocusEditingElement(grid);
            }
        }

        /// <summary>
        /// Whenever keyboard focus enters an editable cell, that cell becomes current and is put
        /// into edit mode.
        /// </summary>
        private void DataGrid_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null) return;

            var cell = FindVisualParent<DataGridCell>(e.OriginalSource as DependencyObject);
            if (cell == null || cell.IsReadOnly) return;

            grid.CurrentCell = new DataGridCellInfo(cell);
            FocusEditingElement(grid);
        }
        /// <summary>
        /// Scrolls the filter strip 100 units to the left; ScrollRight_Click does the same to the
        /// right.
        /// </summary>
        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (FilterScrollViewer != null)
            {
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset - 100);
            }
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (FilterScrollViewer != null)
            {
                FilterScrollViewer.ScrollToHorizontalOffset(FilterScrollViewer.HorizontalOffset + 100);
            }
        }

        /// <summary>
        /// The left button shows only when the strip is scrolled away from its start, and the right
        /// one only while more content lies beyond. When the content fits, ScrollableWidth and the
        /// offset are both 0, so both buttons are hidden.
        /// </summary>
        private void FilterScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LeftScrollButton != null && RightScrollButton != null && FilterScrollViewer != null)
            {
                LeftScrollButton.Visibility = FilterScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
                RightScrollButton.Visibility = FilterScrollViewer.HorizontalOffset < FilterScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same visibility rule for the school strip and its own pair of buttons.
        /// </summary>
        private void SchoolScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LeftScrollButtonSchool != null && RightScrollButtonSchool != null && SchoolScrollViewer != null)
            {
                LeftScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
                RightScrollButtonSchool.Visibility = SchoolScrollViewer.HorizontalOffset < SchoolScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The school strip scrolls in steps of 50 rather than 100.
        /// </summary>
        private void SchoolScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
            {
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset - 50);
            }
        }

        private void SchoolScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (SchoolScrollViewer != null)
            {
                SchoolScrollViewer.ScrollToHorizontalOffset(SchoolScrollViewer.HorizontalOffset + 50);
            }
        }

        /// <summary>
        /// Keeps the first six columns and appends one text column per component, bound two-way to
        /// Marks by ComponentCode with the N2 format. It sets no component id on these columns.
        /// </summary>
        private void BuildDynamicColumns()
        {
            var vm = (StudentMarksViewModel)DataContext;

            // Remove old dynamic columns
            while (dataGrid.Columns.Count > 6)
            {
                dataGrid.Columns.RemoveAt(6);
            }

            // Get the grouped header template
            var groupedHeaderTemplate = (DataTemplate)FindResource("GroupedHeaderTemplate");

            foreach (var comp in vm.Components)
            {
                dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = comp,
                    HeaderTemplate = groupedHeaderTemplate,
                    Binding = new Binding($"Marks[{comp.ComponentCode}]")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        StringFormat = "N2"
                    },
                    Width = 70
                });
            }
        }

        /// <summary>
        /// Trims from the end down to FixedColumnCount, then appends one template column per
        /// component in list order. For example, 7 fixed and 3 old columns make 10; 3 are removed,
        /// and a list of 4 components leaves 11.
        /// </summary>
        private void GenerateColumns(List<ComponentColumn> components)
        {
            while (dataGrid.Columns.Count > FixedColumnCount)
            {
                dataGrid.Columns.RemoveAt(dataGrid.Columns.Count - 1);
            }

            foreach (var comp in components)
            {
                var column = new DataGridTemplateColumn
                {
                    Width = 70,
                    Header = comp
                };

                // The attached id is what CellEditEnding and EditTextBox_LostFocus read to know
                // which mark a column edits.
                DataGridColumnHelper.SetComponentId(column, comp.ComponentId);

                // The header is the ComponentColumn object itself, so the template can bind to its
                // fields.
                column.HeaderTemplate = (DataTemplate)FindResource("GroupedHeaderTemplate");
                // 🔹 Template للـ Display
                column.CellTemplate = CreateDisplayTemplate(comp.ComponentId);

                // 🔹 Template للـ Editing
                column.CellEditingTemplate = CreateEditingTemplate(comp.ComponentId);
                // Template columns copy nothing by default; this binding is what the Copy in
                // ExportExcelStyled_Click reads, so exported cells carry the mark values.
                column.ClipboardContentBinding = new Binding($"Marks[{comp.ComponentId}]");

                // The import header map takes the clipboard path "Marks[id]", which is no property
                // name, so an import still sets no marks.
                dataGrid.Columns.Add(column);


            }

        }

        /// <summary>
        /// The editor is a centred TextBox, 70 wide, indexed into Marks by component id, the same
        /// path the display template uses.
        /// </summary>
        private DataTemplate CreateEditingTemplate(int componentId)
        {
            var template = new DataTemplate();

            var factory = new FrameworkElementFactory(typeof(TextBox));

            factory.SetValue(TextBox.WidthProperty, 70.0);
            factory.SetValue(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);

            // One-way from Marks (SetMark raises "Marks"); the typed text is stored through
            // SetMark by LostFocus and CellEditEnding, so the change is tracked for saving.
            factory.SetBinding(
                TextBox.TextProperty,
                new Binding($"Marks[{componentId}]")
                {
                    Mode = BindingMode.OneWay
                });
            // Added through the factory so that every TextBox created from this template carries
            // the handler.
            factory.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(EditTextBox_LostFocus));


            template.VisualTree = factory;

            return template;
        }

        /// <summary>
        /// The display TextBlock binds with no StringFormat, so each mark shows in its default
        /// string form.
        /// </summary>
        private DataTemplate CreateDisplayTemplate(int componentId)
        {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            factory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            factory.SetBinding(TextBlock.TextProperty, new Binding($"Marks[{componentId}]"));
            return new DataTemplate { VisualTree = factory };
        }

        // ================= EXPORT EXCEL STYLED =================
        private void ExportExcelStyled_Click(object sender, RoutedEventArgs e)
        {
            var grid = this.dataGrid;
            // An empty grid gives a warning, and no file dialog is shown.
            if (grid == null || grid.Items.Count == 0)
            {
                MessageBox.Show("No DataGrid data to export.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The suggested file name carries the current date in yyyyMMdd form.
            var sfd = new SaveFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = $"MasterData_{DateTime.Now:yyyyMMdd}.xlsx"
            };

            if (sfd.ShowDialog() != true)
                return;

            // نسخ from DataGrid (Headers + Cells)
            grid.SelectAllCells();
            // IncludeHeader makes the first copied line the column headers, which later become the
            // sheet's header row. The mode stays set after the export.
            grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            // Goes through the system clipboard, so whatever the user had copied before is
            // replaced.
            ApplicationCommands.Copy.Execute(null, grid);
            grid.UnselectAllCells();

            // DataGrid copies cells as text with tabs between cells and new lines between rows,
            // which the splits below rely on.
            string clip = Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(clip))
            {
                MessageBox.Show("Nothing copied from the grid.", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Split rows (Windows new lines)
            var lines = clip.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Assessment");

                // Write values into cells correctly
                for (int r = 0; r < lines.Length; r++)
                {
                    var cols = lines[r].Split('\t'); // ✅ Tab is a character, not a string

                    for (int c = 0; c < cols.Length; c++)
                    {
                        // Every value is written as a string, so numbers are stored as text cells.
                        ws.Cell(r + 1, c + 1).Value = cols[c];
                    }
                }

                // Used range + styling
                var used = ws.RangeUsed();
                if (used != null)
                {
                    used.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    used.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                    used.Style.Font.FontName = "Calibri";
                    used.Style.Font.FontSize = 11;

                    // Header row style
                    var header = ws.Range(1, 1, 1, used.ColumnCount());
                    header.Style.Font.Bold = true;
                    header.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    header.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                    header.Style.Fill.BackgroundColor = XLColor.FromHtml("#DBEAFE");

                    // Alternate row shading
                    for (int r = 2; r <= used.RowCount(); r++)
                    {
                        if (r % 2 == 0)
                            ws.Row(r).Style.Fill.BackgroundColor = XLColor.FromHtml("#F8FAFC");
                    }

                    // Freezes the header row, sizes columns to their contents, and turns the used
                    // range into a table with a built-in theme.
                    ws.SheetView.FreezeRows(1);
                    ws.Columns().AdjustToContents();
                    used.CreateTable().Theme = XLTableTheme.TableStyleMedium9;
                }

                // When saving fails, the method returns without showing the success message.
                if (!BasicExcelHelper.TrySaveWorkbook(wb, sfd.FileName))
                    return;
            }

            MessageBox.Show("Basic Data Excel export completed ✅", "Export Excel", MessageBoxButton.OK, MessageBoxImage.Information);
        }




        // ================================
        // IMPORT EXCEL (WORKING VERSION)
        // ================================
        private void ImportExcel_Click(object sender, RoutedEventArgs e)
        {
            var grid = dataGrid;
            if (grid == null)
            {
                MessageBox.Show("No DataGrid found in the current view.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Checked first, because the item type below is worked out from the ItemsSource.
            if (grid.ItemsSource == null)
            {
                MessageBox.Show("This DataGrid has no ItemsSource.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 1) Item type
            var itemType = GetItemTypeFromItemsSource(grid.ItemsSource);
            if (itemType == null)
            {
                MessageBox.Show("Unsupported ItemsSource type. Use ObservableCollection<T>.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 2) Pick Excel
            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx"
            };
            if (ofd.ShowDialog() != true) return;

            // 3) Build mapping from DataGrid itself
            var gridMap = BuildGridHeaderToPropertyMap(grid);
            if (gridMap.Count == 0)
            {
                MessageBox.Show("No importable columns found.\n" +
                                "Ensure columns have ClipboardContentBinding or SortMemberPath.",
                                "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 4) Read Excel into List<object>
            List<object> imported;
            try
            {
                // Only IOException is caught, for example a file still open elsewhere; other
                // exceptions from reading are not handled here.
                imported = LoadExcelIntoObjects(ofd.FileName, itemType, gridMap);
            }
            catch (IOException ex)
            {
                MessageBox.Show($"Import failed: {ex.Message}", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // A sheet with no data rows under its header ends here, and the grid is left
            // unchanged.
            if (imported.Count == 0)
            {
                MessageBox.Show("No valid rows found in Excel.", "Import Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 5) Backup
            _backupItemsSource = grid.ItemsSource;

            // 6) Preview: NEW/EDITED/UNCHANGED
            _importPreviewItems = imported;
            PreviewAndHighlight(grid, imported, gridMap);

            MessageBox.Show("Excel imported into the current grid (Preview Mode) ✅",
                "Import Excel", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        // ================================
        // Helpers
        // ================================

        private Type? GetItemTypeFromItemsSource(object itemsSource)
        {
            // Returns the first generic argument of the runtime type, for example GridRowModel for
            // ObservableCollection<GridRowModel>, and null for a non-generic collection.
            var t = itemsSource.GetType();
            if (t.IsGenericType)
                return t.GetGenericArguments().FirstOrDefault();
            return null;
        }

        /// <summary>
        /// Maps each visible column's header text to a property path, matching headers
        /// case-insensitively. The path comes from the bound column's binding, then from a template
        /// column's SortMemberPath, then from ClipboardContentBinding.
        /// </summary>
        private Dictionary<string, string> BuildGridHeaderToPropertyMap(DataGrid dg)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var col in dg.Columns)
            {
                if (col.Visibility != Visibility.Visible) continue;

                // A header that is not text gives whatever its ToString returns; a TextBlock
                // header is read from its Text instead.
                string? header =
                      (col.Header?.ToString() ?? "").Trim();

                // لو الهيدر TextBlock (مثل BasicPage)
                if (col.Header is TextBlock textBlockHeader)
                    header = textBlockHeader.Text?.Trim() ?? "";

                if (string.IsNullOrWhiteSpace(header)) continue;

                string? prop = null;

                // ✅ 1) Bound column binding
                if (col is DataGridBoundColumn bound &&
                    bound.Binding is Binding b &&
                    b.Path != null)
                {
                    prop = b.Path.Path;
                }

                // ✅ 2) Template column -> use SortMemberPath
                if (string.IsNullOrWhiteSpace(prop) &&
                    col is DataGridTemplateColumn tcol &&
                    !string.IsNullOrWhiteSpace(tcol.SortMemberPath))
                {
                    prop = tcol.SortMemberPath;
                }

                // ✅ 3) Fallback old method
                if (string.IsNullOrWhiteSpace(prop) &&
                    col.ClipboardContentBinding is Binding cb &&
                    cb.Path != null)
                {
                    prop = cb.Path.Path;
                }

                // When two columns share a header, the later column's path wins.
                if (!string.IsNullOrWhiteSpace(prop))
                    map[header] = prop;
            }

            return map;
        }
        private List<object> LoadExcelIntoObjects(string filePath, Type itemType, Dictionary<string, string> gridMap)
        {
            var result = new List<object>();

            // Only the first worksheet is read, and the header row is the first used row.
            using var workbook = new XLWorkbook(filePath);
            var ws = workbook.Worksheet(1);

            var used = ws.RangeUsed();
            if (used == null) return result;

            // Header row
            var firstRow = used.FirstRowUsed();

            // headerIndex: ExcelHeaderText -> ColumnNumber
            var headerIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // The count covers the full width of the used range; cell numbers here are relative to
            // that range, as they are for the data rows below.
            int colCount = firstRow.CellCount();
            for (int c = 1; c <= colCount; c++)
            {
                string h = firstRow.Cell(c).GetString().Trim();
                if (!string.IsNullOrWhiteSpace(h))
                    headerIndex[h] = c;
            }

            // Skip(1) drops the header row, and RowsUsed passes over fully blank rows.
            foreach (var row in used.RowsUsed().Skip(1))
            {
                // Activator.CreateInstance needs a public parameterless constructor; when there is
                // none it throws, and the IOException handler in the caller does not catch that.
                var obj = Activator.CreateInstance(itemType);
                if (obj == null) continue;

                foreach (var headerText in headerIndex.Keys)
                {
                    if (!gridMap.TryGetValue(headerText, out string? propName)) continue;

                    // Only headers that the grid map knows are read; any other sheet column is
                    // ignored.
                    string raw = row.Cell(headerIndex[headerText]).GetString().Trim();
                    SetPropertyValue(obj, propName, raw);
                }

                result.Add(obj);
            }

            return result;
        }
        /// <summary>
        /// Looks up a public property by exact name, so paths such as "Marks[3]" or "A.B" find
        /// nothing and are skipped. A value that fails to parse leaves the property at its default.
        /// Other types get the raw string, and when the property cannot hold one, the catch drops
        /// the value.
        /// </summary>
        private void SetPropertyValue(object obj, string propName, string rawValue)
        {
            var p = obj.GetType().GetProperty(propName);
            if (p == null || !p.CanWrite) return;

            try
            {
                if (p.PropertyType == typeof(string))
                {
                    p.SetValue(obj, rawValue);
                }
                else if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                {
                    // Parsing uses the current culture, and an empty cell fails to parse, which
                    // leaves the property unchanged.
                    if (int.TryParse(rawValue, out int v)) p.SetValue(obj, v);
                }
                else if (p.PropertyType == typeof(double) || p.PropertyType == typeof(double?))
                {
                    if (double.TryParse(rawValue, out double v)) p.SetValue(obj, v);
                }
                else if (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?))
                {
                    if (DateTime.TryParse(rawValue, out DateTime v)) p.SetValue(obj, v);
                }
                else
                {
                    p.SetValue(obj, rawValue);
                }
            }
            catch { }
        }

        /// <summary>
        /// Tags each imported item NEW, EDITED or UNCHANGED by key against the current rows, then
        /// shows only the imported items. The key is StudentNumber when a column maps to it,
        /// otherwise the first path the map yields; the caller has already ensured the map is not
        /// empty.
        /// </summary>
        private void PreviewAndHighlight(DataGrid dg, List<object> imported, Dictionary<string, string> gridMap)
        {
            // key property: prefer StudentNumber
            string keyProp =
                gridMap.Values.Contains("StudentNumber") ? "StudentNumber" :
                gridMap.Values.First();

            // The placeholder row that a DataGrid shows for adding items is left out of the
            // comparison.
            var existing = dg.ItemsSource.Cast<object>()
                .Where(x => x != CollectionView.NewItemPlaceholder)
                .ToList();

            // Existing rows with an empty key are left out. When existing rows share a key, the
            // first one is kept. Key matching is case-sensitive.
            var existingByKey = existing
                .Select(x => new { Obj = x, Key = GetPropertyValue(x, keyProp)?.ToString()?.Trim() })
                .Where(x => !string.IsNullOrEmpty(x.Key))
                .GroupBy(x => x.Key!)
                .ToDictionary(g => g.Key, g => g.First().Obj);

            // ✅ Clear previous statuses
            ImportStatusStore.Clear();

            foreach (var item in imported)
            {
                var key = GetPropertyValue(item, keyProp)?.ToString()?.Trim();

                // An imported row with a blank key, or a key matching no existing row, counts as
                // NEW.
                if (string.IsNullOrWhiteSpace(key) || !existingByKey.TryGetValue(key, out var old))
                {
                    // ✅ No existing record => NEW
                    ImportStatusStore.SetStatus(item, "NEW");
                    continue;
                }

                // ✅ Found existing record => compare mapped props
                bool changed = HasChanges(old, item, gridMap.Values.ToList());

                ImportStatusStore.SetStatus(item, changed ? "EDITED" : "UNCHANGED");
            }

            // Replace preview ItemsSource with imported items
            var listType = typeof(System.Collections.ObjectModel.ObservableCollection<>)
                .MakeGenericType(imported[0].GetType());

            var newList = Activator.CreateInstance(listType) as System.Collections.IList;
            if (newList != null)
            {
                foreach (var x in imported) newList.Add(x);
                // The grid now shows only the imported rows; the previous source stays in
                // _backupItemsSource.
                dg.ItemsSource = newList;
            }
        }
        /// <summary>
        /// Returns null both for a missing property and for a property whose value is null.
        /// </summary>
        private object? GetPropertyValue(object obj, string propName)
        {
            var p = obj.GetType().GetProperty(propName);
            return p?.GetValue(obj);
        }

        /// <summary>
        /// Returns true at the first mapped property whose trimmed text differs; a null and an
        /// empty string count as equal.
        /// </summary>
        private bool HasChanges(object oldObj, object newObj, List<string> props)
        {
            foreach (var prop in props)
            {
                string? a = GetPropertyValue(oldObj, prop)?.ToString()?.Trim() ?? "";
                string? b = GetPropertyValue(newObj, prop)?.ToString()?.Trim() ?? "";

                if (a != b) return true;
            }
            return false;
        }
        /// <summary>
        /// Picks the preview rows tagged NEW or EDITED and checks the type of only the first of
        /// them and the DataContext, ending with a message at each step. Neither the grid nor the
        /// view model is changed.
        /// </summary>
        private async void ApplyImport_Click(object sender, RoutedEventArgs e)
        {
            var grid = dataGrid;
            if (grid == null)
            {
                MessageBox.Show("No DataGrid found in current view.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_importPreviewItems == null || _importPreviewItems.Count == 0)
            {
                MessageBox.Show("No imported preview found. Import Excel first.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ✅ Only apply NEW + EDITED
            var toApply = _importPreviewItems.Where(x =>
            {
                var st = ImportStatusStore.GetStatus(x);
                return st == "NEW" || st == "EDITED";
            }).ToList();

            if (toApply.Count == 0)
            {
                MessageBox.Show("No NEW or EDITED rows to apply.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // ✅ مؤقتًا: نشتغل فقط على Basic
            var first = toApply.First();

            if (first is not StudentBasicClientModel)
            {
                MessageBox.Show("Apply Import is only implemented for Basic Datagrid for now.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (DataContext is not StudentMarksViewModel)
            {
                MessageBox.Show("MarksViewModel not found.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("Import is not available for Marks grid.", "Apply Import", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Restores the source saved by the import, if there is one, clears statuses and the
        /// preview. Without a prior import, only the statuses are cleared and the message is still
        /// shown.
        /// </summary>
        private void CancelImport_Click(object sender, RoutedEventArgs e)
        {
            var grid = dataGrid;
            if (grid == null) return;

            if (_backupItemsSource != null)
            {
                grid.ItemsSource = _backupItemsSource;
            }

            // ✅ clear import statuses
            ImportStatusStore.Clear();

            _importPreviewItems = null;
            _backupItemsSource = null;

            MessageBox.Show("Import preview cancelled.", "Cancel Import", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void PrintPreview_Click(object sender, RoutedEventArgs e)

        {

        }

        private void ExportPdf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = new DataTable("StudentMarksDataSet");
                dt.Columns.Add("StudentName", typeof(string));
                dt.Columns.Add("Subject", typeof(string));
                dt.Columns.Add("Marks", typeof(int));
                dt.Columns.Add("Grade", typeof(string));

                // Adding sample rows
                dt.Rows.Add("John Doe", "Mathematics", 85, "A");
                dt.Rows.Add("John Doe", "English", 78, "B");
                dt.Rows.Add("John Doe", "Science", 92, "A");
                dt.Rows.Add("Jane Smith", "Mathematics", 90, "A");
                dt.Rows.Add("Jane Smith", "English", 88, "A");
                dt.Rows.Add("Jane Smith", "Science", 95, "A");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading report: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the report viewer with an embedded report, an empty table and a data set name.
        /// RDLC binds data by data set name, so that name must match the one the report defines.
        /// </summary>
        private void PrintReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = new DataTable();

                // Show the report window
                Pages.Reports.RdlcReportViewerWindow.ShowReport(
                    "ObvoTix.Reports.BlankReport.rdlc",
                    dt,
                    "BlankDataSet",
                    this
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Error loading report: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
