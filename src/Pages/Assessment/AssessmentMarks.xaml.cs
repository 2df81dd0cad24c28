/*
 * Lets the marks DataGrid start editing on one click. The mouse handler focuses the clicked cell.
 * The focus handler then makes that cell current and begins the edit. FindParent walks up the
 * visual tree from the event source to reach the containing cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObvoTix.Pages.Assessment;

public partial class AssessmentMarks : UserControl
{
    public AssessmentMarks()
    {
        InitializeComponent();
    }

    private void DataGrid_PreviewMouseLeftButtonDown(
        object sender,
        MouseButtonEventArgs e)
    {
        if (sender is not DataGrid grid)
            return;

        DataGridCell? cell = FindParent<DataGridCell>(e.OriginalSource as DependencyObject);

        if (cell == null || cell.IsEditing || cell.IsReadOnly)
            return;

        if (!cell.IsFocused)
        {
            cell.Focus();
            // Marking the click handled stops the grid's own click handling, so the focus change
            // drives the edit instead.
            e.Handled = true;
        }
    }

    private void DataGrid_PreviewGotKeyboardFocus(
        object sender,
        KeyboardFocusChangedEventArgs e)
    {
        if (sender is not DataGrid grid)
            return;

        DataGridCell? cell = FindParent<DataGridCell>(e.OriginalSource as DependencyObject);

        if (cell == null || cell.IsEditing || cell.IsReadOnly)
            return;

        grid.CurrentCell = new DataGridCellInfo(cell);

        // BeginEdit is queued on the dispatcher so it runs after focus settles. The cell's state
        // is checked again because it may have changed by then.
        grid.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                if (!cell.IsEditing && !cell.IsReadOnly)
                    grid.BeginEdit();
            }));
    }

    /// <summary>
    /// Returns the nearest ancestor of type T, counting the child itself, or null when it reaches
    /// the root or the input is null.
    /// </summary>
    private static T? FindParent<T>(
        DependencyObject? child)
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
}
