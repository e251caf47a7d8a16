namespace DiskSpaceCleaner.Services;

/// <summary>
/// 軟體更新檢查服務介面
/// </summary>
public interface IUpdateCheckService
{
    /// <summary>
    /// 執行更新檢查
    /// </summary>
    Task CheckForUpdatesAsync();

    /// <summary>
    /// 檢查當前版本是否在阻擋清單中，如果被阻擋則返回 true
    /// </summary>
    Task<bool> CheckVersionBlockStatusAsync();
}
