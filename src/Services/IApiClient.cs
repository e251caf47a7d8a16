using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Client service for calling backend API endpoints.
    /// Handles activation, database sync, and other API operations.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// Validates an activation key against the backend API.
        /// Sends hardware fingerprint and receives license status.
        /// </summary>
        Task<ActivationResponse?> ValidateActivationKeyAsync(ActivationRequest request);

        /// <summary>
        /// Uploads folder names to backend API for analysis and pattern discovery.
        /// </summary>
        Task<ApiResponse?> UploadFolderNamesAsync(UploadFolderNamesRequest request);

        /// <summary>
        /// Downloads latest database updates from backend API.
        /// </summary>
        Task<DownloadDbUpdateResponse?> DownloadDatabaseUpdatesAsync(DownloadDbUpdateRequest request);

        /// <summary>
        /// Uploads a single folder description (AI-generated or user-updated).
        /// </summary>
        Task<ApiResponse?> UploadFolderDescriptionAsync(UploadFolderDescriptionRequest request);

        /// <summary>
        /// Downloads latest folder descriptions from backend API.
        /// </summary>
        Task<DownloadFolderDescriptionsResponse?> DownloadFolderDescriptionsAsync();

        /// <summary>
        /// Downloads latest migration suggestions from backend API.
        /// </summary>
        Task<DownloadMigrationSuggestionsResponse?> DownloadMigrationSuggestionsAsync();

        /// <summary>
        /// Uploads a single migration suggestion to backend API.
        /// </summary>
        Task<ApiResponse?> UploadMigrationSuggestionAsync(UploadMigrationSuggestionRequest request);

        /// <summary>
        /// Fetches migration suggestions from the backend API.
        /// Returns the suggestions array from the response.
        /// </summary>
        Task<List<MigrationSuggestionDto>?> FetchMigrationSuggestionsAsync();
    }
}
