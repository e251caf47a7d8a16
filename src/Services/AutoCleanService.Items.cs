using System.IO;
using DiskSpaceCleaner.Helpers;
using Microsoft.Win32;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// The Auto Clean items made of plain files: where each one's files are, and its scan and clean
/// methods over them. A scan lists the files under the item's locations; a cleanup deletes what
/// the scan lists, skipping files in use.
/// </summary>
public partial class AutoCleanService
{
    /// <summary>
    /// Locations of each file item, by the stem of its method names. A location is an absolute
    /// path, possibly with wildcards (CleanupHelper.Expand); relative parts are written Windows
    /// style and joined with Path.Combine.
    /// </summary>
    private static readonly Dictionary<string, Func<IEnumerable<string>>> FileLocations = new()
    {
        ["AllTemp"] = () => [CleanupHelper.GetSystemTempDirectory(), .. CleanupHelper.GetAllUserTempDirectories()],
        ["WindowsUpdateCache"] = () => Win(@"SoftwareDistribution\Download", @"SoftwareDistribution\DataStore\Logs"),
        ["DeliveryOptimizationCache"] = () => Win(@"SoftwareDistribution\DeliveryOptimization"),
        ["Prefetch"] = () => Win("Prefetch"),
        ["ThumbnailCache"] = () => Local(@"Microsoft\Windows\Explorer"),
        ["IconCache"] = () => Local("IconCache.db"),
        ["WinInetCache"] = () => Local(@"Microsoft\Windows\INetCache"),
        ["WinInetCookies"] = () => Local(@"Microsoft\Windows\INetCookies"),
        ["D3DShaderCache"] = () => Local("D3DSCache"),
        ["DotNetCache"] = () => Local(@"Microsoft\Windows\INetCache\NuGet"),
        ["TerminalServerCache"] = () => Local(@"Microsoft\Terminal Server Client\Cache"),
        ["WinSxSTemp"] = () => Win(@"WinSxS\Temp"),
        // The vendor folders are on C: as in ScanDriverTemp.
        ["DriverTemp"] = () => [@"C:\NVIDIA", @"C:\AMD", @"C:\Intel", .. Under([CleanupHelper.GetUserProfile()], @"Downloads\NVIDIA", @"Downloads\AMD")],
        ["MSStoreCache"] = () => Local(@"Packages\Microsoft.WindowsStore_8wekyb3d8bbwe\LocalCache"),
        ["BrowserCache"] = () => Local(@"Google\Chrome\User Data\Default\Cache", @"Microsoft\Edge\User Data\Default\Cache", @"Mozilla\Firefox\Profiles\*\cache2"),
        ["DevToolsCache"] = () => [.. Roaming(@"Code\Cache", @"Code\CachedData", @"Code\CachedExtensionVSIXs", @"Code\Code Cache", @"Code\GPUCache"),
            .. Local(@"JetBrains\*\caches", @"Microsoft\VisualStudio\*\ComponentModelCache")],
        ["PackageManagersCache"] = () => [.. Local("npm-cache", @"pip\cache", @"NuGet\v3-cache", @"NuGet\Cache", @"Yarn\Cache", "go-build"),
            .. Profiles(@".gradle\caches", @".cargo\registry\cache")],
        ["SystemLogs"] = () => Win("Logs", "Panther", @"inf\*.log"),
        ["WindowsReports"] = () => Win("LiveKernelReports", @"System32\SleepStudy"),
        ["ErrorReports"] = () => [.. ProgramData(@"Microsoft\Windows\WER\ReportArchive", @"Microsoft\Windows\WER\ReportQueue", @"Microsoft\Windows\WER\Temp"),
            .. Local(@"Microsoft\Windows\WER")],
        ["CrashDumps"] = () => [.. Win("MEMORY.DMP", "Minidump"), .. Local("CrashDumps")],
        ["UpdateLogs"] = () => Win(@"Logs\WindowsUpdate", @"SoftwareDistribution\ReportingEvents.log", "WindowsUpdate.log"),
        ["ServiceLogs"] = () => Win(@"System32\LogFiles\Srt", @"System32\LogFiles\Firewall", @"System32\LogFiles\Scm", @"System32\LogFiles\setupcln"),
        ["InstallerCache"] = OrphanedInstallerPackages,
        ["PackageCache"] = () => ProgramData("Package Cache"),
        ["RecycleBin"] = () => Under(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
            .Select(d => d.RootDirectory.FullName).Append(CleanupHelper.GetSystemDrive()).Distinct(StringComparer.OrdinalIgnoreCase), "$Recycle.Bin"),
        ["BrokenShortcuts"] = () => CleanupHelper.ListFiles([.. Profiles("Desktop"), .. Roaming(@"Microsoft\Windows\Start Menu"),
            .. ProgramData(@"Microsoft\Windows\Start Menu")], CancellationToken.None).files.Select(f => f.path).Where(CleanupHelper.IsBrokenShortcut),
        ["WindowsOld"] = () => Drive("Windows.old"),
        ["Pagefile"] = () => Drive("pagefile.sys"),
        ["Hibernation"] = () => Drive("hiberfil.sys"),
        ["OneDriveCache"] = () => Local(@"Microsoft\OneDrive\logs", @"Microsoft\OneDrive\setup\logs", @"Microsoft\OneDrive\Update"),
        ["VSInstallerCache"] = () => ProgramData(@"Microsoft\VisualStudio\Packages"),
        ["OfficeInstaller"] = () => [.. Drive("MSOCache"), .. Under([CleanupHelper.GetProgramFiles()], @"Microsoft Office\Updates\Download")],
        ["MediaTemp"] = () => [.. Local(@"Microsoft\Media Player\Art Cache", @"Microsoft\Media Player\Transcoded Files Cache", @"Spotify\Data",
            @"Packages\Microsoft.Windows.Photos_8wekyb3d8bbwe\TempState", @"Packages\Microsoft.ZuneVideo_8wekyb3d8bbwe\TempState"), .. Roaming(@"vlc\art")],
        ["IDMTemp"] = () => Roaming(@"IDM\DwnlData"),
        ["SearchIndex"] = () => ProgramData(@"Microsoft\Search\Data\Applications\Windows"),
        ["WindowsDownloadCache"] = () => [.. Win("Downloaded Program Files"), .. Local("Downloaded Installations")],
        ["TelemetryCache"] = () => ProgramData(@"Microsoft\Diagnosis\ETLLogs", @"Microsoft\Diagnosis\Downloads"),
        ["WindowsEvents"] = () => Win(@"System32\winevt\Logs"),
        ["VSLogs"] = () => Local(@"Temp\dd_*.log", @"Temp\VSFeedbackIntelliCodeLogs", @"Temp\VSLogs", @"Temp\servicehub\logs"),
        ["ApplicationServiceLogs"] = () => [.. Drive(@"inetpub\logs\LogFiles"), .. Win(@"System32\LogFiles\HTTPERR"), .. ProgramData(@"USOShared\Logs")],
        ["InstallerBaseline"] = () => Win(@"Installer\$PatchCache$"),
        ["CloudSyncCache"] = () => [.. Profiles(@"Dropbox\.dropbox.cache"), .. Local(@"Google\DriveFS\Logs", @"Box\Box\cache", @"Box\Box\logs")],
        ["AdobeAll"] = () => [.. Roaming(@"Adobe\Common\Media Cache Files", @"Adobe\Common\Media Cache", @"Adobe\Common\Peak Files", @"Adobe\CameraRaw\Cache"),
            .. Local(@"Adobe\CameraRaw\Cache", @"Adobe\AcroCef\DC\Acrobat\Cache")],
        ["3DRenderingSoftwareAll"] = () => [.. ProSoftwareCacheService.GetBlenderCachePaths(), .. ProSoftwareCacheService.GetMayaCachePaths(),
            .. ProSoftwareCacheService.GetMaxCachePaths(), .. ProSoftwareCacheService.GetCinema4DCachePaths(), .. ProSoftwareCacheService.GetArnoldCachePaths(),
            .. ProSoftwareCacheService.GetRedshiftCachePaths(), .. ProSoftwareCacheService.GetOctaneCachePaths()],
        ["MediaComposer"] = ProSoftwareCacheService.GetMediaComposerCachePaths,
        ["WSLCache"] = () => Local(@"Packages\*\LocalState\*.vhdx", @"wsl\*\*.vhdx"),
        ["DockerDisks"] = () => Local(@"Docker\wsl\*\*.vhdx"),
        ["TempUserProfiles"] = TemporaryUserProfiles,
        // Leftovers of Windows upgrades and of the self-updaters of programs.
        ["DeprecatedUpgrade"] = () => [.. Drive("$WINDOWS.~BT", "$Windows.~WS", "$GetCurrent", "ESD", "$WINDOWS.~Q", "$INPLACE.~TR", "$SysReset", "Windows10Upgrade"),
            .. Under([CleanupHelper.GetProgramFilesX86()], @"Google\Update\Download", @"Microsoft\EdgeUpdate\Download"), .. Local(@"Google\Update\Download")],
        // Caches of programs that are discontinued (Flash, Silverlight, Java applets, QuickTime,
        // Windows Live) and the Internet cache folder of old Windows versions.
        ["DeprecatedCache"] = () => [.. Roaming(@"Macromedia\Flash Player", @"Adobe\Flash Player"),
            .. Local(@"Microsoft\Silverlight", @"Apple Computer\QuickTime", @"Microsoft\Windows Live", @"Microsoft\Windows\Temporary Internet Files"),
            .. Profiles(@"AppData\LocalLow\Sun\Java\Deployment\cache", @"AppData\LocalLow\Microsoft\Silverlight")]
    };

