// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): a report processed on a
// report server. There is no server here, so it only keeps the address and path it is given.
using System;
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class ServerReport
    {
        public Uri? ReportServerUrl { get; set; }

        public string? ReportPath { get; set; }

        /// <summary>There is no server to pass report parameters to, so they are not kept.</summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
        }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
