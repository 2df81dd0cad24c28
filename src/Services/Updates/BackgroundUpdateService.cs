/*
 * Checks for a newer release, tells the user about it, downloads the installer into a folder under
 * local application data and publishes the outcome through the static properties.
 * CheckAndDownloadSilentlyAsync drives the flow. DownloadUpdateAsync reports a failure by
 * returning an empty string instead of throwing. PendingUpdate and UpdateReady are set only after
 * a file has been written.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ObvoTix.Helpers;

namespace ObvoTix.Services.Updates
{
    public static class BackgroundUpdateService
    {
        public static bool UpdateReady { get; private set; } = false;
        public static UpdateInfo? PendingUpdate { get; private set; }
        public static string DownloadedFilePath { get; private set; } = "";

        public static async Task CheckAndDownloadSilentlyAsync()
        {
            try
            {
                var update = await UpdateService.CheckForUpdateAsync();
                // A null result means no update is offered, so nothing is shown or downloaded.
                if (update == null) return;

                // Show notification that update is available
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The dispatcher call is not awaited, so the download starts without waiting
                    // for this notification.
                    var title = "Update Available";
                    var message = $"SchoolEasy {update.LatestVersion} is available.{(string.IsNullOrWhiteSpace(update.ReleaseNotes) ? "" : "\n\n" + update.ReleaseNotes)}\n\nDownloading in background...";

                    NotificationService.ShowInfo(title, message);
                });

                // Download silently in background
                DownloadedFilePath = await DownloadUpdateAsync(update);

                // An empty path means DownloadUpdateAsync has already logged and reported the
                // failure, so the ready state stays unset.
                if (!string.IsNullOrWhiteSpace(DownloadedFilePath))
                {
                    PendingUpdate = update;
                    UpdateReady = true;

                    // Show notification that update is ready
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        NotificationService.ShowSuccess("Update Ready",
                            $"SchoolEasy {update.LatestVersion} has been downloaded and will be installed when you close the application.");
                    });
                }
            }
            catch (Exception ex)
            {
                // This catches failures from the update check itself, because DownloadUpdateAsync
                // handles its own errors.
                Helpers.Logger.LogError(ex);
                // Silent failure - don't bother the user with download errors
            }
        }

        private static async Task<string> DownloadUpdateAsync(UpdateInfo update)
        {
            try
            {
                var downloadUrl = update.DownloadUrl;
                if (string.IsNullOrWhiteSpace(downloadUrl))
                    return "";

                var updateFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Bririrel", "SchoolEasy", "Updates");

                Directory.CreateDirectory(updateFolder);

                // A URL ending in /files/setup.exe gives setup.exe, while a path ending in a slash
                // gives an empty name and the versioned fallback. A relative URL makes the Uri
                // constructor throw into the catch below.
                var uriName = Path.GetFileName(new Uri(downloadUrl).LocalPath);
                if (string.IsNullOrWhiteSpace(uriName))
                    uriName = $"SchoolEasySetup_{update.LatestVersion}.exe";

                var downloadPath = Path.Combine(updateFolder, uriName);

                using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
                var bytes = await client.GetByteArrayAsync(downloadUrl);
                // The whole body is in memory and checked against the advertised size before
                // writing, so a mismatched response leaves no file.
                if (bytes.Length != update.FileSize)
                    throw new InvalidDataException($"Downloaded {bytes.Length} bytes, the update info says {update.FileSize}.");
                await File.WriteAllBytesAsync(downloadPath, bytes);

                return downloadPath;
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex);

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    NotificationService.ShowError("Update Failed",
                        $"SchoolEasy could not download the update.");
                });

                // The empty string tells the caller that no update is ready.
                return "";
            }
        }
    }
}
