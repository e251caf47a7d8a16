using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service interface for auto-clean categories including temp files, cache, applications, etc.
    /// </summary>
    public interface IAutoCleanService
    {
        /// <summary>
        /// Gets all available cleanup items from all categories.
        /// </summary>
        List<CleanupItem> GetAllCleanupItems();

        /// <summary>
        /// Scans a cleanup item and updates its SizeReadable property.
        /// </summary>
        /// <param name="item">The cleanup item to scan.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Total size in bytes.</returns>
        Task<long> ScanCleanupItemAsync(CleanupItem item, CancellationToken cancellationToken = default);

        /// <summary>
        /// Executes cleanup for a specific cleanup item.
        /// </summary>
        /// <param name="item">The cleanup item to clean.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if cleanup succeeded, false otherwise.</returns>
        Task<bool> ExecuteCleanupItemAsync(CleanupItem item, CancellationToken cancellationToken = default);

        /// <summary>
        /// Scans multiple cleanup items in parallel.
        /// </summary>
        /// <param name="items">Items to scan.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task ScanMultipleItemsAsync(IEnumerable<CleanupItem> items, CancellationToken cancellationToken = default);

        /// <summary>
        /// Executes cleanup for multiple cleanup items in parallel.
        /// </summary>
        /// <param name="items">Items to clean.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Dictionary with cleanup results and the names of the items that need a restart.</returns>
        Task<(Dictionary<string, bool> Results, List<string> RequiresReboot)> ExecuteMultipleCleanupAsync(
            IEnumerable<CleanupItem> items,
            CancellationToken cancellationToken = default);
    }
}
