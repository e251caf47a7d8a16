using System.Globalization;
using System.Resources;

namespace DiskSpaceCleaner.Resources.Localization
{
    /// <summary>
    /// Gives the program's text for a key from Strings.resx, formatted with the arguments given.
    /// </summary>
    public class LocalizationManager
    {
        private readonly ResourceManager _resourceManager =
            new("DiskSpaceCleaner.Resources.Localization.Strings", typeof(LocalizationManager).Assembly);

        public static LocalizationManager Instance { get; } = new();

        private LocalizationManager()
        {
        }

        /// <summary>
        /// The text of a key, for XAML bindings such as the content list's column headers.
        /// </summary>
        public string this[string key] => GetString(key);

        /// <summary>
        /// A key without text gives the key itself.
        /// </summary>
        public string GetString(string key, params object[] args)
        {
            var text = _resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
            return args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
        }
    }
}
