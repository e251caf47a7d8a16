using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Models.AutoClean;
using Microsoft.Extensions.Logging;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Auto Clean service: scans and cleans the system caches, temporary files and leftovers
    /// </summary>
    public partial class AutoCleanService : IAutoCleanService
    {
        private readonly AdvancedCleanupService _advancedCleanup;

        /// <summary>
        /// The validator is optional and defaults to null, so the licence field may be null and any
        /// licence check must allow for that.
        /// </summary>
        public AutoCleanService(ILicenseValidationService licenseValidationService = null)
        {
            // Each instance builds its own cleanup component rather than receiving one from the
            // caller.
            _advancedCleanup = new AdvancedCleanupService();
            _licenseValidationService = licenseValidationService;
        }
    }
}
