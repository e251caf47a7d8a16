using System.Text;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;

namespace DiskSpaceCleaner.Tests;

/// <summary>
/// Auto Clean on a made-up Windows tree: every Windows location the items read points into a
/// temp folder, and only items whose locations all lie there are cleaned.
/// </summary>
public sealed class AutoCleanTests : IDisposable
{
    /// <summary>
    /// Index-aligned with the values array in the constructor. Every variable here is saved,
    /// redirected into the temp tree and restored.
    /// </summary>
    private static readonly string[] Variables =
        ["windir", "SystemDrive", "TEMP", "USERPROFILE", "LOCALAPPDATA", "APPDATA", "ProgramData", "ProgramFiles", "ProgramFiles(x86)"];

    private readonly TempDir _dir = new();
    /// <summary>
    /// Field initialisers run before the constructor body, so these are the process's own values,
    /// captured before any of them is redirected.
    /// </summary>
    private readonly Dictionary<string, string?> _saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
    private readonly AutoCleanService _service = new();
    private readonly List<CleanupItem> _items;

    public AutoCleanTests()
    {
        // Creates the folder as well as naming it, so every redirected location exists before the
        // items are built.
        string At(string relative) => Directory.CreateDirectory(Path.Combine(_dir.Path, relative)).FullName;
        // SystemDrive maps to the temp root itself. That is why hiberfil.sys and $WINDOWS.~BT are
        // placed directly at the root below.
        var values = new[]
        {
            At("Windows"), _dir.Path, At("Users/me/AppData/Local/Temp"), At("Users/me"), At("Users/me/AppData/Local"),
            At("Users/me/AppData/Roaming"), At("ProgramData"), At("Program Files"), At("Program Files (x86)")
        };
        for (var i = 0; i < Variables.Length; i++)
        {
            Environment.SetEnvironmentVariable(Variables[i], values[i]);
        }
        // Read only after the variables are set, so each item's locations resolve inside the temp
        // tree.
        _items = _service.GetAllCleanupItems();
    }

    public void Dispose()
    {
        // A saved null removes the variable again rather than leaving it set to the temp path.
        foreach (var (name, value) in _saved)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        _dir.Dispose();
    }

    private CleanupItem Item(string id) => _items.Single(i => i.Id == id);

    /// <summary>
    /// Forward slashes let the expected relative paths compare equal whatever separator the
    /// platform uses.
    /// </summary>
    private string Rel(string path) => Path.GetRelativePath(_dir.Path, path).Replace('\\', '/');

    [Fact]
    public void AllFiftyFiveItemsAreListedWithTheirNameAndDescriptionText()
    {
        // Counting distinct ids means a duplicate id also fails the test, not just a missing item.
        Assert.Equal(55, _items.Select(i => i.Id).Distinct().Count());
        Assert.All(_items, i =>
        {
            // Text shaped like CleanupItem_<Id>_Name counts as missing, the same as blank text.
            Assert.False(string.IsNullOrWhiteSpace(i.Name) || i.Name == $"CleanupItem_{i.Id}_Name", i.Id);
            Assert.False(string.IsNullOrWhiteSpace(i.Description) || i.Description == $"CleanupItem_{i.Id}_Desc", i.Id);
        });
    }

