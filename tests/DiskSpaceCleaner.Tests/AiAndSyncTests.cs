using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Models.Api;
using DiskSpaceCleaner.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiskSpaceCleaner.Tests;

/// <summary>
/// Cloud descriptions, AI Scan and AI Migration against the stand-in servers started in-process
/// on 127.0.0.1, with HttpClients set up as App sets them from DSC_BACKEND_URL and DSC_AI_BASE_URL.
/// </summary>
public sealed class AiAndSyncTests : StandInServerTests
{
    [Fact]
    public async Task Sync_AddsDownloadedDescriptionsAndMigrations_KeepsLocalRow()
    {
        // Each test gets its own database under its temporary folder.
        var data = TestDb.Factory<DataDbContext>(Temp.Path);
        var api = NewApiClient();
        var descriptions = new FolderDescriptionService(NullLogger<FolderDescriptionService>.Instance, data, api);
        // The local row is saved before syncing, so the sync must leave it untouched.
        await descriptions.SaveDescriptionAsync(@"*\Users\*\Downloads", "My own downloads", "Keep", false, "Documents");

        var added = await descriptions.SyncDescriptionsFromExternalApiAsync();

        var all = await descriptions.GetAllDescriptionsAsync();
        // Six described patterns and two migration-only ones come down; the local Downloads row stays as it was.
        Assert.Equal(7, added);
        // Eight patterns come down; Downloads already exists locally, so 7 are added and the table
        // holds 8.
        Assert.Equal(8, all.Count);
        var downloads = Assert.Single(all, d => d.PathPattern == @"*\Users\*\Downloads");
        Assert.Equal("My own downloads", downloads.Description);
        // The downloaded migration data is not merged into the local row.
        Assert.Null(downloads.MigrationReason);
        Assert.Equal("Cache", all.Single(d => d.PathPattern == @"*\Users\*\AppData\Local\Temp").Tag);
        Assert.Equal("Cache", (await descriptions.FindMatchingDescriptionAsync(@"C:\Users\ann\AppData\Local\Temp"))?.Tag);

        var migrations = new MigrationSuggestionService(NullLogger<MigrationSuggestionService>.Instance, data, api);
        // The leading * lets the pattern match on any drive, here D:.
        var steam = await migrations.FindMatchingMigrationAsync(@"D:\Program Files (x86)\Steam\steamapps");
        Assert.NotNull(steam);
        Assert.True(steam.Recommended);
        Assert.False(string.IsNullOrEmpty(steam.Reason));
        // Temp has a description but no migration suggestion.
        Assert.Null(await migrations.FindMatchingMigrationAsync(@"C:\Users\ann\AppData\Local\Temp"));
    }

    [Fact]
    public async Task AiScan_ExploresDominantFolder_ScansOthers()
    {
        var ai = await NewAiServiceAsync(AiHttpClient());
        var request = new AIDirectoryRequest
        {
            CurrentPath = @"C:\Users\ann\AppData\Local",
            Directories =
            [
                new AIDirectoryInfo { Name = "Packages", Size = 6L << 30, LastModifiedDays = 2 },
                new AIDirectoryInfo { Name = "CrashDumps", Size = 700L << 20, LastModifiedDays = 400 },
                new AIDirectoryInfo { Name = "Figma", Size = 300L << 20, LastModifiedDays = 20 }
            ],
            ExtensionSummary = new Dictionary<string, int> { [".dmp"] = 4, [".png"] = 30 }
        };

        // Total 7144 MB; Packages is 6144 MB, and 6144*2 > 7144, so it is explored. CrashDumps is
        // tagged Cache through "dump" in its name. Figma matches no name rule, so the 30 .png beat
        // the 4 .dmp and it gets Pictures, which must parse as a FolderTag.
        var response = await ai.SendDirectoryCommandAsync(request);

        Assert.NotNull(response);
        Assert.Equal(["EXPLORE:Packages", "SCAN:CrashDumps", "SCAN:Figma"], response.Commands.Select(c => $"{c.Action}:{c.Name}"));
        var dumps = response.Commands[1];
        Assert.Equal(FolderTag.Cache, Enum.Parse<FolderTag>(dumps.Tag!));
        Assert.False(string.IsNullOrEmpty(dumps.Description));
        Assert.False(string.IsNullOrEmpty(dumps.CleanupRecommendation));
        Assert.True(Enum.TryParse<FolderTag>(response.Commands[2].Tag, out _));
    }

    [Fact]
    public async Task AiRequests_WithoutKeyOrWithBadReply_GiveNull()
    {
        var request = new AIDirectoryRequest { CurrentPath = @"C:\Data", Directories = [new AIDirectoryInfo { Name = "Logs", Size = 100 }] };

        // With no key stored, the service is disabled and returns null.
        var noKey = await NewAiServiceAsync(AiHttpClient(), storeKey: false);
        Assert.False(await noKey.IsEnabledAsync());
        Assert.Null(await noKey.SendDirectoryCommandAsync(request));

        // The backend root has no chat/completions route: an HTTP error.
        var wrongEndpoint = await NewAiServiceAsync(new HttpClient { BaseAddress = Backend });
        Assert.True(await wrongEndpoint.IsEnabledAsync());
        Assert.Null(await wrongEndpoint.SendDirectoryCommandAsync(request));

        // A chat reply whose content is prose, not the protocol's JSON.
        var prose = await NewAiServiceAsync(new HttpClient(new ProseReplyHandler()) { BaseAddress = new Uri(Backend, "v1/") });
        // The handler answers every request itself, so nothing reaches the network.
        Assert.Null(await prose.SendMigrationAnalysisAsync(new AIMigrationRequest()));
    }