    /// <summary>
    /// Joins every root with every relative path, root by root. For example, roots
    /// C:\Users\x\AppData\Local and C:\Users\y\AppData\Local with "npm-cache" and "pip\cache" give
    /// four locations. Backslashes become the platform separator, which on Windows changes nothing.
    /// The result is lazy.
    /// </summary>
    private static IEnumerable<string> Under(IEnumerable<string> roots, params string[] relativePaths) =>
        roots.SelectMany(root => relativePaths.Select(relative => Path.Combine(root, relative.Replace('\\', Path.DirectorySeparatorChar))));

    /// <summary>
    /// Win, Drive and ProgramData join to a single root. Local, Roaming and Profiles join to the
    /// matching folder of every user profile found, so those items reach all accounts, not only the
    /// current one.
    /// </summary>
    private static IEnumerable<string> Win(params string[] relativePaths) => Under([CleanupHelper.GetWindowsDirectory()], relativePaths);
    private static IEnumerable<string> Drive(params string[] relativePaths) => Under([CleanupHelper.GetSystemDrive()], relativePaths);
    private static IEnumerable<string> ProgramData(params string[] relativePaths) => Under([CleanupHelper.GetProgramData()], relativePaths);
    private static IEnumerable<string> Local(params string[] relativePaths) => Under(CleanupHelper.GetAllUserLocalAppDataDirectories(), relativePaths);
    private static IEnumerable<string> Roaming(params string[] relativePaths) => Under(CleanupHelper.GetAllUserRoamingAppDataDirectories(), relativePaths);
    private static IEnumerable<string> Profiles(params string[] relativePaths) => Under(CleanupHelper.GetAllUserProfileDirectories(), relativePaths);

