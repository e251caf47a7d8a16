/*
 * Maps a percentage onto a brush in four bands, from green through yellow and orange to red, with
 * gray for input it cannot read.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to get color based on percentage value.
    /// </summary>
    public class PercentageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double percentage)
            {
                // Each lower bound belongs to the band above it: 24.9 is green, 25 is yellow, 74.9
                // is orange, and 75 or more, including values above 100, is red. Negative values
                // are green, and NaN fails every test and ends up red.
                if (percentage < 25)
                    return new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                if (percentage < 50)
                    return new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07)); // Yellow
                if (percentage < 75)
                    return new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)); // Orange
                
                return new SolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36)); // Red
            }
            // Only a boxed double passes the check, so an int such as 50 also gets gray.
            return new SolidColorBrush(Colors.Gray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
