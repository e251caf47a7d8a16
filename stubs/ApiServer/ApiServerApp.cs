// Stands in, on this machine only, for the two outside servers DiskSpaceCleaner talks to:
// - the REST backend behind ApiClient (DSC_BACKEND_URL = http://127.0.0.1:PORT/): api/activate, which always
//   refuses, the shared tables folder_descriptions and migration_suggestions (seeded from seed.json) and the
//   review tables folder_descriptions_pending and migration_suggestions_pending (kept in memory);
// - the OpenAI-compatible AI service behind AIAnalysisService (DSC_AI_BASE_URL = http://127.0.0.1:PORT/v1/):
//   v1/chat/completions, whose answers a small rule set computes from each request.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ApiServerApp
{
    private const long MinMigrationSize = 500L << 20;

    // Tag, words in a folder's name, file extensions, what such a folder holds, what to do with it.
    private static readonly (string Tag, string[] Words, string[] Extensions, string What, string Rec)[] Rules =
    [
        ("System", ["windows", "system32", "winsxs", "$recycle", "system volume information", "recovery"], ["sys", "cab", "msu"],
            "Operating system files", "Do not delete"),
        ("Cache", ["cache", "temp", "tmp", "log", "dump", "crash"], ["tmp", "log", "dmp", "etl"],
            "Cached, temporary or log files that programs recreate", "Safe to clean"),
        ("Program", ["program files", "programs"], ["exe", "dll", "msi"],
            "Installed programs", "Do not delete; uninstall the program instead"),
        ("Downloads", ["download"], [],
            "Downloaded files", "Review before deleting"),
        ("Video", ["video", "movie", "film"], ["mp4", "mkv", "avi", "mov", "wmv", "webm"],
            "Video files", "Personal files: keep, or move to another drive"),
        ("Audio", ["music", "audio", "podcast"], ["mp3", "flac", "wav", "aac", "ogg", "m4a"],
            "Audio files", "Personal files: keep, or move to another drive"),
        ("Pictures", ["picture", "photo", "image", "screenshot"], ["jpg", "jpeg", "png", "gif", "heic", "bmp", "raw"],
            "Pictures and photos", "Personal files: keep, or move to another drive"),
        ("Documents", ["document", "desktop"], ["pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "txt"],
            "Documents", "Keep; back them up before deleting anything"),
        ("Archives", ["backup", "archive"], ["zip", "rar", "7z", "iso", "bak"],
            "Archives and backups", "Review before deleting; check that newer copies exist"),
        ("Database", ["database", "sql"], ["db", "sqlite", "mdf", "ldf"],
            "Databases", "Do not delete while the program that owns them is in use"),
        ("AppData", ["appdata", "roaming", "local", "packages", "programdata"], [],
            "Application settings and data", "Clean from within the application that owns it"),
    ];

    private static readonly (string Tag, string[] Words, string[] Extensions, string What, string Rec) Unknown =
        ("Unknown", [], [], "Files of an unknown kind", "Review before deleting");

    private static readonly string[] SystemApplications =
        ["Windows", "Microsoft", "Common Files", "Internet Explorer", "dotnet", "Reference Assemblies", "MSBuild"];

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
        var app = builder.Build();

        using var seed = typeof(ApiServerApp).Assembly.GetManifestResourceStream("seed.json")!;
        foreach (var (table, node) in JsonNode.Parse(seed)!.AsObject())
        {
            var rows = node!.AsArray();
            // ?select=... is ignored: every column of every row comes back.
            app.MapGet("/" + table, () => { lock (rows) return Results.Text(rows.ToJsonString(), "application/json"); });
            if (table.EndsWith("_pending"))
            {
                // ApiClient posts arrays of PascalCase objects; rows are kept with snake_case keys like the seeded tables.
                app.MapPost("/" + table, async (HttpRequest request) =>
                {
                    if (await JsonNode.ParseAsync(request.Body) is not JsonArray posted)
                    {
                        return Results.BadRequest();
                    }
                    lock (rows)
                    {
                        foreach (var item in posted.OfType<JsonObject>())
                        {
                            rows.Add(new JsonObject(item.Select(p => KeyValuePair.Create(JsonNamingPolicy.SnakeCaseLower.ConvertName(p.Key), p.Value?.DeepClone()))));
                        }
                    }
                    return Results.StatusCode(StatusCodes.Status201Created);
                });
            }
        }

        app.MapPost("/api/activate", () =>
            Results.Json(new { IsSuccess = false, Message = "This activation key is not valid." }, statusCode: StatusCodes.Status403Forbidden));

        // The reply comes from the rules applied to the last user message, not from a model;
        // sampling parameters are ignored.
        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            // Any text after "Bearer " is accepted as a key; OpenAI rejects an unknown key with
            // 401.
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer "))
            {
                return Results.Json(new { error = new { message = "No API key given." } }, statusCode: StatusCodes.Status401Unauthorized);
            }
            var chat = await JsonNode.ParseAsync(request.Body);
            var user = chat?["messages"]?.AsArray().LastOrDefault(m => (string?)m?["role"] == "user")?["content"]?.GetValue<string>();
            var ask = user == null ? null : JsonNode.Parse(user) as JsonObject;
            string content;
            if (ask?["cur"] != null)
            {
                content = JsonSerializer.Serialize(new { cmds = DirectoryCommands(ask) });
            }
            else if (ask?["applications"] != null)
            {
                // Chat models often fence their JSON; the client has to cope with that.
                content = "```json\n" + JsonSerializer.Serialize(new { migrations = Migrations(ask) }) + "\n```";
            }
            else
            {
                return Results.Json(new { error = new { message = "The user message is neither a directory nor a migration request." } },
                    statusCode: StatusCodes.Status400BadRequest);
            }
            // The stub leaves out the usage field that OpenAI's chat completions carry.
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model = (string?)chat?["model"],
                choices = new[] { new { index = 0, message = new { role = "assistant", content }, finish_reason = "stop" } }
            });
        });

        return app;
    }

    /// <summary>
    /// EXPLORE for a subfolder that holds over half of the size, SCAN with a description for the others;
    /// a folder without subfolders is described itself, by its full path.
    /// </summary>
    private static List<Command> DirectoryCommands(JsonObject ask)
    {
        var current = (string?)ask["cur"] ?? string.Empty;
        var dirs = (ask["dirs"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(d => (Name: (string?)d["n"] ?? string.Empty, Size: (long?)d["s"] ?? 0, Days: (int?)d["d"] ?? 0)).ToList();
        var extensions = (ask["ext_sum"] as JsonObject ?? [])
            .Select(e => (Extension: e.Key.TrimStart('.').ToLowerInvariant(), Count: (int?)e.Value ?? 0)).ToList();
        var total = dirs.Sum(d => d.Size);

        if (dirs.Count == 0)
        {
            return [Describe(current, current.TrimEnd('\\', '/').Split('\\', '/')[^1], 0, 0, 0, extensions)];
        }
        return dirs.Select(d => d.Size * 2 > total
                ? new Command("EXPLORE", d.Name, null, null, null,
                    $"{d.Name} holds {d.Size * 100 / total}% of the {Format(total)} under {current}; its subfolders tell what takes the space.")
                : Describe(d.Name, d.Name, d.Size, total, d.Days, extensions))
            .ToList();
    }

    private static Command Describe(string target, string name, long size, long total, int days, List<(string Extension, int Count)> extensions)
    {
        var lower = name.ToLowerInvariant();
        var byName = Rules.FirstOrDefault(r => r.Words.Any(lower.Contains));
        var byExtension = Rules
            .Select(r => (Rule: r, Hits: extensions.Where(e => r.Extensions.Contains(e.Extension)).ToList()))
            .Where(r => r.Hits.Count > 0)
            .OrderByDescending(r => r.Hits.Sum(e => e.Count))
            .FirstOrDefault();
        var (rule, why) = byName.Tag != null ? (byName, $"the name points to {byName.Tag}")
            : byExtension.Hits != null ? (byExtension.Rule, $"{string.Join(", ", byExtension.Hits.Select(e => $"{e.Count} .{e.Extension}"))} files here point to {byExtension.Rule.Tag}")
            : (Unknown, "neither the name nor the file types tell what it holds");
        var rec = days > 365 && rule.Tag is not ("System" or "Program") ? $"{rule.Rec}; unchanged for {days} days" : rule.Rec;
        var facts = total > 0 ? $"{Format(size)}, {size * 100 / total}% of the folder, changed {days} days ago" : "no subfolders";
        return new Command("SCAN", target, total > 0 ? $"{rule.What} ({Format(size)})" : rule.What, rec, rule.Tag, $"{name}: {facts}; {why}.");
    }

    /// <summary>
    /// The applications of at least MinMigrationSize that are not part of the system, largest first.
    /// </summary>
    private static List<object> Migrations(JsonObject ask)
    {
        var drive = (bool?)ask["is_ssd"] == true ? "the system SSD" : "the system drive";
        return (ask["applications"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(a => (Name: (string?)a["n"] ?? string.Empty, Path: (string?)a["p"] ?? string.Empty, Size: (long?)a["s"] ?? 0, Type: (string?)a["t"] ?? string.Empty))
            .Where(a => a.Size >= MinMigrationSize && !SystemApplications.Any(s => a.Name.StartsWith(s, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(a => a.Size)
            .Select(a => (object)new
            {
                p = a.Path,
                r = $"{a.Name} takes {Format(a.Size)} in {a.Type switch
                {
                    "ProgramFiles" => "Program Files",
                    "ProgramFilesX86" => "Program Files (x86)",
                    "AppDataLocal" or "AppDataLocalLow" or "AppDataRoaming" => "its AppData folder",
                    _ => a.Type
                }}; moving it frees that space on {drive}, and a junction keeps the old path working.",
                s = a.Size
            })
            .ToList();
    }

    // One command of the AI protocol, serialised with these short names.
    private record Command(string act, string n, string? desc, string? rec, string? tag, string th);

    private static string Format(long bytes) =>
        bytes >= 1L << 30 ? $"{bytes / (double)(1L << 30):0.#} GB" : $"{bytes / (double)(1L << 20):0.#} MB";
}
