using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiskSpaceCleaner.Tests;

public class ServicesTests
{
    [Fact]
    public async Task Tutorial_IsShownUntilMarked_AndAgainAfterReset()
    {
        using var dir = new TempDir();
        // A fresh database has no mark, so the tutorial is shown.
        var tutorial = new TutorialService(new DatabaseService(TestDb.Factory<ConfigDbContext>(dir.Path)));

        Assert.True(await tutorial.ShouldShowTutorialAsync());
        await tutorial.MarkTutorialAsShownAsync();
        Assert.False(await tutorial.ShouldShowTutorialAsync());
        await tutorial.ResetTutorialAsync();
        Assert.True(await tutorial.ShouldShowTutorialAsync());
    }

    [Fact]
    public async Task Activation_RefusedAttempt_LeavesLicenceInvalid()
    {
        using var dir = new TempDir();
        var factory = TestDb.Factory<ConfigDbContext>(dir.Path);
        // Port 0 gets a free port. Stopping the listener leaves nothing there, so the activation
        // request is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        var hardware = new HardwareService();
        var crypto = new CryptoService();
        using var config = factory.CreateDbContext();
        var activation = new SecureActivationService(config, hardware, crypto,
            new ApiClient(http, NullLogger<ApiClient>.Instance), NullLogger<SecureActivationService>.Instance);
        var license = new LicenseValidationService(factory, hardware, crypto, activation);
        // A key of only spaces cannot be submitted.
        var viewModel = new ActivationViewModel(activation) { ActivationKey = "   " };

        Assert.False(viewModel.ActivateCommand.CanExecute(null));

        viewModel.ActivationKey = "ABCD-EFGH-1234";
        Assert.True(viewModel.ActivateCommand.CanExecute(null));
        await viewModel.ActivateCommand.ExecuteAsync(null);

        Assert.False(viewModel.ActivationResult);
        // Activating through the licence service fails the same way.
        Assert.False((await license.ActivateLicenseAsync("ABCD-EFGH-1234")).IsSuccess);
        Assert.False(license.IsLicenseValid());
        var info = license.GetCurrentLicense();
        // After a failed activation the licence reads Free with an empty key, and no activation
        // row is stored.
        Assert.Equal("Free", info.Status);
        Assert.Equal(string.Empty, info.LicenseKey);
        using var check = factory.CreateDbContext();
        Assert.Empty(check.Activations);
    }

    [Fact]
    public void Crypto_RoundTrips_AndGivesEmptyForAnythingElse()
    {
        var crypto = new CryptoService();
        var first = crypto.Encrypt("sk-ключ-123");

        Assert.Equal("sk-ключ-123", crypto.Decrypt(first));
        // The same text encrypts differently each time, so only the round trip is compared.
        Assert.NotEqual(first, crypto.Encrypt("sk-ключ-123"));

        var tampered = Convert.FromBase64String(first);
        // Flipping one bit in the last byte makes Decrypt return empty rather than throw.
        tampered[^1] ^= 1;
        Assert.Equal(string.Empty, crypto.Decrypt(Convert.ToBase64String(tampered)));
        Assert.Equal(string.Empty, crypto.Decrypt("not base64 at all!"));
        // Well-formed base64 that is not a ciphertext also gives empty.
        Assert.Equal(string.Empty, crypto.Decrypt("AAAA"));
        Assert.Equal(string.Empty, crypto.Decrypt(null!));
    }

    [Fact]
    public async Task HardLinkBackups_AreRecordedListedDeleted_AndReloadedFromJson()
    {
        using var dir = new TempDir();
        var json = Path.Combine(dir.Path, "backups", "HardLinkBackups.json");
        var service = new HardLinkBackupService(TestDb.Factory<DataDbContext>(dir.Path), new SymbolicLinkService(), json);

        // Only records are made; these paths are never touched on disk.
        var kept = await service.CreateBackupAsync(@"C:\Games\Big", @"D:\Moved\Big", 1234);
        var dropped = await service.CreateBackupAsync(@"C:\Tools\Old", @"D:\Moved\Old", 10);
        Assert.Equal(2, (await service.GetAllBackupsAsync()).Count);

        Assert.True(await service.DeleteBackupAsync(dropped.Id));
        // Deleting an id that is already gone returns false.
        Assert.False(await service.DeleteBackupAsync(dropped.Id));
        Assert.Equal(kept.Id, Assert.Single(await service.GetAllBackupsAsync()).Id);

        Directory.CreateDirectory(Path.Combine(dir.Path, "fresh"));
        // A new database reading the same JSON. Two loads must still give one record, with no
        // duplicate.
        var fresh = new HardLinkBackupService(TestDb.Factory<DataDbContext>(Path.Combine(dir.Path, "fresh")), new SymbolicLinkService(), json);
        await fresh.LoadBackupsFromJsonAsync();
        await fresh.LoadBackupsFromJsonAsync();

        var loaded = Assert.Single(await fresh.GetAllBackupsAsync());
        Assert.Equal((kept.Id, kept.SourcePath, kept.DestinationPath, kept.FileSize, "Active"),
            (loaded.Id, loaded.SourcePath, loaded.DestinationPath, loaded.FileSize, loaded.Status));
    }

