using System.IO;
using DiskSpaceCleaner.Helpers;
using DiskSpaceCleaner.Models.AutoClean;
using Microsoft.Win32;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// The Auto Clean items that are not plain files: they are cleaned by the Windows tool that does
/// the job (through AdvancedCleanupService), and scanned by the size that tool or file reports.
/// </summary>
public partial class AutoCleanService
{
    // Appx packages of each item: older versions kept beside a newer one of the same name and
    // architecture, packages in an error state, and damaged packages (changed files or no
    // manifest).
    private const string OutdatedAppx = "Get-AppxPackage -AllUsers | Group-Object Name, Architecture | ForEach-Object { $_.Group | Sort-Object { [version]$_.Version } -Descending | Select-Object -Skip 1 }";
    private const string ErrorAppx = "Get-AppxPackage -AllUsers | Where-Object { $_.Status -ne 'Ok' -and $_.Status -notmatch 'Modified|Tampered|NeedsRemediation' }";
    private const string CorruptedAppx = "Get-AppxPackage -AllUsers | Where-Object { $_.Status -match 'Modified|Tampered|NeedsRemediation' -or -not $_.InstallLocation -or -not (Test-Path (Join-Path $_.InstallLocation 'AppxManifest.xml')) }";

    // Installed language packs whose language is neither in the user's language list nor the
    // display or system language. The language tag is the fourth part of the package name; the
    // list's tags are also taken without their script (zh-Hans-CN as zh-CN), as packs name them.
    private const string UnusedLanguagePacks = "$used = @((Get-WinUserLanguageList).LanguageTag | ForEach-Object { $_; $_ -replace '-[A-Za-z]{4}(?=-|$)' }) + (Get-UICulture).Name + (Get-WinSystemLocale).Name; Get-WindowsPackage -Online | Where-Object { $_.PackageName -like '*LanguagePack*' -and $_.PackageState -eq 'Installed' -and $used -notcontains ($_.PackageName -split '~')[3] }";

    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    private static string DockerPath => Path.Combine(CleanupHelper.GetProgramFiles(), "Docker", "Docker", "resources", "bin", "docker.exe");

    private static (long size, List<(string path, long size)> files) SizeOnly(long size) => (size, new List<(string path, long size)>());

    private IEnumerable<string> PowerShellLines(string script, CancellationToken ct) =>
        _advancedCleanup.RunPowerShell(script, ct).Output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private bool PowerShell(string script) => _advancedCleanup.RunPowerShell(script).ExitCode == 0;

    private bool SystemTool(string exeName, string arguments) => _advancedCleanup.RunSystemTool(exeName, arguments).ExitCode == 0;

    /// <summary>
    /// The bytes the shadow copies use (UsedSpace of Win32_ShadowStorage, which has no translated
    /// labels), only the given drive's when one is named.
    /// </summary>
    private long ShadowStorage(string? drive, CancellationToken ct)
    {
        var filter = drive == null ? string.Empty : $" | Where-Object {{ $_.Volume.DeviceID -eq (Get-CimInstance Win32_Volume -Filter \"DriveLetter='{drive}'\").DeviceID }}";
        return long.TryParse(PowerShellLines("(Get-CimInstance Win32_ShadowStorage" + filter + " | Measure-Object UsedSpace -Sum).Sum", ct).FirstOrDefault(), out var size) ? size : 0;
    }

    // DISM prints its labels in English with /English, whatever the Windows language.
    private long ComponentStore(string label, CancellationToken ct) =>
        AdvancedCleanupService.ReadSizes(_advancedCleanup.RunSystemTool("Dism.exe", "/English /Online /Cleanup-Image /AnalyzeComponentStore", ct).Output, label);

    private (long size, List<(string path, long size)> files) ScanAppx(string packages, CancellationToken ct) =>
        CleanupHelper.ListFiles(PowerShellLines(packages + " | ForEach-Object { $_.InstallLocation }", ct), ct);

    private bool RemoveAppx(string packages) => PowerShell(packages + " | ForEach-Object { Remove-AppxPackage -Package $_.PackageFullName -AllUsers }");

