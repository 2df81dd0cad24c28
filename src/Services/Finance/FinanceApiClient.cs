/*
 * Wraps an injected HttpClient to call a finance web API for fee types, fee structures, student
 * fee ledgers and charges, payments, receipts, reports, previous-term balances and discounts. Most
 * methods build a relative URL with escaped query values and send the request. They then pass the
 * response to EnsureSuccessWithBodyAsync, which turns a non-success status into an
 * InvalidOperationException, and unwrap the Data of an ApiResponseDTO envelope. Read methods
 * mostly fall back to an empty list, an empty DTO or null when the envelope or its Data is
 * missing, while the create and update methods throw when Success is false or Data is null. The
 * only state is the HttpClient and one static serializer options instance, so calls share nothing
 * else.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;

namespace ObvoTix.Services.Finance
{
    /// <summary>
    /// Every request path is relative, so the HttpClient passed in must already carry a
    /// BaseAddress, which ApiClientFactory is expected to set for the static Create methods.
    /// </summary>
    public sealed class FinanceApiClient
    {
        /// <summary>
        /// Injected and never disposed here, so the caller or the factory owns its lifetime.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Web defaults give camelCase property names when writing, and case-insensitive matching
        /// when reading. These options are used by the stream-based reads and by the
        /// PostAsJsonAsync and PutAsJsonAsync calls that pass them; the overloads that take no
        /// options fall back to the System.Net.Http.Json defaults.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Fails fast on a null client so later calls cannot hit a NullReferenceException.
        /// </summary>
        public FinanceApiClient(HttpClient http) =>
            _http = http ?? throw new ArgumentNullException(nameof(http));

        /// <summary>Create a default FinanceApiClient using local API endpoint.</summary>
        public static FinanceApiClient CreateDefault() =>
            ApiClientFactory.CreateFinanceClient(ApiClientFactory.ApiEndpoint.Local);

        /// <summary>Create a FinanceApiClient pointed at a local API instance.</summary>
        public static FinanceApiClient CreateLocal() =>
            ApiClientFactory.CreateFinanceClient(ApiClientFactory.ApiEndpoint.Local);

        /// <summary>Create a FinanceApiClient pointed at the web API instance.</summary>
        public static FinanceApiClient CreateWeb() =>
            ApiClientFactory.CreateFinanceClient(ApiClientFactory.ApiEndpoint.Web);

        /// <summary>
        /// Strips any leading slash, so "/api/finance/x" becomes "api/finance/x". Under standard
        /// URI resolution that path is appended to the BaseAddress path (when it ends in '/'),
        /// whereas a path starting with '/' resolves from the host root and drops any path segment
        /// in BaseAddress.
        /// </summary>
        private static string Rel(string path) => path.TrimStart('/');

        /// <summary>Fee Types - Get all fee types</summary>
        public async Task<List<FeeTypeDTO>> GetFeeTypesAsync(CancellationToken cancellationToken = default)
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status, so this path
            // never reaches EnsureSuccessWithBodyAsync and carries no response body in its error.
            var result = await _http.GetFromJsonAsync<ApiResponseDTO<List<FeeTypeDTO>>>("api/Finance/fee-types", cancellationToken);
            // An answer that decodes but has Success false or no Data becomes a plain Exception,
            // preferring the server's Message over the fixed text.
            if (result == null || !result.Success || result.Data == null)
                throw new Exception(result?.Message ?? "Failed to load fee types.");
            return result.Data;
        }

        /// <summary>Fee Types - Create fee type</summary>
        public async Task<FeeTypeDTO> CreateFeeTypeAsync(FeeTypeDTO dto, CancellationToken cancellationToken = default)
        {
            // The DTO is serialized with the library's default web options, not JsonOptions.
            var response = await _http.PostAsJsonAsync("api/Finance/fee-types", dto, cancellationToken);
            // Must run before reading the body, so a failing status surfaces as an
            // InvalidOperationException with the body text rather than as a deserialization error.
            await EnsureSuccessWithBodyAsync(response, cancellationToken);

            // Reached only on a success status; the envelope is still checked because the server
            // can report failure inside a 2xx response.
            var result = await response.Content.ReadFromJsonAsync<ApiResponseDTO<FeeTypeDTO>>(cancellationToken);
            if (result == null || !result.Success || result.Data == null)
                throw new Exception(result?.Message ?? "Failed to create fee type.");

            return result.Data;
        }

        /// <summary>Fee Types - Update fee type</summary>
        public async Task<FeeTypeDTO> UpdateFeeTypeAsync(FeeTypeDTO dto, CancellationToken cancellationToken = default)
        {
            // The route id comes from dto.FeeTypeId, so the DTO must already carry the id of an
            // existing row.
            var response = await _http.PutAsJsonAsync($"api/Finance/fee-types/{dto.FeeTypeId}", dto, cancellationToken);
            // Unlike the create call, a failing status here raises HttpRequestException without
            // the response body.
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<ApiResponseDTO<FeeTypeDTO>>(cancellationToken);
            if (result == null || !result.Success || result.Data == null)
                throw new Exception(result?.Message ?? "Failed to update fee type.");

            return result.Data;
        }

        /// <summary>Fee Types - Delete fee type</summary>
        public async Task<bool> DeleteFeeTypeAsync(int feeTypeId, CancellationToken cancellationToken = default)
        {
            var response = await _http.DeleteAsync($"api/Finance/fee-types/{feeTypeId}", cancellationToken);
            response.EnsureSuccessStatusCode();

            // The envelope's Data is a bool, so it cannot be null and only Success is checked.
            var result = await response.Content.ReadFromJsonAsync<ApiResponseDTO<bool>>(cancellationToken);
            if (result == null || !result.Success)
                throw new Exception(result?.Message ?? "Failed to delete fee type.");

            // May be false even when Success is true, so callers must read the returned value and
            // not just rely on the absence of an exception.
            return result.Data;
        }

        /// <summary>
        /// Helper method to ensure success and include response body in exception details
        /// </summary>
        private static async Task EnsureSuccessWithBodyAsync(HttpResponseMessage resp, CancellationToken ct)
        {
            // A 2xx status returns at once, leaving the content unread for the caller.
            if (resp.IsSuccessStatusCode) return;

            string body;
            // Starts empty so the message still shows an "Error Details:" part when the header is
            // absent.
            string errorDetails = "";
            try
            {
                // The header check below sits after this read in the same try block, so a failed
                // body read also leaves errorDetails empty.
                body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                // Try to extract error details from headers
                if (resp.Headers.Contains("X-Error-Details"))
                {
                    // A repeated header yields several values, which are joined, for example "a,
                    // b".
                    errorDetails = string.Join(", ", resp.Headers.GetValues("X-Error-Details"));
                }
            }
            catch (Exception ex)
            {
                // Reading the body can fail on a broken stream or on cancellation; the status
                // error is still raised, with this marker in place of the body.
                body = $"<failed to read response body: {ex.Message}>";
            }

            // Yields a message such as "API request failed: 400 Bad Request. Request URI: …. Error
            // Details: …. Body: …", so a single exception carries everything needed to diagnose
            // the call.
            throw new InvalidOperationException(
                $"API request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}. " +
                $"Request URI: {resp.RequestMessage?.RequestUri}. " +
                $"Error Details: {errorDetails}. " +
                $"Body: {body}");
        }

        // ==============================
        // STUDENT FEE LEDGER (Payment Code Grid)
        // ==============================

        public async Task<List<StudentFeeLedgerDTO>> GetStudentFeeLedgerAsync(
            string academicYear,
            string term,
            string className,
            string section,
            string paymentCode = null,
            string searchTerm = null,
            string status = "ACTIVE")
        {
            // Every filter is always sent, and a null one becomes an empty value, so paymentCode
            // null gives "&paymentCode=". The server must therefore treat an empty value as no
            // filter.
            var url = $"api/finance/student-fee-ledger?academicYear={Uri.EscapeDataString(academicYear ?? "")}" +
                      $"&term={Uri.EscapeDataString(term ?? "")}" +
                      $"&className={Uri.EscapeDataString(className ?? "")}" +
                      $"&section={Uri.EscapeDataString(section ?? "")}" +
                      $"&paymentCode={Uri.EscapeDataString(paymentCode ?? "")}" +
                      $"&searchTerm={Uri.EscapeDataString(searchTerm ?? "")}" +
                      $"&status={Uri.EscapeDataString(status ?? "")}";
            // No CancellationToken is accepted, so this request and the checks after it cannot be
            // cancelled.
            using var resp = await _http.GetAsync(Rel(url));
            await EnsureSuccessWithBodyAsync(resp, CancellationToken.None);
            await using var s = await resp.Content.ReadAsStreamAsync();
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentFeeLedgerDTO>>>(s, JsonOptions);
            // Success is not checked, so a failure envelope or an empty body yields an empty list
            // rather than an exception.
            return result?.Data ?? new List<StudentFeeLedgerDTO>();
        }

        /// <summary>
        /// Shares the same request-check-unwrap pattern as the ledger call, with an optional
        /// student filter.
        /// </summary>
        public async Task<List<StudentFeeChargeDTO>> GetStudentFeeChargesAsync(
            string academicYear,
            string term,
            string className,
            string? section = null,
            int? studentTermId = null)
        {
            // A null section is still sent as an empty value.
            var url = $"api/finance/student-fee-charges?academicYear={Uri.EscapeDataString(academicYear ?? "")}" +
                      $"&term={Uri.EscapeDataString(term ?? "")}" +
                      $"&className={Uri.EscapeDataString(className ?? "")}" +
                      $"&section={Uri.EscapeDataString(section ?? "")}";
            // The student filter is added only when given, which narrows the charges to one
            // student term.
            if (studentTermId.HasValue)
                url += $"&studentTermId={studentTermId.Value}";
            using var resp = await _http.GetAsync(Rel(url));
            await EnsureSuccessWithBodyAsync(resp, CancellationToken.None);
            await using var s = await resp.Content.ReadAsStreamAsync();
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentFeeChargeDTO>>>(s, JsonOptions);
            return result?.Data ?? new List<StudentFeeChargeDTO>();
        }

        /// <summary>Payment statement for individual student: academic year, term, student number.</summary>
        public async Task<List<StudentPaymentLineDTO>> GetStudentPaymentsAsync(string academicYear, string term, string studentNumber)
        {
            // Null arguments become empty query values rather than exceptions.
            var url = $"api/finance/student-payments?academicYear={Uri.EscapeDataString(academicYear ?? "")}" +
                      $"&term={Uri.EscapeDataString(term ?? "")}" +
                      $"&studentNumber={Uri.EscapeDataString(studentNumber ?? "")}";
            using var resp = await _http.GetAsync(Rel(url));
            await EnsureSuccessWithBodyAsync(resp, CancellationToken.None);
            await using var s = await resp.Content.ReadAsStreamAsync();
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentPaymentLineDTO>>>(s, JsonOptions);
            // An empty list also covers the case of a student with no payment lines.
            return result?.Data ?? new List<StudentPaymentLineDTO>();
        }

        public async Task<List<StudentFeeDTO>> GetStudentFeesAsync(
    string year, string term, string className,
    string stream = null, string? category = null,
    CancellationToken ct = default)
        {
            // These three values are not null-coalesced, and Uri.EscapeDataString throws
            // ArgumentNullException on null, so callers must pass all three.
            var url = $"/api/finance/student-fees?academicYear={Uri.EscapeDataString(year)}" +
                      $"&term={Uri.EscapeDataString(term)}" +
                      $"&className={Uri.EscapeDataString(className)}";

            // Optional filters are left out entirely when null or whitespace, unlike the ledger
            // call, which sends them empty.
            if (!string.IsNullOrWhiteSpace(stream))
                url += $"&stream={Uri.EscapeDataString(stream)}";
            if (!string.IsNullOrWhiteSpace(category))
                url += $"&category={Uri.EscapeDataString(category)}";

            // Rel removes the leading slash written above, so the path resolves under BaseAddress.
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // The token passed in covers the send, the status check, the body read and the
            // deserialization alike.
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<StudentFeeDTO>>>(s, JsonOptions, ct).ConfigureAwait(false);
            return result?.Data ?? new List<StudentFeeDTO>();
        }

        public async Task<StudentFeeDTO> GetStudentFeeDetailsAsync(int studentTermId, CancellationToken ct = default)
        {
            var url = $"/api/finance/student-fee-details?studentTermId={studentTermId}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<StudentFeeDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Returns null when the envelope or its Data is missing, so callers must handle a
            // missing student term.
            return result?.Data;
        }

        /// <summary>
        /// The payment request is serialized with JsonOptions, so its property names are sent in
        /// camelCase.
        /// </summary>
        public async Task<PaymentResult> ProcessPaymentAsync(PaymentRequestDTO request, CancellationToken ct = default)
        {
            var url = "/api/finance/process-payment";
            using var resp = await _http.PostAsJsonAsync(Rel(url), request, JsonOptions, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // The response is read as a bare PaymentResult, not wrapped in ApiResponseDTO.
            var result = await JsonSerializer.DeserializeAsync<PaymentResult>(s, JsonOptions, ct).ConfigureAwait(false);
            // An empty or null JSON body becomes a failed result instead of null, so callers can
            // always read Success.
            return result ?? new PaymentResult { Success = false, ErrorMessage = "Invalid response from server" };
        }

        /// <summary>
        /// Same flow as the single payment call, but for a batch.
        /// </summary>
        public async Task<BulkPaymentResult> ProcessBulkPaymentsAsync(BulkPaymentRequestDTO request, CancellationToken ct = default)
        {
            var url = "/api/finance/process-bulk-payments";
            using var resp = await _http.PostAsJsonAsync(Rel(url), request, JsonOptions, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // Also read without the envelope; a per-item outcome, if any, is whatever
            // BulkPaymentResult carries.
            var result = await JsonSerializer.DeserializeAsync<BulkPaymentResult>(s, JsonOptions, ct).ConfigureAwait(false);
            // A null body becomes a failed result that carries Message rather than ErrorMessage.
            return result ?? new BulkPaymentResult { Success = false, Message = "Invalid response from server" };
        }

        /// <summary>
        /// year, term and className must be non-null, as in GetStudentFeesAsync.
        /// </summary>
        public async Task<FeeSummaryDTO> GetFeeSummaryAsync(string year, string term, string className, string stream = null, string category = null, CancellationToken ct = default)
        {
            var url = "/api/finance/fee-summary?academicYear=" + Uri.EscapeDataString(year) + "&term=" + Uri.EscapeDataString(term) + "&className=" + Uri.EscapeDataString(className);
            if (!string.IsNullOrWhiteSpace(stream)) url += "&stream=" + Uri.EscapeDataString(stream);
            if (!string.IsNullOrWhiteSpace(category)) url += "&category=" + Uri.EscapeDataString(category);
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<FeeSummaryDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Falls back to a new empty summary, so callers never get null.
            return result?.Data ?? new FeeSummaryDTO();
        }

        /// <summary>
        /// The structure is looked up by year, term and class only, with no stream or category
        /// filter.
        /// </summary>
        public async Task<FeeStructureDTO> GetFeeStructureAsync(string year, string term, string className, CancellationToken ct = default)
        {
            var url = "/api/finance/fee-structure?academicYear=" + Uri.EscapeDataString(year) + "&term=" + Uri.EscapeDataString(term) + "&className=" + Uri.EscapeDataString(className);
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<FeeStructureDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Null means no structure was returned for that combination.
            return result?.Data;
        }

        public async Task<FeeStructureDTO> CreateFeeStructureAsync(FeeStructureDTO dto, CancellationToken ct = default)
        {
            // The path has no leading slash, so Rel leaves it unchanged.
            using var resp = await _http.PostAsJsonAsync(Rel("api/Finance/fees/structure"), dto, JsonOptions, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            var result = await resp.Content.ReadFromJsonAsync<ApiResponseDTO<FeeStructureDTO>>(JsonOptions, ct);
            // Creation counts as failed unless the envelope reports Success with a returned
            // structure.
            if (result == null || !result.Success || result.Data == null)
                throw new Exception(result?.Message ?? "Failed to create fee structure.");
            return result.Data;
        }

        /// <summary>
        /// The route id is taken from feeStructureId, not from the DTO, so the two could differ.
        /// </summary>
        public async Task<FeeStructureDTO> UpdateFeeStructureAsync(int feeStructureId, FeeStructureDTO dto, CancellationToken ct = default)
        {
            using var resp = await _http.PutAsJsonAsync(Rel($"api/Finance/fees/structure/{feeStructureId}"), dto, JsonOptions, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            var result = await resp.Content.ReadFromJsonAsync<ApiResponseDTO<FeeStructureDTO>>(JsonOptions, ct);
            if (result == null || !result.Success || result.Data == null)
                throw new Exception(result?.Message ?? "Failed to update fee structure.");
            return result.Data;
        }

        /// <summary>
        /// Lists the fee transactions for one student term.
        /// </summary>
        public async Task<List<FeeTransactionDTO>> GetPaymentHistoryAsync(int studentTermId, CancellationToken ct = default)
        {
            var url = $"/api/finance/payment-history?studentTermId={studentTermId}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<FeeTransactionDTO>>>(s, JsonOptions, ct).ConfigureAwait(false);
            // An empty list also covers a student term with no payments.
            return result?.Data ?? new List<FeeTransactionDTO>();
        }

        /// <summary>
        /// Has no token, and a non-success status surfaces as HttpRequestException from
        /// GetFromJsonAsync.
        /// </summary>
        public async Task<List<FeeStructureDTO>> GetFeeStructuresAsync()
        {
            var result = await _http.GetFromJsonAsync<ApiResponseDTO<List<FeeStructureDTO>>>("api/Finance/fees/structure");
            if (result == null || !result.Success)
                throw new Exception(result?.Message ?? "Failed to load fee structures.");
            // Success with null Data becomes an empty list, while Success false throws.
            return result.Data ?? new List<FeeStructureDTO>();
        }

        /// <summary>
        /// Returns the whole envelope so callers inspect Success and Message themselves.
        /// </summary>
        public async Task<ApiResponseDTO<object>> UpdateStudentFeeAsync(StudentFeeDTO dto)
        {
            // The status code is never checked, so an error response is read the same way as a
            // success.
            var response = await _http.PutAsJsonAsync("api/finance/fees/student-fee", dto);
            // An error response with a JSON envelope comes back as that envelope, while a non-JSON
            // body makes this read throw.
            var result = await response.Content.ReadFromJsonAsync<ApiResponseDTO<object>>();

            // A JSON null or an empty decoded result becomes a synthesized failure envelope.
            if (result == null)
                return new ApiResponseDTO<object> { Success = false, Message = "No response from server." };

            return result;
        }

        public async Task<List<LatestPaymentDto>> GetLatestPaymentsAsync(int top = 10, CancellationToken ct = default)
        {
            // The path keeps its leading slash, so it resolves from the host root of BaseAddress
            // and ignores any path segment that BaseAddress has.
            var url = $"/api/Finance/latest-payments?top={top}";
            // DO NOT use Rel(url) - keep the leading slash!
            using var response = await _http.GetAsync(url, ct);
            await EnsureSuccessWithBodyAsync(response, ct);
            // Buffers the whole body as a string before a synchronous deserialize, unlike the
            // stream-based reads elsewhere.
            var jsonString = await response.Content.ReadAsStringAsync(ct);
            var apiResponse = JsonSerializer.Deserialize<ApiResponseDTO<List<LatestPaymentDto>>>(
                jsonString, JsonOptions);
            // A missing envelope or Data yields an empty list, whatever the value of top.
            return apiResponse?.Data ?? new List<LatestPaymentDto>();
        }

        /// <summary>
        /// Builds or fetches the receipt for one transaction id.
        /// </summary>
        public async Task<ReceiptDTO> GenerateReceiptAsync(int transactionId, CancellationToken ct = default)
        {
            var url = $"/api/finance/generate-receipt?transactionId={transactionId}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<ReceiptDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Null when the server returns no receipt data.
            return result?.Data;
        }

        /// <summary>
        /// Fetches the most recent receipt for a student term.
        /// </summary>
        public async Task<ReceiptDTO> GetLatestReceiptAsync(int studentTermId, CancellationToken ct = default)
        {
            var url = $"/api/finance/latest-receipt?studentTermId={studentTermId}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<ReceiptDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Null when that student term has no receipt.
            return result?.Data;
        }

        public async Task<ReceiptDTO> GetReceiptByNumberAsync(string receiptNumber, CancellationToken ct = default)
        {
            // A null receipt number makes Uri.EscapeDataString throw before any request is sent.
            var url = $"/api/finance/receipt-by-number?receiptNumber={Uri.EscapeDataString(receiptNumber)}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<ReceiptDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Null when no receipt matches the number.
            return result?.Data;
        }

        /// <summary>
        /// Lists every receipt issued for a student term.
        /// </summary>
        public async Task<List<ReceiptDTO>> GetReceiptHistoryAsync(int studentTermId, CancellationToken ct = default)
        {
            var url = $"/api/finance/receipt-history?studentTermId={studentTermId}";
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<List<ReceiptDTO>>>(s, JsonOptions, ct).ConfigureAwait(false);
            // An empty list when there are no receipts or no Data.
            return result?.Data ?? new List<ReceiptDTO>();
        }

        public async Task<bool> SendReceiptByEmailAsync(string receiptNumber, string email, CancellationToken ct = default)
        {
            // The receipt is identified by number and sent to the address given.
            var url = "/api/finance/send-receipt-email";
            // With JsonOptions this anonymous object is sent as {"receiptNumber":…, "email":…}.
            var request = new { receiptNumber, email };
            using var resp = await _http.PostAsJsonAsync(Rel(url), request, JsonOptions, ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<bool>>(s, JsonOptions, ct).ConfigureAwait(false);
            // False covers both a server-reported failure and a missing envelope; only a
            // non-success status throws.
            return result?.Data ?? false;
        }

        /// <summary>
        /// format defaults to "excel" and is always sent, while stream and category are added only
        /// when non-blank.
        /// </summary>
        public async Task<byte[]> ExportFeeReportAsync(string year, string term, string className, string stream = null, string category = null, string format = "excel", CancellationToken ct = default)
        {
            var url = "/api/finance/export-report?academicYear=" + Uri.EscapeDataString(year) +
                     "&term=" + Uri.EscapeDataString(term) +
                     "&className=" + Uri.EscapeDataString(className) +
                     "&format=" + Uri.EscapeDataString(format);
            if (!string.IsNullOrWhiteSpace(stream)) url += "&stream=" + Uri.EscapeDataString(stream);
            if (!string.IsNullOrWhiteSpace(category)) url += "&category=" + Uri.EscapeDataString(category);

            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            // The body is returned as raw bytes with no envelope, so the caller decides how to
            // save or show it by format.
            return await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// year and term must be non-null, as with the other escaped queries.
        /// </summary>
        public async Task<FeeStatisticsDTO> GetFeeStatisticsAsync(string year, string term, CancellationToken ct = default)
        {
            var url = "/api/finance/statistics?academicYear=" + Uri.EscapeDataString(year) + "&term=" + Uri.EscapeDataString(term);
            using var resp = await _http.GetAsync(Rel(url), ct).ConfigureAwait(false);
            await EnsureSuccessWithBodyAsync(resp, ct).ConfigureAwait(false);
            await using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var result = await JsonSerializer.DeserializeAsync<ApiResponseDTO<FeeStatisticsDTO>>(s, JsonOptions, ct).ConfigureAwait(false);
            // Falls back to a new empty statistics object.
            return result?.Data ?? new FeeStatisticsDTO();
        }

        /// <summary>
        /// Has no token, and the request is never disposed here.
        /// </summary>
        public async Task<ReceiptVerificationDTO> VerifyReceiptAsync(string code)
        {
            // The code is put into the query unescaped, so it must already be URL-safe.
            var url = $"api/finance/verify-receipt?code={code}";
            var resp = await _http.GetAsync(url);
            // Any non-success status, including server errors, is reported as an invalid receipt
            // rather than thrown.
            if (!resp.IsSuccessStatusCode)
            {
                return new ReceiptVerificationDTO
                {
                    IsValid = false,
                    Message = "Invalid receipt"
                };
            }
            // On success the body is read as a bare ReceiptVerificationDTO, which is null if the
            // body is a JSON null.
            return await resp.Content.ReadFromJsonAsync<ReceiptVerificationDTO>();
        }

        // ==============================
        // PREVIOUS TERM BALANCE ACTIONS
        // ==============================

        public async Task<List<PreviousTermBalanceClientDto>> GetPreviousTermBalancesAsync(
            string academicYear, string fromTerm, string toTerm,
            string className, string status, string searchTerm,
            CancellationToken ct = default)
        {
            // The path has no leading slash and skips Rel, and a null filter becomes an empty
            // value.
            var url = $"api/Finance/previous-term-balances" +
                      $"?academicYear={Uri.EscapeDataString(academicYear ?? "")}&fromTerm={Uri.EscapeDataString(fromTerm ?? "")}" +
                      $"&toTerm={Uri.EscapeDataString(toTerm ?? "")}&className={Uri.EscapeDataString(className ?? "")}" +
                      $"&status={Uri.EscapeDataString(status ?? "")}&searchTerm={Uri.EscapeDataString(searchTerm ?? "")}";

            using var resp = await _http.GetAsync(url, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            var json = await resp.Content.ReadAsStringAsync(ct);
            // These local options keep default naming but match names case-insensitively, so
            // camelCase JSON still binds.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Decoded as ApiResponse, not ApiResponseDTO; Success is ignored and a missing Data
            // yields an empty list.
            return JsonSerializer.Deserialize<ApiResponse<List<PreviousTermBalanceClientDto>>>(json, opts)?.Data
                   ?? new List<PreviousTermBalanceClientDto>();
        }

        /// <summary>
        /// Reports success solely through the HTTP status.
        /// </summary>
        public async Task<bool> SavePreviousTermBalanceActionAsync(PreviousTermBalanceActionClientRequestDto request, CancellationToken ct = default)
        {
            // Serialized with default options, so property names keep their declared casing,
            // unlike the camelCase of the JsonOptions-based posts.
            var json = JsonSerializer.Serialize(request);
            using var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            using var resp = await _http.PostAsync("api/Finance/previous-term-balance-action", content, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            // The response body is never read, so any failure reported inside a 2xx envelope is
            // not seen here.
            return true;
        }

        /// <summary>
        /// Moves previous-term balances into the new term as described by the request.
        /// </summary>
        public async Task<bool> PostPreviousTermBalancesToNewTermAsync(PostPreviousTermBalancesRequestDTO request, CancellationToken ct = default)
        {
            using var resp = await _http.PostAsJsonAsync(Rel("api/Finance/previous-term-balances/post-to-new-term"), request, JsonOptions, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            var result = await resp.Content.ReadFromJsonAsync<ApiResponseDTO<bool>>(JsonOptions, ct);
            // True only when the envelope reports Success and its Data is also true; a null
            // envelope gives false.
            return result?.Success == true && result.Data;
        }

        /// <summary>
        /// Sends the discount request and relies on the server's envelope for the outcome.
        /// </summary>
        public async Task<bool> SaveStudentFeeDiscountAsync(StudentFeeDiscountRequestDTO request, CancellationToken ct = default)
        {
            using var resp = await _http.PostAsJsonAsync(Rel("api/Finance/student-fee-discount"), request, JsonOptions, ct);
            await EnsureSuccessWithBodyAsync(resp, ct);
            var result = await resp.Content.ReadFromJsonAsync<ApiResponseDTO<bool>>(JsonOptions, ct);
            // As with posting balances, both Success and Data must be true for a true result.
            return result?.Success == true && result.Data;
        }

        /// <summary>
        /// Returns a List under the IEnumerable type; an empty one means no rows or no Data.
        /// </summary>
        public async Task<IEnumerable<StudentDiscountLedgerDTO>> GetStudentDiscountLedgerAsync(
            string academicYear,
            string term,
            string className,
            string section,
            string searchTerm,
            string status = "ACTIVE",
            CancellationToken ct = default)
        {
            // academicYear, term, className and status are escaped without a null fallback, so a
            // null one throws ArgumentNullException before the request.
            var url = $"api/Finance/student-discount-ledger" +
                      $"?academicYear={Uri.EscapeDataString(academicYear)}" +
                      $"&term={Uri.EscapeDataString(term)}" +
                      $"&className={Uri.EscapeDataString(className)}" +
                      $"&status={Uri.EscapeDataString(status)}";

            // section and searchTerm are added only when non-blank, so leaving them out returns
            // the whole class.
            if (!string.IsNullOrWhiteSpace(section))
                url += $"&section={Uri.EscapeDataString(section)}";
            if (!string.IsNullOrWhiteSpace(searchTerm))
                url += $"&searchTerm={Uri.EscapeDataString(searchTerm)}";

            // This response is not disposed after use.
            var response = await _http.GetAsync(url, ct);
            await EnsureSuccessWithBodyAsync(response, ct);

            // Reads with the library's default web options, not JsonOptions.
            var result = await response.Content.ReadFromJsonAsync<ApiResponseDTO<List<StudentDiscountLedgerDTO>>>(ct);

            return result?.Data ?? new List<StudentDiscountLedgerDTO>();
        }
    }
}
