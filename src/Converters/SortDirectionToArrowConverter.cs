/*
 * Shows an up or down arrow in a column header only when that header is the current sort column,
 * with the direction taken from a bound flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to convert sort direction to arrow symbol.
    /// </summary>
    public class SortDirectionToArrowConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs exactly three bound values in the order header text, sort key and ascending
            // flag. Any other count or type, such as an unresolved binding value, gives no arrow.
            if (values.Length != 3 || 
                values[0] is not string columnHeader || 
                values[1] is not string sortBy ||
                values[2] is not bool sortAscending)
            {
                return string.Empty;
            }

            // Only show arrow if this is the sorted column
            if (columnHeader != sortBy)
            {
                // The string comparison is ordinal and case-sensitive, so "Size" and "size" count
                // as different columns.
                return string.Empty;
            }

            return sortAscending ? "▲" : "▼";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
