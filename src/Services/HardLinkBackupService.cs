using System.IO;
using System.Text.Json;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Records of folders moved to another place with a junction left behind. Status is "Active" while the
/// junction is in place, "Missing" when a scan finds it gone and "Restored" once the folder is back.
/// Every change is mirrored to a JSON file so the records survive a lost database.
/// </summary>
public class HardLinkBackupService : IHardLinkBackupService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly IDbContextFactory<DataDbContext> _contextFactory;
    private readonly ISymbolicLinkService _symbolicLinkService;
    private readonly string _jsonPath;

    public HardLinkBackupService(IDbContextFactory<DataDbContext> contextFactory, ISymbolicLinkService symbolicLinkService, string jsonPath)
    {
        _contextFactory = contextFactory;
        _symbolicLinkService = symbolicLinkService;
        _jsonPath = jsonPath;
    }

    public async Task<HardLinkBackup> CreateBackupAsync(string sourcePath, string destinationPath, long fileSize)
    {
        var backup = new HardLinkBackup { SourcePath = sourcePath, DestinationPath = destinationPath, FileSize = fileSize };
        await using (var context = await _contextFactory.CreateDbContextAsync())
        {
            context.HardLinkBackups.Add(backup);
            await context.SaveChangesAsync();
        }
        await SyncBackupsToJsonAsync();
        return backup;
    }

    /// <summary>
    /// Only the "Active" records.
    /// </summary>
    public async Task<List<HardLinkBackup>> GetAllBackupsAsync()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.HardLinkBackups.AsNoTracking().Where(b => b.Status == "Active").ToListAsync();
    }

    /// <summary>
    /// Removes the junction at the source and moves the folder back there. Fails, with a progress
    /// message, when the moved folder is gone or a real folder already stands at the source.
    /// </summary>
    public async Task<bool> RestoreHardLinkAsync(string backupId, IProgress<string>? progress = null)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        var backup = await context.HardLinkBackups.FindAsync(backupId);
        if (backup == null || backup.Status == "Restored")
        {
            return false;
        }

        var source = backup.SourcePath;
        var destination = backup.DestinationPath;
        if (!Directory.Exists(destination))
        {
            progress?.Report($"The moved folder {destination} no longer exists.");
            return false;
        }

        try
        {
            var restored = await Task.Run(() =>
            {
                if (_symbolicLinkService.GetJunctionTarget(source).Length > 0)
                {
                    progress?.Report($"Removing the junction {source}");
                    Directory.Delete(source);
                }
                if (Directory.Exists(source))
                {
                    progress?.Report($"A folder already exists at {source}.");
                    return false;
                }

                progress?.Report($"Moving {destination} back to {source}");
                FileOperationService.MoveDirectory(destination, source, CancellationToken.None);
                return true;
            });
            if (!restored)
            {
                return false;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            progress?.Report($"Restoring {source} failed: {ex.Message}");
            return false;
        }

        backup.Status = "Restored";
        await context.SaveChangesAsync();
        await SyncBackupsToJsonAsync();
        progress?.Report($"Restored {source}");
        return true;
    }

    /// <summary>
    /// Gives how many of the active records were restored.
    /// </summary>
    public async Task<int> RestoreAllHardLinksAsync(IProgress<string>? progress = null)
    {
        var restored = 0;
        foreach (var backup in await GetAllBackupsAsync())
        {
            if (await RestoreHardLinkAsync(backup.Id, progress))
            {
                restored++;
            }
        }
        return restored;
    }

    public async Task<bool> DeleteBackupAsync(string backupId)
    {
        await using (var context = await _contextFactory.CreateDbContextAsync())
        {
            var backup = await context.HardLinkBackups.FindAsync(backupId);
            if (backup == null)
            {
                return false;
            }
            context.HardLinkBackups.Remove(backup);
            await context.SaveChangesAsync();
        }
        await SyncBackupsToJsonAsync();
        return true;
    }

    /// <summary>
    /// Makes the junction again when it is missing and the moved folder still exists; a real folder
    /// at the source is left alone.
    /// </summary>
    public async Task<bool> RelinkHardLinkAsync(string backupId)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        var backup = await context.HardLinkBackups.FindAsync(backupId);
        if (backup == null || !Directory.Exists(backup.DestinationPath))
        {
            return false;
        }

        if (_symbolicLinkService.GetJunctionTarget(backup.SourcePath).Length == 0)
        {
            if (Directory.Exists(backup.SourcePath))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(backup.SourcePath))!);
            if (!_symbolicLinkService.CreateJunction(backup.SourcePath, backup.DestinationPath))
            {
                return false;
            }
        }

        backup.Status = "Active";
        await context.SaveChangesAsync();
        await SyncBackupsToJsonAsync();
        return true;
    }

    /// <summary>
    /// For each record not restored, reads the junction at its source: present makes it "Active"
    /// with the junction's real target as destination, absent makes it "Missing".
    /// </summary>
    public async Task ScanJunctionPointsAsync()
    {
        await using (var context = await _contextFactory.CreateDbContextAsync())
        {
            foreach (var backup in await context.HardLinkBackups.Where(b => b.Status != "Restored").ToListAsync())
            {
                var target = _symbolicLinkService.GetJunctionTarget(backup.SourcePath);
                backup.Status = target.Length > 0 ? "Active" : "Missing";
                if (target.Length > 0)
                {
                    backup.DestinationPath = target;
                }
            }
            await context.SaveChangesAsync();
        }
        await SyncBackupsToJsonAsync();
    }

    /// <summary>
    /// Writes every record, whatever its status, to the JSON file.
    /// </summary>
    public async Task SyncBackupsToJsonAsync()
    {
        List<HardLinkBackup> backups;
        await using (var context = await _contextFactory.CreateDbContextAsync())
        {
            backups = await context.HardLinkBackups.AsNoTracking().OrderBy(b => b.CreatedAt).ToListAsync();
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_jsonPath))!);
        await using var stream = File.Create(_jsonPath);
        await JsonSerializer.SerializeAsync(stream, backups, JsonOptions);
    }

    /// <summary>
    /// Adds the records of the JSON file whose Id the database lacks. A missing or unreadable file
    /// changes nothing.
    /// </summary>
    public async Task LoadBackupsFromJsonAsync()
    {
        if (!File.Exists(_jsonPath))
        {
            return;
        }

        List<HardLinkBackup>? saved;
        try
        {
            await using var stream = File.OpenRead(_jsonPath);
            saved = await JsonSerializer.DeserializeAsync<List<HardLinkBackup>>(stream, JsonOptions);
        }
        catch (JsonException)
        {
            return;
        }
        if (saved == null)
        {
            return;
        }

        await using var context = await _contextFactory.CreateDbContextAsync();
        var known = (await context.HardLinkBackups.Select(b => b.Id).ToListAsync()).ToHashSet();
        context.HardLinkBackups.AddRange(saved.Where(b => known.Add(b.Id)));
        await context.SaveChangesAsync();
    }
}
