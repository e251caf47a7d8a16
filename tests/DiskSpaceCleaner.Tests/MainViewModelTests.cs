using System.IO.Abstractions;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiskSpaceCleaner.Tests;

/// <summary>
/// The main window's jobs through MainViewModel, built from the program's own services as App
/// builds it, over SQLite files, temp folders and the stand-in servers.
/// </summary>
public sealed class MainViewModelTests : StandInServerTests
{
    /// <summary>
    /// Set by NewViewModelAsync at the start of each test; null! until then.
    /// </summary>
    private MainViewModel _vm = null!;
    private FolderDescriptionService _descriptions = null!;
    private HardLinkBackupService _backups = null!;
    private IDbContextFactory<DataDbContext> _data = null!;

    private string Root => Path.Combine(Temp.Path, "scan");

    private string At(string relativePath) => Path.Combine(Root, relativePath);

    /// <summary>
    /// MinFolderSizeThreshold is 1000, so a 10-byte folder such as Notes is left out of the scanned
    /// tree.
    /// </summary>
    private async Task NewViewModelAsync()
    {
        _data = TestDb.Factory<DataDbContext>(Temp.Path);
        var api = NewApiClient();
        var links = new SymbolicLinkService();
        // The backup and description services are kept in fields so tests can seed them directly.
        _backups = new HardLinkBackupService(_data, links, Path.Combine(Temp.Path, "backups.json"));
        _descriptions = new FolderDescriptionService(NullLogger<FolderDescriptionService>.Instance, _data, api);
        _vm = new MainViewModel(
            new ScanService(new FileSystem(), NullLogger<ScanService>.Instance, _backups),
            new MftScanService(_backups),
            new AppSettings { MinFolderSizeThreshold = 1000 },
            _descriptions,
            new MigrationSuggestionService(NullLogger<MigrationSuggestionService>.Instance, _data, api),
            new FileOperationService(links, _backups),
            _backups,
            new FolderExplorationService(),
            await NewAiServiceAsync(AiHttpClient()),
            new PathMatchingService(),
            new ProgramFilesScanService(NullLogger<ProgramFilesScanService>.Instance),
            new HardwareService(),
            api);
    }

    /// <summary>
    /// Scanned paths may end in '/', which the trim removes. Single fails on a missing folder as
    /// well as on a duplicate.
    /// </summary>
    private FolderInfo Folder(string relativePath) =>
        Flatten(_vm.ScannedFolders).Single(f => f.Path.TrimEnd('/') == At(relativePath));

    /// <summary>
    /// Depth-first, each folder ahead of its children.
    /// </summary>
    private static IEnumerable<FolderInfo> Flatten(IEnumerable<FolderInfo> folders) => folders.SelectMany(f => Flatten(f.Children).Prepend(f));

    [Fact]
    public async Task Scan_BuildsTheTreeWithDescriptionsAndMigrationMarks_AndSkipsMovedFolders()
    {
        await NewViewModelAsync();
        Temp.File("scan/Games/setup.bin", 1500);
        Temp.File("scan/Games/Saves/save.bin", 1200);
        Temp.File("scan/Notes/a.txt", 10);
        Directory.CreateDirectory(At("Old"));
        Temp.File("scan/Archive/Old/big.bin", 5000);
        // Old was moved into Archive earlier: its junction is shown, the moved data not scanned again.
        await _backups.CreateBackupAsync(At("Old"), At("Archive/Old"), 5000);
        var patterns = new PathMatchingService();
        await _descriptions.SaveDescriptionAsync(patterns.ConvertPathToPattern(At("Games")), "Installed games", "Caution", false, "Program");
        using (var context = _data.CreateDbContext())
        {
            // Matches Saves under any root. The migration reason with Recommended marks Saves as
            // migratable.
            context.FolderDescriptions.Add(new FolderDescription { PathPattern = "*/Games/Saves", MigrationReason = "Large and rarely used", Recommended = true });
            context.SaveChanges();
        }

        _vm.ScanPath = Root;
        await _vm.ScanAsync();

        // Notes (10 bytes) is under the threshold. Archive is left out because it holds Old's
        // moved data.
        Assert.Equal(["Games", "Old"], _vm.ScannedFolders.Select(f => f.Name));
        var games = Folder("Games");
        var saves = Assert.Single(games.Children);
        Assert.Same(games, saves.Parent);
        // 1500 + 1200 = 2700. A parent's size includes its subfolders.
        Assert.Equal((2700, 1200), (games.Size, saves.Size));
        Assert.Equal(100, games.DisplayPercentage);
        Assert.True(Folder("Old").IsJunctionPoint);
        Assert.DoesNotContain(Flatten(_vm.ScannedFolders), f => f.Path.Contains("Archive"));
        Assert.Equal(("Installed games", FolderTag.Program, DescriptionSource.Database), (games.Description, games.Tag, games.DescriptionSource));
        Assert.True(saves.IsMigratable);
        Assert.True(games.HasChildMigratable);
        // A migratable child sets HasChildMigratable on the parent, not the parent's own mark.
        Assert.False(games.IsMigratable);
    }

