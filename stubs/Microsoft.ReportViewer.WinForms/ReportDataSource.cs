// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): a named data set bound
// to a report (a DataTable), and the collection that holds them.
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>The data set name used in the report definition.</summary>
        public string Name { get; set; }

        /// <summary>The rows: a DataTable.</summary>
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}
