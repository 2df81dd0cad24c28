/*
 * WPF converter that ties a status string to a checked state. It yields true when the status
 * equals the converter parameter, ignoring case. Checking a control writes the parameter back as
 * the status.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObvoTix.Helpers
{
    public class StatusToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = value?.ToString();
            string expected = parameter?.ToString();
            return string.Equals(status, expected, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? isChecked = value as bool?;
            // Unchecking, or any non-bool value, returns DoNothing so the bound status stays
            // unchanged. A null parameter writes "ACTIVE".
            if (isChecked != true)
            {
                return Binding.DoNothing;
            }
            return parameter?.ToString() ?? "ACTIVE";
        }
    }
}
