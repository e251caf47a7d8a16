namespace DiskSpaceCleaner.Services;

/// <summary>
/// 目錄交接點服務介面
/// </summary>
public interface ISymbolicLinkService
{
    /// <summary>
    /// 建立目錄交接點
    /// </summary>
    bool CreateJunction(string junctionPoint, string targetDir);

    /// <summary>
    /// 取得交接點指向的目標
    /// </summary>
    string GetJunctionTarget(string junctionPath);
}
