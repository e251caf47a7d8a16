using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for exploring directory subdirectories and calculating folder sizes.
    /// </summary>
    public interface IFolderExplorationService
    {
        /// <summary>
        /// Gets top N subdirectories sorted by size (descending).
        /// Calculates accurate folder sizes using efficient parallel scanning with early termination.
        /// </summary>
        /// <param name="path">Parent directory path.</param>
        /// <param name="maxCount">Maximum number of subdirectories to return (default: 5).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of subdirectories with size information, sorted by largest first.</returns>
        Task<List<AIDirectoryInfo>> GetTopSubdirectoriesAsync(string path, int maxCount = 5, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets multi-level subdirectories sorted by size (descending).
        /// Explores subdirectories recursively up to maxDepth levels deep.
        /// Calculates accurate folder sizes using efficient parallel scanning with early termination.
        /// </summary>
        /// <param name="path">Parent directory path.</param>
        /// <param name="maxDepth">Maximum depth to explore (1 = direct subdirectories only, 2 = subdirectories of subdirectories, etc.).</param>
        /// <param name="maxCount">Maximum number of subdirectories to return (default: 5).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of subdirectories with size information, sorted by largest first.</returns>
        Task<List<AIDirectoryInfo>> GetMultiLevelSubdirectoriesAsync(string path, int maxDepth = 2, int maxCount = 5, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets extension summary for a directory showing file types and counts.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Dictionary mapping extension to file count, sorted by count (descending).</returns>
        Task<Dictionary<string, int>> GetExtensionSummaryAsync(string path, CancellationToken cancellationToken = default);
    }
}
