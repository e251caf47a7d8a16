/*
 * Measures the disk use of each top-level folder under Program Files, a derived Program Files
 * (x86) folder, and the Local, LocalLow and Roaming AppData folders. Each public scan resolves its
 * root, runs ScanDirectory on the thread pool, and returns one ProgramFilesApplication per
 * immediate subfolder with its recursive byte total and a tag naming the root. Errors are logged
 * and swallowed at every level, so a missing or unreadable root gives an empty list and an
 * unreadable subtree gives a smaller total. Cancellation raised during the walk is caught by these
 * handlers, so the call returns the entries gathered so far instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using DiskSpaceCleaner.Services;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Service for scanning Program Files and AppData directories
/// </summary>
public class ProgramFilesScanService : IProgramFilesScanService
{
    private readonly ILogger<ProgramFilesScanService> _logger;

    public ProgramFilesScanService(ILogger<ProgramFilesScanService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Scan Program Files directory and get all applications
    /// </summary>
    public async Task<List<ProgramFilesApplication>> ScanProgramFilesAsync(CancellationToken cancellationToken = default)
    {
        // The list is filled only inside the Task.Run delegate and read after the await, so a
        // single thread writes it.
        var applications = new List<ProgramFilesApplication>();

        // If the token is already cancelled before the work starts, Task.Run cancels the task and
        // the await throws. Once the work is running, cancellation is absorbed by the catch blocks
        // below.
        await Task.Run(() =>
        {
            try
            {
                var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (Directory.Exists(programFilesPath))
                {
                    _logger.LogInformation("Scanning Program Files: {Path}", programFilesPath);
                    ScanDirectory(programFilesPath, applications, "ProgramFiles", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error scanning Program Files directory");
            }
        }, cancellationToken);

        _logger.LogInformation("Found {Count} applications in Program Files", applications.Count);
        return applications;
    }

    /// <summary>
    /// Scan Program Files (x86) directory and get all applications
    /// </summary>
    public async Task<List<ProgramFilesApplication>> ScanProgramFilesX86Async(CancellationToken cancellationToken = default)
    {
        var applications = new List<ProgramFilesApplication>();

        await Task.Run(() =>
        {
            try
            {
                // Construct Program Files (x86) path based on Program Files path
                var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // Example: "C:\Program Files" has the root "C:\", giving "C:\Program Files (x86)".
                // "C:\" is the fallback when no root can be taken.
                var programFilesX86Path = Path.Combine(
                    Path.GetPathRoot(programFilesPath) ?? "C:\\",
                    "Program Files (x86)");
                
                if (Directory.Exists(programFilesX86Path))
                {
                    _logger.LogInformation("Scanning Program Files (x86): {Path}", programFilesX86Path);
                    ScanDirectory(programFilesX86Path, applications, "ProgramFilesX86", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error scanning Program Files (x86) directory");
            }
        }, cancellationToken);

        _logger.LogInformation("Found {Count} applications in Program Files (x86)", applications.Count);
        return applications;
    }

    /// <summary>
    /// Scan AppData Local directory and get all applications
    /// </summary>
    public async Task<List<ProgramFilesApplication>> ScanAppDataLocalAsync(CancellationToken cancellationToken = default)
    {
        var applications = new List<ProgramFilesApplication>();

        await Task.Run(() =>
        {
            try
            {
                var appDataLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (Directory.Exists(appDataLocalPath))
                {
                    _logger.LogInformation("Scanning AppData Local: {Path}", appDataLocalPath);
                    ScanDirectory(appDataLocalPath, applications, "AppDataLocal", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error scanning AppData Local directory");
            }
        }, cancellationToken);

        _logger.LogInformation("Found {Count} items in AppData Local", applications.Count);
        return applications;
    }

    /// <summary>
    /// Scan AppData LocalLow directory and get all applications
    /// </summary>
    public async Task<List<ProgramFilesApplication>> ScanAppDataLocalLowAsync(CancellationToken cancellationToken = default)
    {
        var applications = new List<ProgramFilesApplication>();

        await Task.Run(() =>
        {
            try
            {
                // Environment.SpecialFolder has no LocalLow entry, so the path is built from the
                // user profile.
                var appDataLocalLowPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "AppData",
                    "LocalLow");

                if (Directory.Exists(appDataLocalLowPath))
                {
                    _logger.LogInformation("Scanning AppData LocalLow: {Path}", appDataLocalLowPath);
                    ScanDirectory(appDataLocalLowPath, applications, "AppDataLocalLow", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error scanning AppData LocalLow directory");
            }
        }, cancellationToken);

        _logger.LogInformation("Found {Count} items in AppData LocalLow", applications.Count);
        return applications;
    }

    /// <summary>
    /// Scan AppData Roaming directory and get all applications
    /// </summary>
    public async Task<List<ProgramFilesApplication>> ScanAppDataRoamingAsync(CancellationToken cancellationToken = default)
    {
        var applications = new List<ProgramFilesApplication>();

        await Task.Run(() =>
        {
            try
            {
                var appDataRoamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (Directory.Exists(appDataRoamingPath))
                {
                    _logger.LogInformation("Scanning AppData Roaming: {Path}", appDataRoamingPath);
                    ScanDirectory(appDataRoamingPath, applications, "AppDataRoaming", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error scanning AppData Roaming directory");
            }
        }, cancellationToken);

        _logger.LogInformation("Found {Count} items in AppData Roaming", applications.Count);
        return applications;
    }

    /// <summary>
    /// Recursively scan directory and collect application information (only top-level directories)
    /// </summary>
    private void ScanDirectory(string directoryPath, List<ProgramFilesApplication> applications, 
        string sourceType, CancellationToken cancellationToken)
    {
        try
        {
            // If Directory.GetDirectories throws, for example on access denied, the outer handler
            // catches it and the list stays unchanged.
            if (!Directory.Exists(directoryPath)) return;

            // Get only first-level subdirectories (applications/folders in this directory)
            var subDirs = Directory.GetDirectories(directoryPath);
            
            foreach (var subDir in subDirs)
            {
                // This check sits outside the per-folder try. Cancellation therefore goes to the
                // outer catch, is logged as an error, and ends the loop with the entries already
                // added.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var dirInfo = new DirectoryInfo(subDir);
                    
                    // Calculate total size of all files in this directory (including subdirectories)
                    var totalSize = CalculateDirectorySize(dirInfo, cancellationToken);

                    // Add to list
                    applications.Add(new ProgramFilesApplication
                    {
                        Name = dirInfo.Name,
                        Path = dirInfo.FullName,
                        Size = totalSize,
                        SourceType = sourceType
                    });
                }
                catch (UnauthorizedAccessException)
                {
                    _logger.LogWarning("Access denied to directory: {Path}", subDir);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error processing directory: {Path}", subDir);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error scanning directory: {Path}", directoryPath);
        }
    }

    /// <summary>
    /// Calculate total size of all files in a directory recursively
    /// </summary>
    private long CalculateDirectorySize(DirectoryInfo directory, CancellationToken cancellationToken)
    {
        long totalSize = 0;

        // A failure anywhere in this directory, cancellation included, goes to the catch at the
        // end, and the method returns what was summed so far. The caller then moves on to its next
        // sibling.
        try
        {
            // Add size of files in current directory
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                // Cancellation here leaves through the outer catch as a warning. Each enclosing
                // level with further subfolders hits its own check next, so unwinding logs one
                // warning per level.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // FileInfo.Length is in bytes, so the total is in bytes. A file that cannot be
                    // read is left out rather than failing the sum.
                    totalSize += file.Length;
                }
                catch (UnauthorizedAccessException)
                {
                    // Skip files we can't access
                }
            }

            // Recursively process subdirectories
            var subDirectories = directory.GetDirectories();
            foreach (var subDir in subDirectories)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Recursion goes as deep as the folders are nested, and each level adds its
                    // own files and then its subfolders' totals. Example: a folder with 100 bytes
                    // of files and two subfolders of 50 and 30 bytes reports 180.
                    totalSize += CalculateDirectorySize(subDir, cancellationToken);
                }
                catch (UnauthorizedAccessException)
                {
                    // Skip subdirectories we can't access
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error calculating size for directory: {Path}", directory.FullName);
        }

        return totalSize;
    }
}
