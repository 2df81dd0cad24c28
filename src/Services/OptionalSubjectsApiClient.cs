/*
 * Calls the optional-subjects endpoints to load enrollment grids, class subject setups and
 * per-student choices, and to save choices singly, in bulk or as class configuration. All calls
 * share one HttpClient and one case-insensitive web JSON setting, and most paths are trimmed to
 * stay relative to the base address. Failed statuses become exceptions that carry the response
 * body. Every request method wraps whatever it catches in a new exception whose message names the
 * operation, so callers see InvalidOperationException or Exception rather than raw HTTP or JSON
 * errors. Two readers accept either a bare JSON list or a wrapper object holding the list in Data.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace ObvoTix.Services
{
    /// <summary>
    /// Client for optional subjects API interactions
    /// </summary>
    public sealed class OptionalSubjectsApiClient
    {
        private readonly HttpClient _http;
        /// <summary>
        /// Shared by every call so requests and replies use the same web naming and
        /// case-insensitive matching.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Initialize the optional subjects API client
        /// </summary>
        public OptionalSubjectsApiClient(HttpClient http)
        {
            // Rejects a null client at construction so later calls cannot fail on a missing
            // HttpClient.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        /// <summary>
        /// Create default optional subjects client using local endpoint
        /// </summary>
        public static OptionalSubjectsApiClient CreateDefault()
        {
            // Makes the same factory call with the Local endpoint as CreateLocal, so the two build
            // their clients the same way.
            return ApiClientFactory.CreateOptionalSubjectsClient(ApiClientFactory.ApiEndpoint.Local);
        }

        /// <summary>
        /// Create optional subjects client using local endpoint
        /// </summary>
        public static OptionalSubjectsApiClient CreateLocal()
        {
            return ApiClientFactory.CreateOptionalSubjectsClient(ApiClientFactory.ApiEndpoint.Local);
        }

        /// <summary>
        /// Create optional subjects client using web endpoint (production)
        /// </summary>
        public static OptionalSubjectsApiClient CreateWeb()
        {
            // Same factory call, with the Web endpoint selected instead of Local.
            return ApiClientFactory.CreateOptionalSubjectsClient(ApiClientFactory.ApiEndpoint.Web);
        }

        // Use relative path so HttpClient.BaseAddress (must end with '/') is respected
        private static string Rel(string path) => path.TrimStart('/');

        /// <summary>
        /// Load optional subjects entry grid data with server-side filtering
        /// </summary>
        public async Task<List<ObvoTix.DTOs.Assessment.StudentEnrollmentDTO>> LoadOptionalSubjectsEntryAsync(
            string academicYear, 
            string term, 
            string @class, 
            CancellationToken ct = default)
        {
            // Uri.EscapeDataString throws on a null argument, so a null year, term or class ends
            // in the general catch below and surfaces as InvalidOperationException.
            try
            {
                // Each value is percent-encoded before joining, e.g. class "S 4" and term "Term 1"
                // give "class=S%204" and "term=Term%201", so spaces or ampersands cannot split the
                // query.
                var query = new List<string>
                {
                    "academicYear=" + Uri.EscapeDataString(academicYear),
                    "term=" + Uri.EscapeDataString(term), 
                    "class=" + Uri.EscapeDataString(@class)
                };
                
                var relative = Rel("api/OptionalSubjects/load-subjects?" + string.Join("&", query));
                
                // Disposed on exit; the stream read from it below is disposed first, in reverse
                // order of declaration.
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                
                // Deserializing straight from the stream avoids building the whole body as a
                // string.
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<List<ObvoTix.DTOs.Assessment.StudentEnrollmentDTO>>(stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new List<ObvoTix.DTOs.Assessment.StudentEnrollmentDTO>();
            }
            catch (HttpRequestException httpEx)
            {
                // Network-level failures are rewrapped with the original kept as the inner
                // exception.
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException tcEx)
            {
                // TaskCanceledException covers both the client timeout and cancellation through
                // ct, and both get this timeout message naming the base address.
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", tcEx);
            }
            catch (Exception ex)
            {
                // Also catches the helper's InvalidOperationException and JSON errors, so a failed
                // status reads "Error loading optional subjects entry: API request failed: ...".
                throw new InvalidOperationException($"Error loading optional subjects entry: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get class subjects configuration for dynamic column mapping
        /// </summary>
        public async Task<List<ObvoTix.DTOs.Assessment.ClassSubjectDTO>> GetClassSubjectsAsync(
            string academicYear,
            string term,
            string @class,
            CancellationToken ct = default)
        {
            try
            {
                var query = new List<string>
                {
                    "academicYear=" + Uri.EscapeDataString(academicYear),
                    "term=" + Uri.EscapeDataString(term), 
                    "class=" + Uri.EscapeDataString(@class)
                };
                
                var relative = Rel("api/OptionalSubjects/class-subjects?" + string.Join("&", query));
                
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                // The body is read into a string so it can be parsed a second time if the first
                // shape does not fit.
                var content = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                try
                {
                    // A bare JSON array parses here; an object body makes this throw JsonException
                    // and moves on to the wrapper form below.
                    var directResult = JsonSerializer.Deserialize<List<ObvoTix.DTOs.Assessment.ClassSubjectDTO>>(content, JsonOptions);
                    return directResult ?? new List<ObvoTix.DTOs.Assessment.ClassSubjectDTO>();
                }
                catch (JsonException)
                {
                    // Backward compatibility for older wrapped API responses
                    var wrappedResult = JsonSerializer.Deserialize<ObvoTix.DTOs.ApiResponseDTO<List<ObvoTix.DTOs.Assessment.ClassSubjectDTO>>>(content, JsonOptions);
                    // If the wrapper also fails to parse, that JsonException reaches the outer
                    // catch and becomes InvalidOperationException; a wrapper with no Data gives an
                    // empty list.
                    return wrappedResult?.Data ?? new List<ObvoTix.DTOs.Assessment.ClassSubjectDTO>();
                }
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException tcEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", tcEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading class subjects: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get available optional subjects for a specific student with enrollment status
        /// </summary>
        public async Task<List<ObvoTix.DTOs.Assessment.AvailableOptionalSubjectDTO>> GetAvailableOptionalSubjectsAsync(
            int studentTermId, 
            string className,
            string? academicYear = null,
            string? term = null,
            string? stream = null,
            CancellationToken ct = default)
        {
            try
            {
                // The student id and class are always sent, and year, term and stream only when
                // non-blank; e.g. id 12, class "S4" and stream "A" alone give
                // "studentTermId=12&class=S4&stream=A".
                var query = new List<string>
                {
                    $"studentTermId={studentTermId}",
                    "class=" + Uri.EscapeDataString(className)
                };
                
                if (!string.IsNullOrWhiteSpace(academicYear))
                    query.Add("academicYear=" + Uri.EscapeDataString(academicYear));
                if (!string.IsNullOrWhiteSpace(term))
                    query.Add("term=" + Uri.EscapeDataString(term));
                if (!string.IsNullOrWhiteSpace(stream))
                    query.Add("stream=" + Uri.EscapeDataString(stream));

                var relative = Rel("api/OptionalSubjects/available-subjects?" + string.Join("&", query));
                
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var responseStream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<List<ObvoTix.DTOs.Assessment.AvailableOptionalSubjectDTO>>(responseStream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new List<ObvoTix.DTOs.Assessment.AvailableOptionalSubjectDTO>();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException tcEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", tcEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading available optional subjects: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Save student optional subjects enrollment
        /// </summary>
        public async Task<bool> SaveStudentOptionalSubjectsAsync(ObvoTix.DTOs.Assessment.StudentOptionalSubjectsRequestDTO request)
        {
            try
            {
                // Posted with the client's default JSON settings to a path that does not go
                // through Rel.
                var response = await _http.PostAsJsonAsync("api/OptionalSubjects/save-student-subjects", request);
                // A success status is the only way to return, and it returns true; every other
                // outcome throws, so false is never returned.
                if (response.IsSuccessStatusCode) return true;

                // read body to include in exception for better diagnostics
                var body = await response.Content.ReadAsStringAsync();
                // Caught by the handler just below and replaced, so callers get a message such as
                // "Error saving student optional subjects: API request failed: BadRequest. Body:
                // ..."; StatusCode prints as the enum name here, not the number.
                throw new Exception($"API request failed: {response.StatusCode}. Body: {body}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error saving student optional subjects: {ex.Message}");
            }
        }

        /// <summary>
        /// Bulk save modified students using existing database structure
        /// </summary>
        public async Task<bool> BulkSaveModifiedStudentsAsync(
            string academicYear,
            string term,
            string @class,
            string stream,
            List<ObvoTix.DTOs.Assessment.StudentEnrollmentDTO> students)
        {
            try
            {
                // Filter only modified students
                var modifiedStudents = students
                    .Where(s => s.IsModified)
                    .ToList();
                
                // With no modified rows, no request is sent and the call reports success.
                if (modifiedStudents.Count == 0) return true;
                
                var allStudents = new List<object>();
                foreach (var student in modifiedStudents)
                {
                    // The comma list is split, trimmed and upper-cased, e.g. "bio, Chem,,ict"
                    // becomes BIO, CHEM and ICT; RemoveEmptyEntries drops the empty piece between
                    // adjacent commas.
                    var subjects = string.IsNullOrWhiteSpace(student.SelectedOptionalSubjects) 
                        ? new List<string>() 
                        : student.SelectedOptionalSubjects.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().ToUpperInvariant()).ToList();
                    
                    // One row is added per student per subject; a modified student with no
                    // subjects sends one row with an empty code, so the server clears the set.
                    foreach (var subject in subjects)
                    {
                        // Each row carries confirm set to true; a student choosing BIO and CHEM
                        // adds two rows that share the same student number.
                        allStudents.Add(new { studentNumber = student.StudentNumber, subjectCode = subject, confirm = true });
                    }
                    if (subjects.Count == 0)
                        allStudents.Add(new { studentNumber = student.StudentNumber, subjectCode = "", confirm = true });
                }

                // The anonymous @class property serializes under the name "class"; students holds
                // the flattened rows of every modified student, in list order.
                var request = new { academicYear, term, @class, stream, students = allStudents };
                // Use the student-specific bulk endpoint
                var relative = Rel("api/Students/optional-subjects/bulk-per-student");
                // Sent as PUT with default JSON settings; a success status returns true, and
                // anything else falls through to the body read and throw.
                var response = await _http.PutAsJsonAsync(relative, request);
                if (response.IsSuccessStatusCode) return true;

                var body = await response.Content.ReadAsStringAsync();
                // Caught by the handler below and rethrown with the "Error bulk saving optional
                // subjects" prefix.
                throw new Exception($"API bulk save failed: {response.StatusCode}. Body: {body}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error bulk saving optional subjects: {ex.Message}");
            }
        }

        /// <summary>
        /// Bulk enrollment management for multiple students
        /// </summary>
        public async Task<bool> BulkManageEnrollmentAsync(
            ObvoTix.DTOs.Assessment.EnrollmentRequestDTO request,
            CancellationToken ct = default)
        {
            try
            {
                var relative = Rel("api/OptionalSubjects/manage-enrollment");
                // The request body uses the shared options, so property names are written in
                // camelCase.
                using var resp = await _http.PostAsJsonAsync(relative, request, JsonOptions, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var apiResponse = await JsonSerializer.DeserializeAsync<ApiResponse>(stream, JsonOptions, ct).ConfigureAwait(false);
                // The result comes from the body's Success flag, not the status: a 2xx reply whose
                // body lacks the flag, sets it false, or is JSON null returns false.
                return apiResponse?.Success ?? false;
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException tcEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", tcEx);
            }
            catch (Exception ex)
            {
                // As in the readers above, the helper's InvalidOperationException and JSON errors
                // land here and gain the "Error managing enrollment" prefix.
                throw new InvalidOperationException($"Error managing enrollment: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Configure class subjects (core/optional) for a specific class
        /// </summary>
        public async Task<bool> ConfigureClassSubjectsAsync(ObvoTix.DTOs.Assessment.ClassSubjectConfigDTO config, CancellationToken ct = default)
        {
            try
            {
                var relative = Rel("api/OptionalSubjects/configure-class");
                using var resp = await _http.PostAsJsonAsync(relative, config, JsonOptions, ct).ConfigureAwait(false);
                // The body is read before the status check so it can be quoted in the error; on
                // success it is read and discarded.
                var respBody = await resp.Content.ReadAsStringAsync(ct);
                if (!resp.IsSuccessStatusCode)
                {
                    // The general handler below catches this throw and wraps it again, giving
                    // "Error configuring class subjects: API request failed: 400 Bad Request.
                    // Body: ...".
                    throw new InvalidOperationException($"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {respBody}");
                }
                // True is the only value returned; any failure throws instead.
                return true;
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException tcEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", tcEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error configuring class subjects: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Minimal shape of the manage-enrollment reply; only Success is read, and Message defaults
        /// to empty when absent.
        /// </summary>
        private class ApiResponse
        {
            public bool Success { get; set; }
            public string Message { get; set; } = string.Empty;
        }

        // Local helper: read response body and throw descriptive exception for non-success responses
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            // Returns on 2xx; otherwise the numeric status, reason phrase and body, or a
            // placeholder if the body cannot be read, go into the thrown message.
            if (resp.IsSuccessStatusCode) return;
            string body;
            try { body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false); }
            catch { body = "<failed to read response body>"; }
            throw new InvalidOperationException($"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");
        }

        /// <summary>
        /// Get all available subjects for ComboBox dropdowns
        /// </summary>
        public async Task<List<ObvoTix.DTOs.Assessment.SubjectDTO>> GetAllSubjectsAsync(CancellationToken ct = default)
        {
            try
            {
                // Already relative with no leading slash, so Rel is not applied; the path lies
                // outside the OptionalSubjects route.
                var relative = "api/Paper/subjects";
                using var resp = await _http.GetAsync(relative, ct);
                // Awaited without ConfigureAwait(false), unlike the other reads in this class, so
                // continuations resume on the caller's context when one exists.
                await EnsureSuccessWithBodyAsync(resp, ct);
                var content = await resp.Content.ReadAsStringAsync(ct);

                // Same two-shape parse as GetClassSubjectsAsync: a bare array first, then the
                // wrapper's Data.
                try
                {
                    var directResult = JsonSerializer.Deserialize<List<ObvoTix.DTOs.Assessment.SubjectDTO>>(content, JsonOptions);
                    return directResult ?? new List<ObvoTix.DTOs.Assessment.SubjectDTO>();
                }
                catch (JsonException)
                {
                    // Backward compatibility for older wrapped API responses
                    var wrappedResult = JsonSerializer.Deserialize<ObvoTix.DTOs.ApiResponseDTO<List<ObvoTix.DTOs.Assessment.SubjectDTO>>>(content, JsonOptions);
                    return wrappedResult?.Data ?? new List<ObvoTix.DTOs.Assessment.SubjectDTO>();
                }
            }
            catch (Exception ex)
            {
                // The single catch wraps every failure, including HTTP errors and cancellation,
                // under the "Error loading subjects" message.
                throw new InvalidOperationException($"Error loading subjects: {ex.Message}", ex);
            }
        }
    }
}
