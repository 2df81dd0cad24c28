// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): a report processed
// locally. It keeps the report definition (RDLC XML, checked to be well-formed) and the data
// sources; the ReportViewer shows the data sources' rows.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        /// <summary>The loaded report definition, null until LoadReportDefinition is called.</summary>
        public XDocument? ReportDefinition { get; private set; }

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        /// <summary>Reads an RDLC definition. Throws when the stream is null or not XML.</summary>
        public void LoadReportDefinition(Stream report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report), "No report definition was given.");

            ReportDefinition = XDocument.Load(report);
        }
    }
}
