// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): a report processed on a
// report server. There is no server here, so it only keeps the address, path and parameters;
// the ReportViewer shows them on its page.
using System;
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class ServerReport
    {
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        public Uri? ReportServerUrl { get; set; }

        public string? ReportPath { get; set; }

        /// <summary>The parameters last given to SetParameters.</summary>
        public IReadOnlyList<ReportParameter> Parameters => _parameters;

        /// <summary>Sets report parameters; a parameter given again replaces the earlier value.</summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                _parameters.RemoveAll(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
                _parameters.Add(parameter);
            }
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
