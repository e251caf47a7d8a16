using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for syncing folder names to the backend database.
    /// Used for AI training and pattern discovery.
    /// </summary>
    public interface IDatabaseSyncService
    {
        /// <summary>
        /// Syncs folder names from the database to the backend API.
        /// Backend will parse folder names and match them against folder_safety_info patterns.
        /// </summary>
        Task SyncFolderSafetyInfoAsync();

        /// <summary>
        /// Syncs folder names along with their descriptions (when available) from the database to the backend API.
        /// </summary>
        Task UploadFolderNamesAsync(List<string> folderNames);
    }
}
