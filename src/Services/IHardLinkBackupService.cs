using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service interface for managing hard link backups.
    /// </summary>
    public interface IHardLinkBackupService
    {
        /// <summary>
        /// Creates a backup and hard link for migrated folder.
        /// </summary>
        Task<HardLinkBackup> CreateBackupAsync(string sourcePath, string destinationPath, long fileSize);

        /// <summary>
        /// Gets all active hard link backups.
        /// </summary>
        Task<List<HardLinkBackup>> GetAllBackupsAsync();

        /// <summary>
        /// Restores a single folder from hard link backup and removes the hard link.
        /// </summary>
        Task<bool> RestoreHardLinkAsync(string backupId, IProgress<string>? progress = null);

        /// <summary>
        /// Restores all hard link backups.
        /// </summary>
        Task<int> RestoreAllHardLinksAsync(IProgress<string>? progress = null);

        /// <summary>
        /// Deletes a backup entry (removes hard link record from database).
        /// </summary>
        Task<bool> DeleteBackupAsync(string backupId);

        /// <summary>
        /// Relinks a hard link backup even if the local path/backup is missing.
        /// Attempts to restore files from the network location first (if accessible) before relinking.
        /// </summary>
        Task<bool> RelinkHardLinkAsync(string backupId);

        /// <summary>
        /// Scans all junction points and creates/updates hard link backup records.
        /// </summary>
        Task ScanJunctionPointsAsync();

        /// <summary>
        /// Syncs hard link backups from database to JSON file (for backup/sharing).
        /// </summary>
        Task SyncBackupsToJsonAsync();

        /// <summary>
        /// Loads hard link backups from JSON file and syncs to database (import existing file).
        /// </summary>
        Task LoadBackupsFromJsonAsync();
    }
}
