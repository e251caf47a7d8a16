namespace DiskSpaceCleaner.Services;

/// <summary>
/// 教程服务接口，负责判断是否显示教程
/// </summary>
public interface ITutorialService
{
    /// <summary>
    /// 检查是否需要显示教程
    /// </summary>
    /// <returns>需要显示教程返回 true</returns>
    Task<bool> ShouldShowTutorialAsync();

    /// <summary>
    /// 标记教程已显示
    /// </summary>
    Task MarkTutorialAsShownAsync();

    /// <summary>
    /// 重置教程状态
    /// </summary>
    Task ResetTutorialAsync();

}
