using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using ObvoTix.DTOs;

namespace ObvoTix.Services
{
    /// <summary>
    /// Client for student marks API endpoints
    /// </summary>
    public class MarksApiClient
    {
        private readonly HttpClient _http;

        /// <summary>
        /// Initialize the marks API client
        /// </summary>
        public MarksApiClient(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Create default marks client using current API endpoint
        /// </summary>
        public static MarksApiClient CreateDefault()
        {
            return new MarksApiClient(ApiClientFactory.GetCurrentClient());
        }

        /// <summary>
        /// Load student marks grid data
        /// </summary>
        public async Task<List<StudentMarkGridRowApi>> LoadMarksGridAsync(string year, string term, string className, string? stream, string subjectCode, string status)
        {
            // Anonymous payload; its property names become the JSON field names the endpoint
            // receives.
            var payload = new 
            { 
                year, 
                term, 
                className, 
                stream = string.IsNullOrWhiteSpace(stream) ? null : stream, 
                subjectCode, 
                status 
            };
            
            var response = await _http.PostAsJsonAsync("api/Marks/load-grid", payload);
            response.EnsureSuccessStatusCode();
            
            // Non-success throws above; a JSON null body becomes an empty list.
            return await response.Content.ReadFromJsonAsync<List<StudentMarkGridRowApi>>() ?? new();
        }

        /// <summary>
        /// Save student marks grid data (bulk update)
        /// </summary>
        public async Task SaveMarksGridAsync(object payload)
        {
            // The payload is serialized by its runtime type, so any anonymous or DTO shape is
            // accepted as-is.
            var response = await _http.PostAsJsonAsync("api/Marks/bulk", payload);
            response.EnsureSuccessStatusCode();
        }
    }
}
