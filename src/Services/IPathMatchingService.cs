using System.Collections.Generic;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for path pattern matching operations.
    /// </summary>
    public interface IPathMatchingService
    {
        /// <summary>
        /// Checks if path matches pattern (supports wildcards).
        /// </summary>
        bool IsPathMatch(string path, string pattern);

        /// <summary>
        /// Normalizes path by replacing common variables.
        /// </summary>
        string NormalizePath(string path);

        /// <summary>
        /// Converts wildcard pattern to regex.
        /// </summary>
        System.Text.RegularExpressions.Regex ConvertWildcardToRegex(string pattern);

        /// <summary>
        /// Finds the best matching pattern from a list of patterns.
        /// </summary>
        string? FindMatchingPattern(string path, IEnumerable<string> patterns);

        /// <summary>
        /// Converts a folder path to a pattern by replacing username with [Username].
        /// </summary>
        string ConvertPathToPattern(string path);
    }
}
