/*
 * Keeps one lazily built HttpClient for each of the Local and Web endpoints and passes it to every
 * client class, so all clients of an endpoint share one timeout and set of headers.
 * CurrentEndpoint picks the endpoint when a call names none. Changing it affects only clients
 * created afterwards.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ObvoTix.Services
{
    /// <summary>
    /// Builds the API clients over one shared HttpClient per endpoint. The base address is the
    /// configured server root with a trailing '/', because every client path is relative ("api/...").
    /// </summary>
    public static class ApiClientFactory
    {
        public enum ApiEndpoint { Local, Web }

        public static ApiEndpoint CurrentEndpoint { get; set; } = ApiEndpoint.Local;

        private static readonly object _lock = new();
        private static HttpClient? _localClient;
        private static HttpClient? _webClient;

        public static HttpClient GetCurrentClient() => GetClient(CurrentEndpoint);

        public static HttpClient GetClient(ApiEndpoint endpoint)
        {
            // The lock ensures each client is built once even when several threads ask at the same
            // time; later calls return the stored client.
            lock (_lock)
            {
                // Web falls back to the local URL when its key is missing. Configuration is read
                // only on the first build, so later changes are not picked up.
                if (endpoint == ApiEndpoint.Web)
                    return _webClient ??= Build(AppConfig.Config["ApiSettings:WebApiBaseUrl"] ?? AppConfig.Config["ApiSettings:LocalApiBaseUrl"]);
                return _localClient ??= Build(AppConfig.Config["ApiSettings:LocalApiBaseUrl"]);
            }
        }

        // One client class each; no endpoint means the current one.
        public static StudentsApiClient CreateClient(ApiEndpoint? endpoint = null) => new StudentsApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static StudentsMasterApiClient CreateMasterClient(ApiEndpoint? endpoint = null) => new StudentsMasterApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static StudentsBasicApiClient CreateBasicClient(ApiEndpoint? endpoint = null) => new StudentsBasicApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static OptionalSubjectsApiClient CreateOptionalSubjectsClient(ApiEndpoint? endpoint = null) => new OptionalSubjectsApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static StudentsAttendanceApiClient CreateAttendanceClient(ApiEndpoint? endpoint = null) => new StudentsAttendanceApiClient(GetClient(endpoint ?? CurrentEndpoint));

        /// <summary>
        /// Unlike the others, the finance client needs an explicit endpoint, and the admin client
        /// always takes the current one.
        /// </summary>
        public static Finance.FinanceApiClient CreateFinanceClient(ApiEndpoint endpoint) => new Finance.FinanceApiClient(GetClient(endpoint));

        public static AdminApiClient CreateAdminClient() => new AdminApiClient(GetCurrentClient());

        private static HttpClient Build(string? baseUrl)
        {
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
            // A blank URL leaves BaseAddress unset, so relative request paths fail when sent. The
            // added slash makes a root ending in /app become /app/, so "api/x" resolves under app
            // instead of replacing it.
            if (!string.IsNullOrWhiteSpace(baseUrl))
                client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }
}
