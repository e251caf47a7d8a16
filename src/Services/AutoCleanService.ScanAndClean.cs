/*
 * Maps each cleanup item Id to a scanner or a cleaner and runs them in batches.
 * ScanMultipleItemsAsync calls ScanCleanupItemWithFilesAsync for each item and writes the size,
 * the file list and a localized status back onto the item. ExecuteMultipleCleanupAsync calls
 * ExecuteCleanupItemAsync for each item and collects a success flag per Id, plus the names of
 * items that need a restart. All scanning and cleaning runs on thread-pool threads through
 * Task.Run, and the item's IsScanning or IsCleaning flag is set for the length of each call. The
 * per-location scanners build folder paths under the Windows directory or under each folder
 * returned by CleanupHelper, add up their sizes, and stop between folders once the token is
 * cancelled.
 */
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using DiskSpaceCleaner.Helpers;
using DiskSpaceCleaner.Models;
using Microsoft.Win32;
using DiskSpaceCleaner.Resources.Localization;

namespace DiskSpaceCleaner.Services;

public partial class AutoCleanService : IAutoCleanService
{
    /// <summary>
    /// Read only by ExecuteCleanupItemAsync, and only for the two AI Ids. While it is null, those
    /// two items are refused on every call, whatever the license state.
    /// </summary>
    private readonly ILicenseValidationService? _licenseValidationService;

