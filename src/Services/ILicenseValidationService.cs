using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for validating license activation.
    /// </summary>
    public interface ILicenseValidationService
    {
        /// <summary>
        /// Activates license by validating via external API and storing approved license.
        /// Follows strict flow: validates via API → stores approved → re-validates on startup.
        /// </summary>
        Task<ActivationResponse> ActivateLicenseAsync(string licenseKey);

        /// <summary>
        /// Validates if current hardware ID matches stored ID.
        /// Used for re-validation on startup (if hardware changed, switch to free).
        /// Compares hardware_id (concatenated) first, falls back to hardware_fingerprint_hash for legacy licenses.
        /// </summary>
        bool ValidateHardwareMatch();

        /// <summary>
        /// Gets current license information.
        /// </summary>
        LicenseInfo GetCurrentLicense();

        /// <summary>
        /// Checks if current license is valid (not expired and hardware matches).
        /// Used by feature gate to block premium features if invalid.
        /// </summary>
        bool IsLicenseValid();

        /// <summary>
        /// Deactivates current license (removes activation, returns to Free plan).
        /// </summary>
        void DeactivateLicense();
    }
}