    /// <summary>
    /// The stem must equal a FileLocations key character for character; a mismatch throws
    /// KeyNotFoundException when the item runs, not at compile time. The locations are computed
    /// anew on every call, so registry lookups and shortcut checks repeat for each scan.
    /// </summary>
    private static (long size, List<(string path, long size)> files) ScanFiles(string stem, CancellationToken ct) =>
        CleanupHelper.ListFiles(FileLocations[stem](), ct);

    /// <summary>
    /// Cleaning recomputes the locations too, so it deletes what they hold at that moment, which
    /// may differ from the last scan's list. removeLocations is passed straight to
    /// CleanupHelper.DeleteFiles.
    /// </summary>
    private static bool CleanFiles(string stem, bool removeLocations = false) =>
        CleanupHelper.DeleteFiles(FileLocations[stem](), removeLocations);

    /// <summary>
    /// Deletes the locations after giving them to the Administrators group (named by its SID,
    /// which is the same in every Windows language): the files of an earlier Windows belong to
    /// TrustedInstaller, and Administrators may only read them.
    /// </summary>
    private bool CleanTakenOver(string stem)
    {
        // Only existing folders are taken over; a location that is a file, or absent, goes
        // straight to the deletion below.
        foreach (var location in FileLocations[stem]().Where(Directory.Exists))
        {
            // Ownership comes first because the owner can always change an object's access list,
            // which the grant below needs. /R recurses, and /A gives ownership to Administrators
            // instead of the current user.
            SystemTool("takeown.exe", $"/F \"{location}\" /R /A");
            // Grants full control to Administrators; /T recurses, /C goes on past errors, and /Q
            // suppresses success messages.
            SystemTool("icacls.exe", $"\"{location}\" /grant *S-1-5-32-544:F /T /C /Q");
        }
        // The tools' results are not looked at; the return value comes from the deletion alone,
        // run with removeLocations set.
        return CleanFiles(stem, removeLocations: true);
    }

