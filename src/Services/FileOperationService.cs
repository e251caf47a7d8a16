using System.IO;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Deletes folders and moves them to another place leaving a junction. The work runs on a
/// thread-pool thread, so ProgressUpdated is raised there too.
/// </summary>
public class FileOperationService : IFileOperationService
{
    // Hidden and system entries are part of a folder too; links inside are not followed.
    private static readonly EnumerationOptions AllEntries = new() { RecurseSubdirectories = true, AttributesToSkip = 0 };

    private readonly ISymbolicLinkService _symbolicLinkService;
    private readonly IHardLinkBackupService _hardLinkBackupService;

    public event EventHandler<FileOperationEventArgs>? ProgressUpdated;

    public FileOperationService(ISymbolicLinkService symbolicLinkService, IHardLinkBackupService hardLinkBackupService)
    {
        _symbolicLinkService = symbolicLinkService;
        _hardLinkBackupService = hardLinkBackupService;
    }

    /// <summary>
    /// Deletes each folder with its contents; cancellation is checked between folders. A folder that
    /// is already gone (say, inside one deleted before) is counted as done.
    /// </summary>
    public Task DeleteFoldersAsync(IEnumerable<FolderInfo> folders, CancellationToken cancellationToken)
    {
        var paths = folders.Select(f => f.Path).ToList();
        return Task.Run(() =>
        {
            for (var i = 0; i < paths.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Directory.Exists(paths[i]))
                {
                    DeleteDirectory(paths[i]);
                }
                Report(OperationType.Delete, paths[i], i + 1, paths.Count);
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Throws with the cause when the move fails.
    /// </summary>
    public async Task MoveFolderWithJunctionAsync(FolderInfo folder, string destinationPath, CancellationToken cancellationToken)
    {
        var result = await MigrateWithHardLinkAsync(folder.Path, destinationPath, cancellationToken);
        if (!result.Success)
        {
            throw new IOException(result.ErrorMessage, result.Exception);
        }
    }

    /// <summary>
    /// TargetPath is the junction's full target; a path that is no junction gives IsValidJunction false.
    /// </summary>
    public Task<JunctionValidationResult> ValidateJunctionAsync(string path)
    {
        var target = _symbolicLinkService.GetJunctionTarget(path);
        if (target.Length == 0)
        {
            return Task.FromResult(new JunctionValidationResult
            {
                ErrorMessage = Directory.Exists(path) ? $"{path} is not a junction." : $"{path} does not exist."
            });
        }

        var exists = Directory.Exists(target);
        return Task.FromResult(new JunctionValidationResult
        {
            IsValidJunction = true,
            TargetPath = target,
            TargetExists = exists,
            ErrorMessage = exists ? null : $"The junction target {target} does not exist."
        });
    }

    /// <summary>
    /// Copies the folder into destinationRoot under its own name, deletes the original, leaves a
    /// junction at the old path and records the move. When the junction cannot be made the folder is
    /// moved back. Cancellation (during the copy) removes the partial copy and is rethrown.
    /// </summary>
    public async Task<MigrationResult> MigrateWithHardLinkAsync(string sourcePath, string destinationRoot, CancellationToken cancellationToken)
    {
        var result = new MigrationResult { SourcePath = sourcePath };
        var source = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sourcePath));
        var destination = Path.Combine(Path.GetFullPath(destinationRoot), Path.GetFileName(source));
        try
        {
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException($"{source} does not exist.");
            }
            if (Path.Exists(destination))
            {
                throw new IOException($"{destination} already exists.");
            }

            Report(OperationType.Move, source, 0, 1);
            var size = await Task.Run(() => MoveDirectory(source, destination, cancellationToken), cancellationToken);
            if (!_symbolicLinkService.CreateJunction(source, destination))
            {
                await Task.Run(() => MoveDirectory(destination, source, CancellationToken.None));
                throw new IOException($"The junction {source} could not be created; the folder was moved back.");
            }

            await _hardLinkBackupService.CreateBackupAsync(source, destination, size);
            Report(OperationType.Move, source, 1, 1);
            result.Success = true;
            result.DestinationPath = destination;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            result.ErrorMessage = ex.Message;
            result.Exception = ex;
        }
        return result;
    }

    /// <summary>
    /// Copies the tree to a destination that does not exist yet, then deletes the source; gives the
    /// bytes copied. A failed or cancelled copy is removed and the source left as it was.
    /// </summary>
    internal static long MoveDirectory(string source, string destination, CancellationToken cancellationToken)
    {
        long bytes = 0;
        try
        {
            Directory.CreateDirectory(destination);
            foreach (var directory in Directory.EnumerateDirectories(source, "*", AllEntries))
            {
                Directory.CreateDirectory(Path.Combine(destination, Path.GetRelativePath(source, directory)));
            }
            foreach (var file in new DirectoryInfo(source).EnumerateFiles("*", AllEntries))
            {
                cancellationToken.ThrowIfCancellationRequested();
                file.CopyTo(Path.Combine(destination, Path.GetRelativePath(source, file.FullName)));
                bytes += file.Length;
            }
        }
        catch
        {
            DeleteDirectory(destination);
            throw;
        }

        DeleteDirectory(source);
        return bytes;
    }

    /// <summary>
    /// Deletes a folder with its contents, read-only files included. A junction is removed as a link,
    /// leaving its target untouched.
    /// </summary>
    internal static void DeleteDirectory(string path)
    {
        var directory = new DirectoryInfo(path);
        if (!directory.Exists)
        {
            return;
        }
        if (directory.LinkTarget != null)
        {
            directory.Delete();
            return;
        }

        foreach (var file in directory.EnumerateFiles("*", AllEntries))
        {
            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;
            }
        }
        directory.Delete(true);
    }

    private void Report(OperationType operation, string path, int completed, int total) =>
        ProgressUpdated?.Invoke(this, new FileOperationEventArgs
        {
            OperationType = operation,
            CurrentPath = path,
            Completed = completed,
            Total = total
        });
}