    [Fact]
    public async Task ScanFindsTempAndPrefetchFilesOfEveryUserAndCleanRemovesThem()
    {
        // Temp files of two users plus the Windows Temp folder, so the item must reach every
        // profile and not just the current one.
        _dir.File("Windows/Temp/a.tmp", 100);
        _dir.File("Users/me/AppData/Local/Temp/sub/b.tmp", 250);
        _dir.File("Users/other/AppData/Local/Temp/c.tmp", 40);
        _dir.File("Windows/Prefetch/APP.EXE-1234.pf", 300);
        _dir.File("Windows/Prefetch/Layout.ini", 20);
        var untouched = _dir.File("Windows/System32/kernel.dll", 10);
        var temp = Item("Temp_All");
        var prefetch = Item("Cache_Prefetch");

        await _service.ScanMultipleItemsAsync([temp, prefetch]);

        // 100 + 250 + 40 = 390. The System32 file is outside both items and is never counted.
        Assert.Equal(390, temp.EstimatedSize);
        // Largest first: 250, then 100, then 40.
        Assert.Equal(
            [("Users/me/AppData/Local/Temp/sub/b.tmp", 250L), ("Windows/Temp/a.tmp", 100L), ("Users/other/AppData/Local/Temp/c.tmp", 40L)],
            temp.ScannedFiles.Select(f => (Rel(f.FilePath), f.FileSize)));
        // 300 + 20 = 320. Every file in Prefetch counts, not just .pf files.
        Assert.Equal(320, prefetch.EstimatedSize);
        Assert.Equal(2, prefetch.ScannedFiles.Count);

        var (results, requiresReboot) = await _service.ExecuteMultipleCleanupAsync([temp, prefetch]);

        Assert.True(results["Temp_All"] && results["Cache_Prefetch"]);
        Assert.Empty(requiresReboot);
        Assert.All(temp.ScannedFiles.Concat(prefetch.ScannedFiles), f => Assert.False(File.Exists(f.FilePath)));
        // Folders emptied by the cleanup go; the Temp and Prefetch folders themselves stay.
        Assert.False(Directory.Exists(Path.Combine(_dir.Path, "Users/me/AppData/Local/Temp/sub")));
        Assert.True(Directory.Exists(Path.Combine(_dir.Path, "Windows/Temp")));
        Assert.True(Directory.Exists(Path.Combine(_dir.Path, "Windows/Prefetch")));
        Assert.True(File.Exists(untouched));
    }