    /// <summary>
    /// Windows Installer packages (.msi/.msp) in the Installer folder that no installed product or
    /// patch refers to as its LocalPackage. Nothing is listed when the Installer registration
    /// cannot be read.
    /// </summary>
    private static IEnumerable<string> OrphanedInstallerPackages()
    {
        // Opened read-only. A missing key gives null, while a key that cannot be opened for lack
        // of rights throws.
        using var userData = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");
        if (userData == null) return [];

        var inUse = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // One subkey per account SID; a package registered under any of them counts as in use.
        foreach (var sid in userData.GetSubKeyNames())
        {
            // Products keep LocalPackage under their InstallProperties subkey, and patches keep it
            // on the patch code key itself; the second element is that suffix.
            foreach (var (list, subKey) in new[] { ("Products", @"\InstallProperties"), ("Patches", "") })
            {
                using var codes = userData.OpenSubKey($@"{sid}\{list}");
                // A missing Products or Patches key yields no codes. The body runs only when codes
                // was opened, which the ! relies on.
                foreach (var code in codes?.GetSubKeyNames() ?? [])
                {
                    using var key = codes!.OpenSubKey(code + subKey);
                    // Missing or non-string values are skipped.
                    if (key?.GetValue("LocalPackage") is string package) inUse.Add(package);
                }
            }
        }

        // A package stays off the list only when its expanded path equals a LocalPackage value
        // apart from case. Both must therefore use the same full path form, e.g.
        // C:\Windows\Installer\1a2b3c.msi. ToList fixes the list when the delegate runs.
        return Win(@"Installer\*.msi", @"Installer\*.msp").SelectMany(CleanupHelper.Expand).Where(file => !inUse.Contains(file)).ToList();
    }

    /// <summary>
    /// Profile folders Windows made for a temporary sign-in (TEMP, TEMP.*) and profile folders
    /// (those holding an NTUSER.DAT) that no account in the ProfileList refers to any more. The
    /// shared folders (Public, Default) are never listed.
    /// </summary>
    private static IEnumerable<string> TemporaryUserProfiles()
    {
        using var profileList = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");
        if (profileList == null) return [];

        // Each account's ProfileImagePath is expanded so a value like %SystemDrive%\Users\name
        // compares with the folder path; a missing value becomes an empty string.
        var known = profileList.GetSubKeyNames().Select(sid =>
        {
            using var key = profileList.OpenSubKey(sid);
            return Environment.ExpandEnvironmentVariables(key?.GetValue("ProfileImagePath") as string ?? string.Empty);
        }).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // These are names, not paths: they are matched against the last segment only, ignoring
        // case.
        string[] shared = ["Public", "Default", "Default User", "All Users"];

        return CleanupHelper.GetAllUserProfileDirectories().Where(profile =>
        {
            var name = Path.GetFileName(profile);
            // TEMP and TEMP.* are listed whatever the registry says; e.g. TEMP.PC01 is listed,
            // while TEMPLATE is not. Any other folder must meet all three conditions: not in the
            // ProfileList, not shared, and holding an NTUSER.DAT.
            return name.Equals("TEMP", StringComparison.OrdinalIgnoreCase) || name.StartsWith("TEMP.", StringComparison.OrdinalIgnoreCase)
                || (!known.Contains(profile) && !shared.Contains(name, StringComparer.OrdinalIgnoreCase)
                    && File.Exists(Path.Combine(profile, "NTUSER.DAT")));
        }).ToList();
    }

