using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for managing application language/localization.
    /// </summary>
    public interface ILanguageService
    {
        /// <summary>
        /// Gets the current application language code from settings (async).
        /// </summary>
        Task<string> GetCurrentLanguageAsync();

        /// <summary>
        /// Sets the application language.
        /// </summary>
        Task SetLanguageAsync(string languageCode);
    }
}
