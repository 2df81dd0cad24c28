/*
 * Fetches update metadata, compares its version with the running assembly, and when the published
 * version is newer downloads the package into a temp folder without user interaction. The three
 * static properties are assigned only after the file is fully written, so a caller that sees
 * UpdateReady also gets a complete file path and info. Any failure, including an unparsable
 * version string, is logged and leaves earlier state unchanged.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace DradebexWpf068.Services.Updates
{
    public static class BackgroundUpdateService
    {
        private const string UpdateApiUrl = "https://updates.example/api/update";

        /// <summary>
        /// Set true only at the end of a successful download and never reset here.
        /// </summary>
        public static bool UpdateReady { get; private set; }
        public static UpdateInfo? PendingUpdate { get; private set; }
        public static string DownloadedFilePath { get; private set; } = "";

        public static async Task CheckAndDownloadSilentlyAsync()
        {
            try
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(60);

                var info = await client.GetFromJsonAsync<UpdateInfo>(UpdateApiUrl);
                if (info == null) return;

                // A missing assembly version falls back to 0.0.0, so any published version counts
                // as newer.
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version("0.0.0");
                var latestVersion = Version.Parse(info.LatestVersion);

                if (latestVersion <= currentVersion)
                    return;

                if (string.IsNullOrWhiteSpace(info.WpfUrl))
                    return;

                var tempDir = Path.Combine(Path.GetTempPath(), "SchoolEasyUpdates");
                Directory.CreateDirectory(tempDir);

                // The file name comes from the URL's path only, so a query string is dropped; for
                // example, a URL ending in /files/setup.exe?x=1 yields setup.exe.
                var fileName = Path.GetFileName(new Uri(info.WpfUrl).LocalPath);
                var downloadPath = Path.Combine(tempDir, fileName);

                var bytes = await client.GetByteArrayAsync(info.WpfUrl);
                await File.WriteAllBytesAsync(downloadPath, bytes);

                PendingUpdate = info;
                DownloadedFilePath = downloadPath;
                UpdateReady = true;
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex);
            }
        }
    }

    public class UpdateInfo
    {
        public string LatestVersion { get; set; } = "";

        public string WpfUrl { get; set; } = "";

        public string ApiUrl { get; set; } = "";

        public bool ForceUpdate { get; set; }

        public string ReleaseNotes { get; set; } = "";
    }
}
