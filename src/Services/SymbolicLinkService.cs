using System.IO;
using System.Diagnostics;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Directory junctions. They exist only on Windows; elsewhere creating one fails.
/// </summary>
public class SymbolicLinkService : ISymbolicLinkService
{
    /// <summary>
    /// Runs "mklink /J"; true when it exits with code 0. The junction point must not exist yet.
    /// </summary>
    public bool CreateJunction(string junctionPoint, string targetDir)
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        var startInfo = new ProcessStartInfo("cmd.exe", $"/c mklink /J \"{junctionPoint}\" \"{targetDir}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true
        };
        using var process = Process.Start(startInfo);
        if (process == null)
        {
            return false;
        }

        process.WaitForExit();
        return process.ExitCode == 0;
    }

    /// <summary>
    /// The link target as a full path, or empty when the path is no link or cannot be read.
    /// </summary>
    public string GetJunctionTarget(string junctionPath)
    {
        try
        {
            var link = new DirectoryInfo(junctionPath);
            return link.LinkTarget is { } target
                ? Path.GetFullPath(target, link.Parent?.FullName ?? link.FullName)
                : string.Empty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return string.Empty;
        }
    }
}
