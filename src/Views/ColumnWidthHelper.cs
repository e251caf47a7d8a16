using System.Windows;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// The widths of the folder tree's header columns. MainWindow sets them on itself; they are
    /// inherited, so every cell of the rows below binds its Width to its own value.
    /// </summary>
    public static class ColumnWidthHelper
    {
        /// <summary>
        /// The defaults are in device-independent units and hold until MainWindow sets its own
        /// values.
        /// </summary>
        public static readonly DependencyProperty CheckBoxWidthProperty = Register("CheckBoxWidth", 32);
        public static readonly DependencyProperty NameWidthProperty = Register("NameWidth", 320);
        public static readonly DependencyProperty SizeWidthProperty = Register("SizeWidth", 90);
        public static readonly DependencyProperty PercentageWidthProperty = Register("PercentageWidth", 110);
        public static readonly DependencyProperty FilesWidthProperty = Register("FilesWidth", 80);
        public static readonly DependencyProperty TagWidthProperty = Register("TagWidth", 120);
        public static readonly DependencyProperty DescriptionWidthProperty = Register("DescriptionWidth", 320);
        public static readonly DependencyProperty RecommendationWidthProperty = Register("RecommendationWidth", 240);

        /// <summary>
        /// Inherits makes a value set on the window reach every descendant, so cells need no named
        /// binding to the header. Without it, cells would see only these defaults. The default is
        /// passed as a double because a boxed int would not match typeof(double), and registration
        /// would throw.
        /// </summary>
        private static DependencyProperty Register(string name, double width) =>
            DependencyProperty.RegisterAttached(name, typeof(double), typeof(ColumnWidthHelper),
                new FrameworkPropertyMetadata(width, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// XAML needs a static GetX/SetX pair for each attached property, with X matching the name
        /// given to Register.
        /// </summary>
        public static double GetCheckBoxWidth(DependencyObject o) => (double)o.GetValue(CheckBoxWidthProperty);
        public static void SetCheckBoxWidth(DependencyObject o, double value) => o.SetValue(CheckBoxWidthProperty, value);
        public static double GetNameWidth(DependencyObject o) => (double)o.GetValue(NameWidthProperty);
        public static void SetNameWidth(DependencyObject o, double value) => o.SetValue(NameWidthProperty, value);
        public static double GetSizeWidth(DependencyObject o) => (double)o.GetValue(SizeWidthProperty);
        public static void SetSizeWidth(DependencyObject o, double value) => o.SetValue(SizeWidthProperty, value);
        public static double GetPercentageWidth(DependencyObject o) => (double)o.GetValue(PercentageWidthProperty);
        public static void SetPercentageWidth(DependencyObject o, double value) => o.SetValue(PercentageWidthProperty, value);
        public static double GetFilesWidth(DependencyObject o) => (double)o.GetValue(FilesWidthProperty);
        public static void SetFilesWidth(DependencyObject o, double value) => o.SetValue(FilesWidthProperty, value);
        public static double GetTagWidth(DependencyObject o) => (double)o.GetValue(TagWidthProperty);
        public static void SetTagWidth(DependencyObject o, double value) => o.SetValue(TagWidthProperty, value);
        public static double GetDescriptionWidth(DependencyObject o) => (double)o.GetValue(DescriptionWidthProperty);
        public static void SetDescriptionWidth(DependencyObject o, double value) => o.SetValue(DescriptionWidthProperty, value);
        public static double GetRecommendationWidth(DependencyObject o) => (double)o.GetValue(RecommendationWidthProperty);
        public static void SetRecommendationWidth(DependencyObject o, double value) => o.SetValue(RecommendationWidthProperty, value);
    }
}
