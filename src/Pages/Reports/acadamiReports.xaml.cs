/*
 * Shows assessment reports from a report server inside an embedded browser control. Buttons switch
 * between report paths, and a print action runs the page's own print function. The browser
 * environment and core are initialised asynchronously before a report can be navigated to. While
 * the core is still null, LoadReport only hides the landing overlay. The navigation handlers show
 * a loading overlay when a page load starts and collapse it when the load completes.
 */
using Microsoft.Reporting.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using ObvoTix.Pages.Reports;
using ObvoTix.Pages.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace ObvoTix.Pages.Reports
{
    public partial class AssessmentReports : Window
    {
        private bool _initialLoadStarted = false;
        private ReportViewer _reportViewer;

        // ── Constructor ──────────────────────────────────────────
        public AssessmentReports()
        {
            InitializeComponent();

            InitializeWebView();

            // InitializeWebView returns at its first await, so the core is normally still null
            // here. In that case this call only hides the landing overlay, and the actual
            // navigation comes from InitializeWebView once the core is ready.
            LoadReport("/AsstLowerAll");
        }


        // ✅ Initialize WebView
        private async void InitializeWebView()
        {
            try
            {
                // Creates the environment with a fixed user data folder, default browser location
                // and default options, and must finish before EnsureCoreWebView2Async so the core
                // uses it.
                var env = await CoreWebView2Environment.CreateAsync(
                    null, @"C:\WebView2Data", null);

                await webView.EnsureCoreWebView2Async(env);

                LoadReport("/AsstLowerAll");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "WebView2 Init Error");
            }
        }


        // 🔥 Loading Control (IMPORTANT)
        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LoadingOverlay.Visibility = Visibility.Visible;
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }


        // ✅ Load report into WebView
        private void LoadReport(string reportPath)
        {
            try
            {
                // Hide landing once first navigation fires
                LandingOverlay.Visibility = Visibility.Collapsed;

                string baseUrl = AppConfig.Config["ReportSettings:ReportServerUrl"];

                // The report path goes straight after the question mark. For example,
                // "/AsstAdvanced" gives {baseUrl}?/AsstAdvanced&rs:Embed=true&rc:Toolbar=true,
                // which asks the server for the embedded page with its toolbar.
                string url = $"{baseUrl}?{reportPath}&rs:Embed=true&rc:Toolbar=true";

                if (webView.CoreWebView2 != null)
                {
                    
                    webView.CoreWebView2.Navigate(url);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Report Error");
            }
        }


        // ✅ Print the loaded report
        private void PrintReport()
        {
            try
            {
                if (webView.CoreWebView2 != null)
                {
                    // Printing runs inside the page, so the browser's print dialog handles printer
                    // choice, not WPF's.
                    webView.CoreWebView2.ExecuteScriptAsync("window.print();");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Print Error");
            }
        }


        // ✅ Navigation buttons

        private void LowerAll_Click(object sender, RoutedEventArgs e)
        {
            LoadReport("/AsstLowerAllNSS");
        }

        private void Lower_Click(object sender, RoutedEventArgs e)
        {
            LoadReport("/AsstLowerNSS");
        }

        private void Upper_Click(object sender, RoutedEventArgs e)
        {
            LoadReport("/AsstUpperNSS");
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            LoadReport("/AsstAdvanced");
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintReport();
        }
    }
}
