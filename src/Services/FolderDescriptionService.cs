/*
 * Keeps folder descriptions keyed by wildcard path patterns in a database and exchanges them with
 * an external API. Each database method opens its own short-lived context from the factory, so no
 * context is shared between calls. Stored patterns and looked-up paths are first put into
 * backslash form, while IsPathMatch compares both in forward-slash form against a regex built from
 * the wildcard pattern. Lookup and save rethrow failures; upload, sync and listing turn them into
 * false, 0 or an empty list. Sync only adds patterns not yet stored, so records saved locally
 * through SaveDescriptionAsync are not overwritten by downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;

namespace DiskSpaceCleaner.Services;

public class FolderDescriptionService : IFolderDescriptionService
{
    private readonly ILogger<FolderDescriptionService> _logger;
    private readonly IDbContextFactory<DataDbContext> _contextFactory;
    private readonly IApiClient _apiClient;

    public FolderDescriptionService(
        ILogger<FolderDescriptionService> logger,
        IDbContextFactory<DataDbContext> contextFactory,
        IApiClient apiClient)
    {
        _logger = logger;
        _contextFactory = contextFactory;
        _apiClient = apiClient;
    }

    public async Task<FolderDescription?> FindMatchingDescriptionAsync(string folderPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // 标准化路径：统一使用反斜杠
            folderPath = folderPath.Replace('/', '\\');
            
            _logger.LogDebug("查找匹配的文件夹描述: {Path}", folderPath);
            
            // The context is disposed when the method returns, so a returned entity is no longer
            // tracked by any context.
            using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            
            // 获取所有描述规则
            var allDescriptions = await context.FolderDescriptions.ToListAsync(cancellationToken);
            _logger.LogDebug("数据库中共有 {Count} 条描述记录", allDescriptions.Count);
            
            // 尝试匹配路径
            foreach (var desc in allDescriptions)
            {
                // Every rule is loaded and tested in memory, and the first hit wins; the query
                // applies no ordering, so when several patterns match the same path the chosen one
                // follows the order the database returns.
                if (IsPathMatch(folderPath, desc.PathPattern))
                {
                    _logger.LogInformation("✓ 找到匹配: {Path} -> {Pattern}", folderPath, desc.PathPattern);
                    return desc;
                }
            }
            
            // Null means no pattern matched, which is also the result when the table is empty.
            return null;
        }
        catch (Exception ex)
        {
            // A failure, including cancellation, reaches the caller rather than passing for "no match".
            _logger.LogError(ex, "查找文件夹描述时出错");
            throw;
        }
    }

    public async Task SaveDescriptionAsync(
        string pathPattern, 
        string description, 
        string recommendation,
        bool isFromAI,
        string? tag = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // 标准化路径：统一使用反斜杠
            pathPattern = pathPattern.Replace('/', '\\');
            
            using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            
            // The lookup is an exact comparison on the normalized pattern, so C:/Temp and C:\Temp
            // land on the same row and the method acts as an upsert.
            var existing = await context.FolderDescriptions
                .FirstOrDefaultAsync(d => d.PathPattern == pathPattern, cancellationToken);
            
            if (existing != null)
            {
                // 更新现有记录
                existing.Description = description;
                existing.CleanupRecommendation = recommendation;
                existing.IsFromAI = isFromAI;
                existing.Tag = tag;
                // CreatedAt keeps its first value and only UpdatedAt moves; Tag is overwritten
                // even when the new value is null.
                existing.UpdatedAt = DateTime.UtcNow;
            }
            else
            {
                // 创建新记录
                var newDescription = new FolderDescription
                {
                    PathPattern = pathPattern,
                    Description = description,
                    CleanupRecommendation = recommendation,
                    IsFromAI = isFromAI,
                    Tag = tag,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };
                
                context.FolderDescriptions.Add(newDescription);
            }
            
            // One save commits either the update or the insert.
            await context.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // A failure, including cancellation, reaches the caller, so nothing passes for saved.
            _logger.LogError(ex, "保存文件夹描述时出错");
            throw;
        }
    }

    public async Task<bool> UploadDescriptionsToExternalApiAsync(
        List<FolderDescription> descriptions,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Separators are normalized on the DTO copies only, so the entities passed in keep
            // their stored paths; only these five fields are sent.
            var request = new UploadFolderDescriptionRequest
            {
                // 上传前标准化所有路径
                Descriptions = descriptions.Select(d => new FolderDescriptionDto
                {
                    PathPattern = d.PathPattern.Replace('/', '\\'),
                    Description = d.Description,
                    CleanupRecommendation = d.CleanupRecommendation,
                    IsFromAI = d.IsFromAI,
                    Tag = d.Tag
                }).ToList()
            };

            var response = await _apiClient.UploadFolderDescriptionAsync(request);
            // Success is whatever the API reports; the method adds no check of its own.
            return response.IsSuccess;
        }
        catch (Exception)
        {
            // Any exception yields false, the same result as a rejected upload, so callers cannot
            // tell the two apart.
            return false;
        }
    }
    
    public async Task<bool> UploadSingleDescriptionAsync(FolderDescription description, CancellationToken cancellationToken = default)
    {
        try
        {
            // 标准化路径
            description.PathPattern = description.PathPattern.Replace('/', '\\');
            
            // 只上传 AI 生成的描述
            if (!description.IsFromAI)
            {
                _logger.LogDebug("路径模式 {PathPattern} 不是AI生成的，跳过上传", description.PathPattern);
                return true; // 视为成功，因为不需要上传
            }

            var request = new UploadFolderDescriptionRequest
            {
                Descriptions = new List<FolderDescriptionDto>
                {
                    new FolderDescriptionDto
                    {
                        PathPattern = description.PathPattern,
                        Description = description.Description,
                        CleanupRecommendation = description.CleanupRecommendation,
                        IsFromAI = description.IsFromAI,
                        Tag = description.Tag
                    }
                }
            };

            var response = await _apiClient.UploadFolderDescriptionAsync(request);
            return response.IsSuccess;
        }
        catch (Exception)
        {
            // As in the batch upload, any failure becomes false.
            return false;
        }
    }

    public async Task<int> SyncDescriptionsFromExternalApiAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            System.Diagnostics.Debug.WriteLine("[FolderDescriptionService] ========== 开始从外部 API 同步文件夹描述 ==========");
            
            var response = await _apiClient.DownloadFolderDescriptionsAsync();
            
            System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService] API 响应: IsSuccess={response.IsSuccess}, Message={response.Message}");
            
            // A missing list counts as failure, and both cases return 0, which is also what a sync
            // with nothing new returns.
            if (!response.IsSuccess || response.Descriptions == null)
            {
                System.Diagnostics.Debug.WriteLine("[FolderDescriptionService] ⚠️ 从外部 API 同步文件夹描述失败: " + response.Message);
                return 0;
            }

            System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService] 从 API 获取到 {response.Descriptions.Count} 条描述记录");

            using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            int syncedCount = 0;

            foreach (var dto in response.Descriptions)
            {
                // Each downloaded pattern is compared and stored as received, without the
                // separator normalization applied in the other methods.
                var existing = await context.FolderDescriptions
                    .FirstOrDefaultAsync(d => d.PathPattern == dto.PathPattern, cancellationToken);

                if (existing == null)
                {
                    // 只有当本地没有记录时，才添加新记录
                    // 这样可以保留用户的本地修改
                    var newDescription = new FolderDescription
                    {
                        PathPattern = dto.PathPattern,
                        // 多语言字段（包含 Recommended）
                        EnDescription = dto.EnDescription,
                        ZhDescription = dto.ZhDescription,
                        DeDescription = dto.DeDescription,
                        RuDescription = dto.RuDescription,
                        JaDescription = dto.JaDescription,
                        FrDescription = dto.FrDescription,
                        EsDescription = dto.EsDescription,
                        // 兼容旧字段
                        Description = dto.Description,
                        CleanupRecommendation = dto.CleanupRecommendation,
                        IsFromAI = dto.IsFromAI,
                        Tag = dto.Tag,
                        MigrationReason = dto.MigrationReason,
                        Recommended = dto.Recommended,  // 推荐清理标签
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    context.FolderDescriptions.Add(newDescription);
                    syncedCount++;
                    System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService]   + 添加新描述: {dto.PathPattern} (Recommended: {dto.Recommended})");
                }
            }

                // All additions are committed in one save after the loop; if it throws, the catch
                // returns 0.
                await context.SaveChangesAsync(cancellationToken);
                // For example, 10 downloaded records of which 3 were new are logged as 3 added and
                // 7 skipped.
                System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService] ✓ 同步完成: 新增 {syncedCount} 条，跳过 {response.Descriptions.Count - syncedCount} 条");
                return syncedCount;
            }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService] ❌ 从外部 API 同步文件夹描述时出错: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"[FolderDescriptionService] 异常堆栈: {ex.StackTrace}");
            return 0;
        }
    }

    public async Task<List<FolderDescription>> GetAllDescriptionsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.FolderDescriptions.ToListAsync(cancellationToken);
        }
        catch (Exception)
        {
            // A failure returns an empty list, which looks the same as an empty table.
            return new List<FolderDescription>();
        }
    }

    private bool IsPathMatch(string path, string pattern)
    {
        try
        {
            // 标准化路径分隔符
            path = path.Replace('\\', '/');
            // Both sides get the same separator, so a pattern stored in either style matches a
            // path in either style.
            pattern = pattern.Replace('\\', '/');

            // 将通配符模式转换为正则表达式
            var regexPattern = "^" + Regex.Escape(pattern)
                .Replace("\\*", ".*")
                .Replace("\\?", ".") + "$";
            
            // Escaping first makes characters such as . in the pattern literal, leaving only *
            // (any run) and ? (one character) as wildcards; IgnoreCase lets c:/temp match C:/Temp.
            var regex = new Regex(regexPattern, RegexOptions.IgnoreCase);
            return regex.IsMatch(path);
        }
        catch (Exception)
        {
            // An exception makes this pattern a non-match, so FindMatchingDescriptionAsync moves
            // on to the next rule.
            return false;
        }
    }
}
