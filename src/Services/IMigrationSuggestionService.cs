using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for managing migration suggestions from the cloud API.
    /// </summary>
    public interface IMigrationSuggestionService
    {
        /// <summary>
        /// Finds a matching migration suggestion for a folder path.
        /// Prioritizes default migrations over existing ones.
        /// </summary>
        /// <param name="folderPath">Folder path to match.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Matching migration suggestion or null if not found.</returns>
        Task<MigrationSuggestion?> FindMatchingMigrationAsync(string folderPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Syncs migration suggestions from the cloud API and saves to database.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task SyncFromCloudAsync(CancellationToken cancellationToken = default);
    }
}
