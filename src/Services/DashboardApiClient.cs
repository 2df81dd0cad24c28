/*
 * Fetches the enrollment dashboard figures from four GET endpoints and exposes them one at a time
 * or all at once. Each fetch keeps its path relative to the client's base address and turns a
 * failed status into an exception carrying the response body. It then deserializes with
 * case-insensitive web JSON settings and catches every exception, returning an empty object or
 * list instead. GetAllDashboardDataAsync starts the four fetches together and gathers their
 * results into one tuple, so a failing endpoint shows up as empty data rather than an exception.
 */
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Collections.Generic;

namespace ObvoTix.Services
{
    /// <summary>
    /// Client for dashboard API endpoints
    /// </summary>
    public sealed class DashboardApiClient
    {
        private readonly HttpClient _http;
        /// <summary>
        /// One static instance shared by all calls and instances, so the serializer builds its type
        /// metadata cache once.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Initialize the dashboard API client
        /// </summary>
        public DashboardApiClient(HttpClient http)
        {
            // Rejects a null client at construction so later calls cannot fail on a missing
            // HttpClient.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        /// <summary>
        /// Create default dashboard client using current API endpoint
        /// </summary>
        public static DashboardApiClient CreateDefault()
        {
            return new DashboardApiClient(ApiClientFactory.GetCurrentClient());
        }

        // Use relative path so HttpClient.BaseAddress (must end with '/') is respected.
        private static string Rel(string path) => path.TrimStart('/');

        // Helper to read response body and throw descriptive exception on non-success.
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            // Returns quietly on 2xx; otherwise a 500 reply with reason phrase Internal Server
            // Error and body "oops" yields "API request failed: 500 Internal Server Error. Body:
            // oops".
            if (resp.IsSuccessStatusCode) return;
            string body;
            // A failure while reading the body is replaced by a placeholder so the status code
            // still reaches the thrown exception.
            try { body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false); }
            catch { body = "<failed to read response body>"; }
            throw new InvalidOperationException($"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");
        }

        /// <summary>
        /// Get dashboard statistics
        /// </summary>
        public async Task<EnrollmentDashboardStats> GetDashboardStatsAsync(CancellationToken ct = default)
        {
            // Every exception, whether a failed status from the helper, a JSON error or
            // cancellation through ct, ends in the catch below, so this method never throws.
            try
            {
                var relative = Rel("api/dashboard/stats");
                // The response is disposed when the method exits, after its body has been read.
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                // A body of JSON null falls back to a new default stats object rather than null.
                return await resp.Content.ReadFromJsonAsync<EnrollmentDashboardStats>(JsonOptions, ct).ConfigureAwait(false)
                       ?? new EnrollmentDashboardStats();
            }
            catch (Exception)
            {
                // Return empty stats to avoid breaking UI
                return new EnrollmentDashboardStats();
            }
        }

        /// <summary>
        /// Get enrollment data by year
        /// </summary>
        public async Task<List<EnrollmentByYear>> GetEnrollmentByYearAsync(CancellationToken ct = default)
        {
            // Same flow as the stats call: a failure of any kind, including cancellation, yields
            // an empty list.
            try
            {
                var relative = Rel("api/dashboard/enrollment-by-year");
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                // JSON null also becomes an empty list, so an empty result means either no rows or
                // a failed request.
                return await resp.Content.ReadFromJsonAsync<List<EnrollmentByYear>>(JsonOptions, ct).ConfigureAwait(false)
                       ?? new List<EnrollmentByYear>();
            }
            catch (Exception)
            {
                // Return empty list to avoid breaking UI
                return new List<EnrollmentByYear>();
            }
        }

        /// <summary>
        /// Get students distribution by class
        /// </summary>
        public async Task<List<StudentsByClass>> GetStudentsByClassAsync(CancellationToken ct = default)
        {
            try
            {
                var relative = Rel("api/dashboard/students-by-class");
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                return await resp.Content.ReadFromJsonAsync<List<StudentsByClass>>(JsonOptions, ct).ConfigureAwait(false)
                       ?? new List<StudentsByClass>();
            }
            catch (Exception)
            {
                // Return empty list to avoid breaking UI
                return new List<StudentsByClass>();
            }
        }

        /// <summary>
        /// Get students distribution by stream
        /// </summary>
        public async Task<List<StudentsByStream>> GetStudentsByStreamAsync(CancellationToken ct = default)
        {
            try
            {
                var relative = Rel("api/dashboard/students-by-stream");
                using var resp = await _http.GetAsync(relative, ct).ConfigureAwait(false);
                await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
                return await resp.Content.ReadFromJsonAsync<List<StudentsByStream>>(JsonOptions, ct).ConfigureAwait(false)
                       ?? new List<StudentsByStream>();
            }
            catch (Exception)
            {
                // Return empty list to avoid breaking UI
                return new List<StudentsByStream>();
            }
        }

        /// <summary>
        /// Get all dashboard data at once
        /// </summary>
        public async Task<(EnrollmentDashboardStats? stats, List<EnrollmentByYear>? enrollmentData, List<StudentsByClass>? classData, List<StudentsByStream>? streamData)> GetAllDashboardDataAsync(CancellationToken ct = default)
        {
            // All four requests are started before any is awaited, so they run concurrently on the
            // same HttpClient and share one cancellation token.
            var statsTask = GetDashboardStatsAsync(ct);
            var enrollmentTask = GetEnrollmentByYearAsync(ct);
            var classTask = GetStudentsByClassAsync(ct);
            var streamTask = GetStudentsByStreamAsync(ct);

            // None of the four tasks can fault because each method catches its own exceptions;
            // WhenAll simply waits for the slowest one.
            await Task.WhenAll(statsTask, enrollmentTask, classTask, streamTask).ConfigureAwait(false);

            // Awaiting the already completed tasks only unwraps their results; no tuple slot is
            // null because each method substitutes empty values.
            var stats = await statsTask.ConfigureAwait(false);
            var enrollmentData = await enrollmentTask.ConfigureAwait(false);
            var classData = await classTask.ConfigureAwait(false);
            var streamData = await streamTask.ConfigureAwait(false);

            return (stats, enrollmentData, classData, streamData);
        }
    }
}
