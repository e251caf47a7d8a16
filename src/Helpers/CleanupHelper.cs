using System.Diagnostics;
using System.IO;
using System.Text;

namespace DiskSpaceCleaner.Helpers
{
    /// <summary>
    /// Windows locations and file operations shared by the Auto Clean items. Every location comes
    /// from the standard environment variables (windir, SystemDrive, TEMP, LOCALAPPDATA, APPDATA,
    /// USERPROFILE, ProgramData, ProgramFiles...) and falls back to the special folders, so a
    /// folder tree made elsewhere can stand in for a Windows drive.
    /// </summary>
    public static class CleanupHelper
    {
        // Junctions and symbolic links are never followed, so a link inside a cache folder cannot
        // lead a scan or a cleanup out of it. Hidden and system files are included.
        private static readonly EnumerationOptions Recursive = new()
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint,
            MatchCasing = MatchCasing.CaseInsensitive
        };

        private static readonly EnumerationOptions TopLevel = new()
        {
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint,
            MatchCasing = MatchCasing.CaseInsensitive
        };

        private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        private static string Env(string name, Environment.SpecialFolder fallback) =>
            Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : Environment.GetFolderPath(fallback);

        public static string GetWindowsDirectory() => Env("windir", Environment.SpecialFolder.Windows);
        public static string GetSystemTempDirectory() => Path.Combine(GetWindowsDirectory(), "Temp");
        public static string GetUserProfile() => Env("USERPROFILE", Environment.SpecialFolder.UserProfile);
        public static string GetLocalAppData() => Env("LOCALAPPDATA", Environment.SpecialFolder.LocalApplicationData);
        public static string GetRoamingAppData() => Env("APPDATA", Environment.SpecialFolder.ApplicationData);
        public static string GetProgramData() => Env("ProgramData", Environment.SpecialFolder.CommonApplicationData);
        public static string GetProgramFiles() => Env("ProgramFiles", Environment.SpecialFolder.ProgramFiles);
        public static string GetProgramFilesX86() => Env("ProgramFiles(x86)", Environment.SpecialFolder.ProgramFilesX86);