    [Fact]
    public async Task Scan_ListsTheTempFolderUnderTheThresholdByItsName()
    {
        await NewViewModelAsync();
        Temp.File("scan/Temp/cache.bin", 10);
        // TMPDIR is what Path.GetTempPath reads on Unix. It is restored in finally so later tests
        // see the original.
        var tmp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", At("Temp"));
        try
        {
            _vm.ScanPath = Root;
            await _vm.ScanAsync();
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", tmp);
        }

        // Listed although its 10 bytes are below the 1000-byte threshold.
        Assert.Equal(["Temp"], _vm.ScannedFolders.Select(f => f.Name));
    }

    [Fact]
    public async Task DeleteCheckedFolders_RemovesThemFromDiskAndTree()
    {
        await NewViewModelAsync();
        Temp.File("scan/Games/Saves/save.bin", 1200);
        Temp.File("scan/Games/setup.bin", 1500);
        Temp.File("scan/Videos/clip.mp4", 3000);
        _vm.ScanPath = Root;
        await _vm.ScanAsync();

        // Checking Games checks its subfolders for display only; Games alone is deleted.
        Folder("Games").IsSelected = true;
        var checkedFolders = _vm.GetCheckedFolders();
        Assert.Equal([At("Games")], checkedFolders.Select(f => f.Path));
        await _vm.DeleteFoldersAsync(checkedFolders);

        Assert.False(Directory.Exists(At("Games")));
        Assert.Equal(["Videos"], _vm.ScannedFolders.Select(f => f.Name));
    }

    [Fact]
    public async Task SortByColumn_OrdersEveryLevelAndReversesOnTheSecondCall()
    {
        await NewViewModelAsync();
        FolderInfo Make(string relativePath, long size) => new() { Path = At(relativePath), Size = size };
        // A flat list; the tree is built from the paths, so b/x, b/y and b/z become children of b.
        _vm.BuildTree([Make("a", 100), Make("b", 600), Make("b/x", 100), Make("b/y", 300), Make("b/z", 200), Make("c", 300)]);
        string[] Top() => _vm.ScannedFolders.Select(f => f.Name).ToArray();
        string[] Children() => Folder("b").Children.Select(f => f.Name).ToArray();

        // A new scan is shown largest first.
        Assert.Equal(["b", "c", "a"], Top());
        Assert.Equal(["y", "z", "x"], Children());

        _vm.SortByColumn("Name");
        Assert.Equal(["a", "b", "c"], Top());
        Assert.Equal(["x", "y", "z"], Children());
        Assert.Equal(("Name", true), (_vm.SortColumn, _vm.SortAscending));

        // A second call on the same column flips to descending at every level.
        _vm.SortByColumn("Name");
        Assert.Equal(["c", "b", "a"], Top());
        Assert.Equal(["z", "y", "x"], Children());
    }

