/*
 * Builds the fixed catalogue of cleanup entries that AutoCleanService offers. One method creates a
 * fresh list of CleanupItem objects, and each pairs a stable Id with a localized name and
 * description, a category, a risk level and flags for admin rights, reboot and slowness. Entries
 * are appended in seven groups in a set sequence, so list order follows category order: system
 * core, cache and temp, logs and diagnostics, applications, virtualization, optimization, then AI
 * suggestions. No state is kept between calls, and the text is read from
 * LocalizationManager.Instance on every call, so a call made after the language changes returns
 * text in the new language.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http;
using System.Text;
using System.Collections.Concurrent;
using System.Windows;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Resources.Localization;

namespace DiskSpaceCleaner.Services
{
    public partial class AutoCleanService
    {
        /// <summary>
        /// Returns 55 entries: 11 system core, 19 cache and temp, 11 logs, 6 applications, 2
        /// virtualization, 4 optimization and 2 AI. Every Name key is "CleanupItem_" + Id + "_Name"
        /// and every Description key is the same with "_Desc". For example, Id "Cache_Prefetch"
        /// reads "CleanupItem_Cache_Prefetch_Name" and "CleanupItem_Cache_Prefetch_Desc". A new
        /// entry must follow this pattern and needs matching resource strings. The Id prefix does
        /// not always match Category: AppCache_ and Temp_ entries sit in CacheAndTemp, and Diag_
        /// entries sit in LogsAndDiagnostics. All Ids in the list are distinct, so any new Id
        /// should be distinct too.
        /// </summary>
        public List<CleanupItem> GetAllCleanupItems()
        {
            // Debug.WriteLine is compiled only when the DEBUG symbol is defined, so release builds
            // emit neither this start marker nor the closing count message. Neither trace call
            // affects the returned list.
            Debug.WriteLine("[AutoClean] 开始加载清理项列表");
            // The list and every CleanupItem in it are built anew on each call. A caller can
            // change or reorder its copy without affecting later calls, and changes made to one
            // call's items do not carry over to the next. The flags differ in only a few places.
            // RequiresReboot is true only for SystemCore_Pagefile and SystemCore_Hibernation,
            // which are also the only entries rated Critical. IsSlow is true only for Virt_Docker
            // and Virt_WSL. RequiresAdmin varies within each category: in the cache group, for
            // example, Cache_Prefetch and Cache_WindowsUpdate need it but Temp_All does not. So
            // code that picks items by admin rights has to check each item and cannot go by
            // category alone.
            var items = new List<CleanupItem>();

            // === 1. Windows 系统核心清理 (System Core Cleanup) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "SystemCore_WinSxS_Superseded", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_WinSxS_Superseded_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_WinSxS_Superseded_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Dism_Components", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Dism_Components_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Dism_Components_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Outdated_Appx", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Outdated_Appx_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Outdated_Appx_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Error_AppPackage", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Error_AppPackage_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Error_AppPackage_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Corrupted_Appx", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Corrupted_Appx_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Corrupted_Appx_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_SystemRestore", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_SystemRestore_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_SystemRestore_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Pagefile", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Pagefile_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Pagefile_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Critical, RequiresAdmin = true, RequiresReboot = true, IsSlow = false },
                new CleanupItem { Id = "SystemCore_Hibernation", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Hibernation_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_Hibernation_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Critical, RequiresAdmin = true, RequiresReboot = true, IsSlow = false },
                new CleanupItem { Id = "SystemCore_VSS", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_VSS_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_VSS_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_WindowsOld", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_WindowsOld_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_WindowsOld_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "SystemCore_LanguagePacks", Name = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_LanguagePacks_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_SystemCore_LanguagePacks_Desc"), Category = CleanupCategory.SystemCore, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false }
            });

            // === 2. Windows 系统缓存与临时文件 (System Cache & Temp) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "Cache_WindowsDownload", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_WindowsDownload_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_WindowsDownload_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_DeliveryOptimization", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_DeliveryOptimization_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_DeliveryOptimization_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_TerminalServerClient", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_TerminalServerClient_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_TerminalServerClient_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_DotNetAssembly", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_DotNetAssembly_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_DotNetAssembly_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Low, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_Prefetch", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_Prefetch_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_Prefetch_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Low, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_Thumbnails", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_Thumbnails_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_Thumbnails_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_WinInet", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_WinInet_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_WinInet_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_WinInetCookies", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_WinInetCookies_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_WinInetCookies_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_D3DShader", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_D3DShader_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_D3DShader_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_WindowsUpdate", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_WindowsUpdate_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_WindowsUpdate_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Low, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Cache_IconCache", Name = LocalizationManager.Instance.GetString("CleanupItem_Cache_IconCache_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Cache_IconCache_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Temp_WinSxS", Name = LocalizationManager.Instance.GetString("CleanupItem_Temp_WinSxS_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Temp_WinSxS_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Temp_All", Name = LocalizationManager.Instance.GetString("CleanupItem_Temp_All_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Temp_All_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Temp_DriverExtract", Name = LocalizationManager.Instance.GetString("CleanupItem_Temp_DriverExtract_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Temp_DriverExtract_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Temp_IDM", Name = LocalizationManager.Instance.GetString("CleanupItem_Temp_IDM_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Temp_IDM_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "AppCache_Browsers", Name = LocalizationManager.Instance.GetString("CleanupItem_AppCache_Browsers_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AppCache_Browsers_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Medium, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "AppCache_OneDrive", Name = LocalizationManager.Instance.GetString("CleanupItem_AppCache_OneDrive_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AppCache_OneDrive_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Medium, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "AppCache_MSStore", Name = LocalizationManager.Instance.GetString("CleanupItem_AppCache_MSStore_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AppCache_MSStore_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "AppCache_PackageManagers", Name = LocalizationManager.Instance.GetString("CleanupItem_AppCache_PackageManagers_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AppCache_PackageManagers_Desc"), Category = CleanupCategory.CacheAndTemp, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false }
            });

            // === 3. 日志与诊断数据 (Logs & Diagnostics) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "Log_System", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_System_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_System_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_WindowsReports", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsReports_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsReports_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_WindowsEvents", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsEvents_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsEvents_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Low, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_WindowsLog", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsLog_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_WindowsLog_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_ErrorReporting", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_ErrorReporting_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_ErrorReporting_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Diag_Dumps", Name = LocalizationManager.Instance.GetString("CleanupItem_Diag_Dumps_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Diag_Dumps_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Diag_VSLog", Name = LocalizationManager.Instance.GetString("CleanupItem_Diag_VSLog_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Diag_VSLog_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Diag_UpdateHistory", Name = LocalizationManager.Instance.GetString("CleanupItem_Diag_UpdateHistory_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Diag_UpdateHistory_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_ServiceLogs", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_ServiceLogs_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_ServiceLogs_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Low, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Log_ApplicationServices", Name = LocalizationManager.Instance.GetString("CleanupItem_Log_ApplicationServices_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Log_ApplicationServices_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Diag_Telemetry", Name = LocalizationManager.Instance.GetString("CleanupItem_Diag_Telemetry_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Diag_Telemetry_Desc"), Category = CleanupCategory.LogsAndDiagnostics, Risk = RiskLevel.Safe, RequiresAdmin = true, RequiresReboot = false, IsSlow = false }
            });

            // === 4. 软件与工具残留 (Applications) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "App_PackageCache", Name = LocalizationManager.Instance.GetString("CleanupItem_App_PackageCache_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_PackageCache_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "App_CloudSync", Name = LocalizationManager.Instance.GetString("CleanupItem_App_CloudSync_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_CloudSync_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "App_MediaTemp", Name = LocalizationManager.Instance.GetString("CleanupItem_App_MediaTemp_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_MediaTemp_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "App_Adobe_All", Name = LocalizationManager.Instance.GetString("CleanupItem_App_Adobe_All_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_Adobe_All_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Low, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "App_3DRenderingSoftware_All", Name = LocalizationManager.Instance.GetString("CleanupItem_App_3DRenderingSoftware_All_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_3DRenderingSoftware_All_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "App_MediaComposer", Name = LocalizationManager.Instance.GetString("CleanupItem_App_MediaComposer_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_App_MediaComposer_Desc"), Category = CleanupCategory.Applications, Risk = RiskLevel.Medium, RequiresAdmin = false, RequiresReboot = false, IsSlow = false }
            });

            // === 5. 开发工具与虚拟化 (DevTools & Virtualization) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "Virt_Docker", Name = LocalizationManager.Instance.GetString("CleanupItem_Virt_Docker_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Virt_Docker_Desc"), Category = CleanupCategory.Virtualization, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = true },
                new CleanupItem { Id = "Virt_WSL", Name = LocalizationManager.Instance.GetString("CleanupItem_Virt_WSL_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Virt_WSL_Desc"), Category = CleanupCategory.Virtualization, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = true }
            });

            // === 6. 系统优化与空间整理 (System Optimization) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "Opt_RecycleBin", Name = LocalizationManager.Instance.GetString("CleanupItem_Opt_RecycleBin_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Opt_RecycleBin_Desc"), Category = CleanupCategory.SystemOptimization, Risk = RiskLevel.Low, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Opt_BrokenShortcuts", Name = LocalizationManager.Instance.GetString("CleanupItem_Opt_BrokenShortcuts_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Opt_BrokenShortcuts_Desc"), Category = CleanupCategory.SystemOptimization, Risk = RiskLevel.Safe, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Opt_TempUserProfiles", Name = LocalizationManager.Instance.GetString("CleanupItem_Opt_TempUserProfiles_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Opt_TempUserProfiles_Desc"), Category = CleanupCategory.SystemOptimization, Risk = RiskLevel.Medium, RequiresAdmin = true, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "Opt_RegistryCleanup", Name = LocalizationManager.Instance.GetString("CleanupItem_Opt_RegistryCleanup_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_Opt_RegistryCleanup_Desc"), Category = CleanupCategory.SystemOptimization, Risk = RiskLevel.High, RequiresAdmin = true, RequiresReboot = false, IsSlow = false }
            });

            // === 7. AI 自动清理建议 (AI Auto-Clean) ===
            items.AddRange(new[] {
                new CleanupItem { Id = "AI_DeprecatedCache", Name = LocalizationManager.Instance.GetString("CleanupItem_AI_DeprecatedCache_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AI_DeprecatedCache_Desc"), Category = CleanupCategory.AIAutoClean, Risk = RiskLevel.Low, RequiresAdmin = false, RequiresReboot = false, IsSlow = false },
                new CleanupItem { Id = "AI_DeprecatedUpgrade", Name = LocalizationManager.Instance.GetString("CleanupItem_AI_DeprecatedUpgrade_Name"), Description = LocalizationManager.Instance.GetString("CleanupItem_AI_DeprecatedUpgrade_Desc"), Category = CleanupCategory.AIAutoClean, Risk = RiskLevel.Low, RequiresAdmin = false, RequiresReboot = false, IsSlow = false }
            });

            // The logged count is items.Count after all seven groups are added. With the current
            // groups it is 11 + 19 + 11 + 6 + 2 + 4 + 2 = 55. A different number after an edit
            // shows how many entries were added or lost.
            Debug.WriteLine($"[AutoClean] 清理项列表加载完成，共 {items.Count} 个项目");
            // The full list is returned unfiltered, so entries needing admin rights, a reboot or a
            // long run, and those rated High or Critical, are included whatever the current
            // process rights or settings. Any selection by risk, privilege or category has to be
            // done by the code that receives the list.
            return items;
        }
    }
}
