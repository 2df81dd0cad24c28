/*
 * WPF converter that turns a path or pack URI string into a BitmapImage. A built-in default image
 * is used when the string is blank, the file is absent, or loading throws. Binding is one-way
 * only.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ObvoTix.Helpers
{
    public class StringToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string filePath = value?.ToString();

            if (string.IsNullOrWhiteSpace(filePath))
            {
                // Null, empty and whitespace-only values all get the default image.
                return new BitmapImage(new Uri("pack://application:,,,/Images/defaultMale.png"));
            }

            try
            {
                // Check if it's a pack:// URI (embedded resource)
                if (filePath.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                {
                    // Pack URIs are passed through unchanged, which allows images embedded in the
                    // assembly.
                    return new BitmapImage(new Uri(filePath));
                }
                // Check if it's a file path
                else if (File.Exists(filePath))
                {
                    // File.Exists also accepts relative paths, but UriKind.Absolute rejects them
                    // with an exception, so an existing relative path still ends up with the
                    // default image.
                    return new BitmapImage(new Uri(filePath, UriKind.Absolute));
                }
                else
                {
                    // Fallback to default image
                    return new BitmapImage(new Uri("pack://application:,,,/Images/defaultMale.png"));
                }
            }
            catch
            {
                // If anything fails, return default
                return new BitmapImage(new Uri("pack://application:,,,/Images/defaultMale.png"));
            }
        }

        /// <summary>
        /// Returning DoNothing leaves the source property unchanged when the target changes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
