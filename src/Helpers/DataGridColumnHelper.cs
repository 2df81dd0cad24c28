using System.Windows;
using System.Windows.Controls;

namespace ObvoTix.Helpers
{
    /// <summary>
    /// Attached "ComponentId" on a DataGrid column: the paper component whose mark the column
    /// holds. Columns never given one read 0.
    /// </summary>
    public static class DataGridColumnHelper
    {
        public static readonly DependencyProperty ComponentIdProperty =
            DependencyProperty.RegisterAttached("ComponentId", typeof(int), typeof(DataGridColumnHelper), new PropertyMetadata(0));

        public static int GetComponentId(DataGridColumn col) => (int)col.GetValue(ComponentIdProperty);

        public static void SetComponentId(DataGridColumn col, int id) => col.SetValue(ComponentIdProperty, id);
    }
}
