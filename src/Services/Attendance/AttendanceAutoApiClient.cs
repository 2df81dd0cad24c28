/*
 * Wraps the server's AttendanceAuto endpoints behind an injected HttpClient, whose base address
 * the relative paths resolve against. Read calls unwrap a shared response envelope and return only
 * its Data list. Write calls post JSON and throw on any non-success status.
 */
using ObvoTix.DTOs.Attendance;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace ObvoTix.Services.Attendance
{
    public class AttendanceAutoApiClient
    {
        private readonly HttpClient _http;

        public AttendanceAutoApiClient(HttpClient http)
        {
            _http = http;
        }

        public async Task<List<BiometricDeviceDTO>> GetDevicesAsync()
        {
            var result = await _http
                .GetFromJsonAsync<ApiResponse<List<BiometricDeviceDTO>>>("api/AttendanceAuto/devices");

            // A null envelope or null Data gives an empty list, so callers can iterate without
            // checks. An error status throws inside GetFromJsonAsync before this line runs.
            return result?.Data ?? new List<BiometricDeviceDTO>();
        }

        public async Task SaveStudentMapAsync(StudentBiometricMapRequestDTO dto)
        {
            var response = await _http.PostAsJsonAsync(
                "api/AttendanceAuto/student-map",
                dto);

            response.EnsureSuccessStatusCode();
        }

        public async Task<List<BiometricRawLogDTO>> GetLogsAsync(DateTime from, DateTime to)
        {
            // Only the date part is sent, so any time of day on from and to has no effect on the
            // query.
            var url = $"api/AttendanceAuto/logs?fromDate={from:yyyy-MM-dd}&toDate={to:yyyy-MM-dd}";

            var result = await _http
                .GetFromJsonAsync<ApiResponse<List<BiometricRawLogDTO>>>(url);

            return result?.Data ?? new List<BiometricRawLogDTO>();
        }

        public async Task ProcessAsync(DateTime from, DateTime to)
        {
            // Unlike GetLogsAsync, the body carries the full DateTime values, time included, under
            // the property names fromDate and toDate.
            var response = await _http.PostAsJsonAsync(
                "api/AttendanceAuto/process",
                new
                {
                    fromDate = from,
                    toDate = to
                });

            response.EnsureSuccessStatusCode();
        }

        private class ApiResponse<T>
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            public T Data { get; set; }
        }
    }
}
