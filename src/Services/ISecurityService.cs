namespace DiskSpaceCleaner.Services;

/// <summary>
/// 安全檢測服務介面，負責防範逆向工程與惡意篡改
/// </summary>
public interface ISecurityService
{
    /// <summary>
    /// 檢查是否有調試器正在附加
    /// </summary>
    bool IsDebuggerAttached();

    /// <summary>
    /// 檢查是否在虛擬機環境中運行
    /// </summary>
    bool IsRunningInVirtualMachine();

    /// <summary>
    /// 檢查執行檔是否被篡改
    /// </summary>
    bool IsCodeTampered(string expectedHash, string? filePath = null);

    /// <summary>
    /// 執行所有安全檢查，如果有異常則顯示錯誤並退出程式
    /// </summary>
    void PerformSecurityChecksAndExitIfFailed(string? expectedHash = null);
}
