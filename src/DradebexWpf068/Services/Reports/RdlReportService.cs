using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace DradebexWpf068.Services.Reports
{
    /// <summary>
    /// Service class for loading and working with RDL reports from the server
    /// </summary>
    public class RdlReportService
    {
        private readonly HttpClient _httpClient;
        private readonly string _reportServerUrl;

        /// <summary>
        /// Initializes a new instance of the RdlReportService class
        /// </summary>
        public RdlReportService()
        {
            // Shared client from ApiClient.Instance; this class never disposes it.
            _httpClient = ApiClient.Instance;
            // Read once here, so a later change to ApiConfiguration.BaseUrl does not reach an
            // existing instance. "/api/..." is appended directly, so a trailing slash in it gives
            // a double slash.
            _reportServerUrl = ApiConfiguration.BaseUrl;
        }

        /// <summary>
        /// Loads an RDL report definition from the server
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file on the server</param>
        /// <returns>Byte array containing the RDL report definition</returns>
        public async Task<byte[]> LoadReportDefinitionAsync(string reportPath)
        {
            // Every failure, including the status exception thrown below, is rewrapped as a plain
            // Exception with the original as InnerException. A 404 reads "Error loading RDL report
            // from server: Failed to load report definition. Status: NotFound".
            try
            {
                // Construct the full URL for the report
                string fullUrl = $"{_reportServerUrl}/api/reports/definition?path={Uri.EscapeDataString(reportPath)}";
                
                // Make HTTP GET request to fetch the report definition
                var response = await _httpClient.GetAsync(fullUrl);
                
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to load report definition. Status: {response.StatusCode}");
                }
                
                // Return the report definition as byte array
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading RDL report from server: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Loads an RDL report definition as a stream
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file on the server</param>
        /// <returns>Stream containing the RDL report definition</returns>
        public async Task<Stream> LoadReportDefinitionStreamAsync(string reportPath)
        {
            // Wraps the inner method's wrapper again, so a 404 surfaces as "Error loading RDL
            // report stream: Error loading RDL report from server: Failed to load report
            // definition. Status: NotFound". The returned MemoryStream sits over the downloaded
            // array, and the caller owns it.
            try
            {
                // Load the report definition as byte array
                var reportBytes = await LoadReportDefinitionAsync(reportPath);
                
                // Convert byte array to stream
                return new MemoryStream(reportBytes);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading RDL report stream: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Loads an RDL report with specific parameters
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file on the server</param>
        /// <param name="parameters">Dictionary of parameters to pass to the report</param>
        /// <returns>Byte array containing the RDL report definition with parameters processed</returns>
        public async Task<byte[]> LoadReportWithParametersAsync(string reportPath, Dictionary<string, string> parameters)
        {
            // Same endpoint as LoadReportDefinitionAsync; parameters only add query pairs after
            // path. Path "/reports/Enrollment" with AcademicYear "X" gives
            // ".../api/reports/definition?path=%2Freports%2FEnrollment&AcademicYear=X".
            try
            {
                // Construct the full URL for the report with parameters
                string fullUrl = $"{_reportServerUrl}/api/reports/definition?path={Uri.EscapeDataString(reportPath)}";
                
                // Add parameters to the URL if they exist
                if (parameters != null && parameters.Count > 0)
                {
                    // Keys and values are escaped separately. A null value makes
                    // Uri.EscapeDataString throw, and the catch below wraps that too.
                    foreach (var param in parameters)
                    {
                        fullUrl += $"&{Uri.EscapeDataString(param.Key)}={Uri.EscapeDataString(param.Value)}";
                    }
                }
                
                // Make HTTP GET request to fetch the report definition
                var response = await _httpClient.GetAsync(fullUrl);
                
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to load report. Status: {response.StatusCode}");
                }
                
                // Return the report definition as byte array
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading RDL report with parameters: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets a list of available RDL reports from the server
        /// </summary>
        /// <returns>List containing the raw report list response</returns>
        public async Task<List<string>> GetAvailableReportsAsync()
        {
            // The raw JSON body becomes the only element of the list; it is never split into
            // report names.
            try
            {
                // Construct the URL to get available reports
                string fullUrl = $"{_reportServerUrl}/api/reports/list";
                
                // Make HTTP GET request to fetch available reports
                var response = await _httpClient.GetAsync(fullUrl);
                
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to get reports list. Status: {response.StatusCode}");
                }
                
                var reportListJson = await response.Content.ReadAsStringAsync();
                return new List<string> { reportListJson };
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting available reports: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Exports an RDL report to a specific format (PDF, Excel, etc.)
        /// </summary>
        /// <param name="reportPath">Path to the .rdl file on the server</param>
        /// <param name="format">Export format (e.g., "pdf", "excel")</param>
        /// <param name="parameters">Optional parameters to pass to the report</param>
        /// <returns>Byte array containing the exported report</returns>
        public async Task<byte[]> ExportReportAsync(string reportPath, string format, Dictionary<string, string> parameters = null)
        {
            // format is escaped and sent as given; nothing here checks it against known formats.
            try
            {
                // Construct the full URL for report export
                string fullUrl = $"{_reportServerUrl}/api/reports/export?path={Uri.EscapeDataString(reportPath)}&format={Uri.EscapeDataString(format)}";
                
                // Add parameters to the URL if they exist
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var param in parameters)
                    {
                        fullUrl += $"&{Uri.EscapeDataString(param.Key)}={Uri.EscapeDataString(param.Value)}";
                    }
                }
                
                // Make HTTP GET request to export the report
                var response = await _httpClient.GetAsync(fullUrl);
                
                // The whole exported file is buffered in memory before it is returned.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to export report. Status: {response.StatusCode}");
                }
                
                // Return the exported report as byte array
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error exporting report: {ex.Message}", ex);
            }
        }
    }
}
