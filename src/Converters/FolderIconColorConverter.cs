using System;
using System.Globalization;
using System.Windows.Data;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to get folder icon color based on description source (Database/AI/None).
    /// Returns color for folder icon: blue for Description, black otherwise.
    /// </summary>
    public class FolderIconColorConverter : IValueConverter
    {
        /// <summary>
        /// Database and AI sources both give the same blue, so the icon only shows whether any
        /// description exists, not where it came from. A new brush is built on every call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DescriptionSource source)
            {
                return source switch
                {
                    DescriptionSource.AI => new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0, 128, 255)), // Blue for any description (AI or Database)
                    DescriptionSource.Database => new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0, 128, 255)), // Blue for any description (AI or Database)
                    _ => new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0, 0, 0)) // Black for None/Unknown
                };
            }

            // Non-enum input, including null or an unset binding, falls back to black rather than
            // throwing.
            return new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0, 0, 0)); // Black default
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; bindings must not use TwoWay mode or this throws.
            throw new NotImplementedException();
        }
    }
}
