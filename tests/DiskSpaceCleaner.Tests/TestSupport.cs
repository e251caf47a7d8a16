using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

// Several tests point environment variables at folders they made, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiskSpaceCleaner.Tests;

/// <summary>
/// A folder of its own for one test, removed afterwards.
/// </summary>
public sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("dsc-test-").FullName;

    /// <summary>
    /// Writes a file of the given size under this folder and gives its full path.
    /// </summary>
    public string File(string relativePath, int size = 0)
    {
        var full = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllBytes(full, new byte[size]);
        return full;
    }

    public void Dispose()
    {
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}

/// <summary>
/// SQLite databases as the program creates them, in a file of a test's folder.
/// </summary>
public static class TestDb
{
    public static IDbContextFactory<T> Factory<T>(string folder) where T : DbContext
    {
        var options = new DbContextOptionsBuilder<T>()
            .UseSqlite($"Data Source={System.IO.Path.Combine(folder, typeof(T).Name + ".db")};Pooling=False")
            .Options;
        var factory = new PooledDbContextFactory<T>(options);
        using (var context = factory.CreateDbContext())
        {
            context.Database.EnsureCreated();
        }
        return factory;
    }
}