    [Fact]
    public async Task CancelledScanStopsBeforeTheNextItem()
    {
        _dir.File("Windows/Temp/a.tmp", 100);
        _dir.File("Windows/Prefetch/APP.pf", 300);
        var temp = Item("Temp_All");
        var prefetch = Item("Cache_Prefetch");
        // Preset values show whether the scan touched this item at all.
        prefetch.EstimatedSize = 123;
        prefetch.StatusMessage = "earlier";
        using var cts = new CancellationTokenSource();
        // Cancels exactly when the first item's scan ends, so the token is seen between the two
        // items.
        temp.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CleanupItem.IsScanning) && !temp.IsScanning) cts.Cancel();
        };

        await _service.ScanMultipleItemsAsync([temp, prefetch], cts.Token);

        Assert.Equal(100, temp.EstimatedSize);
        // Unchanged size, message and file list prove the second item was never started.
        Assert.Equal(123, prefetch.EstimatedSize);
        Assert.Equal("earlier", prefetch.StatusMessage);
        Assert.Empty(prefetch.ScannedFiles);
    }

    [Fact]
    public async Task HibernationIsSizedByItsFileAndNotReportedForRebootWhenItsCleanupFails()
    {
        // At the root because SystemDrive points there.
        var hiberfil = _dir.File("hiberfil.sys", 4096);
        var hibernation = Item("SystemCore_Hibernation");

        await _service.ScanMultipleItemsAsync([hibernation]);

        Assert.Equal(4096, hibernation.EstimatedSize);
        Assert.Equal(hiberfil, Assert.Single(hibernation.ScannedFiles).FilePath);

        // powercfg is looked up in the made-up Windows folder, where it does not exist: the
        // cleanup fails, and the batch reports it so and asks for no reboot.
        Assert.False(await _service.ExecuteCleanupItemAsync(hibernation));
        var (results, requiresReboot) = await _service.ExecuteMultipleCleanupAsync([hibernation]);
        Assert.False(results[hibernation.Id]);
        // A failed cleanup must not leave the status saying Cleaned.
        Assert.NotEqual("Cleaned", hibernation.StatusMessage);
        Assert.Empty(requiresReboot);
        Assert.True(File.Exists(hiberfil));
    }

    [Fact]
    public async Task AIItemsAreScannedButNotCleanedWithoutALicence()
    {
        // $WINDOWS.~BT sits under SystemDrive, the temp root.
        var upgrade = _dir.File("$WINDOWS.~BT/Sources/setup.dat", 500);
        var cache = _dir.File("Users/me/AppData/Local/Microsoft/Silverlight/cache.dat", 60);
        var upgradeItem = Item("AI_DeprecatedUpgrade");
        var cacheItem = Item("AI_DeprecatedCache");

        await _service.ScanMultipleItemsAsync([upgradeItem, cacheItem]);
        Assert.Equal(500, upgradeItem.EstimatedSize);
        Assert.Equal(60, cacheItem.EstimatedSize);

        foreach (var item in new[] { upgradeItem, cacheItem })
        {
            // Cleared first, so NotEmpty proves the refused cleanup wrote its own message.
            item.StatusMessage = string.Empty;
            Assert.False(await _service.ExecuteCleanupItemAsync(item));
            Assert.NotEmpty(item.StatusMessage);
        }
        Assert.True(File.Exists(upgrade) && File.Exists(cache));
    }

    [Fact]
    public async Task OnlyShortcutsWhoseTargetIsGoneAreBroken()
    {
        var target = _dir.File("Program Files/App/app.exe", 10);
        var working = WriteShortcut("Users/me/Desktop/App.lnk", target);
        // The target of this link is never created, so it is the only broken one.
        var broken = WriteShortcut("Users/me/AppData/Roaming/Microsoft/Windows/Start Menu/Programs/Old.lnk",
            Path.Combine(_dir.Path, "Program Files/Old/old.exe"));
        // Only .lnk files are read as shortcuts; other files on the Desktop are ignored.
        var notAShortcut = _dir.File("Users/me/Desktop/notes.txt", 5);
        var item = Item("Opt_BrokenShortcuts");

        await _service.ScanMultipleItemsAsync([item]);
        Assert.Equal(broken, Assert.Single(item.ScannedFiles).FilePath);

        await _service.ExecuteMultipleCleanupAsync([item]);
        Assert.False(File.Exists(broken));
        Assert.True(File.Exists(working) && File.Exists(notAShortcut));
    }

    /// <summary>
    /// A shell link holding only a LinkInfo block with the target's local path.
    /// </summary>
    private string WriteShortcut(string relative, string targetPath)
    {
        var path = Encoding.ASCII.GetBytes(targetPath + "\0\0");
        // Layout: a 0x4C-byte header, then a 0x1C-byte block head, then the path with its
        // terminators.
        var link = new byte[0x4C + 0x1C + path.Length];
        BitConverter.GetBytes(0x4C).CopyTo(link, 0);
        BitConverter.GetBytes(2).CopyTo(link, 0x14); // HasLinkInfo
        int[] info = [0x1C + path.Length, 0x1C, 1, 0, 0x1C, 0, 0x1C + path.Length - 1];
        for (var i = 0; i < info.Length; i++)
        {
            BitConverter.GetBytes(info[i]).CopyTo(link, 0x4C + 4 * i);
        }
        path.CopyTo(link, 0x4C + 0x1C);
        var file = _dir.File(relative);
        File.WriteAllBytes(file, link);
        return file;
    }

    [Fact]
    public void CategoryGroupSelectionIsTriStateAndSumsItsSizes()
    {
        // Two unselected items with no size yet.
        var group = new CleanupCategoryGroup { Items = { new CleanupItem(), new CleanupItem() } };
        Assert.False(group.IsSelected);
        Assert.Equal("-", group.TotalSize);

        group.Items[0].IsSelected = true;
        // One item of two selected gives the indeterminate null.
        Assert.Null(group.IsSelected);
        group.Items[1].IsSelected = true;
        Assert.True(group.IsSelected);

        group.IsSelected = null; // a tri-state click changes nothing
        Assert.True(group.Items.All(i => i.IsSelected));
        group.IsSelected = false;
        Assert.True(group.Items.All(i => !i.IsSelected));

        group.Items[0].EstimatedSize = 1024;
        group.Items[1].EstimatedSize = 512;
        // 1024 + 512 = 1536 bytes = 1.5 KB. The expectation uses the same current-culture "0.##"
        // format, so the decimal separator matches.
        Assert.Equal((1.5).ToString("0.##") + " KB", group.TotalSize);
    }
}