    [Fact]
    public async Task LoadFolderContentAsync_ListsSubfoldersWithTheirTotalSizeBeforeFiles()
    {
        await NewViewModelAsync();
        Temp.File("scan/small/a.bin", 10);
        Temp.File("scan/big/b.bin", 300);
        Temp.File("scan/big/deep/c.bin", 400);
        Temp.File("scan/notes.txt", 5000);

        await _vm.LoadFolderContentAsync(new FolderInfo { Path = Root });

        // Folders come first, largest first, and then files. notes.txt is the largest entry but
        // still comes last. big is 300 + 400 = 700, including deep.
        Assert.Equal(
            [("big", 700L, true, "Folder"), ("small", 10L, true, "Folder"), ("notes.txt", 5000L, false, ".txt")],
            _vm.FolderContentItems.Select(i => (i.Name, i.Size, i.IsDirectory, i.Type)));
        Assert.Equal(At("big"), _vm.FolderContentItems[0].FullPath);
        Assert.Equal(Root, _vm.SelectedFolderPath);
    }

    [Fact]
    public async Task AIScan_DescribesTheFoldersSavesAndSharesTheDescriptions()
    {
        await NewViewModelAsync();
        Temp.File("scan/Media/film.mp4", 8000);
        Temp.File("scan/logs/app.log", 1500);
        Temp.File("scan/cache/thumbs.db", 1200);
        _vm.ScanPath = Root;
        await _vm.ScanAsync();
        // Root is selected before AIScanAsync runs.
        _vm.SelectFolderForChartCommand.Execute(new FolderInfo { Path = Root });

        await _vm.AIScanAsync();

        // Media holds most of the size, so the AI explores it first and then describes it.
        foreach (var name in new[] { "Media", "logs", "cache" })
        {
            var folder = Folder(name);
            Assert.Equal(DescriptionSource.AI, folder.DescriptionSource);
            Assert.False(string.IsNullOrEmpty(folder.Description));
            Assert.False(string.IsNullOrEmpty(folder.AiThoughts));
            // The saved description is found again by path and is marked as coming from AI.
            var saved = await _descriptions.FindMatchingDescriptionAsync(folder.Path);
            Assert.True(saved is { IsFromAI: true }, name);
            Assert.Equal(folder.Tag?.ToString(), saved.Tag);
        }
        Assert.Equal(FolderTag.Video, Folder("Media").Tag);
        // One pending shared row per described folder: 3.
        Assert.Equal(3, (await PendingRowsAsync("folder_descriptions_pending")).Count);
    }

    [Fact]
    public async Task AnalyzeMigration_SuggestsLargeApplications_KnowsTheMovedOnes_AndSharesTheSuggestions()
    {
        await NewViewModelAsync();
        var home = Environment.GetEnvironmentVariable("HOME");
        // AppData/LocalLow is read under HOME. It is restored in finally.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Temp.Path, "home"));
        try
        {
            var tool = Path.Combine(Temp.Path, "home/AppData/LocalLow/BigTool");
            using (var data = File.Create(Temp.File("home/AppData/LocalLow/BigTool/data.bin")))
            {
                // 600L << 20 = 629,145,600 bytes, set by length without writing the data.
                data.SetLength(600L << 20);
            }
            Temp.File("home/AppData/LocalLow/Tiny/x.bin", 10);
            // Recorded as a backup, so BigTool is known as already moved.
            await _backups.CreateBackupAsync(tool, Path.Combine(Temp.Path, "elsewhere/BigTool"), 600L << 20);
            var scanned = await new ProgramFilesScanService(NullLogger<ProgramFilesScanService>.Instance).ScanAppDataLocalLowAsync();
            Assert.Equal([("BigTool", 600L << 20, "AppDataLocalLow"), ("Tiny", 10L, "AppDataLocalLow")],
                scanned.OrderBy(a => a.Name).Select(a => (a.Name, a.Size, a.SourceType)));

            var (response, migrated) = await _vm.AnalyzeMigrationAsync(["AppDataLocalLow"]);

            // Tiny is scanned but not suggested; only BigTool is.
            var item = Assert.Single(response!.Migrations);
            Assert.Equal((tool, 600L << 20), (item.Path, item.Size));
            Assert.Contains(item.Path, migrated);
            var pending = Assert.Single(await PendingRowsAsync("migration_suggestions_pending"));
            Assert.Equal(new PathMatchingService().ConvertPathToPattern(tool), pending.GetProperty("path_pattern").GetString());
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }
}