    [Fact]
    public async Task HardLinkRestore_MovesTheFolderBack_ButNeverOverAnExistingFolder()
    {
        using var dir = new TempDir();
        var json = Path.Combine(dir.Path, "HardLinkBackups.json");
        var service = new HardLinkBackupService(TestDb.Factory<DataDbContext>(dir.Path), new SymbolicLinkService(), json);
        var source = Path.Combine(dir.Path, "c", "App");
        // moved is d/App/data and destination is d/App; the source c/App does not exist yet.
        var moved = Path.GetDirectoryName(dir.File("d/App/data/file.bin", 50))!;
        var destination = Path.GetDirectoryName(moved)!;
        var backup = await service.CreateBackupAsync(source, destination, 50);
        // Shares the destination, but its source already holds a file. Restoring it must refuse
        // and leave the destination as it is.
        var blocked = await service.CreateBackupAsync(Path.Combine(dir.Path, "c", "Busy"), destination, 50);
        dir.File("c/Busy/own.txt", 1);

        Assert.False(await service.RestoreHardLinkAsync(blocked.Id));
        Assert.True(File.Exists(Path.Combine(destination, "data", "file.bin")));

        Assert.True(await service.RestoreHardLinkAsync(backup.Id));
        Assert.Equal(50, new FileInfo(Path.Combine(source, "data", "file.bin")).Length);
        // After the restore the destination is gone.
        Assert.False(Directory.Exists(destination));
        Assert.DoesNotContain(await service.GetAllBackupsAsync(), b => b.Id == backup.Id);
        // The record leaves the list but stays in the JSON, marked Restored.
        var saved = JsonSerializer.Deserialize<List<HardLinkBackup>>(File.ReadAllText(json))!;
        Assert.Equal("Restored", saved.Single(b => b.Id == backup.Id).Status);
        // A restored backup cannot be restored again.
        Assert.False(await service.RestoreHardLinkAsync(backup.Id));
    }

    [Fact]
    public async Task DeleteFolders_RemovesTheCheckedFolders_AndReportsProgress()
    {
        using var dir = new TempDir();
        var readOnly = dir.File("a/deep/locked.txt", 10);
        // Deletion must also remove read-only and hidden files.
        File.SetAttributes(readOnly, FileAttributes.ReadOnly);
        dir.File("a/.hidden", 5);
        dir.File("b/x.bin", 5);
        dir.File("keep/y.bin", 5);
        var service = new FileOperationService(new SymbolicLinkService(),
            new HardLinkBackupService(TestDb.Factory<DataDbContext>(dir.Path), new SymbolicLinkService(), Path.Combine(dir.Path, "b.json")));
        var events = new List<FileOperationEventArgs>();
        service.ProgressUpdated += (_, e) => events.Add(e);
        // a/deep lies inside a but is listed on its own, and it still gets its own progress event.
        var folders = new[] { "a", "a/deep", "b" }.Select(p => new FolderInfo { Path = Path.Combine(dir.Path, p) }).ToList();

        // A token that is already cancelled throws before anything is deleted.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.DeleteFoldersAsync(folders, new CancellationToken(true)));
        Assert.True(Directory.Exists(folders[0].Path));

        await service.DeleteFoldersAsync(folders, CancellationToken.None);

        Assert.All(folders, f => Assert.False(Directory.Exists(f.Path)));
        Assert.True(File.Exists(Path.Combine(dir.Path, "keep", "y.bin")));
        // One event per listed folder, in list order, each with a total of 3.
        Assert.Equal(new[] { 1, 2, 3 }, events.Select(e => e.Completed));
        Assert.All(events, e => Assert.Equal((OperationType.Delete, 3), (e.OperationType, e.Total)));
        Assert.Equal(folders[2].Path, events[2].CurrentPath);
    }

