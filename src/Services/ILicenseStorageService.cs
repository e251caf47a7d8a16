using System.Text.Json;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for storing and retrieving license information.
    /// </summary>
    public interface ILicenseStorageService
    {
        /// <summary>
        /// Saves license information to storage (encrypted).
        /// </summary>
        void SaveLicense(LicenseInfo licenseInfo);

        /// <summary>
        /// Loads license information from storage (decrypted).
        /// </summary>
        LicenseInfo LoadLicense();

        /// <summary>
        /// Deletes stored license information.
        /// </summary>
        void DeleteLicense();

        /// <summary>
        /// Checks if license file exists.
        /// </summary>
        bool LicenseExists();
    }
}
