/*
 * Fetches report definitions, the report list and exported reports over HTTP from the base address
 * of the client that ApiClientFactory supplies. Every URL is that base address with its trailing
 * slash trimmed, followed by a fixed route, with the path, format and parameter values URL-escaped
 * into the query string. Each method checks the status code and reads the body. Any failure is
 * rethrown as a plain Exception whose message starts with a context string and whose inner
 * exception keeps the cause. The stream loader calls the byte loader, so its errors arrive wrapped
 * twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObvoTix.Services.Reports
{
    /// <summary>
    /// Service for managing RDL (Report Definition Language) reports from the server (like Report Server)
    /// </summary>
    public class RdlReportService
    {
        /// <summary>
        /// Taken from the factory at construction and never disposed by this class.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _reportServerUrl;

        public RdlReportService()
        {
            _httpClient = ApiClientFactory.GetCurrentClient();
            // A base address ending in "/v1/" loses its last slash, so the routes below can add
            // their own slash without doubling it. With no base address the prefix is empty and
            // the URLs start at "/api".
            _reportServerUrl = _httpClient.BaseAddress?.ToString().TrimEnd('/') ?? "";
        }

        /// <summary>
        /// Loads an RDL report definition from the server
        /// </summary>
        public async Task<byte[]> LoadReportDefinitionAsync(string reportPath)
        {
            try
            {
                // EscapeDataString also encodes slashes, so a path of "/reports/Finance" is sent
                // as "%2Freports%2FFinance" in the path value.
                var url = $"{_reportServerUrl}/api/reports/definition?path={Uri.EscapeDataString(reportPath)}";
                var response = await _httpClient.GetAsync(url);

                // This exception is thrown inside the try, so the catch below wraps it. A 404 ends
                // up as "Error loading RDL report from server: Failed to load report definition.
                // Status: NotFound".
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to load report definition. Status: {response.StatusCode}");
                }

                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading RDL report from server: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads an RDL report definition as a Stream
        /// </summary>
        public async Task<Stream> LoadReportDefinitionStreamAsync(string reportPath)
        {
            try
            {
                var bytes = await LoadReportDefinitionAsync(reportPath);
                // The whole body is already in memory; the MemoryStream only wraps that array, and
                // disposing it is up to the caller.
                return new MemoryStream(bytes);
            }
            catch (Exception ex)
            {
                // Errors from LoadReportDefinitionAsync are already wrapped once, so this adds a
                // second prefix and a second inner-exception level.
                throw new Exception("Error loading RDL report stream: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads an RDL report with parameters
        /// </summary>
        public async Task<byte[]> LoadReportWithParametersAsync(string reportPath, Dictionary<string, string> parameters)
        {
            try
            {
                var url = $"{_reportServerUrl}/api/reports/definition?path={Uri.EscapeDataString(reportPath)}";
                
                // A null or empty dictionary gives the same URL as LoadReportDefinitionAsync. Each
                // pair is added after the path, so {"Term":"1"} appends "&Term=1". A null Value
                // makes EscapeDataString throw ArgumentNullException, which the catch wraps.
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var param in parameters)
                    {
                        url += $"&{Uri.EscapeDataString(param.Key)}={Uri.EscapeDataString(param.Value)}";
                    }
                }

                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to load report. Status: {response.StatusCode}");
                }

                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading RDL report with parameters: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets list of available RDL reports from the server
        /// </summary>
        public async Task<List<string>> GetAvailableReportsAsync()
        {
            try
            {
                var url = $"{_reportServerUrl}/api/reports/list";
                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to get reports list. Status: {response.StatusCode}");
                }

                var content = await response.Content.ReadAsStringAsync();
                // A JSON body of literal null gives an empty list rather than null. A body that is
                // not an array of strings throws JsonException, which the catch wraps.
                return JsonSerializer.Deserialize<List<string>>(content) ?? new List<string>();
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting available reports: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Exports a report to different formats
        /// </summary>
        public async Task<byte[]> ExportReportAsync(string reportPath, string format, Dictionary<string, string> parameters = null)
        {
            try
            {
                // format is escaped like the path and placed before any caller parameters. A
                // parameter also named "path" or "format" is added again rather than replacing the
                // first value.
                var url = $"{_reportServerUrl}/api/reports/export?path={Uri.EscapeDataString(reportPath)}&format={Uri.EscapeDataString(format)}";
                
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var param in parameters)
                    {
                        url += $"&{Uri.EscapeDataString(param.Key)}={Uri.EscapeDataString(param.Value)}";
                    }
                }

                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to export report. Status: {response.StatusCode}");
                }

                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting report: " + ex.Message, ex);
            }
        }
    }
}
