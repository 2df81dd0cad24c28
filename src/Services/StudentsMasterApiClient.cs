/*
 * Wraps a caller-supplied HttpClient to call a student web API: listing students by cursor, by
 * page or in full, upserting one student with a fallback path, and deleting, activating or
 * creating students. Query strings are built by hand, with most values percent-escaped, and many
 * paths pass through Rel before being resolved against the client's base address. Most failures
 * reach callers as InvalidOperationException, often carrying the status and body from
 * EnsureSuccessWithBodyAsync; CreateStudentAsync instead returns a failure result. All response
 * JSON is read with one shared JsonOptions instance.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ObvoTix.DTOs;
using ObvoTix;

namespace ObvoTix.Services
{
    /// <summary>
    /// API client for StudentMaster operations
    /// </summary>
    public sealed class StudentsMasterApiClient
    {
        /// <summary>
        /// Every request uses a relative path, so this client needs its BaseAddress set; timeout
        /// messages below also print that BaseAddress.
        /// </summary>
        private readonly HttpClient _http;

        public StudentsMasterApiClient(HttpClient http)
        {
            // A null client fails here, at construction, instead of on the first request.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        /// <summary>
        /// Create client with default configuration (for backward compatibility)
        /// </summary>
        public static StudentsMasterApiClient CreateDefault()
        {
            // Construction is handed to ApiClientFactory; this is its parameterless overload,
            // while the two methods below pass an explicit endpoint.
            return ApiClientFactory.CreateMasterClient();
        }

        /// <summary>
        /// Create client pointing to local API (development)
        /// </summary>
        public static StudentsMasterApiClient CreateLocal()
        {
            return ApiClientFactory.CreateMasterClient(ApiClientFactory.ApiEndpoint.Local);
        }

        /// <summary>
        /// Create client pointing to web API (production)
        /// </summary>
        public static StudentsMasterApiClient CreateWeb()
        {
            return ApiClientFactory.CreateMasterClient(ApiClientFactory.ApiEndpoint.Web);
        }

        /// <summary>
        /// Fast endpoint for student lookup
        /// GET /api/Master/fast
        /// </summary>
        public async Task<IEnumerable<MasterStudentData>> LoadStudentsFastAsync(int? lastStudentId, int pageSize, string? search, string? status)
        {
            try
            {
                // Only parameters that have values are added, so a first call with no
                // lastStudentId, pageSize 50 and search "Ann Lee" requests
                // "api/Master/fast?pageSize=50&search=Ann%20Lee". Passing lastStudentId 120 adds
                // "lastStudentId=120&" in front.
                var queryParams = new List<string>();
                if (lastStudentId.HasValue)
                {
                    queryParams.Add($"lastStudentId={lastStudentId.Value}");
                }
                queryParams.Add($"pageSize={pageSize}");
                if (!string.IsNullOrWhiteSpace(search))
                {
                    queryParams.Add($"search={Uri.EscapeDataString(search)}");
                }
                if (!string.IsNullOrWhiteSpace(status))
                {
                    queryParams.Add($"status={status}");
                }

                var queryString = string.Join("&", queryParams);
                // pageSize is always present, so the "?" is never followed by an empty query.
                var relativeUri = $"api/Master/fast?{queryString}";

                var response = await _http.GetAsync(relativeUri);

                // The body is read before throwing so the server's error text appears in the
                // message. The HttpRequestException thrown here is caught below and wrapped again
                // as "HTTP error connecting to API: API Error (...)".
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    throw new HttpRequestException($"API Error ({response.StatusCode}): {errorContent}");
                }

                var content = await response.Content.ReadAsStringAsync();
                // A body that is the JSON literal null gives null here, which the next line turns
                // into an empty list.
                var students = JsonSerializer.Deserialize<IEnumerable<MasterStudentData>>(content, JsonOptions);

                return students ?? new List<MasterStudentData>();
            }
            catch (HttpRequestException ex)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {ex.Message}", ex);
            }
            catch (TaskCanceledException ex)
            {
                // This method takes no cancellation token, so a TaskCanceledException here comes
                // from the client's own timeout.
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", ex);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"Error parsing API response: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                // This branch catches anything the specific handlers above don't, so callers only
                // ever see InvalidOperationException from this method.
                throw new InvalidOperationException($"Error loading students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Non-bulk upsert for a single student.
        /// POST /api/Master/upsert; if that endpoint returns 404, falls back to a probe
        /// GET /api/Master/number/{sn}: 404 => POST /api/Master (create), success => PUT /api/Master/{sn} (update)
        /// </summary>
        public async Task<UpsertStudentMasterResponseDTO> UpsertMasterStudentAsync(StudentUpsertDto student, CancellationToken ct = default)
        {
            try
            {
                // Normalize student number defensively
                var sn = (student.StudentNumber ?? string.Empty).Trim().ToUpperInvariant();
                student.StudentNumber = sn;

                // Null, empty or whitespace-only numbers end up empty after the trim. They return
                // a failure result without sending any request.
                if (string.IsNullOrWhiteSpace(sn))
                {
                    return new UpsertStudentMasterResponseDTO
                    {
                        Success = false,
                        Message = "Student number is required."
                    };
                }

                // Call the single upsert endpoint; body contains studentNumber
                var upsertRelative = "api/Master/upsert";

                using var upsertResp = await _http
                    .PostAsJsonAsync(Rel(upsertRelative), student, JsonOptions, ct)
                    .ConfigureAwait(false);
                
                // Only a 404 from the upsert endpoint leads to the probe-based fallback. Any other
                // non-success status goes to the else branch and throws there.
                if (upsertResp.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // Fallback probe to support backends without the single-upsert endpoint.
                    var existsRelative = $"api/Master/number/{Uri.EscapeDataString(sn)}";
                    // The probe's status picks the path: 2xx means the student exists and is
                    // updated with PUT, 404 leads to a create, and anything else is treated as an
                    // error.
                    using var probeResp = await _http.GetAsync(Rel(existsRelative), ct).ConfigureAwait(false);

                    if (probeResp.IsSuccessStatusCode)
                    {
                        // Update path (fallback)
                        var updateRelative = $"api/Master/{Uri.EscapeDataString(sn)}";
                        using var putResp = await _http
                            .PutAsJsonAsync(Rel(updateRelative), student, JsonOptions, ct)
                            .ConfigureAwait(false);

                        // This throws before the body is parsed, so an error body is never
                        // deserialized as a result.
                        await EnsureSuccessWithBodyAsync(putResp, ct).ConfigureAwait(false);

                        await using var putStream = await putResp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                        var putObj = await JsonSerializer.DeserializeAsync<UpsertStudentMasterResponseDTO>(putStream, JsonOptions, ct).ConfigureAwait(false);
                        // A JSON null body yields a synthesized success result tagged UPDATE. An
                        // empty or malformed body makes DeserializeAsync throw instead, which the
                        // catch-all wraps.
                        return putObj ?? new UpsertStudentMasterResponseDTO
                        {
                            Success = true,
                            StudentNumber = sn,
                            Operation = "UPDATE",
                            Message = "Saved successfully."
                        };
                    }

                    // Any probe status here is neither 2xx nor 404, so EnsureSuccessWithBodyAsync
                    // throws with that status and body.
                    if (probeResp.StatusCode != System.Net.HttpStatusCode.NotFound)
                    {
                        // Unexpected/error path
                        await EnsureSuccessWithBodyAsync(probeResp, ct).ConfigureAwait(false);
                        return new UpsertStudentMasterResponseDTO
                        {
                            Success = false,
                            Message = "Unable to determine existing student state."
                        };
                    }

                    // 404 on probe => Create path (fallback)
                    var createRelative = "api/Master";
                    // The create call posts the same normalized DTO to the collection route.
                    using var postResp = await _http
                        .PostAsJsonAsync(Rel(createRelative), student, JsonOptions, ct)
                        .ConfigureAwait(false);

                    await EnsureSuccessWithBodyAsync(postResp, ct).ConfigureAwait(false);

                    await using var postStream = await postResp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    var postObj = await JsonSerializer.DeserializeAsync<UpsertStudentMasterResponseDTO>(postStream, JsonOptions, ct).ConfigureAwait(false);
                    return postObj ?? new UpsertStudentMasterResponseDTO
                    {
                        Success = true,
                        StudentNumber = sn,
                        Operation = "CREATE",
                        Message = "Saved successfully."
                    };
                }
                else
                {
                    // A success from the single upsert endpoint is parsed here. For a non-404
                    // failure, such as 409, the call throws.
                    await EnsureSuccessWithBodyAsync(upsertResp, ct).ConfigureAwait(false);

                    await using var upsertStream = await upsertResp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    var single = await JsonSerializer.DeserializeAsync<UpsertStudentMasterResponseDTO>(upsertStream, JsonOptions, ct).ConfigureAwait(false);
                    return single ?? new UpsertStudentMasterResponseDTO
                    {
                        Success = true,
                        StudentNumber = sn,
                        Operation = "UPSERT",
                        Message = "Saved successfully."
                    };
                }
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException can still come from transport failures, such as a refused
                // connection, even though status errors are turned into InvalidOperationException
                // first.
                throw new InvalidOperationException($"HTTP error connecting to API: {ex.Message}", ex);
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException is caught here whether it comes from a client timeout or
                // from ct, so a caller cancellation also gets the timeout message.
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", ex);
            }
            catch (Exception ex)
            {
                // This also catches the InvalidOperationException from EnsureSuccessWithBodyAsync,
                // so messages nest. For example: "Error upserting master student: API request
                // failed: 409 Conflict. Body: ...".
                throw new InvalidOperationException($"Error upserting master student: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Delete a master student by StudentNumber.
        /// DELETE /api/Master/{studentNumber}
        /// </summary>
        public async Task DeleteStudentMasterByNumberAsync(string studentNumber, CancellationToken ct = default)
        {
            // Unlike the upsert method, the number is not trimmed or upper-cased here; it is only
            // escaped. A null number makes EscapeDataString throw ArgumentNullException.
            var relative = $"api/Master/{Uri.EscapeDataString(studentNumber)}";
            using var resp = await _http.DeleteAsync(Rel(relative), ct).ConfigureAwait(false);
            // There is no wrapping try/catch, so a failure status reaches the caller directly as
            // the InvalidOperationException from EnsureSuccessWithBodyAsync.
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Activate a master student by StudentNumber.
        /// PUT /api/Students/master/activate/by-number/{studentNumber}
        /// </summary>
        public async Task ActivateStudentMasterByNumberAsync(string studentNumber, CancellationToken ct = default)
        {
            var relative = $"api/Students/master/activate/by-number/{Uri.EscapeDataString(studentNumber)}";
            // This sends a PUT with no content. The student number in the route is the only input.
            using var resp = await _http.PutAsync(Rel(relative), null, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Load students filtered by AcademicYear, Term, class, stream and status with pagination
        /// GET /api/students/basic?academicYear={yr}&term={t}&pageNumber={page}&pageSize={size}&status={s}[&class={c}][&stream={st}]
        /// </summary>
        public async Task<PagedResult<MasterStudentData>> LoadStudentsYearTermClassPagedAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            string status,
            int pageNumber,
            int pageSize,
            CancellationToken ct = default)
        {
            try
            {
                // academicYear, term and status are always sent, even when empty, and a null value
                // makes EscapeDataString throw; the catch-all then wraps that error. For example,
                // 2024/25, term 1, page 2 of size 20 and status Active give
                // "academicYear=2024%2F25&term=1&pageNumber=2&pageSize=20&status=Active".
                var relative = $"api/students/basic?" +
                    $"academicYear={Uri.EscapeDataString(academicYear)}&" +
                    $"term={Uri.EscapeDataString(term)}&" +
                    $"pageNumber={pageNumber}&" +
                    $"pageSize={pageSize}&" +
                    $"status={Uri.EscapeDataString(status)}";

                // class and stream are appended only when they are non-empty, so omitting them
                // widens the filter.
                if (!string.IsNullOrEmpty(className))
                    relative += $"&class={Uri.EscapeDataString(className)}";

                if (!string.IsNullOrEmpty(stream))
                    relative += $"&stream={Uri.EscapeDataString(stream)}";

                using var resp = await _http.GetAsync(Rel(relative), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream_data = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                {
                    var result = await JsonSerializer.DeserializeAsync<PagedResult<MasterStudentData>>(stream_data, JsonOptions, ct).ConfigureAwait(false);
                    // A JSON null body becomes an empty PagedResult, so callers don't receive
                    // null.
                    return result ?? new PagedResult<MasterStudentData>();
                }
            }
            catch (HttpRequestException ex)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {ex.Message}", ex);
            }
            catch (TaskCanceledException ex)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", ex);
            }
            catch (Exception ex)
            {
                // This also rewraps failures from EnsureSuccessWithBodyAsync, which adds an extra
                // "Error loading paged students:" prefix.
                throw new InvalidOperationException($"Error loading paged students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Load all students matching the given filters (no pagination) - for Excel downloads
        /// GET /api/students/basic/all?academicYear={yr}&term={t}&class={c}&stream={st}&status={s}
        /// </summary>
        public async Task<List<MasterStudentData>> LoadAllBasicStudentsAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            string status,
            CancellationToken ct = default)
        {
            try
            {
                // Every filter here is optional. If all of them are empty the path becomes
                // "api/students/basic/all?", with an empty query.
                var queryParams = new List<string>();
                if (!string.IsNullOrEmpty(academicYear))
                    queryParams.Add($"academicYear={Uri.EscapeDataString(academicYear)}");
                if (!string.IsNullOrEmpty(term))
                    queryParams.Add($"term={Uri.EscapeDataString(term)}");
                if (!string.IsNullOrEmpty(className))
                    queryParams.Add($"class={Uri.EscapeDataString(className)}");
                if (!string.IsNullOrEmpty(stream))
                    queryParams.Add($"stream={Uri.EscapeDataString(stream)}");
                if (!string.IsNullOrEmpty(status))
                    queryParams.Add($"status={Uri.EscapeDataString(status)}");

                var relative = $"api/students/basic/all?{string.Join("&", queryParams)}";

                using var resp = await _http.GetAsync(Rel(relative), ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);

                await using var stream_data = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                {
                    var result = await JsonSerializer.DeserializeAsync<List<MasterStudentData>>(stream_data, JsonOptions, ct).ConfigureAwait(false);
                    // There are no page parameters, so the whole matching set is read into one
                    // list in memory.
                    return result ?? new List<MasterStudentData>();
                }
            }
            catch (HttpRequestException ex)
            {
                throw new InvalidOperationException($"HTTP error connecting to API: {ex.Message}", ex);
            }
            catch (TaskCanceledException ex)
            {
                throw new InvalidOperationException($"Request timeout - check if WebAPI is running at {_http.BaseAddress}", ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading all basic students: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// This returns at once for 2xx responses. Otherwise it throws with the numeric status,
        /// reason phrase and body text, for example "API request failed: 404 Not Found. Body: ...".
        /// </summary>
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            if (resp.IsSuccessStatusCode)
                return;

            string body;
            try
            {
                // The body is read only for the error message.
                body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            }
            catch
            {
                // If the body can't be read, this placeholder is used so the status still gets
                // reported, rather than the read error replacing it.
                body = "<failed to read response body>";
            }

            throw new InvalidOperationException($"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");
        }

        /// <summary>
        /// Create a student via POST /api/Master/create
        /// </summary>
        public async Task<ApiSingleResponse<MasterStudentData>> CreateStudentAsync(StudentCreateDTO dto)
        {
            try
            {
                // This call uses neither the shared JsonOptions nor a cancellation token, and its
                // path is not passed through Rel.
                var response = await _http.PostAsJsonAsync("api/Master/create", dto);
                // The HttpRequestException thrown for a non-success status is caught below and
                // becomes a Fail result. Callers therefore inspect the result instead of catching
                // exceptions.
                response.EnsureSuccessStatusCode();

                var result = await response.Content.ReadFromJsonAsync<ApiSingleResponse<MasterStudentData>>();
                // A JSON null body yields an explicit failure result rather than null.
                return result ?? ApiSingleResponse<MasterStudentData>.Fail("Failed to deserialize response");
            }
            catch (HttpRequestException ex)
            {
                return ApiSingleResponse<MasterStudentData>.Fail($"API Error: {ex.Message}");
            }
            catch (Exception ex)
            {
                return ApiSingleResponse<MasterStudentData>.Fail($"Error: {ex.Message}");
            }
        }

        // Makes a path relative to the client's base address
        private static string Rel(string path)
            => path.TrimStart('/');

        /// <summary>
        /// This is one static instance reused by every deserialization. It uses web defaults
        /// (camelCase names) with case-insensitive property matching explicitly on.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions =
            new(JsonSerializerDefaults.Web) { PropertyNameCaseInsensitive = true };
    }
}
