/*
 * Turns a FolderTag value into a short label with an emoji in front for display. The converter
 * works one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

namespace DiskSpaceCleaner.Converters
{
    /// <summary>
    /// Converter to get display text for folder tag.
    /// </summary>
    public class FolderTagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FolderTag tag)
            {
                // Several labels add U+FE0F after the symbol, which asks for the emoji form rather
                // than the text form. The discard arm catches numeric values outside the declared
                // members and shows them as an empty string.
                return tag switch
                {
                    FolderTag.Pictures => "📷 Pictures",
                    FolderTag.Documents => "📄 Documents",
                    FolderTag.Program => "⚙\uFE0F Program",
                    FolderTag.AppData => "🛠\uFE0F AppData",
                    FolderTag.Database => "🗄\uFE0F Database",
                    FolderTag.Cache => "🗃\uFE0F Cache",
                    FolderTag.Video => "🎬 Video",
                    FolderTag.Audio => "🎵 Audio",
                    FolderTag.Archives => "📦 Archives",
                    FolderTag.System => "💻 System",
                    FolderTag.Downloads => "⬇\uFE0F Downloads",
                    FolderTag.Unknown => "❓ Unknown",
                    _ => ""
                };
            }
            // Null input, or a value that is not a FolderTag, shows no label.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
