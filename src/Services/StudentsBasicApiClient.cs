/*
 * Wraps an HttpClient to call the API's student, term, dashboard, marks and attendance endpoints.
 * Method arguments become escaped query strings or JSON bodies, and JSON replies become DTOs. Most
 * methods follow one path: build a relative path, strip leading slashes with Rel, send the
 * request, then pass the response to EnsureSuccessWithBodyAsync. A non-success status there
 * becomes an InvalidOperationException carrying the status, URI, error header and body; otherwise
 * the reply is deserialized with the shared JsonOptions, and an empty list or failure DTO replaces
 * a null result. The injected HttpClient and the static options are the only shared state, so
 * calls need no particular order. Error handling differs by method: many rewrap every exception,
 * two return false, and some let exceptions pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Basic;
using ObvoTix.DTOs.Attendance;
using static ObvoTix.Services.ApiClientFactory;
using ObvoTix.Helpers;

namespace ObvoTix.Services
{
    /// <summary>
    /// Client for interacting with StudentsBasic API endpoints.
    /// Uses centralized ApiClientFactory for consistent configuration and logging.
    /// </summary>
    public sealed class StudentsBasicApiClient
    {
        /// <summary>
        /// Comes from the caller or from ApiClientFactory. Its BaseAddress is what every relative
        /// path resolves against, and it is quoted in timeout messages. The class never disposes
        /// it.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Shared by all instances so the serializer's cached type metadata is reused. Web defaults
        /// write camelCase property names and accept numbers sent as strings, and the explicit flag
        /// keeps property matching case-insensitive on read.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Rejects a null client at construction, so no later call has to check _http.
        /// </summary>
        public StudentsBasicApiClient(HttpClient http) => _http = http ?? throw new ArgumentNullException(nameof(http));

        /// <summary>Uses ApiClientFactory's current endpoint (ApiSettings:LocalApiBaseUrl or WebApiBaseUrl in appsettings.json).</summary>
        public static StudentsBasicApiClient CreateDefault() => ApiClientFactory.CreateBasicClient();

        /// <summary>Creates client pointing to local API</summary>
        public static StudentsBasicApiClient CreateLocal() => ApiClientFactory.CreateBasicClient(ApiEndpoint.Local);

        /// <summary>Creates client pointing to web/production API</summary>
        public static StudentsBasicApiClient CreateWeb() => ApiClientFactory.CreateBasicClient(ApiEndpoint.Web);

        /// <summary>
        /// A relative URI that starts with '/' resolves against the host root and drops any path in
        /// BaseAddress. Removing leading slashes keeps that path: with a base address ending in
        /// /app/, "/api/x" would lose the /app segment, while "api/x" is appended after it.
        /// </summary>
        private static string Rel(string path) => path.TrimStart('/');

        /// <summary>
        /// Returns at once for 2xx statuses and otherwise always throws, so callers can read the
        /// content afterwards knowing the request succeeded.
        /// </summary>
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            if (resp.IsSuccessStatusCode) return;

            string body;
            string errorDetails = "";
            try
            {
                // The body is read before the header. If reading throws, the catch substitutes a
                // placeholder and the header lookup is skipped, so errorDetails stays empty.
                body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                // Extract X-Error-Details header if present
                if (resp.Headers.Contains("X-Error-Details"))
                {
                    // A header can carry several values, so they are joined with commas into one
                    // string for the message.
                    errorDetails = string.Join(", ", resp.Headers.GetValues("X-Error-Details"));
                }
            }
            catch (Exception ex) { body = $"<failed to read response body: {ex.Message}>"; }

            // Status code, reason phrase, request URI, header details and body all go into
            // Message, because most callers surface only that text. When RequestMessage is null,
            // the URI part prints empty.
            throw new InvalidOperationException(
                $"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. " +
                $"Request URI: {resp.RequestMessage?.RequestUri}. " +
                $"Error Details: {errorDetails}. " +
                $"Body: {body}"
            );
        }

        /// <summary>Test API connectivity using the /dashboard endpoint (read-only, safe)</summary>
        public async Task<bool> TestConnectionAsync(CancellationToken ct = default)
        {
            // Any exception, including connection failures, timeouts and cancellation through ct,
            // yields false rather than propagating.
            try
            {
                // Use dashboard endpoint for connectivity test (GET request, safe)
                using var resp = await _http.GetAsync(Rel("api/students/dashboard?academicYear=2026&term=TERM ONE"), ct).ConfigureAwait(false);
                // Only the status code is inspected and the body is never read, so any 2xx reply
                // counts as connected.
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Load students for a specific year/term and class level.
        /// </summary>
        public async Task<List<StudentLoadClientDto>> LoadStudentsYearTermClassAsync(
            string academicYear,
            string term,
            string className,
            string stream = null,
            string category = null,
            string status = null,
            string search = null,
            CancellationToken ct = default)
        {
            // The three required keys are always present. Uri.EscapeDataString percent-encodes
            // spaces and reserved characters, so "TERM ONE" is sent as TERM%20ONE. A null
            // academicYear, term or className throws ArgumentNullException here, before any
            // request is sent.
            var endpoint = $"/api/Basic/by-year-term-class?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}&className={Uri.EscapeDataString(className)}";

            // Each optional filter is appended only when it holds non-whitespace text, so null,
            // empty and blank values all mean no filter.
            if (!string.IsNullOrWhiteSpace(stream))
                endpoint += $"&stream={Uri.EscapeDataString(stream)}";

            if (!string.IsNullOrWhiteSpace(category))
                endpoint += $"&category={Uri.EscapeDataString(category)}";

            if (!string.IsNullOrWhiteSpace(status))
                endpoint += $"&status={Uri.EscapeDataString(status)}";

            if (!string.IsNullOrWhiteSpace(search))
                endpoint += $"&search={Uri.EscapeDataString(search)}";

            // The path built above begins with '/', which Rel removes so the request stays under
            // BaseAddress's path.
            using var resp = await _http.GetAsync(Rel(endpoint), ct);
            await EnsureSuccessWithBodyAsync(resp, ct);

            // Named stream_data because the parameter stream already uses that name in this scope.
            using var stream_data = await resp.Content.ReadAsStreamAsync(ct);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentLoadClientDto>>>(
                stream_data, JsonOptions, ct);

            // The list arrives wrapped in ApiResponseDTO. A JSON null body or a null Data value
            // both give an empty list, never null.
            return result?.Data ?? new List<StudentLoadClientDto>();
        }

        /// <summary>
        /// Get a single student by AcademicYear + Term + ClassName + StudentNumber.
        /// </summary>
        public async Task<StudentLoadClientDto?> GetStudentByYearTermClassNumberAsync(
            string academicYear,
            string term,
            string className,
            string studentNumber,
            CancellationToken ct = default)
        {
            // All four keys are required and escaped; a null argument throws ArgumentNullException
            // before the request.
            var endpoint =
                $"/api/Basic/by-year-term-class-number?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}&className={Uri.EscapeDataString(className)}&studentNumber={Uri.EscapeDataString(studentNumber)}";

            using var resp = await _http.GetAsync(Rel(endpoint), ct);
            await EnsureSuccessWithBodyAsync(resp, ct);

            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<StudentLoadClientDto>>(
                stream, JsonOptions, ct);

            // Unlike the list methods there is no fallback object. Null comes back when the body
            // is JSON null or Data is null, so callers must handle a null result.
            return result?.Data;
        }

        /// <summary>Add students to a term.</summary>
        public async Task<AddStudentsToTermResponseDTO> AddStudentsToTermAsync(AddStudentsToTermDTO request, CancellationToken ct = default)
        {
            // Every exception in this block is rewrapped below, including the
            // InvalidOperationException from EnsureSuccessWithBodyAsync. Callers therefore see
            // only InvalidOperationException, with the original as InnerException.
            try
            {
                const string bulkEndpoint = "api/Basic/add-students-to-term";
                // PostAsJsonAsync serializes request with the shared options, so the body uses
                // camelCase property names.
                using var bulkResp = await _http.PostAsJsonAsync(Rel(bulkEndpoint), request, JsonOptions, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(bulkResp, ct).ConfigureAwait(false);
                using var stream = await bulkResp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<AddStudentsToTermResponseDTO>(stream, JsonOptions, ct).ConfigureAwait(false);
                // A JSON null body becomes a failure DTO instead of null, so callers can always
                // read Success and Message.
                return result ?? new AddStudentsToTermResponseDTO { Success = false, Message = "Invalid response" };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // TaskCanceledException covers both an HttpClient timeout and cancellation through
                // ct. Either way it is reported with the timeout text and BaseAddress.
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                // This also catches the status-failure exception raised above, so that message
                // appears after this method's own prefix.
                throw new InvalidOperationException($"Error adding students to term: {ex.Message}", ex);
            }
        }

        /// <summary>Update student status across all terms</summary>
        public async Task<UpdateStudentStatusResponseDTO> UpdateStudentStatusAsync(UpdateStudentStatusDTO request, CancellationToken ct = default)
        {
            try
            {
                const string endpoint = "api/students/master/update-status";
                // Serialized by hand with the shared options, so property naming matches the
                // PostAsJsonAsync calls elsewhere in the class.
                var json = JsonSerializer.Serialize(request, JsonOptions);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                using var resp = await _http.PostAsync(Rel(endpoint), content, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<UpdateStudentStatusResponseDTO>(stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new UpdateStudentStatusResponseDTO { Success = false, Message = "Invalid response" };
            }
            catch (HttpRequestException httpEx)
            {
                // The specific handlers must stay above catch (Exception), because C# rejects a
                // narrower catch placed after a broader one.
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error updating student status: {ex.Message}", ex);
            }
        }

        /// <summary>Get students in baseSchoolClasses but NOT in Student_Term for a given year+term</summary>
        public async Task<IReadOnlyList<StudentLoadClientDto>> GetStudentsNotInTermAsync(string academicYear, string term, CancellationToken ct = default)
        {
            // The two literals join into one relative path with a query. It has no leading slash,
            // so Rel leaves it unchanged.
            var endpoint = $"api/Basic/missing-in-term" +
                          $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
            using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentLoadClientDto>>>(
                stream, JsonOptions, ct).ConfigureAwait(false);
            // Typed as IReadOnlyList although the value is a List. An empty list stands in for a
            // null body or null Data.
            return result?.Data ?? new List<StudentLoadClientDto>();
        }

        /// <summary>Get students in source term but NOT in target term</summary>
        public async Task<IReadOnlyList<StudentLoadClientDto>> GetStudentsMissingBetweenTermsAsync(
            string academicYear, string sourceTerm, string targetTerm, CancellationToken ct = default)
        {
            // All three values are escaped, so a null in any of them throws before the request is
            // made.
            var endpoint = $"api/Basic/missing-between-terms" +
                          $"?academicYear={Uri.EscapeDataString(academicYear)}&sourceTerm={Uri.EscapeDataString(sourceTerm)}&targetTerm={Uri.EscapeDataString(targetTerm)}";
            using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentLoadClientDto>>>(
                stream, JsonOptions, ct).ConfigureAwait(false);
            return result?.Data ?? new List<StudentLoadClientDto>();
        }

        /// <summary>Get count of students in Student_Term for a given year+term</summary>
        public async Task<StudentCountByYearTermResponse> GetStudentCountByYearTermAsync(string academicYear, string term, CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/Basic/count-by-year-term" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                // The path has no leading slash, so it resolves relative to BaseAddress without
                // going through Rel.
                using var resp = await _http.GetAsync(endpoint, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                // This reply is read straight into the response DTO rather than through
                // ApiResponseDTO. A JSON null body gives a failure DTO.
                var result = await JsonSerializer.DeserializeAsync<StudentCountByYearTermResponse>(stream, JsonOptions, ct);
                return result ?? new StudentCountByYearTermResponse { Success = false, Message = "Invalid response" };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting student count: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Nothing is rewrapped here. The status-failure InvalidOperationException,
        /// HttpRequestException and TaskCanceledException all reach the caller as thrown, and the
        /// reply is read as AddStudentsToTermResponseDTO.
        /// </summary>
        public async Task<AddStudentsToTermResponseDTO> ExcludeStudentFromTermAsync(
    DTOs.ExcludeStudentFromTermDTO dto,
    CancellationToken ct = default)
        {
            // The literal path has no leading slash and is passed without Rel.
            using var resp = await _http.PostAsJsonAsync(
                "api/Basic/exclude-student-from-term",
                dto,
                JsonOptions,
                ct);

            await EnsureSuccessWithBodyAsync(resp, ct);

            using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<AddStudentsToTermResponseDTO>(stream, JsonOptions, ct).ConfigureAwait(false);
            return result ?? new AddStudentsToTermResponseDTO { Success = false, Message = "Invalid response" };
        }

        /// <summary>
        /// No token and no options are passed, so the caller cannot cancel this request and the
        /// body uses System.Net.Http.Json's web defaults.
        /// </summary>
        public async Task UpsertStudentTermAsync(
    DTOs.UpsertStudentTermRequestDTO dto)
        {
            var resp = await _http.PostAsJsonAsync(
                "api/students/term/upsert",
                dto);

            // A non-success status throws HttpRequestException through EnsureSuccessStatusCode,
            // without the body text that EnsureSuccessWithBodyAsync adds. The response body is
            // otherwise ignored.
            resp.EnsureSuccessStatusCode();
        }

        /// <summary>Bulk upsert students (full data)</summary>
        public async Task<bool> BulkUpsertStudentTermAsync(List<StudentAssessmentEditDto> rows)
        {
            // The anonymous object places the list under one property, so the JSON sent is
            // {"rows": [...]} rather than a bare array.
            var resp = await _http.PostAsJsonAsync("api/Basic/bulk", new { rows });
            resp.EnsureSuccessStatusCode();
            // Reached only on success, since failures throw above; the method never returns false.
            return true;
        }

        /// <summary>Bulk upsert basic student data</summary>
        public async Task<bool> BulkUpsertStudentsAsync(List<StudentAssessmentEditDto> students)
        {
            try
            {
                // Posts the list as a bare JSON array, unlike BulkUpsertStudentTermAsync, which
                // wraps it under rows.
                var resp = await _http.PostAsJsonAsync("api/students/basic/bulk", students);
                // A failure status gives false and the body is never read.
                return resp.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Every exception, such as a timeout or connection failure, also becomes false, so
                // callers cannot tell the causes apart.
                return false;
            }
        }

        /// <summary>
        /// Bulk upsert basic student data with error handling.
        /// </summary>
        public async Task<BulkResponseDTO> BulkUpsertBasicStudentsAsync(
            BulkUpsertStudentBasicRequestDTO request,
            CancellationToken ct = default)
        {
            try
            {
                // PostBulkStudentTermAsync posts to this same path with a different request DTO
                // type.
                const string endpoint = "api/basic/bulk";
                using var resp = await _http.PostAsJsonAsync(Rel(endpoint), request, JsonOptions, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<BulkResponseDTO>(
                    stream, JsonOptions, ct).ConfigureAwait(false);
                // A JSON null body becomes a failure DTO carrying a message, never null.
                return result ?? new BulkResponseDTO { Success = false, Message = "Invalid response from server." };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error bulk upserting basic students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Bulk update Student_Term records for multiple students.
        /// </summary>
        public async Task<BulkResponseDTO> PostBulkStudentTermAsync(
            BulkStudentTermDTO request,
            CancellationToken ct = default)
        {
            try
            {
                // Same path as BulkUpsertBasicStudentsAsync; only the serialized
                // BulkStudentTermDTO body differs.
                const string endpoint = "api/basic/bulk";
                using var resp = await _http.PostAsJsonAsync(Rel(endpoint), request, JsonOptions, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<BulkResponseDTO>(
                    stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new BulkResponseDTO { Success = false, Message = "Invalid response from server." };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error bulk updating student term: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Upsert (create or update) a basic student record.
        /// </summary>
        public async Task<UpsertStudentBasicResponseDTO> UpsertBasicStudentAsync(
            StudentUpsertDto student,
            CancellationToken ct = default)
        {
            try
            {
                const string endpoint = "api/students/basic/upsert";
                // The StudentUpsertDto is serialized with the shared options, and the reply is
                // read as UpsertStudentBasicResponseDTO.
                using var resp = await _http.PostAsJsonAsync(Rel(endpoint), student, JsonOptions, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<UpsertStudentBasicResponseDTO>(
                    stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new UpsertStudentBasicResponseDTO { Success = false, Message = "Invalid response from server." };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error upserting basic student: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get total count of students for the dashboard.
        /// </summary>
        public async Task<DashboardTotalResponseDTO> GetDashboardTotalAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/students/dashboard/total" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                // Read as text rather than a stream, because the same body may be parsed up to
                // three different ways below.
                var bodyText = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                // Try deserializing to the expected DTO first
                try
                {
                    // A JSON object parses here even if its property names differ, so a zero count is
                    // passed on to the later branches, as are throws and null. A bare number such
                    // as 9 throws JsonException here; a literal null yields null.
                    var dto = JsonSerializer.Deserialize<DashboardTotalResponseDTO>(bodyText, JsonOptions);
                    if (dto != null && dto.totalStudents != 0) return dto;
                }
                catch (JsonException)
                {
                    // swallow and try to parse different shapes below
                }

                // Some environments return a raw number (e.g. `9`). Handle numeric responses.
                try
                {
                    // Reached when the DTO parse threw, returned null or gave zero. A body of 0 is
                    // a Number and returns 0. For {"total": 9}, the first parse yields a zero DTO,
                    // totalStudents is then absent, and 9 comes back from total.
                    using var doc = JsonDocument.Parse(bodyText);
                    if (doc.RootElement.ValueKind == JsonValueKind.Number)
                    {
                        // TryGetInt32 fails for fractions and values outside Int32 range. A body
                        // such as 3000000000 skips the object branch, fails int.TryParse too, and
                        // ends at zero.
                        if (doc.RootElement.TryGetInt32(out var numeric))
                            return new DashboardTotalResponseDTO { totalStudents = numeric };
                    }

                    // Some environments wrap the number inside an object like { "totalStudents": 9 } or { "total": 9 }
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        // TryGetProperty matches names case-sensitively, so only these exact
                        // spellings count. An object with the count under another name or as a
                        // non-integer value falls through to zero.
                        if (doc.RootElement.TryGetProperty("totalStudents", out var t1) && t1.TryGetInt32(out var n1))
                            return new DashboardTotalResponseDTO { totalStudents = n1 };
                        if (doc.RootElement.TryGetProperty("total", out var t2) && t2.TryGetInt32(out var n2))
                            return new DashboardTotalResponseDTO { totalStudents = n2 };
                    }
                }
                catch (JsonException)
                {
                    // not valid JSON or unexpected shape; fall through to last-resort parse
                }

                // Last-resort: try parse the bodyText as integer directly (handles quoted numbers or plain text)
                if (int.TryParse(bodyText.Trim().Trim('"'), out var directNum))
                    return new DashboardTotalResponseDTO { totalStudents = directNum };

                // Fallback to default (zero students)
                return new DashboardTotalResponseDTO { totalStudents = 0 };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting dashboard total: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get student counts broken down by class for the dashboard.
        /// </summary>
        public async Task<List<ClassDashboardData>> GetDashboardByClassAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/students/dashboard/by-class" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                // This endpoint's reply is a bare JSON array, not an ApiResponseDTO wrapper; a
                // null body gives an empty list.
                var result = await JsonSerializer.DeserializeAsync<List<ClassDashboardData>>(stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new List<ClassDashboardData>();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting dashboard by class: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get student counts grouped by stream for the dashboard.
        /// </summary>
        public async Task<List<DashboardByStreamItemDTO>> GetDashboardByStreamAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/students/dashboard/by-stream" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<List<DashboardByStreamItemDTO>>(stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new List<DashboardByStreamItemDTO>();
            }
            catch (Exception ex)
            {
                // Only catch (Exception) is used here, so connection errors, timeouts and status
                // failures all get this one prefix rather than the timeout text.
                throw new InvalidOperationException($"Error loading dashboard by stream: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get student counts grouped by section for the dashboard.
        /// </summary>
        public async Task<List<DashboardBySectionItemDTO>> GetDashboardBySectionAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/students/dashboard/by-section" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<List<DashboardBySectionItemDTO>>(stream, JsonOptions, ct).ConfigureAwait(false);
                return result ?? new List<DashboardBySectionItemDTO>();
            }
            catch (Exception ex)
            {
                // As in the by-stream call, every failure type is reported with the same prefix.
                throw new InvalidOperationException($"Error loading dashboard by section: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get day/boarding/walking/transport summary for the dashboard.
        /// </summary>
        public async Task<DayBoardingSummaryResponseDto> GetDayBoardingSummaryAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/students/dashboard/day-boarding-summary" +
                              $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";
                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<DayBoardingSummaryResponseDto>(
                    stream, JsonOptions, ct).ConfigureAwait(false);
                // A JSON null body gives a newly constructed DTO with its default values instead
                // of null.
                return result ?? new DayBoardingSummaryResponseDto();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting day/boarding summary: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get student marks for a specific subject and term/year.
        /// </summary>
        public async Task<IReadOnlyList<StudentMarksDto>> GetStudentMarksAsync(
            string subject,
            string year,
            string term,
            string? @class = null,
            string? stream = null,
            CancellationToken ct = default)
        {
            try
            {
                var endpoint = $"api/Students/marks/by-subject" +
                              $"?subject={Uri.EscapeDataString(subject)}&year={Uri.EscapeDataString(year)}&term={Uri.EscapeDataString(term)}";

                // The @ prefix is needed because class is a C# keyword. The value is sent under
                // the query key class only when non-blank.
                if (!string.IsNullOrWhiteSpace(@class))
                    endpoint += $"&class={Uri.EscapeDataString(@class)}";

                if (!string.IsNullOrWhiteSpace(stream))
                    endpoint += $"&stream={Uri.EscapeDataString(stream)}";

                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                // Named responseStream because the parameter stream holds the filter value in this
                // scope.
                using var responseStream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<List<StudentMarksDto>>(
                    responseStream, JsonOptions, ct).ConfigureAwait(false);

                // A null body gives an empty list, so callers can enumerate the result without a
                // null check.
                return result ?? new List<StudentMarksDto>();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading student marks: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get attendance dashboard data for students.
        /// </summary>
        public async Task<AttendanceApiResponse> GetAttendanceDashboardAsync(
                                          string academicYear,
                                                string term,
                                                        DateTime? startDate = null,
                                                                DateTime? endDate = null,
                                                                        CancellationToken ct = default)
        {
            try
            {
                // The query keys here are PascalCase, unlike the camelCase keys sent to the other
                // endpoints.
                var endpoint = $"api/AttendanceDashboard" +
                              $"?AcademicYear={Uri.EscapeDataString(academicYear)}" +
                              $"&Term={Uri.EscapeDataString(term)}";

                // The fixed pattern has a literal T and no offset or zone, so the server sees the
                // DateTime's clock time whatever its Kind. The formatted value is appended without
                // escaping.
                if (startDate.HasValue)
                    endpoint += $"&StartDate={startDate.Value:yyyy-MM-ddTHH:mm:ss}";

                if (endDate.HasValue)
                    endpoint += $"&EndDate={endDate.Value:yyyy-MM-ddTHH:mm:ss}";

                using var resp = await _http.GetAsync(Rel(endpoint), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var result = await JsonSerializer.DeserializeAsync<AttendanceApiResponse>(
                    stream, JsonOptions, ct).ConfigureAwait(false);

                // A null body gives an empty AttendanceApiResponse instead of null.
                return result ?? new AttendanceApiResponse();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException timeoutEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", timeoutEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting attendance dashboard: {ex.Message}", ex);
            }
        }
    }
}
