using Microsoft.AspNetCore.Builder;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Starts stubs/SchoolApi in-process at ApiSettings:LocalApiBaseUrl, read from the
/// appsettings.json the program ships, so the program's own clients reach it.
/// </summary>
public sealed class ApiServerFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public string BaseUrl { get; } = ObvoTix.AppConfig.Config["ApiSettings:LocalApiBaseUrl"]!;

    public async Task InitializeAsync()
    {
        _app = SchoolApi.Program.Build(new[] { "--urls", BaseUrl });
        await _app.StartAsync();
    }

    public async Task DisposeAsync()
    {
        if (_app != null)
            await _app.DisposeAsync();
    }
}

[CollectionDefinition(Name)]
public sealed class ApiCollection : ICollectionFixture<ApiServerFixture>
{
    public const string Name = "api";
}
