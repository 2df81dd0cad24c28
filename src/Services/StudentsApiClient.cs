/*
 * Wraps one HttpClient to call the backend's student, term, dashboard, marks, attendance and
 * optional-subject endpoints. Each method builds a relative path with its query values escaped,
 * sends the request, and passes the response to EnsureSuccessWithBodyAsync before deserializing
 * the body with the shared JsonOptions. When the body is the JSON literal null, the method returns
 * an empty list or a failure DTO instead. Most methods catch exceptions and rethrow them as
 * InvalidOperationException with a message specific to that method, while several let exceptions
 * reach the caller unchanged. The only state is the HttpClient and the static options, and because
 * every path is relative, the client must have a BaseAddress. Instances come from the constructor
 * or from the static factory methods, which delegate to ApiClientFactory.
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
using ObvoTix.DTOs;
using ObvoTix.DTOs.Attendance;
using ObvoTix.Services;

namespace ObvoTix.Services
{
    /// <summary>
    /// API client for students endpoints with basic DTOs only.
    /// Uses ApiClientFactory for smart endpoint configuration.
    /// </summary>
    public sealed class StudentsApiClient
    {
        /// <summary>
        /// Every request goes through this one client, so its BaseAddress, default headers and
        /// timeout apply to all calls. This class never disposes it, so whoever created the
        /// HttpClient owns its lifetime.
        /// </summary>
        private readonly HttpClient _http;

        /// <summary>
        /// Used by every deserialization here and by the sends that pass it explicitly. The Web
        /// defaults give camelCase names on write and, on read, case-insensitive matching and
        /// numbers written as JSON strings; the case-insensitive flag states that explicitly.
        /// Because the instance is static and reused, its cached type metadata is kept across all
        /// calls and instances.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        public StudentsApiClient(HttpClient http)
        {
            // A null client fails here, at construction, rather than on the first request.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        /// <summary>
        /// The underlying HttpClient.
        /// Prefer <see cref="ApiClientFactory.CreateClient()"/> for new clients.
        /// </summary>
        public HttpClient Http => _http;

        // =========================
        // FACTORY METHODS
        // =========================

        /// <summary>
        /// Creates a new API client instance using the smart endpoint configuration.
        /// This routes to Local or Website API based on AppConfig settings.
        /// </summary>
        /// <returns>Configured StudentsApiClient instance</returns>
        public static StudentsApiClient CreateDefault()
        {
            // Choosing the endpoint is left entirely to ApiClientFactory; this method adds no
            // configuration of its own to the client it returns.
            return ApiClientFactory.CreateClient();
        }

        /// <summary>
        /// Creates a new API client configured for local API endpoint.
        /// </summary>
        /// <returns>StudentsApiClient configured for local API</returns>
        public static StudentsApiClient CreateLocal()
        {
            // Same delegation as CreateDefault, but the Local endpoint is passed explicitly.
            return ApiClientFactory.CreateClient(ApiClientFactory.ApiEndpoint.Local);
        }

        /// <summary>
        /// Creates a new API client configured for website API endpoint.
        /// </summary>
        /// <returns>StudentsApiClient configured for website API</returns>
        public static StudentsApiClient CreateWeb()
        {
            // Same delegation as CreateDefault, but the Web endpoint is passed explicitly.
            return ApiClientFactory.CreateClient(ApiClientFactory.ApiEndpoint.Web);
        }

        // =========================
        // HELPERS
        // =========================

        private static string Rel(string path) => path.TrimStart('/');

        /// <summary>
        /// Turns any non-2xx response into an InvalidOperationException whose message holds the
        /// numeric status, the reason phrase and the raw body. For example, a 404 gives "API
        /// request failed: 404 Not Found. Body: ...". Inside the try blocks of most callers, this
        /// exception is caught again by their general catch and wrapped with that caller's own
        /// prefix.
        /// </summary>
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            if (resp.IsSuccessStatusCode) return;
            string body;
            try
            {
                // Reading the body is best effort. Any failure here, including cancellation
                // through ct, is swallowed and replaced with a placeholder, so the status code
                // still reaches the thrown message.
                body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            }
            catch
            {
                body = "<failed to read response body>";
            }

            throw new InvalidOperationException($"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");
        }

        // =========================
        // CONNECTION TEST
        // =========================

        /// <summary>
        /// Tests if the API server is reachable and running.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>True if server responds, false otherwise</returns>
        public async Task<bool> TestConnectionAsync(CancellationToken ct = default)
        {
            // Reachability is judged by a real dashboard request with fixed year and term values.
            // The check therefore also reports false when the server is up but that endpoint
            // returns an error status.
            try
            {
                using var response = await _http.GetAsync(Rel("api/students/dashboard?academicYear=2026&term=TERM ONE"), ct).ConfigureAwait(false);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                // Every exception, including timeouts and cancellation through ct, becomes false,
                // so callers never learn why the connection failed.
                return false;
            }
        }

        // =========================
        // MASTER STUDENTS
        // =========================

        /// <summary>
        /// Loads master students from backend API.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>List of master students</returns>
        public async Task<IReadOnlyList<StudentMasterClientDTOs>> LoadMasterStudentsAsync(CancellationToken ct = default)
        {
            // The catch order matters. HttpRequestException and TaskCanceledException are matched
            // before the general handler, so network failures and any TaskCanceledException get
            // their specific messages. Everything else gets the load prefix, including the status
            // error from EnsureSuccessWithBodyAsync and JSON errors.
            try
            {
                var endpointPath = "api/students/master/load";

                using (var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false))
            {
                // This must run before the stream is read, so the body of a failed response never
                // reaches the deserializer.
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                // The list is deserialized straight from the response stream instead of first
                // reading the whole body into a string.
                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<List<StudentMasterClientDTOs>>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // DeserializeAsync returns null only when the body is the JSON literal null, and
                // that case becomes an empty list so callers need no null check. An empty or
                // malformed body throws instead and is wrapped by the catch below.
                return data ?? new List<StudentMasterClientDTOs>();
                } // end using HttpResponseMessage
            }
            catch (HttpRequestException httpEx)
            {
                // Network connectivity issues
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                // Timeout issues
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException. A wrapped status failure
                // therefore reads like "Error loading master students: API request failed: 500
                // Internal Server Error. Body: ...".
                throw new InvalidOperationException($"Error loading master students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Upsert master student using the new endpoint.
        /// </summary>
        public async Task<UpsertStudentMasterResponseDTO> UpsertMasterStudentAsync(
            StudentUpsertDto student,
            CancellationToken ct = default)
        {
            try
            {
                var endpointPath = "api/students/master/upsert";
                // The DTO is serialized with the shared options, so its property names are sent in
                // camelCase.
                using var resp = await _http.PostAsJsonAsync(Rel(endpointPath), student, JsonOptions, ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<UpsertStudentMasterResponseDTO>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body does not throw; it yields Success false with a fixed message.
                // Callers must check Success as well as handling exceptions.
                return data ?? new UpsertStudentMasterResponseDTO { Success = false, Message = "Invalid response from server." };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error upserting master student: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Deletes a master student by student number.
        /// </summary>
        public async Task DeleteStudentMasterByNumberAsync(string studentNumber, CancellationToken ct = default)
        {
            // The student number is percent-escaped as a single path segment, so "A/12" is sent as
            // "A%2F12" and stays one segment. A null number makes EscapeDataString throw before
            // any request is sent.
            var endpointPath = $"api/students/master/by-number/{Uri.EscapeDataString(studentNumber)}";
            using var resp = await _http.DeleteAsync(Rel(endpointPath), ct).ConfigureAwait(false);
            // There is no try/catch here, so a failing status surfaces as the unwrapped
            // InvalidOperationException from EnsureSuccessWithBodyAsync, and network errors arrive
            // as the HttpClient's own exceptions.
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Activates a master student by student number.
        /// </summary>
        public async Task ActivateStudentMasterByNumberAsync(string studentNumber, CancellationToken ct = default)
        {
            var endpointPath = $"api/Students/master/activate/by-number/{Uri.EscapeDataString(studentNumber)}";
            // The PUT carries no body; the number in the route is the whole request.
            using var resp = await _http.PutAsync(Rel(endpointPath), null, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Bulk upsert master students.
        /// </summary>
        public async Task<BulkResponseDTO> BulkUpsertMasterStudentsAsync(
            BulkUpsertStudentMasterRequestDTO request,
            CancellationToken ct = default)
        {
            try
            {
                var endpointPath = "api/students/master/bulk";
                // The bulk upsert is sent as PUT, whereas the single upsert above uses POST.
                using var resp = await _http.PutAsJsonAsync(Rel(endpointPath), request, JsonOptions, ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<BulkResponseDTO>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body gives Success false rather than an exception.
                return data ?? new BulkResponseDTO { Success = false, Message = "Invalid response from server." };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error bulk upserting master students: {ex.Message}", ex);
            }
        }

        // =========================
        // TERM STUDENTS
        // =========================

        public async Task<IReadOnlyList<StudentLoadClientDto>> LoadStudentsAsync(
                     string year,
             string term,
             string className,
             string? stream = null,
             string? status = null,
            CancellationToken ct = default)
        {
            try
            {
                // Year, term and class are always sent and always escaped, so a term of "TERM ONE"
                // goes out as "TERM%20ONE". A null value in any of them throws
                // ArgumentNullException, which the general catch wraps as "Error loading
                // students".
                var endpointPath = $"/api/students/term/load?academicYear={Uri.EscapeDataString(year)}&term={Uri.EscapeDataString(term)}&class={Uri.EscapeDataString(className)}";

                // An optional filter is appended only when it is non-blank, so a null, empty or
                // whitespace value omits that parameter entirely.
                if (!string.IsNullOrWhiteSpace(stream))
                    endpointPath += $"&stream={Uri.EscapeDataString(stream)}";

                if (!string.IsNullOrWhiteSpace(status))
                    endpointPath += $"&status={Uri.EscapeDataString(status)}";

                var fullUrl = new Uri(_http.BaseAddress!, endpointPath).AbsoluteUri;
                // Rel strips the leading "/", which changes how the path resolves against
                // BaseAddress. If the base path is /app/, "api/students/..." resolves under /app/,
                // while "/api/students/..." would replace the base path and resolve from the host
                // root.
                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var st = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<List<StudentLoadClientDto>>(st, JsonOptions, ct).ConfigureAwait(false);
                // A JSON null body becomes an empty list; an empty body throws and is wrapped
                // below.
                return data ?? new List<StudentLoadClientDto>();
            }
            catch (HttpRequestException httpEx)
            {
                // Network connectivity issues
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                // Timeout issues
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // Other general exceptions
                throw new InvalidOperationException($"Error loading students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Add new students to term.
        /// </summary>
        /// <param name="request">Request containing student numbers and term info</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Result of add operation (success, message)</returns>
        public async Task<AddStudentsToTermResponseDTO> AddStudentsToTermAsync(
            AddStudentsToTermDTO request,
            CancellationToken ct = default)
        {
            try
            {
                // This action lives under api/Basic rather than api/students, like the other
                // term-membership calls further down.
                var endpointPath = "api/Basic/add-students-to-term";
                using var resp = await _http.PostAsJsonAsync(Rel(endpointPath), request, JsonOptions, ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<AddStudentsToTermResponseDTO>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body gives Success false with the shorter "Invalid response"
                // message.
                return data ?? new AddStudentsToTermResponseDTO { Success = false, Message = "Invalid response" };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error adding students to term: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Updates student status.
        /// </summary>
        /// <param name="request">Request containing student number, status, and term info</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Result of update operation (success, message)</returns>
        public async Task<UpdateStudentStatusResponseDTO> UpdateStudentStatusAsync(
            UpdateStudentStatusDTO request,
            CancellationToken ct = default)
        {
            try
            {
                var endpointPath = "api/students/master/update-status";
                // The body is built by hand using the shared options, UTF-8 and an
                // application/json content type, so the server gets the same camelCase JSON as
                // from the other sends. The using disposes the content once the call completes.
                using var httpContent = new StringContent(
                    JsonSerializer.Serialize(request, JsonOptions),
                    Encoding.UTF8,
                    "application/json");

                using var resp = await _http.PostAsync(Rel(endpointPath), httpContent, ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<UpdateStudentStatusResponseDTO>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body gives Success false instead of throwing.
                return data ?? new UpdateStudentStatusResponseDTO { Success = false, Message = "Invalid response" };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error updating student status: {ex.Message}", ex);
            }
        }
       

        /// <summary>
        /// The server wraps its rows in an envelope whose Data holds the list, and each row is
        /// converted here, so callers get the same element type that LoadStudentsAsync returns.
        /// There is no try/catch, so every exception reaches the caller unwrapped.
        /// </summary>
        public async Task<IReadOnlyList<StudentLoadClientDto>> GetStudentsNotInTermAsync(
     string academicYear,
     string term,
     CancellationToken ct = default)
        {
            var endpointPath =
                $"api/Basic/missing-in-term" +
                $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

            using var resp = await _http.GetAsync(endpointPath, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var payload = await JsonSerializer
                .DeserializeAsync<ApiResponseDTO<List<MissingInTermStudentDto>>>(stream, JsonOptions, ct)
                .ConfigureAwait(false);

            // Both a null envelope and a null Data produce an empty result rather than an
            // exception.
            var rows = payload?.Data ?? new List<MissingInTermStudentDto>();
            // The list is pre-sized to the row count because exactly one entry is added per row.
            var target = new List<StudentLoadClientDto>(rows.Count);
            foreach (var r in rows)
            {
                // Required text fields become empty strings when null, while optional ones pass
                // through as null. The master Default values fill Class, Stream, DefaultHouse and
                // Section, so a row with DefaultClass null gets Class "".
                target.Add(new StudentLoadClientDto
                {
                    StudentNumber = r.StudentNumber ?? string.Empty,
                    FirstName = r.FirstName ?? string.Empty,
                    LastName = r.LastName ?? string.Empty,
                    OtherName = r.OtherName,
                    Class = r.DefaultClass ?? string.Empty,
                    Stream = r.DefaultStream,
                    DefaultHouse = r.DefaultHouse,
                    Section = r.DefaultSection,
                    LIN = r.LIN,
                    PaymentCode = r.PaymentCode,
                    Status = r.Status
                });
            }

            return target;
        }


        public async Task<AddStudentsToTermResponseDTO> ExcludeStudentFromTermAsync(
      ExcludeStudentFromTermDTO dto,
      CancellationToken ct = default)
        {
            // The path has no leading slash, so it resolves under BaseAddress like the
            // Rel-processed paths. The request body is serialized with the shared options.
            using var resp = await _http.PostAsJsonAsync(
                "api/Basic/exclude-student-from-term",
                dto,
                JsonOptions,
                ct);

            // There is no try/catch here, so status failures surface as the unwrapped
            // InvalidOperationException carrying the response body.
            await EnsureSuccessWithBodyAsync(resp, ct);

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var data = await JsonSerializer.DeserializeAsync<AddStudentsToTermResponseDTO>(stream, JsonOptions, ct).ConfigureAwait(false);
            // The result reuses the add-to-term response type; a JSON null body gives Success
            // false.
            return data ?? new AddStudentsToTermResponseDTO { Success = false, Message = "Invalid response" };
        }



        /// <summary>
        /// No cancellation token is accepted, so this call can be stopped only by the client's own
        /// timeout.
        /// </summary>
        public async Task UpsertStudentTermAsync(UpsertStudentTermRequestDTO dto)
        {
            // No JsonOptions are passed, so the library's own web defaults serialize the DTO.
            var response = await _http.PostAsJsonAsync(
                "api/students/term/upsert",
                dto);

            // A failing status raises HttpRequestException without the response body, unlike the
            // methods that use EnsureSuccessWithBodyAsync.
            response.EnsureSuccessStatusCode();
        }

        public async Task<bool> BulkUpsertStudentTermAsync(List<StudentAssessmentEditDto> rows)
        {
            // The rows are wrapped in an anonymous object, so the body is an object with a "rows"
            // array rather than a bare array.
            var response = await _http.PostAsJsonAsync(
                "api/students/term/bulk-upsert",
                new { rows });

            response.EnsureSuccessStatusCode();

            // True is the only possible return value; any failing status throws at the line above
            // instead.
            return true;
        }

        /// <summary>
        /// Gets total sum of enrolled or graduated students for dashboard.
        /// Uses /api/students/dashboard/total endpoint.
        /// </summary>
        /// <param name="academicYear">Academic year (e.g., "2026")</param>
        /// <param name="term">Term (e.g., "TERM ONE")</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Response holding the total student count</returns>
        public async Task<DashboardTotalResponseDTO> GetDashboardTotalAsync(string academicYear, string term, CancellationToken ct = default)
        {
            try
            {
                var endpointPath = $"api/students/dashboard/total" +
                    $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

                // The body is read as a string, not a stream, because the fallbacks below may
                // parse it up to three times.
                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                // Read response body once; then try JSON object, JSON number, or raw number (API may return different formats)
                var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                // Typed deserialization runs first. A JSON object without either count property
                // still deserializes to a non-null DTO; a zero count goes on to the property-name
                // fallbacks below, which also run when this step throws.
                try
                {
                    var obj = JsonSerializer.Deserialize<DashboardTotalResponseDTO>(body, JsonOptions);
                    if (obj != null && obj.totalStudents != 0) return obj;
                }
                catch (JsonException) { /* not an object, try other formats */ }

                try
                {
                    using var doc = JsonDocument.Parse(body);
                    // A bare number body such as 42 returns 42. A value such as 3.5 fails
                    // TryGetInt32 and drops through the later checks to the zero result.
                    if (doc.RootElement.ValueKind == JsonValueKind.Number && doc.RootElement.TryGetInt32(out var num))
                        return new DashboardTotalResponseDTO { totalStudents = num };
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        // TryGetProperty matches names exactly, and totalStudents is checked
                        // before total, so an object holding both reports totalStudents. This
                        // check also returns a genuine zero, for example {"totalStudents":0},
                        // which the typed step skipped.
                        if (doc.RootElement.TryGetProperty("totalStudents", out var tsProp) && tsProp.TryGetInt32(out var total))
                            return new DashboardTotalResponseDTO { totalStudents = total };
                        if (doc.RootElement.TryGetProperty("total", out var tProp) && tProp.TryGetInt32(out var totalAlt))
                            return new DashboardTotalResponseDTO { totalStudents = totalAlt };
                    }
                }
                catch (JsonException) { /* not JSON or single number, try raw number */ }

                // This handles bodies that JSON cannot read as a number. For example, "42" in
                // quotes parses as a JSON string, so it reaches this line, where trimming the
                // quotes leaves 42.
                if (int.TryParse(body.Trim().Trim('"'), out var raw))
                    return new DashboardTotalResponseDTO { totalStudents = raw };

                // Any other body, such as plain text like abc, yields zero instead of an error.
                // From this result alone, a caller cannot tell zero students from an unreadable
                // response.
                return new DashboardTotalResponseDTO { totalStudents = 0 };
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // Status failures from EnsureSuccessWithBodyAsync land here and keep their status
                // and body inside the wrapped message.
                throw new InvalidOperationException($"Error getting dashboard total: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets dashboard data grouped by class.
        /// </summary>
        /// <param name="academicYear">Academic year</param>
        /// <param name="term">Term</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>List of ClassDashboardData per class</returns>
        public async Task<List<ClassDashboardData>> GetDashboardByClassAsync(string academicYear, string term, CancellationToken ct = default)
        {
            try
            {
                var endpointPath = "api/students/dashboard/by-class" +
                    $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

                // The path has no leading slash, so Rel leaves it unchanged; it is applied for the
                // same form as the other calls.
                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync
                    <List<ClassDashboardData>>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body becomes an empty list of classes.
                return data ?? new List<ClassDashboardData>();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting dashboard by class: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets dashboard stats grouped by stream.
        /// </summary>
        /// <param name="academicYear">Academic year</param>
        /// <param name="term">Term</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>List of DashboardByStreamItemDTO</returns>
        public async Task<List<DashboardByStreamItemDTO>> GetDashboardByStreamAsync(string academicYear, string term, CancellationToken ct = default)
        {
            try
            {
                var endpointPath = $"api/students/dashboard/by-stream" +
                    $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var list = await JsonSerializer
                    .DeserializeAsync<List<DashboardByStreamItemDTO>>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body becomes an empty list.
                return list ?? new List<DashboardByStreamItemDTO>();
            }
            catch (Exception ex)
            {
                // This method has only a general catch, so network errors and any
                // TaskCanceledException also get this prefix instead of the separate HTTP and
                // timeout messages used by the other dashboard calls.
                throw new InvalidOperationException($"Error loading dashboard by stream: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets dashboard stats grouped by section.
        /// </summary>
        public async Task<List<DashboardBySectionItemDTO>> GetDashboardBySectionAsync(string academicYear, string term, CancellationToken ct = default)
        {
            try
            {
                var endpointPath = $"api/students/dashboard/by-section" +
                    $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var list = await JsonSerializer
                    .DeserializeAsync<List<DashboardBySectionItemDTO>>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body becomes an empty list.
                return list ?? new List<DashboardBySectionItemDTO>();
            }
            catch (Exception ex)
            {
                // As with the stream breakdown, every failure, including network and timeout
                // errors, is reported under this single prefix.
                throw new InvalidOperationException($"Error loading dashboard by section: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets day and boarding student count totals for the dashboard.
        /// </summary>
        public async Task<DayBoardingSummaryResponseDto> GetDayBoardingSummaryAsync(
            string academicYear,
            string term,
            CancellationToken ct = default)
        {
            try
            {
                var endpointPath =
                    $"api/students/dashboard/day-boarding-summary" +
                    $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer
                    .DeserializeAsync<DayBoardingSummaryResponseDto>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body yields a newly constructed summary, so its fields hold whatever
                // defaults the DTO declares.
                return data ?? new DayBoardingSummaryResponseDto();
            }
            catch (HttpRequestException httpEx)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting day/boarding summary: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets student marks for a specific subject.
        /// Optional class/stream filter.
        /// </summary>
        /// <param name="subject">Subject name (e.g., "KISWAHILI", "ENGLISH", etc.)</param>
        /// <param name="year">Academic year</param>
        /// <param name="term">Academic term</param>
        /// <param name="class">Optional class filter (e.g., "Form 1", "Form 2")</param>
        /// <param name="stream">Optional stream filter (e.g., "A", "B", "C")</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>List of student marks DTOs</returns>
        public async Task<IReadOnlyList<StudentMarksDto>> GetStudentMarksAsync(string subject, string year, string term, string? @class = null, string? stream = null, CancellationToken ct = default)
        {
            try
            {
                // This route names the year parameter "year", while GetMarkSubjectsByClassAsync
                // sends it as "academicYear". Subject, year and term are always required, and a
                // null value in any of them throws before the request is sent.
                var endpointPath = $"api/Students/marks/by-subject" +
                    $"?subject={Uri.EscapeDataString(subject)}&year={Uri.EscapeDataString(year)}&term={Uri.EscapeDataString(term)}";
                // The verbatim name @class is needed because class is a C# keyword. Blank class or
                // stream values omit the filter entirely.
                if (!string.IsNullOrWhiteSpace(@class))
                    endpointPath += $"&class={Uri.EscapeDataString(@class)}";
                if (!string.IsNullOrWhiteSpace(stream))
                    endpointPath += $"&stream={Uri.EscapeDataString(stream)}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                // The variable is named stream2 because the name stream is already taken by the
                // filter parameter.
                await using var stream2 = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<List<StudentMarksDto>>(stream2, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body becomes an empty list.
                return data ?? new List<StudentMarksDto>();
            }
            catch (HttpRequestException httpEx)
            {
                // Network connectivity issues
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                // Timeout issues
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // Other general exceptions
                throw new InvalidOperationException($"Error loading student marks: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets subjects that have marks for students in the specified class/stream.
        /// </summary>
        /// <param name="year">Academic year</param>
        /// <param name="term">Academic term</param>
        /// <param name="class">Class name (e.g., "Form 1", "Form 2")</param>
        /// <param name="stream">Optional stream filter (e.g., "A", "B", "C")</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>List of subject options</returns>
        public async Task<IReadOnlyList<MarkSubjectOptionDto>> GetMarkSubjectsByClassAsync(
            string year,
            string term,
            string @class,
            string? stream = null,
            CancellationToken ct = default)
        {
            try
            {
                // Class is required here, unlike in GetStudentMarksAsync, so a null class throws
                // from EscapeDataString and is wrapped as a mark-subjects error.
                var endpointPath = $"api/Students/marks/subjects" +
                    $"?academicYear={Uri.EscapeDataString(year)}&term={Uri.EscapeDataString(term)}&class={Uri.EscapeDataString(@class)}";
                if (!string.IsNullOrWhiteSpace(stream))
                    endpointPath += $"&stream={Uri.EscapeDataString(stream)}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream2 = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<List<MarkSubjectOptionDto>>(stream2, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body becomes an empty list.
                return data ?? new List<MarkSubjectOptionDto>();
            }
            catch (HttpRequestException httpEx)
            {
                // Network connectivity issues
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                // Timeout issues
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // Other general exceptions
                throw new InvalidOperationException($"Error loading mark subjects: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Bulk saves student marks for a specific subject.
        /// </summary>
        /// <param name="request">Bulk save request containing subject, year, term, and student marks</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Bulk save result</returns>
        public async Task<BulkSaveStudentMarksResponseDto> BulkSaveStudentMarksBySubjectAsync(
            BulkSaveStudentMarksBySubjectRequest request,
            CancellationToken ct = default)
        {
            // There is no try/catch in this method, so HTTP, timeout and status errors all reach
            // the caller unwrapped.
            var endpointPath = "api/Students/marks/by-subject/bulk";

            using var resp = await _http.PutAsJsonAsync(Rel(endpointPath), request, JsonOptions, ct).ConfigureAwait(false);

            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var data = await JsonSerializer.DeserializeAsync<BulkSaveStudentMarksResponseDto>(stream, JsonOptions, ct)
                .ConfigureAwait(false);

            // A JSON null body gives Success false with a "No response from server." message.
            return data ?? new BulkSaveStudentMarksResponseDto { Success = false, Message = "No response from server." };
        }

        /// <summary>
        /// Gets attendance dashboard data.
        /// </summary>
        /// <param name="academicYear">Academic year (e.g., "2026")</param>
        /// <param name="term">Term (e.g., "TERM ONE")</param>
        /// <param name="startDate">Optional start date filter</param>
        /// <param name="endDate">Optional end date filter</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>AttendanceApiResponse containing attendance data</returns>
        public async Task<AttendanceApiResponse> GetAttendanceDashboardAsync(
            string academicYear, 
            string term, 
            DateTime? startDate = null, 
            DateTime? endDate = null, 
            CancellationToken ct = default)
        {
            try
            {
                // The API endpoint is /api/AttendanceDashboard, with query params AcademicYear and Term
                var endpointPath = $"api/AttendanceDashboard?AcademicYear={Uri.EscapeDataString(academicYear)}&Term={Uri.EscapeDataString(term)}";
                
                // Dates are inserted unescaped in a fixed pattern: the date, a 'T', and 24-hour
                // time with no fraction or offset. The DateTime value is sent as given, with no
                // time-zone conversion. Each bound is independent, so either can be sent alone.
                if (startDate.HasValue)
                    endpointPath += $"&StartDate={startDate.Value:yyyy-MM-ddTHH:mm:ss}";
                if (endDate.HasValue)
                    endpointPath += $"&EndDate={endDate.Value:yyyy-MM-ddTHH:mm:ss}";

                using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                var data = await JsonSerializer.DeserializeAsync<AttendanceApiResponse>(stream, JsonOptions, ct)
                    .ConfigureAwait(false);

                // A JSON null body yields a newly constructed, empty response object.
                return data ?? new AttendanceApiResponse();
            }
            catch (HttpRequestException httpEx)
            {
                // Network connectivity issues
                throw new InvalidOperationException($"HTTP error connecting to API: {httpEx.Message}", httpEx);
            }
            catch (TaskCanceledException cancelEx)
            {
                // Timeout issues
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", cancelEx);
            }
            catch (Exception ex)
            {
                // Other general exceptions
                throw new InvalidOperationException($"Error getting attendance dashboard: {ex.Message}", ex);
            }
        }

        public async Task<IReadOnlyList<StudentSubjectSelectionDto>> GetOptionalSubjectsAsync(
            string studentNumber,
            string academicYear,
            string term,
            string className,
            string? stream = null,
            CancellationToken ct = default)
        {
            // The student number is escaped as a path segment. The stream filter is trimmed before
            // escaping, so " A " is sent as "A".
            var endpointPath = $"api/Students/{Uri.EscapeDataString(studentNumber)}/optional-subjects" +
                $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}&class={Uri.EscapeDataString(className)}";
            if (!string.IsNullOrWhiteSpace(stream))
                endpointPath += $"&stream={Uri.EscapeDataString(stream.Trim())}";

            using var resp = await _http.GetAsync(Rel(endpointPath), ct).ConfigureAwait(false);

            // There is no try/catch here, so any failure reaches the caller unwrapped.
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

            await using var stream2 = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var data = await JsonSerializer.DeserializeAsync<List<StudentSubjectSelectionDto>>(stream2, JsonOptions, ct)
                .ConfigureAwait(false);

            // A JSON null body becomes an empty list.
            return data ?? new List<StudentSubjectSelectionDto>();
        }

        public async Task UpsertOptionalSubjectsAsync(
            string studentNumber,
            string academicYear,
            string term,
            string className,
            string? stream,
            List<StudentSubjectSelectionDto> subjects,
            CancellationToken ct = default)
        {
            // Builds the same route and query string as GetOptionalSubjectsAsync, except that the
            // stream value is escaped without trimming.
            var endpointPath = $"api/Students/{Uri.EscapeDataString(studentNumber)}/optional-subjects" +
                $"?academicYear={Uri.EscapeDataString(academicYear)}&term={Uri.EscapeDataString(term)}&class={Uri.EscapeDataString(className)}";
            if (!string.IsNullOrWhiteSpace(stream))
                endpointPath += $"&stream={Uri.EscapeDataString(stream)}";

            // The student number appears both in the route and in the request body.
            var request = new UpsertStudentOptionalSubjectsRequest
            {
                StudentNumber = studentNumber,
                Subjects = subjects
            };

            // This overload takes no JsonOptions, so the library's web defaults serialize the
            // request. No response body is read, so success means only that no exception was
            // thrown.
            using var resp = await _http.PutAsJsonAsync(Rel(endpointPath), request, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
        }

        public async Task<BulkUpdateOptionalSubjectsResponse> BulkUpsertOptionalSubjectsPerStudentAsync(
            BulkUpdateOptionalSubjectsPerStudentRequest request,
            CancellationToken ct = default)
        {
            var endpointPath = "api/Students/optional-subjects/bulk-per-student";

            // Like the single-student call, this PUT uses the library's default JSON settings
            // rather than the shared options, although the response is read with the shared
            // options.
            using var resp = await _http.PutAsJsonAsync(Rel(endpointPath), request, ct).ConfigureAwait(false);

            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var data = await JsonSerializer.DeserializeAsync<BulkUpdateOptionalSubjectsResponse>(stream, JsonOptions, ct)
                .ConfigureAwait(false);

            // A JSON null body gives Success false with a "No response from server." message.
            return data ?? new BulkUpdateOptionalSubjectsResponse { Success = false, Message = "No response from server." };
        }
    }
}
