using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Multi-value converter that converts multiple boolean values to visibility.
    /// Returns Visible if all values are true, Collapsed otherwise.
    /// </summary>
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// An empty value list counts as hidden, not as vacuously true.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return Visibility.Collapsed;

            // Any null, non-bool or UnsetValue entry collapses the element, so a pending binding
            // keeps it hidden.
            return values.All(v => v is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