    /// <summary>
    /// One scan per FileLocations key; each result holds the total size and every file with its
    /// size.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanAllTempWithFiles(CancellationToken ct) => ScanFiles("AllTemp", ct);
    private (long size, List<(string path, long size)> files) ScanWindowsUpdateCacheWithFiles(CancellationToken ct) => ScanFiles("WindowsUpdateCache", ct);
    private (long size, List<(string path, long size)> files) ScanDeliveryOptimizationCacheWithFiles(CancellationToken ct) => ScanFiles("DeliveryOptimizationCache", ct);
    private (long size, List<(string path, long size)> files) ScanPrefetchWithFiles(CancellationToken ct) => ScanFiles("Prefetch", ct);
    /// <summary>
    /// The whole Explorer folder of each profile is listed, not only its thumbnail files.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanThumbnailCacheWithFiles(CancellationToken ct) => ScanFiles("ThumbnailCache", ct);
    private (long size, List<(string path, long size)> files) ScanIconCacheWithFiles(CancellationToken ct) => ScanFiles("IconCache", ct);
    /// <summary>
    /// INetCache contains the NuGet folder listed for DotNetCache, so both items count those files.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanWinInetCacheWithFiles(CancellationToken ct) => ScanFiles("WinInetCache", ct);
    private (long size, List<(string path, long size)> files) ScanWinInetCookiesWithFiles(CancellationToken ct) => ScanFiles("WinInetCookies", ct);
    private (long size, List<(string path, long size)> files) ScanD3DShaderCacheWithFiles(CancellationToken ct) => ScanFiles("D3DShaderCache", ct);
    private (long size, List<(string path, long size)> files) ScanDotNetCacheWithFiles(CancellationToken ct) => ScanFiles("DotNetCache", ct);
    private (long size, List<(string path, long size)> files) ScanTerminalServerCacheWithFiles(CancellationToken ct) => ScanFiles("TerminalServerCache", ct);
    private (long size, List<(string path, long size)> files) ScanWinSxSTempWithFiles(CancellationToken ct) => ScanFiles("WinSxSTemp", ct);
    /// <summary>
    /// The Downloads vendor folders are looked up only in the current user's profile. The C:
    /// folders are fixed whatever the system drive is.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanDriverTempWithFiles(CancellationToken ct) => ScanFiles("DriverTemp", ct);
    private (long size, List<(string path, long size)> files) ScanMSStoreCacheWithFiles(CancellationToken ct) => ScanFiles("MSStoreCache", ct);
    /// <summary>
    /// Chrome and Edge are covered only under their Default profile; Firefox is covered under every
    /// profile through the * segment.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanBrowserCacheWithFiles(CancellationToken ct) => ScanFiles("BrowserCache", ct);
    private (long size, List<(string path, long size)> files) ScanDevToolsCacheWithFiles(CancellationToken ct) => ScanFiles("DevToolsCache", ct);
    private (long size, List<(string path, long size)> files) ScanPackageManagersCacheWithFiles(CancellationToken ct) => ScanFiles("PackageManagersCache", ct);
    /// <summary>
    /// The inf\*.log pattern picks files directly under inf, while Logs and Panther are taken
    /// whole.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanSystemLogsWithFiles(CancellationToken ct) => ScanFiles("SystemLogs", ct);
    private (long size, List<(string path, long size)> files) ScanWindowsReportsWithFiles(CancellationToken ct) => ScanFiles("WindowsReports", ct);
    private (long size, List<(string path, long size)> files) ScanErrorReportsWithFiles(CancellationToken ct) => ScanFiles("ErrorReports", ct);
    private (long size, List<(string path, long size)> files) ScanCrashDumpsWithFiles(CancellationToken ct) => ScanFiles("CrashDumps", ct);
    private (long size, List<(string path, long size)> files) ScanUpdateLogsWithFiles(CancellationToken ct) => ScanFiles("UpdateLogs", ct);
    private (long size, List<(string path, long size)> files) ScanServiceLogsWithFiles(CancellationToken ct) => ScanFiles("ServiceLogs", ct);
    /// <summary>
    /// The registry is read again on each call; see OrphanedInstallerPackages.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanInstallerCacheWithFiles(CancellationToken ct) => ScanFiles("InstallerCache", ct);
    private (long size, List<(string path, long size)> files) ScanPackageCacheWithFiles(CancellationToken ct) => ScanFiles("PackageCache", ct);
    /// <summary>
    /// Covers every ready fixed drive plus the system drive, each once, ignoring case. With fixed
    /// drives C:\ and D:\ this gives C:\$Recycle.Bin and D:\$Recycle.Bin.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanRecycleBinWithFiles(CancellationToken ct) => ScanFiles("RecycleBin", ct);
    /// <summary>
    /// The profile listing inside the locations ignores ct, which reaches only the second listing.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanBrokenShortcutsWithFiles(CancellationToken ct) => ScanFiles("BrokenShortcuts", ct);
    private (long size, List<(string path, long size)> files) ScanWindowsOldWithFiles(CancellationToken ct) => ScanFiles("WindowsOld", ct);
    /// <summary>
    /// Only the system drive root is looked at, not a paging file on another drive.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanPagefileWithFiles(CancellationToken ct) => ScanFiles("Pagefile", ct);
    private (long size, List<(string path, long size)> files) ScanHibernationWithFiles(CancellationToken ct) => ScanFiles("Hibernation", ct);
    private (long size, List<(string path, long size)> files) ScanOneDriveCacheWithFiles(CancellationToken ct) => ScanFiles("OneDriveCache", ct);
    private (long size, List<(string path, long size)> files) ScanVSInstallerCacheWithFiles(CancellationToken ct) => ScanFiles("VSInstallerCache", ct);
    private (long size, List<(string path, long size)> files) ScanOfficeInstallerWithFiles(CancellationToken ct) => ScanFiles("OfficeInstaller", ct);
    private (long size, List<(string path, long size)> files) ScanMediaTempWithFiles(CancellationToken ct) => ScanFiles("MediaTemp", ct);
    private (long size, List<(string path, long size)> files) ScanIDMTempWithFiles(CancellationToken ct) => ScanFiles("IDMTemp", ct);
    private (long size, List<(string path, long size)> files) ScanSearchIndexWithFiles(CancellationToken ct) => ScanFiles("SearchIndex", ct);
    private (long size, List<(string path, long size)> files) ScanWindowsDownloadCacheWithFiles(CancellationToken ct) => ScanFiles("WindowsDownloadCache", ct);
    private (long size, List<(string path, long size)> files) ScanTelemetryCacheWithFiles(CancellationToken ct) => ScanFiles("TelemetryCache", ct);
    private (long size, List<(string path, long size)> files) ScanWindowsEventsWithFiles(CancellationToken ct) => ScanFiles("WindowsEvents", ct);
    private (long size, List<(string path, long size)> files) ScanVSLogsWithFiles(CancellationToken ct) => ScanFiles("VSLogs", ct);
    private (long size, List<(string path, long size)> files) ScanApplicationServiceLogsWithFiles(CancellationToken ct) => ScanFiles("ApplicationServiceLogs", ct);
    private (long size, List<(string path, long size)> files) ScanInstallerBaselineWithFiles(CancellationToken ct) => ScanFiles("InstallerBaseline", ct);
    private (long size, List<(string path, long size)> files) ScanCloudSyncCacheWithFiles(CancellationToken ct) => ScanFiles("CloudSyncCache", ct);
    private (long size, List<(string path, long size)> files) ScanAdobeAllWithFiles(CancellationToken ct) => ScanFiles("AdobeAll", ct);
    private (long size, List<(string path, long size)> files) Scan3DRenderingSoftwareAllWithFiles(CancellationToken ct) => ScanFiles("3DRenderingSoftwareAll", ct);
    private (long size, List<(string path, long size)> files) ScanMediaComposerWithFiles(CancellationToken ct) => ScanFiles("MediaComposer", ct);
    /// <summary>
    /// Whole .vhdx disk files are matched, one per matching folder.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanWSLCacheWithFiles(CancellationToken ct) => ScanFiles("WSLCache", ct);
    private (long size, List<(string path, long size)> files) ScanTempUserProfilesWithFiles(CancellationToken ct) => ScanFiles("TempUserProfiles", ct);
    private (long size, List<(string path, long size)> files) ScanDeprecatedUpgradeWithFiles(CancellationToken ct) => ScanFiles("DeprecatedUpgrade", ct);
    private (long size, List<(string path, long size)> files) ScanDeprecatedCacheWithFiles(CancellationToken ct) => ScanFiles("DeprecatedCache", ct);

