using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for managing folder descriptions.
    /// </summary>
    public interface IFolderDescriptionService
    {
        /// <summary>
        /// Finds matching description for a folder path using pattern matching.
        /// </summary>
        Task<FolderDescription?> FindMatchingDescriptionAsync(string folderPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves or updates a folder description.
        /// </summary>
        Task SaveDescriptionAsync(string pathPattern, string description, string recommendation, bool isFromAI, string? tag = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads all folder descriptions to external API for backup and sync.
        /// </summary>
        Task<bool> UploadDescriptionsToExternalApiAsync(List<FolderDescription> descriptions, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads a single folder description to external API.
        /// Used for real-time sync when AI answers a query.
        /// </summary>
        Task<bool> UploadSingleDescriptionAsync(FolderDescription description, CancellationToken cancellationToken = default);

        /// <summary>
        /// Syncs folder descriptions from external API (one-way: external → local).
        /// </summary>
        Task<int> SyncDescriptionsFromExternalApiAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all folder descriptions.
        /// </summary>
        Task<List<FolderDescription>> GetAllDescriptionsAsync(CancellationToken cancellationToken = default);
    }
}
