/*
 * Renders the application's main window to PNG files in Help/Images under the app's base
 * directory. CaptureWindowToFile does the drawing and encoding; the other methods build file paths
 * from a name, and can list existing captures or look up a capture's path. CaptureAllScreens
 * writes one file per mapping key without changing what the window shows, so each file is a render
 * of the main window at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ObvoTix.Helpers
{
    public static class ScreenshotHelper
    {
        /// <summary>
        /// Each key becomes a PNG file name in CaptureAllScreens, for example "marks_entry.png".
        /// </summary>
        private static readonly Dictionary<string, string> ScreenCaptureMapping = new Dictionary<string, string>
        {
            { "login", "Login Screen" },
            { "dashboard", "Main Assessment Dashboard" },
            { "enrollment", "Enrollment Dashboard" },
            { "attendance", "Attendance Dashboard" },
            { "finance", "Finance Dashboard" },
            { "admin", "Admin Dashboard" },
            { "marks_entry", "Marks Entry Screen" },
            { "student_search", "Student Search" },
            { "new_student", "New Student Registration" },
            { "attendance_entry", "Daily Attendance Entry" },
            { "payment_entry", "Payment Recording" }
        };

        public static List<string> CaptureAllScreens()
        {
            var captured = new List<string>();
            // Both this method and CaptureWindowToFile create the folder if it is missing.
            var imagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Images");

            if (!Directory.Exists(imagesPath))
            {
                Directory.CreateDirectory(imagesPath);
            }

            try
            {
                var mainWindow = System.Windows.Application.Current.MainWindow;
                if (mainWindow == null)
                {
                    // With no main window the user is told, and an empty list is returned without
                    // writing any files.
                    System.Windows.MessageBox.Show("No main window found. Please ensure the application is running.", "Capture Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return captured;
                }

                foreach (var kvp in ScreenCaptureMapping)
                {
                    // A failure on one file is swallowed so the other captures still run; the
                    // returned list and the reported count include only files that were written.
                    try
                    {
                        var filePath = Path.Combine(imagesPath, $"{kvp.Key}.png");
                        CaptureWindowToFile(mainWindow, filePath);
                        captured.Add(filePath);
                    }
                    catch { }
                }

                System.Windows.MessageBox.Show($"Captured {captured.Count} screenshots to:\n{imagesPath}", "Screenshots Captured", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Errors outside the per-file loop are shown to the user; the files captured so
                // far are still returned.
                System.Windows.MessageBox.Show($"Failed to capture screenshots: {ex.Message}", "Capture Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return captured;
        }

        public static void CaptureWindowToFile(Window window, string filePath)
        {
            // Actual sizes are truncated to whole pixels; before layout they are zero, so the
            // declared Width and Height are used instead.
            var width = (int)window.ActualWidth;
            var height = (int)window.ActualHeight;

            if (width <= 0 || height <= 0)
            {
                width = (int)window.Width;
                height = (int)window.Height;
            }

            // At 96 DPI one pixel equals one device-independent unit, so the image is at the
            // window's logical size whatever the screen scaling.
            var renderTarget = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);

            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                // The window is painted through a VisualBrush into a rectangle of the same size at
                // the origin of the drawing visual.
                var visualBrush = new VisualBrush(window);
                context.DrawRectangle(visualBrush, null, new Rect(0, 0, width, height));
            }

            renderTarget.Render(drawingVisual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTarget));

            var directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // File.Create overwrites any earlier capture with the same name.
            using (var fileStream = File.Create(filePath))
            {
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Captures the main window to "&lt;name&gt;.png" and returns the full path. Unlike
        /// CaptureAllScreens, it neither checks for a missing window nor catches errors.
        /// </summary>
        public static string CaptureCurrentScreen(string screenshotName)
        {
            var imagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Images");
            if (!Directory.Exists(imagesPath))
            {
                Directory.CreateDirectory(imagesPath);
            }

            var filePath = Path.Combine(imagesPath, $"{screenshotName}.png");
            CaptureWindowToFile(System.Windows.Application.Current.MainWindow, filePath);
            return filePath;
        }

        /// <summary>
        /// Returns file names without the ".png" extension, or an empty list when the folder does
        /// not exist.
        /// </summary>
        public static List<string> GetExistingScreenshots()
        {
            var imagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Images");
            var existing = new List<string>();

            if (Directory.Exists(imagesPath))
            {
                existing = Directory.GetFiles(imagesPath, "*.png")
                    .Select(f => Path.GetFileNameWithoutExtension(f))
                    .ToList();
            }

            return existing;
        }

        /// <summary>
        /// Builds the expected path only; the file may not exist.
        /// </summary>
        public static string GetScreenshotPath(string screenshotName)
        {
            return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Images"), $"{screenshotName}.png");
        }
    }
}