    /// <summary>
    /// Shuts WSL down (which also stops Docker's WSL machine) and compacts the virtual disks.
    /// </summary>
    private bool CompactDisks(string stem)
    {
        var disks = FileLocations[stem]().SelectMany(CleanupHelper.Expand).ToList();
        if (disks.Count == 0) return true;
        _advancedCleanup.RunSystemTool("wsl.exe", "--shutdown");
        return disks.Aggregate(true, (done, disk) => _advancedCleanup.CompactVirtualDisk(disk) && done);
    }

    /// <summary>
    /// Uninstall entries whose uninstaller program is gone from a drive that is present; the size
    /// is what the entry's values take in the registry. Windows Installer entries (MsiExec) are
    /// left alone.
    /// </summary>
    private static List<(string path, long size)> OrphanedUninstallEntries()
    {
        var entries = new List<(string path, long size)>();
        foreach (var (hive, hiveName) in new[] { (Registry.LocalMachine, "HKLM"), (Registry.CurrentUser, "HKCU") })
        {
            foreach (var listPath in new[] { UninstallKey, UninstallKey.Replace(@"SOFTWARE\", @"SOFTWARE\WOW6432Node\") })
            {
                using var list = hive.OpenSubKey(listPath);
                foreach (var name in list?.GetSubKeyNames() ?? [])
                {
                    using var key = list!.OpenSubKey(name);
                    var program = UninstallerProgram(key?.GetValue("UninstallString") as string);
                    if (key == null || program.Contains("msiexec", StringComparison.OrdinalIgnoreCase) || !Path.IsPathFullyQualified(program)
                        || !Directory.Exists(Path.GetPathRoot(program)) || File.Exists(program))
                    {
                        continue;
                    }

                    var size = key.GetValueNames().Sum(value => 2L * (value.Length + (key.GetValue(value)?.ToString()?.Length ?? 0)));
                    entries.Add(($@"{hiveName}\{listPath}\{name}", size));
                }
            }
        }
        return entries;
    }

    /// <summary>
    /// The program of an uninstall command: the quoted part, or the text up to ".exe".
    /// </summary>
    private static string UninstallerProgram(string? command)
    {
        command = Environment.ExpandEnvironmentVariables(command ?? string.Empty).Trim();
        if (command.StartsWith('"')) return command[1..].Split('"')[0];
        var exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return exe < 0 ? command : command[..(exe + 4)];
    }

    private (long size, List<(string path, long size)> files) ScanSystemRestoreWithFiles(CancellationToken ct) =>
        SizeOnly(ShadowStorage(CleanupHelper.GetSystemDrive().TrimEnd(Path.DirectorySeparatorChar), ct));
    private (long size, List<(string path, long size)> files) ScanVSSWithFiles(CancellationToken ct) => SizeOnly(ShadowStorage(null, ct));
    private (long size, List<(string path, long size)> files) ScanWinSxSSupersededWithFiles(CancellationToken ct) => SizeOnly(ComponentStore("Backups and Disabled Features", ct));
    private (long size, List<(string path, long size)> files) ScanDismComponentsWithFiles(CancellationToken ct) => SizeOnly(ComponentStore("Cache and Temporary Data", ct));
    private (long size, List<(string path, long size)> files) ScanOutdatedAppxWithFiles(CancellationToken ct) => ScanAppx(OutdatedAppx, ct);
    private (long size, List<(string path, long size)> files) ScanErrorAppPackagesWithFiles(CancellationToken ct) => ScanAppx(ErrorAppx, ct);
    private (long size, List<(string path, long size)> files) ScanCorruptedAppxWithFiles(CancellationToken ct) => ScanAppx(CorruptedAppx, ct);

    /// <summary>
    /// The display-language files (System32\xx-XX, SysWOW64\xx-XX) of the unused language packs.
    /// </summary>
    private (long size, List<(string path, long size)> files) ScanLanguagePacksWithFiles(CancellationToken ct) =>
        CleanupHelper.ListFiles(PowerShellLines(UnusedLanguagePacks + " | ForEach-Object { ($_.PackageName -split '~')[3] } | Sort-Object -Unique", ct)
            .SelectMany(language => Win(Path.Combine("System32", language), Path.Combine("SysWOW64", language))), ct);

    private (long size, List<(string path, long size)> files) ScanDockerCacheWithFiles(CancellationToken ct) =>
        SizeOnly(AdvancedCleanupService.ReadSizes(_advancedCleanup.Run(DockerPath, "system df --format \"{{.Reclaimable}}\"", ct).Output, string.Empty));

    private (long size, List<(string path, long size)> files) ScanRegistryCleanupWithFiles(CancellationToken ct)
    {
        var entries = OrphanedUninstallEntries();
        return (entries.Sum(e => e.size), entries);
    }

    private long ScanSystemRestore(CancellationToken ct) => ScanSystemRestoreWithFiles(ct).size;
    private long ScanVSS(CancellationToken ct) => ScanVSSWithFiles(ct).size;
    private long ScanWinSxSSuperseded(CancellationToken ct) => ScanWinSxSSupersededWithFiles(ct).size;
    private long ScanDismComponents(CancellationToken ct) => ScanDismComponentsWithFiles(ct).size;
    private long ScanOutdatedAppx(CancellationToken ct) => ScanOutdatedAppxWithFiles(ct).size;
    private long ScanErrorAppPackages(CancellationToken ct) => ScanErrorAppPackagesWithFiles(ct).size;
    private long ScanCorruptedAppx(CancellationToken ct) => ScanCorruptedAppxWithFiles(ct).size;
    private long ScanLanguagePacks(CancellationToken ct) => ScanLanguagePacksWithFiles(ct).size;
    private long ScanDockerCache(CancellationToken ct) => ScanDockerCacheWithFiles(ct).size;
    private long ScanRegistryCleanup(CancellationToken ct) => ScanRegistryCleanupWithFiles(ct).size;

    private bool CleanSystemRestore() => SystemTool("vssadmin.exe", $"delete shadows /for={CleanupHelper.GetSystemDrive()} /all /quiet");
    private bool CleanVSS() => SystemTool("vssadmin.exe", "delete shadows /all /quiet");
    private bool CleanWinSxSSuperseded() => SystemTool("Dism.exe", "/Online /Cleanup-Image /StartComponentCleanup /ResetBase");
    private bool CleanDismComponents() => SystemTool("Dism.exe", "/Online /Cleanup-Image /StartComponentCleanup");
    private bool CleanOutdatedAppx() => RemoveAppx(OutdatedAppx);
    private bool CleanErrorAppPackages() => RemoveAppx(ErrorAppx);
    private bool CleanCorruptedAppx() => RemoveAppx(CorruptedAppx);
    private bool CleanLanguagePacks() => PowerShell(UnusedLanguagePacks + " | ForEach-Object { Remove-WindowsPackage -Online -PackageName $_.PackageName -NoRestart }");
    private bool CleanRecycleBin() => PowerShell("Clear-RecycleBin -Force");
    private bool CleanHibernation() => SystemTool("powercfg.exe", "/hibernate off");

    /// <summary>
    /// Stops Windows from managing the page file and removes its setting; the file goes away at
    /// the next restart.
    /// </summary>
    private bool CleanPagefile() =>
        PowerShell("Get-CimInstance Win32_ComputerSystem | Set-CimInstance -Property @{ AutomaticManagedPagefile = $false }; Get-CimInstance Win32_PageFileSetting | Remove-CimInstance");

    private bool CleanWindowsEvents() => PowerShell("wevtutil.exe el | ForEach-Object { wevtutil.exe cl \"$_\" }");

    /// <summary>
    /// Deletes the search index with the search service stopped; Windows rebuilds it when the
    /// service starts again.
    /// </summary>
    private bool CleanSearchIndex()
    {
        PowerShell("Stop-Service WSearch -Force");
        var done = CleanFiles("SearchIndex");
        return PowerShell("Start-Service WSearch") && done;
    }

    private bool CleanDockerCache() => _advancedCleanup.Run(DockerPath, "system prune -a -f").ExitCode == 0 & CompactDisks("DockerDisks");
    private bool CleanWSLCache() => CompactDisks("WSLCache");

    private bool CleanRegistryCleanup() =>
        OrphanedUninstallEntries().Aggregate(true, (done, entry) => SystemTool("reg.exe", $"delete \"{entry.path}\" /f") && done);
}
