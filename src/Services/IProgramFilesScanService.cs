using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// 軟體檔案掃描服務介面
/// </summary>
public interface IProgramFilesScanService
{
    /// <summary>
    /// 掃描已安裝軟體（C:\Program Files）
    /// </summary>
    Task<List<ProgramFilesApplication>> ScanProgramFilesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 掃描已安裝軟體（C:\Program Files (x86)）
    /// </summary>
    Task<List<ProgramFilesApplication>> ScanProgramFilesX86Async(CancellationToken cancellationToken = default);

    /// <summary>
    /// 掃描本機應用程式資料（%LOCALAPPDATA%）
    /// </summary>
    Task<List<ProgramFilesApplication>> ScanAppDataLocalAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 掃描低信任應用程式資料（AppData\LocalLow）
    /// </summary>
    Task<List<ProgramFilesApplication>> ScanAppDataLocalLowAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 掃描漫遊應用程式資料（%APPDATA%）
    /// </summary>
    Task<List<ProgramFilesApplication>> ScanAppDataRoamingAsync(CancellationToken cancellationToken = default);
}
