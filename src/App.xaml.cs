/*
 * Drives desktop startup and shutdown. Global crash handlers are attached first. A splash screen
 * then reports progress while a background update download starts and the local API's health
 * endpoint is probed. On success, a login window becomes the main window. Startup errors and any
 * later unhandled exception end in HandleFatalError, which logs, tries to show a message and exits
 * with code 1. On exit, a downloaded installer is launched silently if the update service reports
 * one ready. On each successful start, CheckForSuccessfulUpdate compares the stored last-launched
 * version with the running one to show a one-time welcome.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Net.Http;
using System.Diagnostics;
using ObvoTix.Helpers;
using System.Windows.Threading;

namespace ObvoTix
{
    public partial class App : Application
    {
        /// <summary>
        /// The override is async void, so an exception thrown before the try below (splash
        /// creation, config reads) is posted to the dispatcher and reaches the
        /// DispatcherUnhandledException handler registered first.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Handlers are attached before anything else, so failures in the splash, config read
            // or update start are routed to HandleFatalError.
            RegisterGlobalExceptionHandlers();

            SplashScreen splash = new SplashScreen();
            splash.Show();
            // This call is not awaited, so the update check runs alongside startup. OnExit later
            // reads this service's UpdateReady and DownloadedFilePath to decide whether to launch
            // an installer.
            Services.Updates.BackgroundUpdateService.CheckAndDownloadSilentlyAsync();

            // IsApiAvailable builds its health URL from this same key, so the splash shows the
            // server that is actually probed.
            var server = AppConfig.Config["ApiSettings:LocalApiBaseUrl"];
            splash.SetServer(server);


            splash.UpdateStatus("Starting application...", 10);

            try
            {
                splash.UpdateStatus("Starting application...", 10);

                // Each awaited delay hands control back to the dispatcher, letting the splash
                // repaint with the latest status before the next step.
                await Task.Delay(300);

                // QuestPDF free license must be set once at startup.
                QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

                // Use Local API for desktop
                Services.ApiClientFactory.CurrentEndpoint = Services.ApiClientFactory.ApiEndpoint.Local;

                splash.UpdateStatus("Connecting to server...", 40);

                

                 splash.UpdateStatus("Checking for updates...", 25);

                // False covers a non-success status as well as any exception IsApiAvailable
                // caught. Shutdown followed by return skips the login window and the update
                // welcome check.
                if (!await IsApiAvailable())
                {
                    splash.Close();
                    MessageBox.Show("Cannot connect to SchoolEasy server.");
                    Shutdown();
                    return;
                }

                splash.UpdateStatus("Loading system modules...", 70);

                await Task.Delay(500);

                splash.UpdateStatus("Opening application...", 90);

                await Task.Delay(300);

                var login = new LoginWindow();

                MainWindow = login;

                splash.Close();

                login.Show();
            }
            catch (Exception ex)
            {
                // HandleFatalError ends the process, so CheckForSuccessfulUpdate below runs only
                // after the login window has been shown.
                splash.Close();
                HandleFatalError("Application failed to start.", ex);
            }

            CheckForSuccessfulUpdate();
        }

        /// <summary>
        /// Covers three sources: exceptions on the UI thread, exceptions on any other thread that
        /// reach the AppDomain, and faulted tasks whose exception was never observed. Each one ends
        /// in HandleFatalError.
        /// </summary>
        private void RegisterGlobalExceptionHandlers()
        {
            DispatcherUnhandledException += (s, e) =>
            {
                HandleFatalError("Unexpected UI error.", e.Exception);
                e.Handled = true;
            };

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // ExceptionObject is typed object and need not be an Exception. The as-cast then
                // yields null, which HandleFatalError replaces with an exception built from the
                // message.
                HandleFatalError("Fatal application error.", e.ExceptionObject as Exception);
            };

            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                HandleFatalError("Background task error.", e.Exception);
                // Marks the task's exception as observed.
                e.SetObserved();
            };
        }


        /// <summary>
        /// Shared end point for startup failures and all three global handlers. It logs, attempts a
        /// message box, then calls Environment.Exit(1), which terminates the process and does not
        /// return to the caller.
        /// </summary>
        private void HandleFatalError(string message, Exception ex)
        {
            Logger.LogError(ex ?? new Exception(message));

            try
            {
                MessageBox.Show(
                    message + "\n\nSee log file in:\nC:\\Dradebex\\Logs",
                    "Dradebex Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch
            {
                // UI may not even exist if startup failed early
            }

            Environment.Exit(1);
        }

        /// <summary>
        /// Verifies that the configured API server is reachable before opening the login screen.
        /// </summary>
        private async Task<bool> IsApiAvailable()
        {
            try
            {
                // A new client is created per call and disposed when the method returns. The
                // 20-second Timeout surfaces as TaskCanceledException, which is handled below.
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(20);

                var baseUrl = AppConfig.Config["ApiSettings:LocalApiBaseUrl"];

                // The path is appended as text, e.g. a base of "x" requests "x/health". Any 2xx
                // status counts as available; any other status returns false without a message
                // here.
                var response = await client.GetAsync($"{baseUrl}/health");

                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException ex)
            {
                // Network-level failure, such as an unreachable host or refused connection. It is
                // shown with the configured server and the error text, then reported as
                // unavailable.
                Logger.LogError(ex);

                MessageBox.Show(
                    $"Cannot connect to SchoolEasy server.\n\n" +
                    $"Server: {AppConfig.Config["ApiSettings:LocalApiBaseUrl"]}\n\n" +
                    $"Error: {ex.Message}",
                    "Connection Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return false;
            }
            catch (TaskCanceledException ex)
            {
                // Reached when the 20-second timeout elapses, since HttpClient reports timeouts as
                // TaskCanceledException.
                Logger.LogError(ex);

                MessageBox.Show(
                    "Connection to server timed out.\n\nServer: " +
                    AppConfig.Config["ApiSettings:LocalApiBaseUrl"],
                    "Timeout",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return false;
            }
            catch (Exception ex)
            {
                // Anything else, such as a missing or malformed base URL from configuration, is
                // logged and treated as unavailable.
                Logger.LogError(ex);

                MessageBox.Show(
                    "Unexpected error:\n" + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return false;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Both conditions must hold, because the flag alone does not guarantee the
                // downloaded file still exists. The installer is started with switches asking for
                // a silent run with no message boxes and no restart, and UseShellExecute lets the
                // shell launch the file.
                if (Services.Updates.BackgroundUpdateService.UpdateReady &&
                    System.IO.File.Exists(Services.Updates.BackgroundUpdateService.DownloadedFilePath))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Services.Updates.BackgroundUpdateService.DownloadedFilePath,
                        Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART",
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                // A failed launch is only logged, so shutdown still completes through base.OnExit.
                Logger.LogError(ex);
            }

            base.OnExit(e);
        }

        /// <summary>
        /// Shows a welcome message after a successful installer update.
        /// </summary>
        private void CheckForSuccessfulUpdate()
        {
            var currentVersion = System.Reflection.Assembly.GetExecutingAssembly()
                .GetName().Version?.ToString() ?? "";

            // User settings are kept per version: after an installer update, carry the previous
            // version's over first so the last launched version is known.
            if (string.IsNullOrWhiteSpace(AppSettings.LastLaunchedVersion))
                ObvoTix.Properties.Settings.Default.Upgrade();

            var lastVersion = AppSettings.LastLaunchedVersion;

            if (!string.IsNullOrWhiteSpace(lastVersion) &&
                lastVersion != currentVersion)
            {
                // InvokeAsync queues the notification on the dispatcher instead of showing it
                // inline.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Services.NotificationService.ShowSuccess(
                        "Update Complete",
                        $"Welcome to SchoolEasy {currentVersion}. The application was updated successfully.");
                });
            }

            // The setter saves immediately, so the next start with the same version finds a match
            // and shows nothing.
            AppSettings.LastLaunchedVersion = currentVersion;
        }
    }
}