    /// <summary>
    /// Size-only forms of the scans above, for callers that need no file list.
    /// </summary>
    private long ScanDevToolsCache(CancellationToken ct) => ScanDevToolsCacheWithFiles(ct).size;
    private long ScanPackageManagersCache(CancellationToken ct) => ScanPackageManagersCacheWithFiles(ct).size;
    private long ScanSystemLogs(CancellationToken ct) => ScanSystemLogsWithFiles(ct).size;
    private long ScanWindowsReports(CancellationToken ct) => ScanWindowsReportsWithFiles(ct).size;
    private long ScanErrorReports(CancellationToken ct) => ScanErrorReportsWithFiles(ct).size;
    private long ScanCrashDumps(CancellationToken ct) => ScanCrashDumpsWithFiles(ct).size;
    private long ScanUpdateLogs(CancellationToken ct) => ScanUpdateLogsWithFiles(ct).size;
    private long ScanServiceLogs(CancellationToken ct) => ScanServiceLogsWithFiles(ct).size;
    private long ScanInstallerCache(CancellationToken ct) => ScanInstallerCacheWithFiles(ct).size;
    private long ScanPackageCache(CancellationToken ct) => ScanPackageCacheWithFiles(ct).size;
    private long ScanRecycleBin(CancellationToken ct) => ScanRecycleBinWithFiles(ct).size;
    private long ScanBrokenShortcuts(CancellationToken ct) => ScanBrokenShortcutsWithFiles(ct).size;
    private long ScanWindowsOld(CancellationToken ct) => ScanWindowsOldWithFiles(ct).size;
    private long ScanPagefile(CancellationToken ct) => ScanPagefileWithFiles(ct).size;
    private long ScanHibernation(CancellationToken ct) => ScanHibernationWithFiles(ct).size;
    private long ScanOneDriveCache(CancellationToken ct) => ScanOneDriveCacheWithFiles(ct).size;
    private long ScanVSInstallerCache(CancellationToken ct) => ScanVSInstallerCacheWithFiles(ct).size;
    private long ScanOfficeInstaller(CancellationToken ct) => ScanOfficeInstallerWithFiles(ct).size;
    private long ScanMediaTemp(CancellationToken ct) => ScanMediaTempWithFiles(ct).size;
    private long ScanIDMTemp(CancellationToken ct) => ScanIDMTempWithFiles(ct).size;
    private long ScanSearchIndex(CancellationToken ct) => ScanSearchIndexWithFiles(ct).size;
    private long ScanWindowsDownloadCache(CancellationToken ct) => ScanWindowsDownloadCacheWithFiles(ct).size;
    private long ScanTelemetryCache(CancellationToken ct) => ScanTelemetryCacheWithFiles(ct).size;
    private long ScanWindowsEvents(CancellationToken ct) => ScanWindowsEventsWithFiles(ct).size;
    private long ScanVSLogs(CancellationToken ct) => ScanVSLogsWithFiles(ct).size;
    private long ScanApplicationServiceLogs(CancellationToken ct) => ScanApplicationServiceLogsWithFiles(ct).size;
    private long ScanInstallerBaseline(CancellationToken ct) => ScanInstallerBaselineWithFiles(ct).size;
    private long ScanCloudSyncCache(CancellationToken ct) => ScanCloudSyncCacheWithFiles(ct).size;
    private long ScanAdobeAll(CancellationToken ct) => ScanAdobeAllWithFiles(ct).size;
    private long Scan3DRenderingSoftwareAll(CancellationToken ct) => Scan3DRenderingSoftwareAllWithFiles(ct).size;
    private long ScanMediaComposer(CancellationToken ct) => ScanMediaComposerWithFiles(ct).size;
    private long ScanWSLCache(CancellationToken ct) => ScanWSLCacheWithFiles(ct).size;
    private long ScanTempUserProfiles(CancellationToken ct) => ScanTempUserProfilesWithFiles(ct).size;
    private long ScanDeprecatedUpgrade(CancellationToken ct) => ScanDeprecatedUpgradeWithFiles(ct).size;
    private long ScanDeprecatedCache(CancellationToken ct) => ScanDeprecatedCacheWithFiles(ct).size;

