// SCAFFOLD: replaced by the real helper.
using System.Windows;

namespace DiskSpaceCleaner.Views
{
    public static class ColumnWidthHelper
    {
        public static void SetCheckBoxWidth(DependencyObject o, double v) { }
        public static void SetNameWidth(DependencyObject o, double v) { }
        public static void SetSizeWidth(DependencyObject o, double v) { }
        public static void SetPercentageWidth(DependencyObject o, double v) { }
        public static void SetFilesWidth(DependencyObject o, double v) { }
        public static void SetTagWidth(DependencyObject o, double v) { }
        public static void SetDescriptionWidth(DependencyObject o, double v) { }
        public static void SetRecommendationWidth(DependencyObject o, double v) { }
    }
}
