/*
 * Wraps the component REST endpoints in typed async calls over one injected HttpClient, sending
 * and reading JSON through the System.Net.Http.Json extensions. The list, create and update calls
 * throw on a failed status. The single-item lookup turns a failed status into null, and delete
 * turns it into false. No state is kept besides the client, so calls can be made in any order.
 */
using System.Net.Http.Json;
using ObvoTix.Models;

namespace ObvoTix.Services;

/// <summary>
/// Client for Subject Components API
/// </summary>
public class ComponentApiClient
{
    private readonly HttpClient _http;

    public ComponentApiClient(HttpClient http)
    {
        _http = http;
    }

    public static ComponentApiClient CreateDefault()
    {
        // Builds the client on whatever HttpClient the factory currently returns, so requests go
        // wherever that client's base address points.
        return new ComponentApiClient(ApiClientFactory.GetCurrentClient());
    }

    /// <summary>
    /// Get all components for a paper
    /// </summary>
    public async Task<List<SubjectComponent>> GetComponentsByPaperAsync(int paperId)
    {
        var response = await _http.GetAsync($"api/Components/paper/{paperId}");
        response.EnsureSuccessStatusCode();
        // EnsureSuccessStatusCode throws HttpRequestException on a failed status; a JSON null body
        // becomes an empty list so callers can iterate without a null check.
        return await response.Content.ReadFromJsonAsync<List<SubjectComponent>>() ?? new();
    }

    /// <summary>
    /// Get all components from all papers
    /// </summary>
    public async Task<List<SubjectComponent>> GetAllComponentsAsync()
    {
        var response = await _http.GetAsync("api/Components");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<SubjectComponent>>() ?? new();
    }

    /// <summary>
    /// Get component by ID
    /// </summary>
    public async Task<SubjectComponent?> GetComponentByIdAsync(int componentId)
    {
        var response = await _http.GetAsync($"api/Components/{componentId}");
        // Any non-success status, such as 404 for an unknown id, yields null rather than an
        // exception; transport failures still throw.
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<SubjectComponent>();
    }

    /// <summary>
    /// Create a new component
    /// </summary>
    public async Task<SubjectComponent> CreateComponentAsync(SubjectComponent component)
    {
        var response = await _http.PostAsJsonAsync("api/Components", component);
        response.EnsureSuccessStatusCode();
        // If the server replies with a JSON null body, the caller's own object is returned, so the
        // result then reflects only what was sent, not what the server stored.
        return await response.Content.ReadFromJsonAsync<SubjectComponent>() ?? component;
    }

    /// <summary>
    /// Update an existing component
    /// </summary>
    public async Task<SubjectComponent> UpdateComponentAsync(int componentId, SubjectComponent component)
    {
        var response = await _http.PutAsJsonAsync($"api/Components/{componentId}", component);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<SubjectComponent>() ?? component;
    }

    /// <summary>
    /// Delete a component
    /// </summary>
    public async Task<bool> DeleteComponentAsync(int componentId)
    {
        var response = await _http.DeleteAsync($"api/Components/{componentId}");
        // A failed status gives false instead of throwing, so callers must check the result;
        // network failures still throw.
        return response.IsSuccessStatusCode;
    }
}