    [Fact]
    public async Task Migration_ThatCannotFinish_LeavesTheFolderInPlace_AndRecordsNothing()
    {
        using var dir = new TempDir();
        dir.File("src/App/lib/core.dll", 30);
        // taken/App already exists, so migrating there fails and leaves its file alone.
        dir.File("taken/App/other.txt", 1);
        Directory.CreateDirectory(Path.Combine(dir.Path, "free"));
        var backups = new HardLinkBackupService(TestDb.Factory<DataDbContext>(dir.Path), new SymbolicLinkService(), Path.Combine(dir.Path, "b.json"));
        var service = new FileOperationService(new SymbolicLinkService(), backups);
        var source = Path.Combine(dir.Path, "src", "App");

        var taken = await service.MigrateWithHardLinkAsync(source, Path.Combine(dir.Path, "taken"), CancellationToken.None);
        Assert.False(taken.Success);
        Assert.NotNull(taken.ErrorMessage);

        // No junction can be made on this system, so the copied folder must come back.
        await Assert.ThrowsAsync<IOException>(() =>
            service.MoveFolderWithJunctionAsync(new FolderInfo { Path = source }, Path.Combine(dir.Path, "free"), CancellationToken.None));

        Assert.Equal(30, new FileInfo(Path.Combine(source, "lib", "core.dll")).Length);
        // The rolled-back copy leaves the destination empty.
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(dir.Path, "free")));
        Assert.Single(Directory.EnumerateFileSystemEntries(Path.Combine(dir.Path, "taken", "App")));
        Assert.Empty(await backups.GetAllBackupsAsync());
    }

    [Fact]
    public async Task FolderExploration_GivesLargestFoldersByLevel_AndExtensionCounts()
    {
        using var dir = new TempDir();
        dir.File("big/a.bin", 3000);
        dir.File("big/sub/x.txt", 1000);
        dir.File("big/sub2/y.TXT", 500);
        dir.File("mid/m.dat", 2000);
        dir.File("small/README", 100);
        // Set after the files are written, because writing them changes the folder time. 10 days
        // and 1 hour ago counts as 10 whole days.
        Directory.SetLastWriteTime(Path.Combine(dir.Path, "mid"), DateTime.Now.AddDays(-10).AddHours(-1));
        var service = new FolderExplorationService();

        // big is 3000 + 1000 + 500 = 4500. Only the two largest are kept, so small is dropped.
        var top = await service.GetTopSubdirectoriesAsync(dir.Path, 2);
        Assert.Equal(new[] { ("big", 4500L), ("mid", 2000L) }, top.Select(d => (d.Name, d.Size)));
        Assert.Equal(10, top[1].LastModifiedDays);
        // A single level leaves Subdirectories null.
        Assert.All(top, d => Assert.Null(d.Subdirectories));

        // Two levels are filled; the second level's Subdirectories stay null.
        var levels = await service.GetMultiLevelSubdirectoriesAsync(dir.Path, 2, 5);
        Assert.Equal(new[] { "big", "mid", "small" }, levels.Select(d => d.Name));
        Assert.Equal(new[] { ("sub", 1000L), ("sub2", 500L) }, levels[0].Subdirectories!.Select(d => (d.Name, d.Size)));
        Assert.Null(levels[0].Subdirectories![0].Subdirectories);

        var extensions = await service.GetExtensionSummaryAsync(dir.Path);
        // Extensions are compared ignoring case, so x.txt and y.TXT count together. README has
        // none.
        Assert.Equal(".txt", extensions.First().Key);
        Assert.Equal(new Dictionary<string, int> { [".txt"] = 2, [".bin"] = 1, [".dat"] = 1, ["(none)"] = 1 }, extensions);
    }

    [Fact]
    public void PathMatching_PatternsKeepFolderNamesAndHideDrivesAndUserNames()
    {
        var paths = new PathMatchingService();

        // The drive and the user name become *.
        Assert.Equal("*/Users/*/AppData/Local/Temp", paths.ConvertPathToPattern(@"D:\Users\ann\AppData\Local\Temp"));
        // A bare drive becomes a single *.
        Assert.Equal("*", paths.ConvertPathToPattern("C:"));
        // One star stays inside a folder name, two span folders; case, slashes and a trailing slash do not matter.
        Assert.True(paths.IsPathMatch(@"E:\Users\Bob\AppData\Local\Temp\", "*/users/*/appdata/local/temp"));
        Assert.False(paths.IsPathMatch(@"C:\Users\Ann\Old\AppData", "*/Users/*/AppData"));
        Assert.True(paths.IsPathMatch(@"C:\Users\Ann\Old\AppData", "*/Users/**/AppData"));
        // An empty path matches nothing, not even *.
        Assert.False(paths.IsPathMatch("", "*"));
        Assert.Equal("*/Games", paths.FindMatchingPattern(@"E:\Games", ["*/Music", "*/Games", "**"]));
    }
}