        /// <summary>
        /// The root of the system drive with its separator ("C:\"), so that Path.Combine gives an
        /// absolute path and not one relative to the drive's current folder.
        /// </summary>
        public static string GetSystemDrive()
        {
            var drive = Environment.GetEnvironmentVariable("SystemDrive") is { Length: > 0 } value
                ? value
                : Path.GetPathRoot(GetWindowsDirectory()) ?? string.Empty;
            return drive.Length == 0 || Path.EndsInDirectorySeparator(drive) ? drive : drive + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Every profile folder beside the current user's one (Public and Default included), plus
        /// the current profile itself.
        /// </summary>
        public static IEnumerable<string> GetAllUserProfileDirectories()
        {
            var current = Path.TrimEndingDirectorySeparator(GetUserProfile());
            var usersFolder = Path.GetDirectoryName(current);
            var profiles = usersFolder != null ? Safe(() => Directory.EnumerateDirectories(usersFolder, "*", TopLevel)) : Enumerable.Empty<string>();
            return profiles.Append(current).Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        public static IEnumerable<string> GetAllUserLocalAppDataDirectories() => UserAppDataFolders("Local", GetLocalAppData());
        public static IEnumerable<string> GetAllUserRoamingAppDataDirectories() => UserAppDataFolders("Roaming", GetRoamingAppData());

        /// <summary>
        /// The current user's TEMP folder and the Temp folder of every user's local AppData.
        /// </summary>
        public static IEnumerable<string> GetAllUserTempDirectories() =>
            GetAllUserLocalAppDataDirectories().Select(local => Path.Combine(local, "Temp"))
                .Prepend(Environment.GetEnvironmentVariable("TEMP") ?? string.Empty)
                .Where(p => p.Length > 0)
                .Select(Path.TrimEndingDirectorySeparator)
                .Distinct(StringComparer.OrdinalIgnoreCase);

        private static IEnumerable<string> UserAppDataFolders(string name, string current) =>
            GetAllUserProfileDirectories().Select(profile => Path.Combine(profile, "AppData", name))
                .Where(Directory.Exists)
                .Append(current)
                .Where(p => p.Length > 0)
                .Select(Path.TrimEndingDirectorySeparator)
                .Distinct(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Total size of the files under a folder (or of a single file); 0 when it does not exist.
        /// Stops counting when the token is cancelled.
        /// </summary>
        public static long GetDirectorySize(string path, CancellationToken ct) =>
            Safe(() => EnumerateFiles(path, ct)).Sum(file => file.Length);

        /// <summary>
        /// The existing files and folders a location names. A location is an absolute path whose
        /// segments may hold wildcards (for example ...\Profiles\*\cache2 or ...\Temp\dd_*.log);
        /// a wildcard in the last segment matches files and folders, elsewhere folders only.
        /// Relative paths name nothing, so an unset Windows location never points at the current
        /// folder.
        /// </summary>
        public static IEnumerable<string> Expand(string location)
        {
            if (!Path.IsPathFullyQualified(location))
            {
                return [];
            }

            var root = Path.GetPathRoot(location)!;
            var parts = location[root.Length..].Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> found = [root];
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                var last = i == parts.Length - 1;
                found = part.IndexOfAny(['*', '?']) < 0
                    ? found.Select(entry => Path.Combine(entry, part))
                    : found.Where(Directory.Exists).SelectMany(entry => Safe(() => last
                        ? Directory.EnumerateFileSystemEntries(entry, part, TopLevel)
                        : Directory.EnumerateDirectories(entry, part, TopLevel)));
            }

            return found.Where(entry => File.Exists(entry) || Directory.Exists(entry));
        }

        /// <summary>
        /// Lists the files under the given locations (see Expand) with their sizes, each file
        /// once. Stops listing when the token is cancelled and gives what it found so far.
        /// </summary>
        public static (long size, List<(string path, long size)> files) ListFiles(IEnumerable<string> locations, CancellationToken ct)
        {
            var files = new List<(string path, long size)>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in locations.SelectMany(Expand))
            {
                if (ct.IsCancellationRequested) break;
                foreach (var file in Safe(() => EnumerateFiles(entry, ct)))
                {
                    if (seen.Add(file.FullName))
                    {
                        files.Add((file.FullName, file.Length));
                    }
                }
            }

            return (files.Sum(f => f.size), files);
        }

        /// <summary>
        /// Deletes the files under the given locations, skipping files that are in use or
        /// protected, then removes the folders this left empty. The locations themselves stay
        /// unless removeLocations is set. Returns true when every file was deleted.
        /// </summary>
        public static bool DeleteFiles(IEnumerable<string> locations, bool removeLocations = false)
        {
            var roots = locations.SelectMany(Expand).Select(Path.TrimEndingDirectorySeparator).ToList();
            var (_, files) = ListFiles(roots, CancellationToken.None);
            var deleted = files.Where(f => TryDelete(f.path)).Select(f => f.path).ToList();

            foreach (var folder in deleted.Select(Path.GetDirectoryName).Distinct().OrderByDescending(f => f!.Length))
            {
                for (var dir = folder; dir != null && IsInside(dir, roots, removeLocations); dir = Path.GetDirectoryName(dir))
                {
                    try
                    {
                        Directory.Delete(dir);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        break; // not empty, or in use
                    }
                }
            }

            Debug.WriteLine($"[Clean] 删除 {deleted.Count}/{files.Count} 个文件");
            return deleted.Count == files.Count;
        }

        /// <summary>
        /// True for a .lnk shortcut whose local target is gone while the target's drive is
        /// present. Shortcuts to network or shell locations, or on a missing drive, count as
        /// working.
        /// </summary>
        public static bool IsBrokenShortcut(string path)
        {
            if (!path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) return false;
            var target = GetShortcutTarget(path);
            return target != null && Path.IsPathFullyQualified(target) && Directory.Exists(Path.GetPathRoot(target))
                && !File.Exists(target) && !Directory.Exists(target);
        }

        /// <summary>
        /// Reads the local path a shell link points at from its LinkInfo block (the Shell Link
        /// binary format). Null when the link has no local path or holds non-ASCII text.
        /// </summary>
        private static string? GetShortcutTarget(string path)
        {
            try
            {
                var data = File.ReadAllBytes(path);
                if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C) return null;
                var flags = BitConverter.ToInt32(data, 0x14);
                var info = 0x4C;
                if ((flags & 1) != 0) info += 2 + BitConverter.ToUInt16(data, info); // HasLinkTargetIDList
                if ((flags & 2) == 0 || (BitConverter.ToInt32(data, info + 8) & 1) == 0) return null; // no LinkInfo or no local path
                var basePath = Ascii(data, info + BitConverter.ToInt32(data, info + 0x10));
                var suffix = Ascii(data, info + BitConverter.ToInt32(data, info + 0x18));
                return basePath == null || suffix == null ? null : basePath + suffix;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
            {
                return null;
            }
        }

        private static string? Ascii(byte[] data, int start)
        {
            var end = Array.IndexOf(data, (byte)0, start);
            if (end < 0) return null;
            var text = data[start..end];
            return text.Any(b => b >= 0x80) ? null : Encoding.ASCII.GetString(text);
        }

        private static bool IsInside(string dir, List<string> roots, bool includeRoots) =>
            roots.Any(root => dir.Equals(root, StringComparison.OrdinalIgnoreCase)
                ? includeRoots
                : dir.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));

        private static bool TryDelete(string path)
        {
            try
            {
                var attributes = File.GetAttributes(path);
                if (attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                }
                File.Delete(path);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return false; // in use or protected
            }
        }

        private static IEnumerable<FileInfo> EnumerateFiles(string path, CancellationToken ct)
        {
            if (File.Exists(path)) return [new FileInfo(path)];
            if (!Directory.Exists(path)) return [];
            return new DirectoryInfo(path).EnumerateFiles("*", Recursive).TakeWhile(_ => !ct.IsCancellationRequested);
        }

        /// <summary>
        /// Enumerates a listing that may fail (a folder that cannot be opened, or one removed
        /// while it is read); a failure ends the listing instead of the whole scan.
        /// </summary>
        private static IEnumerable<T> Safe<T>(Func<IEnumerable<T>> source)
        {
            IEnumerator<T> enumerator;
            try
            {
                enumerator = source().GetEnumerator();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                yield break;
            }

            using (enumerator)
            {
                while (true)
                {
                    try
                    {
                        if (!enumerator.MoveNext()) yield break;
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        yield break;
                    }
                    yield return enumerator.Current;
                }
            }
        }
    }
}