    private bool CleanAllTemp() => CleanFiles("AllTemp");
    private bool CleanWindowsUpdateCache() => CleanFiles("WindowsUpdateCache");
    private bool CleanDeliveryOptimizationCache() => CleanFiles("DeliveryOptimizationCache");
    private bool CleanPrefetch() => CleanFiles("Prefetch");
    private bool CleanThumbnailCache() => CleanFiles("ThumbnailCache");
    private bool CleanIconCache() => CleanFiles("IconCache");
    private bool CleanWinInetCache() => CleanFiles("WinInetCache");
    private bool CleanWinInetCookies() => CleanFiles("WinInetCookies");
    private bool CleanD3DShaderCache() => CleanFiles("D3DShaderCache");
    private bool CleanDotNetCache() => CleanFiles("DotNetCache");
    private bool CleanTerminalServerCache() => CleanFiles("TerminalServerCache");
    private bool CleanWinSxSTemp() => CleanFiles("WinSxSTemp");
    private bool CleanDriverTemp() => CleanFiles("DriverTemp");
    private bool CleanMSStoreCache() => CleanFiles("MSStoreCache");
    private bool CleanBrowserCache() => CleanFiles("BrowserCache");
    private bool CleanDevToolsCache() => CleanFiles("DevToolsCache");
    private bool CleanPackageManagersCache() => CleanFiles("PackageManagersCache");
    private bool CleanSystemLogs() => CleanFiles("SystemLogs");
    private bool CleanWindowsReports() => CleanFiles("WindowsReports");
    private bool CleanErrorReports() => CleanFiles("ErrorReports");
    private bool CleanCrashDumps() => CleanFiles("CrashDumps");
    private bool CleanUpdateLogs() => CleanFiles("UpdateLogs");
    private bool CleanServiceLogs() => CleanFiles("ServiceLogs");
    private bool CleanInstallerCache() => CleanFiles("InstallerCache");
    private bool CleanPackageCache() => CleanFiles("PackageCache");
    private bool CleanBrokenShortcuts() => CleanFiles("BrokenShortcuts");
    /// <summary>
    /// Taken over before deletion; see CleanTakenOver.
    /// </summary>
    private bool CleanWindowsOld() => CleanTakenOver("WindowsOld");
    private bool CleanOneDriveCache() => CleanFiles("OneDriveCache");
    private bool CleanVSInstallerCache() => CleanFiles("VSInstallerCache");
    private bool CleanOfficeInstaller() => CleanFiles("OfficeInstaller");
    private bool CleanMediaTemp() => CleanFiles("MediaTemp");
    private bool CleanIDMTemp() => CleanFiles("IDMTemp");
    private bool CleanWindowsDownloadCache() => CleanFiles("WindowsDownloadCache");
    private bool CleanTelemetryCache() => CleanFiles("TelemetryCache");
    private bool CleanVSLogs() => CleanFiles("VSLogs");
    private bool CleanApplicationServiceLogs() => CleanFiles("ApplicationServiceLogs");
    private bool CleanInstallerBaseline() => CleanFiles("InstallerBaseline");
    private bool CleanCloudSyncCache() => CleanFiles("CloudSyncCache");
    private bool CleanAdobeAll() => CleanFiles("AdobeAll");
    private bool Clean3DRenderingSoftwareAll() => CleanFiles("3DRenderingSoftwareAll");
    private bool CleanMediaComposer() => CleanFiles("MediaComposer");
    /// <summary>
    /// Each location here is a whole profile folder.
    /// </summary>
    private bool CleanTempUserProfiles() => CleanFiles("TempUserProfiles", removeLocations: true);
    /// <summary>
    /// Every existing folder of this item is taken over first, including those under Program Files
    /// (x86) and local app data.
    /// </summary>
    private bool CleanDeprecatedUpgrade() => CleanTakenOver("DeprecatedUpgrade");
    private bool CleanDeprecatedCache() => CleanFiles("DeprecatedCache", removeLocations: true);
}
