/*
 * Wraps the admin endpoints on a supplied HttpClient. List methods send GET and return the
 * envelope's Data. Save methods POST an anonymous object serialised with web naming, and delete
 * methods send DELETE with the key in the path or query. All of them go through SendAsync, which
 * reads the whole body, tries to parse an ApiResponse of T and throws one Exception holding either
 * the envelope's Message or the status and raw body. Callers therefore get either data or an
 * exception, never a false flag.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ObvoTix.DTOs;
using ObvoTix.Models.Assessment;

namespace ObvoTix.Services
{
    /// <summary>
    /// Client for the admin endpoints (users, grade scales, subjects, holidays, comments, term
    /// settings). Every answer is an ApiResponse envelope; a failed status or envelope throws with
    /// the server's message.
    /// </summary>
    public sealed class AdminApiClient
    {
        private readonly HttpClient _http;
        /// <summary>
        /// Web defaults give camelCase names to the anonymous request bodies and case-insensitive
        /// reading of replies; the one static instance is shared by every call.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        public AdminApiClient(HttpClient http)
        {
            // The client is only stored, never disposed here; it stays owned by whoever supplied
            // it.
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        public Task<List<UserAccountModel>> GetUserAccountsAsync(string? search, string? role, string? department, CancellationToken ct = default)
        {
            // Only non-empty filters are added, each escaped. Search "ann lee" and role "Admin"
            // give api/Admin/users?search=ann%20lee&role=Admin; with no filters there is no query
            // at all.
            var query = new List<string>();
            if (!string.IsNullOrEmpty(search)) query.Add("search=" + Uri.EscapeDataString(search));
            if (!string.IsNullOrEmpty(role)) query.Add("role=" + Uri.EscapeDataString(role));
            if (!string.IsNullOrEmpty(department)) query.Add("department=" + Uri.EscapeDataString(department));
            var url = "api/Admin/users" + (query.Count > 0 ? "?" + string.Join("&", query) : "");
            return GetListAsync<UserAccountModel>(url, ct);
        }

        /// <summary>
        /// The reply is read as a bool envelope but its value is dropped; only a failure, thrown by
        /// SendAsync, reaches the caller.
        /// </summary>
        public Task ApproveUserAsync(int userId, CancellationToken ct = default) =>
            SendAsync<bool>(new HttpRequestMessage(HttpMethod.Post, $"api/Admin/users/{userId}/approve"), ct);

        public Task<List<GradeScale>> GetGradeScalesAsync(CancellationToken ct = default) =>
            GetListAsync<GradeScale>("api/Admin/grade-scales", ct);

        /// <summary>
        /// Save methods send every field in one body and complete without a value; PostAsync parses
        /// the reply's int Data and discards it.
        /// </summary>
        public Task SaveGradeScaleAsync(int gradeId, decimal minMark, decimal maxMark, string grade, string remark, bool isActive, CancellationToken ct = default) =>
            PostAsync("api/Admin/grade-scales", new { gradeId, minMark, maxMark, grade, remark, isActive }, ct);

        public Task DeleteGradeScaleAsync(int gradeId, CancellationToken ct = default) =>
            DeleteAsync($"api/Admin/grade-scales/{gradeId}", ct);

        public Task<List<SubjectCategory>> GetSubjectCategoriesAsync(CancellationToken ct = default) =>
            GetListAsync<SubjectCategory>("api/Admin/subjects", ct);

        public Task SaveSubjectCategoryAsync(int subjectId, string subjectCode, string subjectName, bool isCompulsory, bool isActive, CancellationToken ct = default) =>
            PostAsync("api/Admin/subjects", new { subjectId, subjectCode, subjectName, isCompulsory, isActive }, ct);

        public Task DeleteSubjectCategoryAsync(int subjectId, CancellationToken ct = default) =>
            DeleteAsync($"api/Admin/subjects/{subjectId}", ct);

        public Task<List<HolidayModel>> GetHolidaysAsync(CancellationToken ct = default) =>
            GetListAsync<HolidayModel>("api/Admin/holidays", ct);

        public Task SaveHolidayAsync(int id, string academicYear, string title, DateTime startDate, DateTime endDate, string description, string type, CancellationToken ct = default) =>
            PostAsync("api/Admin/holidays", new { id, academicYear, title, startDate, endDate, description, type }, ct);

        public Task DeleteHolidayAsync(int id, CancellationToken ct = default) =>
            DeleteAsync($"api/Admin/holidays/{id}", ct);

        public Task<List<CommentModel>> GetCommentsAsync(CancellationToken ct = default) =>
            GetListAsync<CommentModel>("api/Admin/comments", ct);

        public Task SaveCommentAsync(int id, string academicYear, string term, string commentType, string commentText, bool isActive, string className, string stream, decimal minMark, decimal maxMark, CancellationToken ct = default) =>
            PostAsync("api/Admin/comments", new { id, academicYear, term, commentType, commentText, isActive, @class = className, stream, minMark, maxMark }, ct);

        public Task DeleteCommentAsync(int id, CancellationToken ct = default) =>
            DeleteAsync($"api/Admin/comments/{id}", ct);

        public Task<List<TermSettingsModel>> GetTermSettingsAsync(CancellationToken ct = default) =>
            GetListAsync<TermSettingsModel>("api/Admin/term-settings", ct);

        /// <summary>
        /// The server keys term settings by year and term, so saving an existing pair updates it.
        /// </summary>
        public Task SaveTermSettingsAsync(string academicYear, string term, DateTime startDate, DateTime endDate, DateTime closingDate, CancellationToken ct = default) =>
            PostAsync("api/Admin/term-settings", new { academicYear, term, startDate, endDate, closingDate }, ct);

        /// <summary>
        /// Year and term go in the query string, escaped, and a null is sent as an empty value.
        /// </summary>
        public Task DeleteTermSettingsAsync(string academicYear, string term, CancellationToken ct = default) =>
            DeleteAsync($"api/Admin/term-settings?academicYear={Uri.EscapeDataString(academicYear ?? "")}&term={Uri.EscapeDataString(term ?? "")}", ct);

        /// <summary>
        /// A successful envelope with no Data becomes an empty list, so list callers never receive
        /// null.
        /// </summary>
        private async Task<List<T>> GetListAsync<T>(string url, CancellationToken ct) =>
            await SendAsync<List<T>>(new HttpRequestMessage(HttpMethod.Get, url), ct) ?? new List<T>();

        /// <summary>
        /// The body is serialised with the same options used to read replies.
        /// </summary>
        private Task PostAsync(string url, object body, CancellationToken ct) =>
            SendAsync<int>(new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(body, options: JsonOptions) }, ct);

        private Task DeleteAsync(string url, CancellationToken ct) =>
            SendAsync<bool>(new HttpRequestMessage(HttpMethod.Delete, url), ct);

        /// <summary>
        /// Sends the request and unwraps the envelope; a non-success status or Success = false
        /// throws with the server's message.
        /// </summary>
        private async Task<T?> SendAsync<T>(HttpRequestMessage request, CancellationToken ct)
        {
            using (request)
            using (var resp = await _http.SendAsync(request, ct).ConfigureAwait(false))
            {
                // The body is read before any status check so that an error reply's text can go
                // into the exception.
                var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                ApiResponse<T>? result = null;
                try
                {
                    // An empty or whitespace body leaves result null, which counts as a failure
                    // below even with a success status.
                    if (!string.IsNullOrWhiteSpace(body))
                        result = JsonSerializer.Deserialize<ApiResponse<T>>(body, JsonOptions);
                }
                catch (JsonException)
                {
                    // A non-JSON body (an error page) is reported through the status below.
                }

                // A 500 returning an HTML page throws "API request failed: 500 Internal Server
                // Error. Body: ...". A 200 whose envelope has Success false and Message
                // "Duplicate" throws just "Duplicate".
                if (!resp.IsSuccessStatusCode || result == null || !result.Success)
                    throw new Exception(!string.IsNullOrEmpty(result?.Message)
                        ? result.Message
                        : $"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. Body: {body}");

                // Data can still be null in a successful envelope; GetListAsync replaces that with
                // an empty list, and the other callers ignore it.
                return result.Data;
            }
        }
    }
}
