using System.Threading.Tasks;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for checking if .NET 6.0 Desktop Runtime is installed.
    /// </summary>
    public interface IDotNetRuntimeCheckService
    {
        /// <summary>
        /// Checks if .NET 6.0 Desktop Runtime is installed.
        /// </summary>
        /// <returns>True if .NET 6.0 Desktop Runtime is installed, false otherwise.</returns>
        Task<bool> IsNetRuntime6InstalledAsync();

        /// <summary>
        /// Gets the download URL for .NET 6.0 Desktop Runtime.
        /// </summary>
        /// <returns>Download URL for .NET 6.0 Desktop Runtime x64 installer.</returns>
        string GetDownloadUrl();
    }
}