    [Fact]
    public async Task AiAuthHeaderIsAcceptedOnce_AndAPinlessCertificateIsRefused()
    {
        var database = new DatabaseService(TestDb.Factory<ConfigDbContext>(Temp.Path));
        var crypto = new CryptoService();
        // The key is stored encrypted, as the service expects to read it.
        await database.SetSettingAsync("OpenAIApiKey", crypto.Encrypt("sk-local-test"));
        var network = new SecureNetworkService(NullLogger<SecureNetworkService>.Instance, crypto, database, new HttpClient());
        var header = await network.CreateEncryptedAuthHeaderAsync();

        Assert.Equal("Bearer sk-local-test", await network.DecryptAuthHeaderAsync(header));
        // A header decrypts only once; a replay throws.
        await Assert.ThrowsAsync<SecurityException>(() => network.DecryptAuthHeaderAsync(header));

        // A certificate that passes chain validation but carries another public key than the pinned one.
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=backend", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        var check = ApiClient.CreateHandlerWithCertPinning().SslOptions.RemoteCertificateValidationCallback!;
        // SslPolicyErrors.None means the chain check passed, so only the pin can refuse it.
        Assert.False(check(this, certificate, null, SslPolicyErrors.None));
    }

    [Fact]
    public async Task AiMigration_SuggestsLargeNonSystemApplications()
    {
        // The limit is 500 MB. Notepad++ (20 MB) is too small, and Windows Defender is excluded by
        // its name. JetBrains (5 GB) comes before Blender (2 GB).
        var ai = await NewAiServiceAsync(AiHttpClient());
        var request = new AIMigrationRequest
        {
            IsSSD = true,
            SourceTypes = ["ProgramFiles", "AppDataLocal"],
            Applications =
            [
                new MigrationApplicationInfo { Name = "Blender Foundation", Path = @"C:\Program Files\Blender Foundation", Size = 2L << 30, SourceType = "ProgramFiles" },
                new MigrationApplicationInfo { Name = "Windows Defender", Path = @"C:\Program Files\Windows Defender", Size = 3L << 30, SourceType = "ProgramFiles" },
                new MigrationApplicationInfo { Name = "Notepad++", Path = @"C:\Program Files\Notepad++", Size = 20L << 20, SourceType = "ProgramFiles" },
                new MigrationApplicationInfo { Name = "JetBrains", Path = @"C:\Users\ann\AppData\Local\JetBrains", Size = 5L << 30, SourceType = "AppDataLocal" }
            ]
        };

        // The stand-in fences this answer in ```json, as chat models often do.
        var response = await ai.SendMigrationAnalysisAsync(request);

        Assert.NotNull(response);
        Assert.Equal([(@"C:\Users\ann\AppData\Local\JetBrains", 5L << 30), (@"C:\Program Files\Blender Foundation", 2L << 30)],
            response.Migrations.Select(m => (m.Path, m.Size)));
        Assert.All(response.Migrations, m => Assert.False(string.IsNullOrEmpty(m.Reason)));
    }

    [Fact]
    public async Task UploadMigrationSuggestions_SkipsPatternsAlreadyPending()
    {
        var api = NewApiClient();
        MigrationSuggestionDto Suggestion(string pattern) => new() { PathPattern = pattern, Reason = "Large", Recommended = true, IsFromAI = true };

        Assert.True((await api.UploadMigrationSuggestionAsync(new() { Suggestions = [Suggestion(@"*\Games"), Suggestion(@"*\Users\*\Videos")] })).IsSuccess);
        // The videos pattern differs only in case from a pending one and is skipped; Music is new.
        Assert.True((await api.UploadMigrationSuggestionAsync(new() { Suggestions = [Suggestion(@"*\users\*\videos"), Suggestion(@"*\Music")] })).IsSuccess);
        var again = await api.UploadMigrationSuggestionAsync(new() { Suggestions = [Suggestion(@"*\Games")] });

        // When every suggestion is a duplicate, nothing is posted, yet the call still succeeds.
        Assert.Equal("All suggestions already exist, no upload needed.", again.Message);
        // Pending rows keep their first-post order, under the snake_case keys the server stores.
        Assert.Equal([@"*\Games", @"*\Users\*\Videos", @"*\Music"],
            (await PendingRowsAsync("migration_suggestions_pending")).Select(r => r.GetProperty("path_pattern").GetString()));
    }

    /// <summary>
    /// Answers 200 with a well-formed chat reply whose content is prose.
    /// </summary>
    private sealed class ProseReplyHandler : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("{\"choices\":[{\"message\":{\"role\":\"assistant\",\"content\":\"Sorry, I cannot help with that.\"}}]}")
            });
    }
}
