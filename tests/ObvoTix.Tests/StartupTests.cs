/*
 * Uses the shared API server fixture to check that its /health endpoint returns 200 and that the
 * app's current API client targets the same root.
 */
using System.Net;
using Xunit;

namespace ObvoTix.Tests;

[Collection(ApiCollection.Name)]
public class StartupTests
{
    private readonly ApiServerFixture _server;

    public StartupTests(ApiServerFixture server) => _server = server;

    [Fact]
    public async Task HealthCheckAnswersAtTheConfiguredAddress()
    {
        // App.IsApiAvailable pings {LocalApiBaseUrl}/health; the factory's client shares that root.
        using var http = new HttpClient();
        var response = await http.GetAsync($"{_server.BaseUrl}/health");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The expected root ends in a slash, so relative request paths resolve beneath it instead
        // of replacing its last segment.
        Assert.Equal(new Uri(_server.BaseUrl + "/"), ObvoTix.Services.ApiClientFactory.GetCurrentClient().BaseAddress);
    }
}
