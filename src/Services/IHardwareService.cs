using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Management;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service interface for hardware detection.
    /// </summary>
    public interface IHardwareService
    {
        /// <summary>
        /// Generates unique hardware ID for activation and system summary using 4 components:
        /// 1) Physical disk volume serial, 2) Primary MAC/NIC serial, 3) Baseboard/Motherboard serial, 4) CPU type/name.
        /// </summary>
        string GetHardwareId();

        /// <summary>
        /// Checks if the specified drive letter is on an SSD.
        /// </summary>
        bool IsSSD(string driveLetter);

        /// <summary>
        /// Gets hardware fingerprint components separately for transparency and auditing.
        /// </summary>
        HardwareFingerprint GetHardwareFingerprintComponents(string? hashSalt = null);
    }
}
