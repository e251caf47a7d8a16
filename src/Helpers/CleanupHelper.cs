// SCAFFOLD: replaced by the real class.
namespace DiskSpaceCleaner.Helpers
{
    public static class CleanupHelper
    {
        public static string GetSystemTempDirectory() => throw new NotImplementedException();
        public static IEnumerable<string> GetAllUserTempDirectories() => throw new NotImplementedException();
        public static string GetWindowsDirectory() => throw new NotImplementedException();
        public static IEnumerable<string> GetAllUserLocalAppDataDirectories() => throw new NotImplementedException();
        public static long GetDirectorySize(string path, CancellationToken ct) => throw new NotImplementedException();
    }
}
