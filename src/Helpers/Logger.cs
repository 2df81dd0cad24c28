using System;
using System.IO;
using System.Windows;

namespace ObvoTix.Helpers
{
    /// <summary>
    /// Writes errors and warnings to a daily log file under C:\Dradebex\Logs (the temp folder
    /// off Windows). Never throws: it is called from the fatal-error handlers.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new();

        public static string LogDirectory { get; } = OperatingSystem.IsWindows()
            ? @"C:\Dradebex\Logs"
            : Path.Combine(Path.GetTempPath(), "Dradebex", "Logs");

        public static void LogError(Exception ex) => Write("ERROR", ex?.ToString() ?? "(no exception)");

        public static void LogWarning(string message) => Write("WARN", message);

        public static void ShowErrorDialog(Exception ex, string title, string? message = null)
        {
            LogError(ex);
            try
            {
                MessageBox.Show($"{message ?? "An error occurred."}\n\n{ex?.Message}", title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                // No UI available: the error is already in the log.
            }
        }

        private static void Write(string level, string text)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogDirectory);
                    var file = Path.Combine(LogDirectory, $"log_{DateTime.Now:yyyyMMdd}.txt");
                    File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {text}{Environment.NewLine}");
                }
            }
            catch
            {
                // Logging must never throw.
            }
        }
    }
}
