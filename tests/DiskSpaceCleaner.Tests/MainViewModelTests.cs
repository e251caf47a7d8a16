using System.IO.Abstractions;
using System.Reflection;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiskSpaceCleaner.Tests;

public class MainViewModelTests
{
    /// <summary>
    /// Stand-in for the services that have no class in this branch: events take handlers, every
    /// call gives null. These tests do not reach them.
    /// </summary>
    public class NoService : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
    }

    private static T Stub<T>() where T : class => DispatchProxy.Create<T, NoService>();

    private static MainViewModel NewViewModel(string dataFolder)
    {
        var backups = Stub<IHardLinkBackupService>();
        var data = TestDb.Factory<DataDbContext>(dataFolder);
        var api = new ApiClient(new HttpClient(), NullLogger<ApiClient>.Instance);
        return new MainViewModel(
            new ScanService(new FileSystem(), NullLogger<ScanService>.Instance, backups),
            new MftScanService(backups),
            new AppSettings(),
            new FolderDescriptionService(NullLogger<FolderDescriptionService>.Instance, data, api),
            new MigrationSuggestionService(NullLogger<MigrationSuggestionService>.Instance, data, api),
            Stub<IFileOperationService>(),
            backups,
            Stub<IFolderExplorationService>(),
            Stub<IAIAnalysisService>(),
            new PathMatchingService(),
            new ProgramFilesScanService(NullLogger<ProgramFilesScanService>.Instance),
            Stub<IHardwareService>(),
            api);
    }

    [Fact]
    public void SortByColumn_OrdersEveryLevelAndReversesOnTheSecondCall()
    {
        using var dir = new TempDir();
        var vm = NewViewModel(dir.Path);
        FolderInfo Folder(string relativePath, long size) => new() { Path = Path.Combine(dir.Path, "scan", relativePath), Size = size };
        vm.BuildTree(new[] { Folder("a", 100), Folder("b", 600), Folder("b/x", 100), Folder("b/y", 300), Folder("b/z", 200), Folder("c", 300) });
        string[] Top() => vm.ScannedFolders.Select(f => f.Name).ToArray();
        string[] Children() => vm.ScannedFolders.Single(f => f.Name == "b").Children.Select(f => f.Name).ToArray();

        // A new scan is shown largest first.
        Assert.Equal(new[] { "b", "c", "a" }, Top());
        Assert.Equal(new[] { "y", "z", "x" }, Children());

        vm.SortByColumn("Name");
        Assert.Equal(new[] { "a", "b", "c" }, Top());
        Assert.Equal(new[] { "x", "y", "z" }, Children());
        Assert.Equal(("Name", true), (vm.SortColumn, vm.SortAscending));

        vm.SortByColumn("Name");
        Assert.Equal(new[] { "c", "b", "a" }, Top());
        Assert.Equal(new[] { "z", "y", "x" }, Children());
        Assert.False(vm.SortAscending);
    }

    [Fact]
    public async Task LoadFolderContentAsync_ListsSubfoldersWithTheirTotalSizeBeforeFiles()
    {
        using var dir = new TempDir();
        var vm = NewViewModel(dir.Path);
        dir.File("content/small/a.bin", 10);
        dir.File("content/big/b.bin", 300);
        dir.File("content/big/deep/c.bin", 400);
        dir.File("content/notes.txt", 5000);
        var content = Path.Combine(dir.Path, "content");

        await vm.LoadFolderContentAsync(new FolderInfo { Path = content });

        Assert.Equal(
            new[] { ("big", 700L, true, "Folder"), ("small", 10L, true, "Folder"), ("notes.txt", 5000L, false, ".txt") },
            vm.FolderContentItems.Select(i => (i.Name, i.Size, i.IsDirectory, i.Type)));
        Assert.Equal(Path.Combine(content, "big"), vm.FolderContentItems[0].FullPath);
        Assert.Equal(content, vm.SelectedFolderPath);
    }
}
