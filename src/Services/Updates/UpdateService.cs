using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace ObvoTix.Services.Updates;

/// <summary>
/// Mirrors the update server's JSON. Property names are fixed by the JsonPropertyName attributes,
/// not by the C# names.
/// </summary>
public class UpdateInfo
{
    [System.Text.Json.Serialization.JsonPropertyName("success")]
    public bool Success { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("product")]
    public string Product { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("latestVersion")]
    public string LatestVersion { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("releaseNotes")]
    public string ReleaseNotes { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("mandatory")]
    public bool Mandatory { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fileSize")]
    public long FileSize { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("publishedDate")]
    public DateTime PublishedDate { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fileName")]
    public string FileName { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; set; } = "";
}

/// <summary>
/// Handles checking for application updates from the license server.
/// </summary>
public static class UpdateService
{
    // URL that asks the update server for the SchoolEasy update info (appsettings.json).
    private static string? UpdateApiUrl => AppConfig.Config["UpdateSettings:UpdateApiUrl"];

    /// <summary>
    /// Checks if a new update is available by querying the server.
    /// Returns an UpdateInfo object if an update exists, otherwise null.
    /// </summary>
    public static async Task<UpdateInfo?> CheckForUpdateAsync()
    {
        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);

            // Any exception from the request or the JSON parsing is caught below and reported as
            // no update, so callers cannot tell a failure from an up-to-date install.
            var updateInfo = await client.GetFromJsonAsync<UpdateInfo>(UpdateApiUrl);

            if (updateInfo == null || !updateInfo.Success)
            {
                return null;
            }

            // 2. Get current application version
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version("0.0.0.0");

            // 3. Compare versions
            var latestVersion = NormalizeVersion(updateInfo.LatestVersion);
            
            if (latestVersion > currentVersion)
            {
                return updateInfo;
            }

            // No update available
            return null;
        }
        catch
        {
            // Silently fail on update check so it doesn't disrupt user workflow
            return null;
        }
    }

    // Helper method to handle version string comparison (e.g. "1.0" vs "1.0.0.0")
    private static Version NormalizeVersion(string version)
    {
        if (string.IsNullOrWhiteSpace(version)) return new Version("0.0.0.0");
        
        int segments = version.Split('.').Length;
        if (segments == 1) return new Version(version + ".0.0.0");
        if (segments == 2) return new Version(version + ".0.0");
        if (segments == 3) return new Version(version + ".0");
        return Version.Parse(version);
    }
}
