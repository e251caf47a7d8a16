/*
 * Contract for long-running folder operations: deleting folders, moving a folder and leaving a
 * junction behind, checking a junction, and migrating with hard links. Progress is reported
 * through the ProgressUpdated event, and every operation except ValidateJunctionAsync takes a
 * CancellationToken.
 */
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Data.Entities;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for file and folder operations (delete, move, junction).
    /// </summary>
    public interface IFileOperationService
    {
        event EventHandler<FileOperationEventArgs>? ProgressUpdated;

        Task DeleteFoldersAsync(IEnumerable<FolderInfo> folders, CancellationToken cancellationToken);
        Task MoveFolderWithJunctionAsync(FolderInfo folder, string destinationPath, CancellationToken cancellationToken);
        Task<JunctionValidationResult> ValidateJunctionAsync(string path);
        Task<MigrationResult> MigrateWithHardLinkAsync(string sourcePath, string destinationRoot, CancellationToken cancellationToken);
    }
}
