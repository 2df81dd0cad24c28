/*
 * Makes an element visible only when its bound value is a string equal to "Pending" in any letter
 * case; null, non-string or other values give Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObvoTix.Pages.Admin
{
    public class PendingStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = value as string;
            if (status != null && status.Equals("Pending", StringComparison.OrdinalIgnoreCase))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
