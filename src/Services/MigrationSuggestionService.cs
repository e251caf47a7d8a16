/*
 * Finds migration advice for one folder by loading every FolderDescriptions row that has a
 * migration reason or the Recommended flag, then testing each row's wildcard PathPattern against
 * the folder path. The first row that matches is copied into a MigrationSuggestion and returned,
 * and null means no row matched. Matching converts both sides to backslash form and builds an
 * anchored, case-insensitive regex in which * spans any characters, separators included.
 * SyncFromCloudAsync only writes a log line and changes no data.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// 迁移建议服务实现
/// </summary>
public class MigrationSuggestionService : IMigrationSuggestionService
{
    private readonly ILogger<MigrationSuggestionService> _logger;
    private readonly IDbContextFactory<DataDbContext> _contextFactory;
    private readonly IApiClient _apiClient;

    public MigrationSuggestionService(
        ILogger<MigrationSuggestionService> logger,
        IDbContextFactory<DataDbContext> contextFactory,
        IApiClient apiClient)
    {
        _logger = logger;
        _contextFactory = contextFactory;
        _apiClient = apiClient;
    }

    public async Task<MigrationSuggestion?> FindMatchingMigrationAsync(string folderPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // 标准化文件夹路径
            folderPath = folderPath.Replace('/', '\\');
            // A new context is opened for each lookup and disposed when the method returns, so no
            // tracked entities outlive the call.
            using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            
            // 从 FolderDescriptions 表查询包含迁移信息的记录
            var allSuggestions = await context.FolderDescriptions
                .Where(f => f.MigrationReason != null || f.Recommended)
                .ToListAsync(cancellationToken);
            
            // Rows are tested in the order the query returns them. With no OrderBy, the database
            // order decides which of several overlapping patterns wins.
            foreach (var suggestion in allSuggestions)
            {
                if (IsPathMatch(folderPath, suggestion.PathPattern))
                {
                    _logger.LogDebug("找到迁移建议匹配: {Path} -> {Pattern} (Recommended: {Recommended})", 
                        folderPath, suggestion.PathPattern, suggestion.Recommended);
                    
                    // 转换为 MigrationSuggestion 类型以保持接口兼容性
                    return new MigrationSuggestion
                    {
                        Id = suggestion.Id,
                        PathPattern = suggestion.PathPattern,
                        Reason = suggestion.MigrationReason ?? string.Empty,
                        Recommended = suggestion.Recommended,
                        IsFromAI = suggestion.IsFromAI,
                        CreatedAt = suggestion.CreatedAt,
                        UpdatedAt = suggestion.UpdatedAt
                    };
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            // A failure, including cancellation, reaches the caller rather than passing for "no match".
            _logger.LogError(ex, "查找迁移建议时出错");
            throw;
        }
    }

    public async Task SyncFromCloudAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("迁移建议已合并到 FolderDescriptions 表，通过 FolderDescriptionService 同步");
            
            // 迁移建议现在通过 FolderDescriptionService.SyncFromCloudAsync 同步
            // 这里不需要额外的同步逻辑，因为数据已经在 FolderDescriptions 表中
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "同步迁移建议时出错");
        }
    }

    /// <summary>
    /// 检查路径是否匹配模式
    /// </summary>
    private bool IsPathMatch(string folderPath, string pattern)
    {
        // An invalid or null pattern lands in the catch and counts as no match, so one bad row
        // does not stop the loop in FindMatchingMigrationAsync.
        try
        {
            // 标准化模式中的路径分隔符
            pattern = pattern.Replace('/', '\\');
            
            // 将通配符模式转换为正则表达式
            var regexPattern = "^" + System.Text.RegularExpressions.Regex.Escape(pattern)
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".") + "$";

            return System.Text.RegularExpressions.Regex.IsMatch(folderPath, regexPattern, 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "路径匹配失败: {Pattern}", pattern);
            return false;
        }
    }
}
