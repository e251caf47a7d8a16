using System;
using System.Globalization;
using System.Windows.Data;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to show a byte count as a size with a unit (1536 gives "1.5 KB").
    /// </summary>
    public class BytesToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = value is long bytes ? bytes : 0;
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                unit++;
                size /= 1024;
            }
            return $"{size:0.##} {units[unit]}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
