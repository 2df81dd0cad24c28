/*
 * Hosts a WinForms report viewer inside a WPF window and renders a local report definition against
 * one data table. The definition is read from the assembly's embedded resources. The constructor
 * only records the resource name, the table and the dataset name. The viewer is created and the
 * report is loaded when the window's Loaded event fires. ShowReport wraps construction and shows
 * the window modally, optionally with an owner.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Data;
using System.Reflection;
using System.Windows;

namespace ObvoTix.Pages.Reports
{
    public partial class RdlcReportViewerWindow : Window
    {
        private readonly string _reportPath;
        private readonly DataTable _dataTable;
        private readonly string _dataSetName;
        private ReportViewer reportViewer;

        public RdlcReportViewerWindow(string reportPath, DataTable dataTable, string dataSetName)
        {
            InitializeComponent();
            _reportPath = reportPath;
            _dataTable = dataTable;
            _dataSetName = dataSetName;

            // Viewer creation waits for Loaded, so LoadReport does not run until the window is
            // first shown.
            this.Loaded += RdlcReportViewerWindow_Loaded;
        }

        private void RdlcReportViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            reportViewer = new ReportViewer();
            formsHost.Child = reportViewer;
            LoadReport();
        }

        private void LoadBlankReport()
        {
            try
            {
                reportViewer.Reset();
                reportViewer.ProcessingMode = ProcessingMode.Local;

                // Load embedded blank report instead of file
                var assembly = Assembly.GetExecutingAssembly();
                using (var stream = assembly.GetManifestResourceStream("ObvoTix.Reports.BlankReport.rdlc"))
                {
                    reportViewer.LocalReport.LoadReportDefinition(stream);
                    reportViewer.RefreshReport();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString()); 
            }
        }
        private void LoadReport()
        {
            reportViewer.Reset();
            reportViewer.ProcessingMode = ProcessingMode.Local;

            var assembly = Assembly.GetExecutingAssembly();
            // _reportPath is used as a manifest resource name, not a file path, so it must match
            // the embedded resource's full name.
            using (var stream = assembly.GetManifestResourceStream(_reportPath))
            {
                reportViewer.LocalReport.LoadReportDefinition(stream);

                // This name must match the dataset name declared inside the report definition for
                // the table's rows to bind to it.
                var dataSource = new ReportDataSource(_dataSetName, _dataTable);
                // Clearing first leaves exactly one data source on the report.
                reportViewer.LocalReport.DataSources.Clear();
                reportViewer.LocalReport.DataSources.Add(dataSource);

                reportViewer.SetDisplayMode(DisplayMode.PrintLayout);
                reportViewer.ZoomMode = ZoomMode.PageWidth;
                reportViewer.RefreshReport();
            }
        }

        /// <summary>
        /// Static method to easily show RDLC report
        /// </summary>
        public static void ShowReport(string reportPath, DataTable dataTable, string dataSetName, Window owner = null)
        {
            var window = new RdlcReportViewerWindow(reportPath, dataTable, dataSetName);
            if (owner != null)
                window.Owner = owner;
            window.ShowDialog();
        }
    }
}
