/*
 * Wraps HTTP calls to the paper API for subject papers, their components and subjects, and unwraps
 * each JSON envelope's Data property into model objects. List and search methods call
 * EnsureSuccessStatusCode, so a failed status throws HttpRequestException. Single-item get, create
 * and update return null on a failed status. Delete reports success as a bool. Every route is
 * relative, so the HttpClient passed in must have a BaseAddress set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using ObvoTix.Models.Assessment;
using ObvoTix.DTOs;

namespace ObvoTix.Services
{
    public class PaperApiClient
    {
        /// <summary>
        /// Every request goes through this shared client, so its base address, headers and lifetime
        /// are owned by whoever supplies it.
        /// </summary>
        private readonly HttpClient _http;

        public PaperApiClient(HttpClient http)
        {
            _http = http;
        }

        // Factory method using the current shared client
        public static PaperApiClient CreateDefault()
        {
            return new PaperApiClient(ApiClientFactory.GetCurrentClient());
        }

        // Get all subject papers
        public async Task<List<SubjectPaper>> GetAllSubjectPapersAsync()
        {
            var response = await _http.GetAsync("api/Paper/subject-papers");
            response.EnsureSuccessStatusCode();

            var responseData = await response.Content.ReadFromJsonAsync<ApiResponse<List<SubjectPaper>>>();
            // A null envelope or a null Data both become an empty list, so callers of the list
            // methods never receive null.
            return responseData?.Data ?? new List<SubjectPaper>();
        }

        // Get subject paper by ID
        public async Task<SubjectPaper?> GetSubjectPaperByIdAsync(int paperId)
        {
            var response = await _http.GetAsync($"api/Paper/subject-papers/{paperId}");
            
            // Any non-success status, a 404 or a 500 alike, returns null here, so a caller cannot
            // tell a missing paper from a server failure.
            if (!response.IsSuccessStatusCode)
                return null;

            // Single items arrive in ApiSingleResponse, while lists use ApiResponse, so the two
            // envelope types must match what each route returns.
            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<SubjectPaper>>();
            return responseData?.Data;
        }

        // Search subject papers by code
        public async Task<List<SubjectPaper>> SearchSubjectPapersByCodeAsync(string subjectCode)
        {
            // The code is placed into the query string exactly as passed in.
            var response = await _http.GetAsync($"api/Paper/subject-papers/search?subjectCode={subjectCode}");
            response.EnsureSuccessStatusCode();

            var responseData = await response.Content.ReadFromJsonAsync<ApiResponse<List<SubjectPaper>>>();
            return responseData?.Data ?? new List<SubjectPaper>();
        }

        // Create subject paper
        public async Task<SubjectPaper?> CreateSubjectPaperAsync(SubjectPaper paper)
        {
            // PostAsJsonAsync serializes the paper with System.Net.Http.Json's web defaults
            // (camelCase names), and the same applies to the PUT calls.
            var response = await _http.PostAsJsonAsync("api/Paper/subject-papers", paper);
            
            if (!response.IsSuccessStatusCode)
                return null;

            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<SubjectPaper>>();
            return responseData?.Data;
        }

        // Update subject paper
        public async Task<SubjectPaper?> UpdateSubjectPaperAsync(int paperId, SubjectPaper paper)
        {
            var response = await _http.PutAsJsonAsync($"api/Paper/subject-papers/{paperId}", paper);
            
            if (!response.IsSuccessStatusCode)
                return null;
            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<SubjectPaper>>();
            return responseData?.Data;
        }

        // Delete subject paper
        public async Task<bool> DeleteSubjectPaperAsync(int paperId)
        {
            var response = await _http.DeleteAsync($"api/Paper/subject-papers/{paperId}");
            // The response body is not read, so only the status code decides the result.
            return response.IsSuccessStatusCode;
        }

        // Get all components
        public async Task<List<PaperComponent>> GetAllComponentsAsync()
        {
            var response = await _http.GetAsync("api/Paper/components");
            response.EnsureSuccessStatusCode();

            var responseData = await response.Content.ReadFromJsonAsync<ApiResponse<List<PaperComponent>>>();
            return responseData?.Data ?? new List<PaperComponent>();
        }

        // Get component by ID
        public async Task<PaperComponent?> GetComponentByIdAsync(int componentId)
        {
            var response = await _http.GetAsync($"api/Paper/components/{componentId}");
            
            if (!response.IsSuccessStatusCode)
                return null;

            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<PaperComponent>>();
            return responseData?.Data;
        }

        // Search components by paper and/or component code
        public async Task<List<PaperComponent>> SearchComponentsAsync(int? paperId = null, string? componentCode = null)
        {
            // Builds the query only from the filters given: paperId 3 and componentCode "A" give
            // "?paperId=3&componentCode=A", paperId alone gives "?paperId=3", and neither gives no
            // query at all.
            var queryParams = new List<string>();
            if (paperId.HasValue)
                queryParams.Add($"paperId={paperId.Value}");
            // An empty string is skipped just like null.
            if (!string.IsNullOrEmpty(componentCode))
                queryParams.Add($"componentCode={componentCode}");

            var queryString = queryParams.Any() ? "?" + string.Join("&", queryParams) : "";
            
            var response = await _http.GetAsync($"api/Paper/components/search{queryString}");
            response.EnsureSuccessStatusCode();

            var responseData = await response.Content.ReadFromJsonAsync<ApiResponse<List<PaperComponent>>>();
            
            return responseData?.Data ?? new List<PaperComponent>();
        }

        // Create component
        public async Task<PaperComponent?> CreateComponentAsync(PaperComponent component)
        {
            var response = await _http.PostAsJsonAsync("api/Paper/components", component);
            
            if (!response.IsSuccessStatusCode)
                return null;

            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<PaperComponent>>();
            return responseData?.Data;
        }

        // Update component
        public async Task<PaperComponent?> UpdateComponentAsync(int componentId, PaperComponent component)
        {
            var response = await _http.PutAsJsonAsync($"api/Paper/components/{componentId}", component);
            
            if (!response.IsSuccessStatusCode)
                return null;

            var responseData = await response.Content.ReadFromJsonAsync<ApiSingleResponse<PaperComponent>>();
            return responseData?.Data;
        }

        // Delete component
        public async Task<bool> DeleteComponentAsync(int componentId)
        {
            var response = await _http.DeleteAsync($"api/Paper/components/{componentId}");
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Unlike the other list methods, this reads the ApiResponseDTO envelope with an
        /// IEnumerable payload and copies it into a List.
        /// </summary>
        public async Task<List<Subject>> GetAllSubjectsAsync()
        {

            try
            {
                var response = await _http.GetAsync("api/Paper/subjects");
                  // A failed status throws here, and the catch below rethrows it unchanged, so the
                  // caller sees the original exception and stack.
                  response.EnsureSuccessStatusCode(); 

var responseData = await response.Content.ReadFromJsonAsync<ApiResponseDTO<IEnumerable<Subject>>>();


// A null envelope and a null Data both produce an empty list.
if (responseData == null)
{
    return new List<Subject>(); 
}
else
{
    if (responseData?.Data is not null)
    {
        return responseData.Data.ToList();
    }

    return new List<Subject>();
}
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
