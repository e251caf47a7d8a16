/*
 * Turns an integer nesting depth into a left-only margin, so that deeper tree rows are pushed to
 * the right.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to convert folder level to indentation thickness.
    /// </summary>
    public class LevelToIndentConverter : IValueConverter
    {
        /// <summary>
        /// Each level adds 19 device-independent units; for example, level 3 gives a left margin of
        /// 57.
        /// </summary>
        private const double IndentSize = 19;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int level)
            {
                return new Thickness(level * IndentSize, 0, 0, 0);
            }
            // A null or non-int value gives no indent.
            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
