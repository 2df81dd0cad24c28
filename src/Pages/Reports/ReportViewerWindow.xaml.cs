/*
 * Shows a report from a remote report server in a WPF window by hosting the WinForms report viewer
 * control. The constructor only stores the report path and optional string parameters. When the
 * window's Loaded event fires, the viewer is created and placed in formsHost. It is then pointed
 * at the server URL from configuration, given the parameters and refreshed.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace ObvoTix.Pages.Reports
{
    public partial class ReportViewerWindow : Window
    {
        private ReportViewer _reportViewer;

        private readonly string _reportPath;
        private readonly Dictionary<string, string> _parameters;

        public ReportViewerWindow(
            string reportPath,
            Dictionary<string, string> parameters = null)
        {
            InitializeComponent();

            _reportPath = reportPath;
            // A null argument becomes an empty dictionary, so LoadReport can test Count without a
            // null check.
            _parameters = parameters ?? new Dictionary<string, string>();

            Loaded += ReportViewerWindow_Loaded;
        }

        private void ReportViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeReportViewer();
            LoadReport();
        }

        private void InitializeReportViewer()
        {
            _reportViewer = new ReportViewer
            {
                Dock = DockStyle.Fill,
                ProcessingMode = ProcessingMode.Remote
            };

            // The WindowsFormsHost is what lets the WinForms viewer render inside the WPF window.
            formsHost.Child = _reportViewer;
        }

        private void LoadReport()
        {
            try
            {
                _reportViewer.ServerReport.ReportServerUrl =
                    new Uri(AppConfig.Config["ReportSettings:ReportServerUrl"]!);

                _reportViewer.ServerReport.ReportPath = _reportPath;

                // With no parameters, SetParameters is skipped and the server report's parameters
                // are left as they are.
                if (_parameters.Count > 0)
                {
                    List<ReportParameter> reportParameters = new List<ReportParameter>();

                    foreach (var item in _parameters)
                    {
                        // Each pair becomes a single-valued parameter, so every key should name a
                        // parameter defined in the report.
                        reportParameters.Add(
                            new ReportParameter(
                                item.Key,
                                item.Value));
                    }

                    _reportViewer.ServerReport.SetParameters(reportParameters);
                }

                _reportViewer.RefreshReport();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing server URL, an unreachable server or an unknown
                // parameter, only shows its message and leaves the window open.
                MessageBox.Show(
                    ex.Message,
                    "Report Error");
            }
        }
    }
}