    /// <summary>
    /// Returns only the byte total for one item, without a file list. The batch scan in this file
    /// uses ScanCleanupItemWithFilesAsync instead, so this path suits callers that need just a
    /// number for a single item.
    /// </summary>
    public async Task<long> ScanCleanupItemAsync(CleanupItem item, CancellationToken cancellationToken = default)
    {
        Debug.WriteLine($"[扫描] 开始扫描: {item.Name} (ID: {item.Id})");

        // The cancellation token passed to Task.Run only prevents the work from starting; once
        // running, each scanner has to poll the token itself. A scanner that stops early returns a
        // partial total rather than throwing, and any exception inside is turned into 0, so a size
        // of 0 can mean empty, unknown Id, or failure.
        return await Task.Run(() =>
        {
            // The catch sits inside the lambda. It covers exceptions thrown by the scanners, but
            // not the cancellation exception Task.Run throws when the token is already cancelled
            // before the work starts. That exception reaches the caller of this method instead of
            // turning into 0.
            try
            {
                // This Id table has to stay in step with the ones in ScanCleanupItemWithFilesAsync
                // and ExecuteCleanupItemAsync. An Id missing here falls through to 0 and is
                // reported as having no content rather than as unknown.
                var size = item.Id switch
                {
                    "Temp_All" => ScanAllTemp(cancellationToken),
                    "Cache_WindowsUpdate" => ScanWindowsUpdateCache(cancellationToken),
                    "Cache_DeliveryOptimization" => ScanDeliveryOptimizationCache(cancellationToken),
                    "Cache_Prefetch" => ScanPrefetch(cancellationToken),
                    "Cache_Thumbnails" => ScanThumbnailCache(cancellationToken),
                    "Cache_IconCache" => ScanIconCache(cancellationToken),
                    "Cache_WinInet" => ScanWinInetCache(cancellationToken),
                    "Cache_WinInetCookies" => ScanWinInetCookies(cancellationToken),
                    "Cache_D3DShader" => ScanD3DShaderCache(cancellationToken),
                    "Cache_DotNetAssembly" => ScanDotNetCache(cancellationToken),
                    "Cache_TerminalServerClient" => ScanTerminalServerCache(cancellationToken),
                    "Temp_WinSxS" => ScanWinSxSTemp(cancellationToken),
                    "Temp_DriverExtract" => ScanDriverTemp(cancellationToken),
                    "AppCache_MSStore" => ScanMSStoreCache(cancellationToken),
                    "AppCache_Browsers" => ScanBrowserCache(cancellationToken),
                    "AppCache_DevTools" => ScanDevToolsCache(cancellationToken),
                    "AppCache_PackageManagers" => ScanPackageManagersCache(cancellationToken),
                    "Log_System" => ScanSystemLogs(cancellationToken),
                    "Log_WindowsReports" => ScanWindowsReports(cancellationToken),
                    "Log_ErrorReporting" => ScanErrorReports(cancellationToken),
                    "Diag_Dumps" => ScanCrashDumps(cancellationToken),
                    "Diag_UpdateHistory" => ScanUpdateLogs(cancellationToken),
                    "Log_ServiceLogs" => ScanServiceLogs(cancellationToken),
                    "App_Installer" => ScanInstallerCache(cancellationToken),
                    "App_PackageCache" => ScanPackageCache(cancellationToken),
                    "Opt_RecycleBin" => ScanRecycleBin(cancellationToken),
                    "Opt_BrokenShortcuts" => ScanBrokenShortcuts(cancellationToken),
                    "SystemCore_WindowsOld" => ScanWindowsOld(cancellationToken),
                    "SystemCore_SystemRestore" => ScanSystemRestore(cancellationToken),
                    "SystemCore_WinSxS_Superseded" => ScanWinSxSSuperseded(cancellationToken),
                    "SystemCore_Outdated_Appx" => ScanOutdatedAppx(cancellationToken),
                    "SystemCore_Error_AppPackage" => ScanErrorAppPackages(cancellationToken),
                    "SystemCore_Corrupted_Appx" => ScanCorruptedAppx(cancellationToken),
                    "SystemCore_Pagefile" => ScanPagefile(cancellationToken),
                    "SystemCore_Hibernation" => ScanHibernation(cancellationToken),
                    "SystemCore_VSS" => ScanVSS(cancellationToken),
                    "SystemCore_LanguagePacks" => ScanLanguagePacks(cancellationToken),
                    "AppCache_OneDrive" => ScanOneDriveCache(cancellationToken),
                    "App_VSInstaller" => ScanVSInstallerCache(cancellationToken),
                    "App_OfficeInstaller" => ScanOfficeInstaller(cancellationToken),
                    "App_MediaTemp" => ScanMediaTemp(cancellationToken),
                    "Temp_IDM" => ScanIDMTemp(cancellationToken),
                    "Cache_SearchIndex" => ScanSearchIndex(cancellationToken),
                    "Cache_WindowsDownload" => ScanWindowsDownloadCache(cancellationToken),
                    "Diag_Telemetry" => ScanTelemetryCache(cancellationToken),
                    "Log_WindowsEvents" => ScanWindowsEvents(cancellationToken),
                    "Diag_VSLog" => ScanVSLogs(cancellationToken),
                    "Log_ApplicationServices" => ScanApplicationServiceLogs(cancellationToken),
                    "App_InstallerBaseline" => ScanInstallerBaseline(cancellationToken),
                    "App_CloudSync" => ScanCloudSyncCache(cancellationToken),
                    "App_Adobe_All" => ScanAdobeAll(cancellationToken),
                    "App_3DRenderingSoftware_All" => Scan3DRenderingSoftwareAll(cancellationToken),
                    "App_MediaComposer" => ScanMediaComposer(cancellationToken),
                    "Virt_Docker" => ScanDockerCache(cancellationToken),
                    "Virt_WSL" => ScanWSLCache(cancellationToken),
                    "Opt_TempUserProfiles" => ScanTempUserProfiles(cancellationToken),
                    "Opt_RegistryCleanup" => ScanRegistryCleanup(cancellationToken),
                    "SystemCore_Dism_Components" => ScanDismComponents(cancellationToken),
                    "AI_DeprecatedUpgrade" => ScanDeprecatedUpgrade(cancellationToken),
                    "AI_DeprecatedCache" => ScanDeprecatedCache(cancellationToken),
                    _ => 0L
                };

                Debug.WriteLine($"[扫描] 完成扫描: {item.Name}, 大小: {FormatSize(size)}");
                return size;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[扫描] 扫描异常: {item.Name}, 错误: {ex.Message}");
                // A failing scanner therefore looks exactly like an empty location to the caller.
                // Only the debug output keeps ex.Message, so a maintainer chasing a zero size has
                // to look at the debug log.
                return 0L;
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Unlike ScanCleanupItemAsync, this has no try/catch, so a scanner exception propagates to
    /// ScanMultipleItemsAsync, which shows it as a scan failure message on the item. If the token
    /// is already cancelled before the task starts, Task.Run throws a cancellation exception that
    /// ends up in that same catch.
    /// </summary>
    private async Task<(long size, List<(string path, long size)> files)> ScanCleanupItemWithFilesAsync(CleanupItem item, CancellationToken cancellationToken = default)
    {
        return await Task.Run(() =>
        {
            // The files list may be empty even when size is positive; the batch scanner then shows
            // the size-only message.
            var (size, files) = item.Id switch
            {
                "Temp_All" => ScanAllTempWithFiles(cancellationToken),
                "Cache_WindowsUpdate" => ScanWindowsUpdateCacheWithFiles(cancellationToken),
                "Cache_DeliveryOptimization" => ScanDeliveryOptimizationCacheWithFiles(cancellationToken),
                "Cache_Prefetch" => ScanPrefetchWithFiles(cancellationToken),
                "Cache_Thumbnails" => ScanThumbnailCacheWithFiles(cancellationToken),
                "Cache_IconCache" => ScanIconCacheWithFiles(cancellationToken),
                "Cache_WinInet" => ScanWinInetCacheWithFiles(cancellationToken),
                "Cache_WinInetCookies" => ScanWinInetCookiesWithFiles(cancellationToken),
                "Cache_D3DShader" => ScanD3DShaderCacheWithFiles(cancellationToken),
                "Cache_DotNetAssembly" => ScanDotNetCacheWithFiles(cancellationToken),
                "Cache_TerminalServerClient" => ScanTerminalServerCacheWithFiles(cancellationToken),
                "Temp_WinSxS" => ScanWinSxSTempWithFiles(cancellationToken),
                "Temp_DriverExtract" => ScanDriverTempWithFiles(cancellationToken),
                "AppCache_MSStore" => ScanMSStoreCacheWithFiles(cancellationToken),
                "AppCache_Browsers" => ScanBrowserCacheWithFiles(cancellationToken),
                "AppCache_DevTools" => ScanDevToolsCacheWithFiles(cancellationToken),
                "AppCache_PackageManagers" => ScanPackageManagersCacheWithFiles(cancellationToken),
                "Log_System" => ScanSystemLogsWithFiles(cancellationToken),
                "Log_WindowsReports" => ScanWindowsReportsWithFiles(cancellationToken),
                "Log_ErrorReporting" => ScanErrorReportsWithFiles(cancellationToken),
                "Diag_Dumps" => ScanCrashDumpsWithFiles(cancellationToken),
                "Diag_UpdateHistory" => ScanUpdateLogsWithFiles(cancellationToken),
                "Log_ServiceLogs" => ScanServiceLogsWithFiles(cancellationToken),
                "App_Installer" => ScanInstallerCacheWithFiles(cancellationToken),
                "App_PackageCache" => ScanPackageCacheWithFiles(cancellationToken),
                "Opt_RecycleBin" => ScanRecycleBinWithFiles(cancellationToken),
                "Opt_BrokenShortcuts" => ScanBrokenShortcutsWithFiles(cancellationToken),
                "SystemCore_WindowsOld" => ScanWindowsOldWithFiles(cancellationToken),
                "SystemCore_SystemRestore" => ScanSystemRestoreWithFiles(cancellationToken),
                "SystemCore_WinSxS_Superseded" => ScanWinSxSSupersededWithFiles(cancellationToken),
                "SystemCore_Outdated_Appx" => ScanOutdatedAppxWithFiles(cancellationToken),
                "SystemCore_Error_AppPackage" => ScanErrorAppPackagesWithFiles(cancellationToken),
                "SystemCore_Corrupted_Appx" => ScanCorruptedAppxWithFiles(cancellationToken),
                "SystemCore_Pagefile" => ScanPagefileWithFiles(cancellationToken),
                "SystemCore_Hibernation" => ScanHibernationWithFiles(cancellationToken),
                "SystemCore_VSS" => ScanVSSWithFiles(cancellationToken),
                "SystemCore_LanguagePacks" => ScanLanguagePacksWithFiles(cancellationToken),
                "AppCache_OneDrive" => ScanOneDriveCacheWithFiles(cancellationToken),
                "App_VSInstaller" => ScanVSInstallerCacheWithFiles(cancellationToken),
                "App_OfficeInstaller" => ScanOfficeInstallerWithFiles(cancellationToken),
                "App_MediaTemp" => ScanMediaTempWithFiles(cancellationToken),
                "Temp_IDM" => ScanIDMTempWithFiles(cancellationToken),
                "Cache_SearchIndex" => ScanSearchIndexWithFiles(cancellationToken),
                "Cache_WindowsDownload" => ScanWindowsDownloadCacheWithFiles(cancellationToken),
                "Diag_Telemetry" => ScanTelemetryCacheWithFiles(cancellationToken),
                "Log_WindowsEvents" => ScanWindowsEventsWithFiles(cancellationToken),
                "Diag_VSLog" => ScanVSLogsWithFiles(cancellationToken),
                "Log_ApplicationServices" => ScanApplicationServiceLogsWithFiles(cancellationToken),
                "App_InstallerBaseline" => ScanInstallerBaselineWithFiles(cancellationToken),
                "App_CloudSync" => ScanCloudSyncCacheWithFiles(cancellationToken),
                "App_Adobe_All" => ScanAdobeAllWithFiles(cancellationToken),
                "App_3DRenderingSoftware_All" => Scan3DRenderingSoftwareAllWithFiles(cancellationToken),
                "App_MediaComposer" => ScanMediaComposerWithFiles(cancellationToken),
                "Virt_Docker" => ScanDockerCacheWithFiles(cancellationToken),
                "Virt_WSL" => ScanWSLCacheWithFiles(cancellationToken),
                "Opt_TempUserProfiles" => ScanTempUserProfilesWithFiles(cancellationToken),
                "Opt_RegistryCleanup" => ScanRegistryCleanupWithFiles(cancellationToken),
                "SystemCore_Dism_Components" => ScanDismComponentsWithFiles(cancellationToken),
                "AI_DeprecatedUpgrade" => ScanDeprecatedUpgradeWithFiles(cancellationToken),
                "AI_DeprecatedCache" => ScanDeprecatedCacheWithFiles(cancellationToken),
                _ => (0L, new List<(string path, long size)>())
            };

            Debug.WriteLine($"[扫描] 完成扫描: {item.Name}, 大小: {FormatSize(size)}, 文件数: {files.Count}");
            // The list is returned in whatever order the scanner produced. ScanMultipleItemsAsync
            // sorts it by size before copying it onto the item, so nothing here needs to order it.
            return (size, files);
        }, cancellationToken);
    }

    /// <summary>
    /// The cleaners take no token, so the token only keeps the work from starting, and a running
    /// cleaner goes on to completion. A token that is already cancelled makes Task.Run throw. That
    /// exception escapes, because the catch is inside the lambda, and ExecuteMultipleCleanupAsync
    /// records it as a failure.
    /// </summary>
    public async Task<bool> ExecuteCleanupItemAsync(CleanupItem item, CancellationToken cancellationToken = default)
    {
        return await Task.Run(() =>
        {
            try
            {
                // 防止非法的 AI 激活情况下执行清理
                if ((item.Id == "AI_DeprecatedUpgrade" || item.Id == "AI_DeprecatedCache") && 
                    (_licenseValidationService == null || !_licenseValidationService.IsLicenseValid()))
                {
                    // The license check runs before the Id table. For these two Ids, a missing
                    // service or an invalid license returns false without ever reaching
                    // CleanDeprecatedUpgrade or CleanDeprecatedCache.
                    Debug.WriteLine("[Clean] AI功能需要激活，跳过清理");
                    // This status is a fixed string, not a LocalizationManager key. When the call
                    // comes from ExecuteMultipleCleanupAsync, that method overwrites it straight
                    // away with the localized incomplete message, because the result is false.
                    item.StatusMessage = "激活软件使用该功能";
                    return false;
                }

                // Any Id not listed returns false, which the batch loop records as a failure.
                return item.Id switch
                {
                    "Temp_All" => CleanAllTemp(),
                    "Cache_WindowsUpdate" => CleanWindowsUpdateCache(),
                    "Cache_DeliveryOptimization" => CleanDeliveryOptimizationCache(),
                    "Cache_Prefetch" => CleanPrefetch(),
                    "Cache_Thumbnails" => CleanThumbnailCache(),
                    "Cache_IconCache" => CleanIconCache(),
                    "Cache_WinInet" => CleanWinInetCache(),
                    "Cache_WinInetCookies" => CleanWinInetCookies(),
                    "Cache_D3DShader" => CleanD3DShaderCache(),
                    "Cache_DotNetAssembly" => CleanDotNetCache(),
                    "Cache_TerminalServerClient" => CleanTerminalServerCache(),
                    "Temp_WinSxS" => CleanWinSxSTemp(),
                    "Temp_DriverExtract" => CleanDriverTemp(),
                    "AppCache_MSStore" => CleanMSStoreCache(),
                    "AppCache_Browsers" => CleanBrowserCache(),
                    "AppCache_DevTools" => CleanDevToolsCache(),
                    "AppCache_PackageManagers" => CleanPackageManagersCache(),
                    "Log_System" => CleanSystemLogs(),
                    "Log_WindowsReports" => CleanWindowsReports(),
                    "Log_ErrorReporting" => CleanErrorReports(),
                    "Diag_Dumps" => CleanCrashDumps(),
                    "Diag_UpdateHistory" => CleanUpdateLogs(),
                    "Log_ServiceLogs" => CleanServiceLogs(),
                    "App_Installer" => CleanInstallerCache(),
                    "App_PackageCache" => CleanPackageCache(),
                    "Opt_RecycleBin" => CleanRecycleBin(),
                    "Opt_BrokenShortcuts" => CleanBrokenShortcuts(),
                    "SystemCore_WindowsOld" => CleanWindowsOld(),
                    "SystemCore_SystemRestore" => CleanSystemRestore(),
                    "SystemCore_WinSxS_Superseded" => CleanWinSxSSuperseded(),
                    "SystemCore_Outdated_Appx" => CleanOutdatedAppx(),
                    "SystemCore_Error_AppPackage" => CleanErrorAppPackages(),
                    "SystemCore_Corrupted_Appx" => CleanCorruptedAppx(),
                    "SystemCore_Pagefile" => CleanPagefile(),
                    "SystemCore_Hibernation" => CleanHibernation(),
                    "SystemCore_VSS" => CleanVSS(),
                    "SystemCore_LanguagePacks" => CleanLanguagePacks(),
                    "AppCache_OneDrive" => CleanOneDriveCache(),
                    "App_VSInstaller" => CleanVSInstallerCache(),
                    "App_OfficeInstaller" => CleanOfficeInstaller(),
                    "App_MediaTemp" => CleanMediaTemp(),
                    "Temp_IDM" => CleanIDMTemp(),
                    "Cache_SearchIndex" => CleanSearchIndex(),
                    "Cache_WindowsDownload" => CleanWindowsDownloadCache(),
                    "Diag_Telemetry" => CleanTelemetryCache(),
                    "Log_WindowsEvents" => CleanWindowsEvents(),
                    "Diag_VSLog" => CleanVSLogs(),
                    "Log_ApplicationServices" => CleanApplicationServiceLogs(),
                    "App_InstallerBaseline" => CleanInstallerBaseline(),
                    "App_CloudSync" => CleanCloudSyncCache(),
                    "App_Adobe_All" => CleanAdobeAll(),
                    "App_3DRenderingSoftware_All" => Clean3DRenderingSoftwareAll(),
                    "App_MediaComposer" => CleanMediaComposer(),
                    "Virt_Docker" => CleanDockerCache(),
                    "Virt_WSL" => CleanWSLCache(),
                    "Opt_TempUserProfiles" => CleanTempUserProfiles(),
                    "Opt_RegistryCleanup" => CleanRegistryCleanup(),
                    "SystemCore_Dism_Components" => CleanDismComponents(),
                    "AI_DeprecatedUpgrade" => CleanDeprecatedUpgrade(),
                    "AI_DeprecatedCache" => CleanDeprecatedCache(),
                    _ => false
                };
            }
            catch
            {
                // The bare catch swallows every exception from the cleaners. A cleaner that throws
                // and one that reports only partial removal both come back as false, and the
                // exception text is not kept anywhere.
                return false;
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Scans the items one after another, awaiting each before starting the next, never in
    /// parallel. Results are written onto the items themselves rather than returned, so callers
    /// read EstimatedSize, ScannedFiles and StatusMessage afterwards.
    /// </summary>
    public async Task ScanMultipleItemsAsync(IEnumerable<CleanupItem> items, CancellationToken cancellationToken = default)
    {
        // The sequence is materialised once because it is walked twice, once to scan and once to
        // sum the totals, and a lazy source could otherwise be re-enumerated or yield different
        // items.
        var itemsList = items.ToList();
        Debug.WriteLine($"[批量扫描] 开始批量扫描，共 {itemsList.Count} 个项目");

        foreach (var item in itemsList)
        {
            // Cancellation is checked only between items; the item in progress finishes or stops
            // inside its own scanner. Items not reached keep their previous EstimatedSize, which
            // still counts toward the logged total.
            if (cancellationToken.IsCancellationRequested)
                break;

            // The flag and the status are set before any await, so they run on the caller's
            // thread. The finally below clears IsScanning whether the scan succeeded, threw or was
            // cancelled.
            item.IsScanning = true;
            item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_Scanning");
            // Clearing before the scan means a failed scan leaves an empty list rather than stale
            // entries from an earlier run. EstimatedSize, however, is left at its old value when
            // the scan throws.
            item.ScannedFiles.Clear();

            try
            {
                // After this await, the method resumes on the caller's synchronization context
                // when there is one. The property writes below therefore happen there, not on the
                // thread-pool thread that ran the scanner.
                var (size, files) = await ScanCleanupItemWithFilesAsync(item, cancellationToken);
                // EstimatedSize is written before the file list is filled. When the scan throws,
                // this line is never reached, so the item keeps its previous estimate.
                item.EstimatedSize = size;
                
                // 填充扫描到的文件列表（按大小降序排序）
                foreach (var (filePath, fileSize) in files.OrderByDescending(f => f.size))
                {
                    // OrderByDescending is a stable sort, so files of equal size keep the order
                    // the scanner produced. For example, entries of 10, 300 and 300 bytes are
                    // added as 300, 300 and then 10.
                    item.ScannedFiles.Add(new ScannedFile
                    {
                        FilePath = filePath,
                        FileSize = fileSize
                    });
                }
                
                // The branch is decided by the total size, so files that sum to zero bytes still
                // produce the no-content message.
                if (size > 0)
                {
                    if (files.Count > 0)
                    {
                        // Example: a size of 1572864 with 12 entries passes "1.5 MB" from
                        // FormatSize and the count 12 into the AutoCleanService_FoundSizeAndFiles
                        // format string.
                        item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_FoundSizeAndFiles", FormatSize(size), files.Count);
                    }
                    else
                    {
                        item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_FoundSize", FormatSize(size));
                    }
                }
                else
                {
                    item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_NoContent");
                }
            }
            catch (Exception ex)
            {
                // The failure text is built inline rather than through LocalizationManager, and it
                // carries the exception message unchanged, cancellation exceptions included.
                item.StatusMessage = $"扫描失败: {ex.Message}";
            }
            finally
            {
                item.IsScanning = false;
            }
        }

        // The total is summed over every item in the list, including ones skipped by cancellation
        // or whose scan threw, so it mixes fresh and earlier estimates.
        var totalScanned = itemsList.Sum(i => i.EstimatedSize);
        Debug.WriteLine($"[批量扫描] 批量扫描完成，总大小: {FormatSize(totalScanned)}");
    }

    /// <summary>
    /// Runs the cleaners one item at a time. It returns a map from item Id to success, together
    /// with the display names of items that need a restart. The items sequence is enumerated once,
    /// lazily. If two items share an Id, the later result overwrites the earlier one in Results,
    /// while RequiresReboot would list the name once for each item.
    /// </summary>
    public async Task<(Dictionary<string, bool> Results, List<string> RequiresReboot)> ExecuteMultipleCleanupAsync(IEnumerable<CleanupItem> items, CancellationToken cancellationToken = default)
    {
        var results = new Dictionary<string, bool>();
        var requiresReboot = new List<string>();

        foreach (var item in items)
        {
            // Checked only before each item, so a cleaner that is already running is not
            // interrupted. The loop stops at the first cancelled check. Later items keep their
            // current status and get no entry in Results.
            if (cancellationToken.IsCancellationRequested)
                break;

            // IsCleaning is set here and cleared in the finally below on every path, matching how
            // the scan loop handles IsScanning.
            item.IsCleaning = true;
            item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_Cleaning");

            // 清理前保存预估大小
            var sizeBeforeClean = item.EstimatedSize;

            Debug.WriteLine($"[清理] 开始清理项目: {item.Name} (ID: {item.Id})");
            // sizeBeforeClean is used only in these debug lines. Cleaning does not change
            // EstimatedSize here, so afterwards the item still shows its scanned estimate.
            Debug.WriteLine($"[清理] 预估大小: {FormatSize(sizeBeforeClean)}");

            try
            {
                var success = await ExecuteCleanupItemAsync(item, cancellationToken);
                // Only a pagefile or hibernation item that was cleaned needs a restart. The list
                // holds display names, not Ids.
                if (success && (item.Id == "SystemCore_Pagefile" || item.Id == "SystemCore_Hibernation"))
                {
                    requiresReboot.Add(item.Name);
                }
                // A refused item, or one whose files were not all removed (some may be in use),
                // is recorded as failed.
                results[item.Id] = success;
                // This replaces any message the cleaner set on the item, such as the license
                // notice from ExecuteCleanupItemAsync. A false result always ends as
                // AutoCleanService_CleanIncomplete.
                item.StatusMessage = LocalizationManager.Instance.GetString(success ? "AutoCleanService_CleanComplete" : "AutoCleanService_CleanIncomplete");
                Debug.WriteLine($"[清理] {(success ? "✓" : "✗")} 清理: {item.Name}");
                Debug.WriteLine($"[清理] 预估大小: {FormatSize(sizeBeforeClean)}");
                if (!success)
                {
                    Debug.WriteLine($"[清理] 注意: 部分文件可能正在使用中");
                }
            }
            catch (Exception ex)
            {
                // An exception from the cleanup call, such as cancellation, is recorded as failed.
                // Items skipped by cancellation get no entry at all.
                results[item.Id] = false;
                item.StatusMessage = LocalizationManager.Instance.GetString("AutoCleanService_CleanIncomplete");
                Debug.WriteLine($"[清理] ✗ 清理未完成: {item.Name}");
                Debug.WriteLine($"[清理] 详细信息: {ex.Message}");
            }
            finally
            {
                item.IsCleaning = false;
            }
        }

        // Results holds only the items reached before cancellation. A caller can find the skipped
        // items by checking which Ids have no key, since every item that was reached has an entry,
        // true or false.
        return (results, requiresReboot);
    }

    /// <summary>
    /// The value is divided by 1024 until it drops below 1024 or reaches TB, then printed with up
    /// to two decimals. For example, 1536 gives "1.5 KB" and 5368709120 gives "5 GB". Values beyond
    /// the TB range stay in TB, e.g. "2048 TB". A negative input never enters the loop and prints
    /// in B.
    /// </summary>
    private string FormatSize(long bytes)
    {
        // Five units, so sizeIndex never goes past 4; the loop condition stops at the last entry
        // even for very large values.
        var sizes = new[] { "B", "KB", "MB", "GB", "TB" };
        double size = bytes;
        int sizeIndex = 0;

        while (size >= 1024 && sizeIndex < sizes.Length - 1)
        {
            sizeIndex++;
            size /= 1024;
        }

        // Rounding to two places happens only after the loop. So 1048575 bytes becomes 1023.999 KB
        // and prints as "1024 KB", not "1 MB". The interpolation uses the current culture, so the
        // decimal separator follows it.
        return $"{size:0.##} {sizes[sizeIndex]}";
    }

    /// <summary>
    /// Adds the system temp folder to every folder returned by GetAllUserTempDirectories and
    /// returns the sum as one figure.
    /// </summary>
    private long ScanAllTemp(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 所有用户临时文件");
        long totalSize = 0;

        // The system temp folder is added on top of each user's temp folder. If one of the
        // per-user paths resolves to the same folder, it is counted twice.
        var systemTemp = CleanupHelper.GetSystemTempDirectory();
        // The system folder is measured before the first cancellation check, so a cancelled token
        // still reaches this call. How quickly it stops then depends on GetDirectorySize honoring
        // ct.
        totalSize += CleanupHelper.GetDirectorySize(systemTemp, ct);

        var userTempDirs = CleanupHelper.GetAllUserTempDirectories();
        foreach (var userTemp in userTempDirs)
        {
            // A break here returns the partial sum gathered so far. ScanCleanupItemAsync treats
            // that sum as the item's size, with no sign that it is incomplete.
            if (ct.IsCancellationRequested) break;
            totalSize += CleanupHelper.GetDirectorySize(userTemp, ct);
        }

        Debug.WriteLine($"[Scan] 所有用户临时文件: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanWindowsUpdateCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: Windows Update缓存");
        long totalSize = 0;

        // Both paths hang off the Windows directory. For example, with C:\Windows they are
        // C:\Windows\SoftwareDistribution\Download and
        // C:\Windows\SoftwareDistribution\DataStore\Logs.
        var paths = new[]
        {
            Path.Combine(CleanupHelper.GetWindowsDirectory(), "SoftwareDistribution", "Download"),
            Path.Combine(CleanupHelper.GetWindowsDirectory(), "SoftwareDistribution", "DataStore", "Logs")
        };

        foreach (var path in paths)
        {
            if (ct.IsCancellationRequested) break;
            // Only these two SoftwareDistribution subfolders are measured; other content under
            // SoftwareDistribution is not counted.
            if (Directory.Exists(path))
            {
                totalSize += CleanupHelper.GetDirectorySize(path, ct);
            }
        }

        Debug.WriteLine($"[Scan] Windows Update缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanDeliveryOptimizationCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 传递优化缓存");
        // Unlike the Windows Update scan, no Directory.Exists check comes before the call. What a
        // missing folder yields is up to GetDirectorySize.
        var path = Path.Combine(CleanupHelper.GetWindowsDirectory(), "SoftwareDistribution", "DeliveryOptimization");
        var size = CleanupHelper.GetDirectorySize(path, ct);
        Debug.WriteLine($"[Scan] 传递优化缓存: {FormatSize(size)}");
        return size;
    }

    private long ScanPrefetch(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 预读取文件");
        // A single fixed folder under the Windows directory, measured without an existence check
        // and without looping over users.
        var path = Path.Combine(CleanupHelper.GetWindowsDirectory(), "Prefetch");
        var size = CleanupHelper.GetDirectorySize(path, ct);
        Debug.WriteLine($"[Scan] 预读取文件: {FormatSize(size)}");
        return size;
    }

    private long ScanThumbnailCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 缩略图缓存");
        long totalSize = 0;

        // The AppData list is fetched once and walked per user. A cancelled token stops the walk
        // between users and returns the partial sum, the same pattern the other per-user scanners
        // below follow.
        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // The whole Explorer folder is measured, so every file it holds counts toward this
            // item's size, not only particular cache files.
            var thumbPath = Path.Combine(localAppData, "Microsoft", "Windows", "Explorer");
            totalSize += CleanupHelper.GetDirectorySize(thumbPath, ct);
        }

        Debug.WriteLine($"[Scan] 缩略图缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanIconCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 图标缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            var dbPath = Path.Combine(localAppData, "IconCache.db");
            // Only the single IconCache.db file in each local AppData root is counted. Any other
            // icon cache files elsewhere are left out of the figure.
            if (File.Exists(dbPath))
            {
                // Length is read after the existence check. If the file disappears between the two
                // calls, FileInfo throws, and the whole item then reports 0 through
                // ScanCleanupItemAsync's catch.
                totalSize += new FileInfo(dbPath).Length;
            }
        }

        Debug.WriteLine($"[Scan] 图标缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanWinInetCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: WinInet缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // Measured for each local AppData folder in turn. With three users, the result is the
            // sum of three INetCache folders.
            var cachePath = Path.Combine(localAppData, "Microsoft", "Windows", "INetCache");
            totalSize += CleanupHelper.GetDirectorySize(cachePath, ct);
        }

        Debug.WriteLine($"[Scan] WinInet缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanWinInetCookies(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: WinInet Cookies");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // INetCookies sits beside INetCache under Microsoft\Windows, so this item and the
            // WinInet cache item measure separate folders.
            var cookiesPath = Path.Combine(localAppData, "Microsoft", "Windows", "INetCookies");
            totalSize += CleanupHelper.GetDirectorySize(cookiesPath, ct);
        }

        Debug.WriteLine($"[Scan] WinInet Cookies: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanD3DShaderCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: D3D着色器缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // D3DSCache lies directly under each local AppData root, with no vendor or product
            // subfolder.
            var cachePath = Path.Combine(localAppData, "D3DSCache");
            totalSize += CleanupHelper.GetDirectorySize(cachePath, ct);
        }

        Debug.WriteLine($"[Scan] D3D着色器缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanDotNetCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: .NET程序集缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // The size measured here is the NuGet folder under INetCache, which is also inside the
            // path measured by the WinInet cache item, so selecting both items counts those bytes
            // twice in the batch total.
            var cachePath = Path.Combine(localAppData, "Microsoft", "Windows", "INetCache", "NuGet");
            totalSize += CleanupHelper.GetDirectorySize(cachePath, ct);
        }

        Debug.WriteLine($"[Scan] .NET程序集缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanTerminalServerCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 远程桌面缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // The Cache folder under Terminal Server Client is the only part measured; other
            // content in that client folder is not counted.
            var cachePath = Path.Combine(localAppData, "Microsoft", "Terminal Server Client", "Cache");
            totalSize += CleanupHelper.GetDirectorySize(cachePath, ct);
        }

        Debug.WriteLine($"[Scan] 远程桌面缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanWinSxSTemp(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: WinSxS临时文件");
        // No existence check here either. The result for a machine without this folder depends on
        // GetDirectorySize.
        var path = Path.Combine(CleanupHelper.GetWindowsDirectory(), "WinSxS", "Temp");
        var size = CleanupHelper.GetDirectorySize(path, ct);
        Debug.WriteLine($"[Scan] WinSxS临时文件: {FormatSize(size)}");
        return size;
    }

    private long ScanDriverTemp(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 驱动程序临时文件");
        long totalSize = 0;

        // The three vendor folders are fixed paths on C:, whatever the system drive is. The two
        // Downloads paths come from the profile of the account running the scan, not from every
        // user, so other users' driver downloads are not included.
        var paths = new[]
        {
            @"C:\NVIDIA",
            @"C:\AMD",
            @"C:\Intel",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "NVIDIA"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "AMD")
        };

        // A cancelled token stops before the next path, so the vendor folders listed earlier may
        // be counted while the Downloads folders are not.
        foreach (var path in paths)
        {
            if (ct.IsCancellationRequested) break;
            // Paths that do not exist are skipped, so a machine with no folder for a given vendor
            // adds nothing for it.
            if (Directory.Exists(path))
            {
                totalSize += CleanupHelper.GetDirectorySize(path, ct);
            }
        }

        Debug.WriteLine($"[Scan] 驱动程序临时文件: {FormatSize(totalSize)}");
        return totalSize;
    }

    private long ScanMSStoreCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: Microsoft Store缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;
            // The package folder name is a fixed Store package identity, so only that package's
            // LocalCache is measured for each user.
            var storePath = Path.Combine(localAppData, "Packages", "Microsoft.WindowsStore_8wekyb3d8bbwe", "LocalCache");
            totalSize += CleanupHelper.GetDirectorySize(storePath, ct);
        }

        Debug.WriteLine($"[Scan] Microsoft Store缓存: {FormatSize(totalSize)}");
        return totalSize;
    }

    /// <summary>
    /// Chrome and Edge are measured only for their Default profile's Cache folder, while Firefox
    /// gets every folder under Profiles. Other Chromium profiles, such as a second Chrome profile,
    /// are not counted.
    /// </summary>
    private long ScanBrowserCache(CancellationToken ct)
    {
        Debug.WriteLine("[Scan] 扫描: 浏览器缓存");
        long totalSize = 0;

        var localAppDataDirs = CleanupHelper.GetAllUserLocalAppDataDirectories();
        foreach (var localAppData in localAppDataDirs)
        {
            if (ct.IsCancellationRequested) break;

            // Chrome
            var chromePath = Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache");
            // Neither of these two calls has an existence check, unlike the Firefox branch; a user
            // without Chrome or Edge relies on GetDirectorySize for a missing path.
            totalSize += CleanupHelper.GetDirectorySize(chromePath, ct);

            // Edge
            var edgePath = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache");
            totalSize += CleanupHelper.GetDirectorySize(edgePath, ct);

            // Firefox
            var firefoxPath = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            if (Directory.Exists(firefoxPath))
            {
                // Directory.GetDirectories is not guarded per user here, so an access error on one
                // profile's Firefox folder throws out of the whole browser scan;
                // ScanCleanupItemAsync then reports 0 for the item. The token is not checked
                // inside this inner loop, only once per user.
                foreach (var profile in Directory.GetDirectories(firefoxPath))
                {
                    // Each Firefox profile's cache2 folder is taken as its cache. A profile
                    // without one is still passed to GetDirectorySize unchanged.
                    var cachePath = Path.Combine(profile, "cache2");
                    totalSize += CleanupHelper.GetDirectorySize(cachePath, ct);
                }
            }
        }

        Debug.WriteLine($"[Scan] 浏览器缓存: {FormatSize(totalSize)}");
        return totalSize;
    }
}
