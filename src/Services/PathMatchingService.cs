/*
 * Matches file-system paths against glob patterns after reducing both to one form: trimmed,
 * lowercase, forward slashes, no trailing slash, and a slash after a drive letter. In a pattern,
 * ** spans any characters, * stays inside one segment and ? matches one character, all anchored to
 * the whole path. IsPathMatch chains NormalizePath and ConvertWildcardToRegex, and
 * FindMatchingPattern applies it to a list in the caller's order. ConvertPathToPattern goes the
 * other way, turning a concrete path into a pattern that drops the drive and hides the segment
 * after Users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// 路径匹配服务实现
/// </summary>
public class PathMatchingService : IPathMatchingService
{
    /// <summary>
    /// 检查路径是否匹配给定的模式
    /// </summary>
    public bool IsPathMatch(string path, string pattern)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(pattern))
        {
            return false;
        }

        try
        {
            // 标准化路径
            var normalizedPath = NormalizePath(path);
            // Patterns get the same normalization, so "D:\Data\" and "d:/data" compare equal.
            var normalizedPattern = NormalizePath(pattern);

            // 转换为正则表达式
            var regex = ConvertWildcardToRegex(normalizedPattern);
            
            // 执行匹配
            return regex.IsMatch(normalizedPath);
        }
        catch (Exception ex)
        {
            // Any exception, such as a pattern that yields a bad regex, is reported as no match.
            // Debug.WriteLine output appears only in debug builds.
            System.Diagnostics.Debug.WriteLine($"[PathMatching] 路径匹配异常: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// 标准化路径格式
    /// </summary>
    public string NormalizePath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        // 移除前后空格
        path = path.Trim();

        // 替换反斜杠为正斜杠
        path = path.Replace('\\', '/');

        // 转换为小写（Windows 路径不区分大小写）
        path = path.ToLowerInvariant();

        // 移除结尾的斜杠
        path = path.TrimEnd('/');

        // 处理驱动器字母：D: → D:/
        // 确保驱动器字母后面有斜杠（除非路径只有驱动器字母）
        if (path.Length >= 2 && path[1] == ':')
        {
            // "D:\" also ends here, because its slash was trimmed and only "d:" remains.
            if (path.Length == 2)
            {
                // 只有驱动器字母，如 "D:"，保持不变
                return path;
            }
            else if (path[2] != '/')
            {
                // D:something → D:/something
                path = path.Substring(0, 2) + "/" + path.Substring(2);
            }
        }

        return path;
    }

    /// <summary>
    /// 将包含通配符的模式转换为正则表达式
    /// </summary>
    public Regex ConvertWildcardToRegex(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
        {
            // IsPathMatch never reaches this, since it rejects empty patterns earlier. Only direct
            // callers get the empty-string regex.
            return new Regex("^$"); // 匹配空字符串
        }

        // 逐步转换通配符为正则表达式
        // 先转义整个模式中的正则特殊字符
        var regexPattern = Regex.Escape(pattern);

        // 然后将包含的通配符标记替换回正则表达式
        // ** → .*
        regexPattern = regexPattern.Replace(@"\*\*", ".*");

        // * → [^/]*（单个星号不跨越路径分隔符）
        regexPattern = regexPattern.Replace(@"\*", @"[^/]*");

        // ? → .（单个问号匹配一个字符）
        regexPattern = regexPattern.Replace(@"\?", ".");

        // 添加锚点确保完全匹配
        regexPattern = "^" + regexPattern + "$";

        // 编译正则表达式，忽略大小写
        return new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    /// <summary>
    /// 查找匹配的模式
    /// </summary>
    public string? FindMatchingPattern(string path, IEnumerable<string> patterns)
    {
        if (string.IsNullOrEmpty(path) || patterns == null)
        {
            return null;
        }

        // 遍历所有模式，找到第一个匹配的
        foreach (var pattern in patterns)
        {
            if (IsPathMatch(path, pattern))
            {
                // The original, unnormalized pattern string is returned. Null or empty entries
                // never match.
                return pattern;
            }
        }

        return null;
    }

    /// <summary>
    /// 将绝对路径转换为匹配模式
    /// 例如：D:\Users\(用户名)\Downloads → */Users/*/Downloads
    /// 例如：D:\MyApp\Data\temp → */MyApp/Data/temp
    /// </summary>
    public string ConvertPathToPattern(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        // 标准化路径
        var normalized = path.Trim().Replace('\\', '/');

        // 分解路径成部分
        var parts = normalized.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return string.Empty;
        }

        // AI 语义化模式转换：
        // 1. 驱动器省略，由开头的 */ 匹配任何驱动器
        // 2. 保留关键系统文件夹名：Users, Windows, Program Files 等
        // 3. 用户名部分用 *：保留上下文，允许任何用户名
        // 4. 其他文件夹名保留，用于分类

        var result = new List<string>();

        for (int i = 0; i < parts.Length; i++)
        {
            var part = parts[i];

            // 驱动器：不加入结果
            if (i == 0 && part.Length == 2 && part[1] == ':')
            {
                // 不加入任何值，会在后面用 */ 前缀代表驱动器
                continue;
            }

            // 用户名部分（在 "Users" 后面）：用 * 代表
            if (i > 0 && parts[i - 1].Equals("Users", StringComparison.OrdinalIgnoreCase))
            {
                result.Add("*");
                continue;
            }

            // 其他部分：保留名称（用于关键字匹配）
            result.Add(part);
        }

        // 如果没有任何有效部分
        if (result.Count == 0)
        {
            // A bare drive such as "D:\" ends here. Under IsPathMatch, "*" then matches only paths
            // with no slash, such as "d:".
            return "*";
        }

        // 组合为最终模式，用 */ 开头表示至少一个路径分隔符
        // 例如：    */Users/*/Downloads  或  */MyApp/受保护文件/temp
        return "*/" + string.Join("/", result);
    }
}
