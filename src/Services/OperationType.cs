namespace DiskSpaceCleaner.Services;

/// <summary>
/// 檔案操作類型（刪除或移動）
/// </summary>
public enum OperationType
{
    /// <summary>
    /// Delete has value 0, so an unset OperationType means Delete.
    /// </summary>
    Delete,   // 刪除
    Move      // 移動
}
