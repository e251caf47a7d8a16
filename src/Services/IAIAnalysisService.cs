using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for AI-powered analysis using OpenAI-compatible API.
    /// </summary>
    public interface IAIAnalysisService
    {
        /// <summary>
        /// Checks if AI feature is enabled and configured.
        /// </summary>
        Task<bool> IsEnabledAsync();

        /// <summary>
        /// Gets the current AI model being used.
        /// </summary>
        Task<string?> GetCurrentModelAsync();

        /// <summary>
        /// Sends a directory command request and returns the action decision.
        /// Determines whether to scan directly, explore subdirectories, or expand and explore.
        /// </summary>
        /// <param name="request">Directory information including path, sizes, and subdirectories.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Command response with action decision (SCAN, EXPLORE, or EXPAND).</returns>
        Task<AICommandResponse?> SendDirectoryCommandAsync(AIDirectoryRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a migration analysis request and returns matching migration suggestions.
        /// Matches folder paths against the semantic migration dictionary.
        /// </summary>
        /// <param name="request">Folder information including path, name, and context.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Migration response with matching path patterns from the dictionary.</returns>
        Task<AIMigrationResponse?> SendMigrationAnalysisAsync(AIMigrationRequest request, CancellationToken cancellationToken = default);
    }
}
