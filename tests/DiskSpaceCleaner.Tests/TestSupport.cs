using System.Text.Json;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging.Abstractions;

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

/// <summary>
/// Tests against the stand-in servers started in-process on 127.0.0.1, with HttpClients set up as
/// App sets them from DSC_BACKEND_URL and DSC_AI_BASE_URL.
/// </summary>
public abstract class StandInServerTests : IAsyncLifetime
{
    private WebApplication _server = null!;

    protected TempDir Temp { get; } = new();
    protected Uri Backend { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _server = ApiServerApp.Create(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        Backend = new Uri(_server.Urls.First() + "/");
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        Temp.Dispose();
    }

    protected ApiClient NewApiClient() => new(new HttpClient { BaseAddress = Backend }, NullLogger<ApiClient>.Instance);

    protected HttpClient AiHttpClient() => new() { BaseAddress = new Uri(Backend, "v1/") };

    /// <summary>
    /// The AI service over its own settings database, with the AI key stored as App stores it.
    /// </summary>
    protected async Task<AIAnalysisService> NewAiServiceAsync(HttpClient http, bool storeKey = true)
    {
        var database = new DatabaseService(TestDb.Factory<ConfigDbContext>(Temp.Path));
        var crypto = new CryptoService();
        if (storeKey)
        {
            await database.SetSettingAsync("OpenAIApiKey", crypto.Encrypt("sk-local-test"));
        }
        var network = new SecureNetworkService(NullLogger<SecureNetworkService>.Instance, crypto, database, http);
        return new AIAnalysisService(database, network, http, NullLogger<AIAnalysisService>.Instance);
    }

    protected async Task<List<JsonElement>> PendingRowsAsync(string table)
    {
        using var http = new HttpClient { BaseAddress = Backend };
        return JsonSerializer.Deserialize<List<JsonElement>>(await http.GetStringAsync(table + "?select=*"))!;
    }
}
