using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Attendance;
using ObvoTix.Models.Reports;

namespace ObvoTix.Services
{
    /// <summary>
    /// Wraps the attendance endpoints (sessions, server session, register, bulk save, monthly
    /// report). Every response is an <see cref="ApiResponse{T}"/>; a non-success status or
    /// success:false throws, and the callers show the error.
    /// </summary>
    public class StudentsAttendanceApiClient
    {
        private readonly HttpClient _http;

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        public StudentsAttendanceApiClient(HttpClient http)
        {
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        public async Task<List<AttendanceSessionClientDTO>> GetSessionsAsync()
        {
            using var response = await _http.GetAsync("api/Attendance/sessions");
            var result = await ReadAsync<List<AttendanceSessionClientDTO>>(response);
            return result?.Data ?? new List<AttendanceSessionClientDTO>();
        }

        public async Task CreateSessionAsync(AttendanceSessionCreateClientDTO dto)
        {
            using var response = await _http.PostAsJsonAsync("api/Attendance/sessions", dto, JsonOptions);
            await ReadAsync<object>(response);
        }

        public async Task UpdateSessionAsync(int sessionNo, AttendanceSessionCreateClientDTO dto)
        {
            using var response = await _http.PutAsJsonAsync($"api/Attendance/sessions/{sessionNo}", dto, JsonOptions);
            await ReadAsync<object>(response);
        }

        public async Task DeleteSessionAsync(int sessionNo)
        {
            using var response = await _http.DeleteAsync($"api/Attendance/sessions/{sessionNo}");
            await ReadAsync<object>(response);
        }

        public async Task<ServerSessionDTO> GetServerSessionAsync()
        {
            using var response = await _http.GetAsync("api/Attendance/server-session");
            var result = await ReadAsync<ServerSessionDTO>(response);
            return result?.Data ?? throw new InvalidOperationException("The server returned no session data.");
        }

        /// <summary>
        /// True when the server-session endpoint answers with a success status.
        /// </summary>
        public async Task<bool> TestConnectionAsync()
        {
            using var response = await _http.GetAsync("api/Attendance/server-session");
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Records of the students of a class on one date: one per marked session, and at least
        /// one per unmarked student. Empty stream, section or category means no filter.
        /// </summary>
        public async Task<ApiResponse<List<AttendanceRegisterRecordDTO>>> LoadRegisterAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            string section,
            string category,
            DateTime date)
        {
            var url = "api/Attendance/register" +
                      $"?academicYear={Esc(academicYear)}&term={Esc(term)}&className={Esc(className)}" +
                      $"&stream={Esc(stream)}&section={Esc(section)}&category={Esc(category)}" +
                      $"&date={date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}";

            using var response = await _http.GetAsync(url);
            var result = await ReadAsync<List<AttendanceRegisterRecordDTO>>(response);
            return result ?? new ApiResponse<List<AttendanceRegisterRecordDTO>>();
        }

        public async Task SaveBulkSessionAsync(BulkSessionSaveDTO dto)
        {
            using var response = await _http.PostAsJsonAsync("api/Attendance/bulk-session", dto, JsonOptions);
            await ReadAsync<object>(response);
        }

        /// <summary>
        /// Every stored mark of the month holding monthDate for the class and stream.
        /// </summary>
        public async Task<List<MonthlyAttendanceReportItem>> GetMonthlyAttendanceReportAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime monthDate)
        {
            var url = "api/Attendance/monthly-report" +
                      $"?academicYear={Esc(academicYear)}&term={Esc(term)}&className={Esc(className)}" +
                      $"&stream={Esc(stream)}&month={monthDate.ToString("yyyy-MM", CultureInfo.InvariantCulture)}";

            using var response = await _http.GetAsync(url);
            var result = await ReadAsync<List<MonthlyAttendanceReportItem>>(response);
            return result?.Data ?? new List<MonthlyAttendanceReportItem>();
        }

        private static string Esc(string? value) => Uri.EscapeDataString(value ?? "");

        /// <summary>
        /// Throws with the body on a non-success status, and with the message on success:false.
        /// An empty body gives null.
        /// </summary>
        private static async Task<ApiResponse<T>?> ReadAsync<T>(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(
                    $"API error {(int)response.StatusCode} ({response.ReasonPhrase}): {body}");

            if (string.IsNullOrWhiteSpace(body))
                return null;

            var result = JsonSerializer.Deserialize<ApiResponse<T>>(body, JsonOptions);
            if (result != null && !result.Success)
                throw new InvalidOperationException(
                    string.IsNullOrWhiteSpace(result.Message) ? "The request failed." : result.Message);

            return result;
        }
    }
}
