using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Models.Api;
using Microsoft.Extensions.Logging;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Asks an OpenAI-compatible chat service to describe folders and to choose applications to
    /// move. The request goes as JSON in the user message; the reply's message content is the JSON
    /// answer. Every failure gives null.
    /// </summary>
    public class AIAnalysisService : IAIAnalysisService
    {
        /// <summary>
        /// Used whenever the AIModel setting is missing or empty.
        /// </summary>
        private const string DefaultModel = "Qwen/Qwen2.5-72B-Instruct";

        /// <summary>
        /// This is static readonly rather than const because the tag list is built from FolderTag
        /// at type load. A new tag therefore reaches the prompt without editing the text.
        /// </summary>
        private static readonly string DirectoryPrompt =
            "You describe the folders of a Windows disk. The user message is JSON: \"cur\" is the folder's full path, " +
            "\"dirs\" its subfolders (\"n\" name, \"s\" size in bytes, \"d\" days since the last change, \"sub\" their subfolders), " +
            "\"ext_sum\" the number of files per extension. Answer with JSON only: {\"cmds\":[{\"act\",\"n\",\"desc\",\"rec\",\"tag\",\"th\"}]}, " +
            "one command per folder: \"act\" is SCAN to describe the folder, EXPLORE to see its subfolders first, EXPAND to see several levels; " +
            "\"n\" a name from \"dirs\" or a full path; for SCAN \"desc\" says what the folder holds, \"rec\" whether it can be cleaned, " +
            "\"tag\" is one of " + string.Join(", ", Enum.GetNames<FolderTag>()) + "; \"th\" your short reasoning.";

        private const string MigrationPrompt =
            "You choose applications to move from the system drive to another drive. The user message is JSON: \"applications\" " +
            "(\"n\" name, \"p\" path, \"s\" size in bytes, \"t\" source type), \"is_ssd\" whether the system drive is an SSD, " +
            "\"source_types\" the groups scanned. Answer with JSON only: {\"migrations\":[{\"p\",\"r\",\"s\"}]}, one item per application " +
            "worth moving (leave out system components): \"p\" its path, \"r\" the reason, \"s\" its size in bytes.";

        private readonly DatabaseService _databaseService;
        private readonly SecureNetworkService _secureNetworkService;
        private readonly HttpClient _httpClient;
        private readonly ILogger<AIAnalysisService> _logger;

        public AIAnalysisService(
            DatabaseService databaseService,
            SecureNetworkService secureNetworkService,
            HttpClient httpClient,
            ILogger<AIAnalysisService> logger)
        {
            _databaseService = databaseService;
            _secureNetworkService = secureNetworkService;
            _httpClient = httpClient;
            _logger = logger;
        }

        /// <summary>
        /// True when the OpenAIApiKey setting holds any non-empty value.
        /// </summary>
        public async Task<bool> IsEnabledAsync()
        {
            return !string.IsNullOrEmpty(await _databaseService.GetSettingAsync("OpenAIApiKey"));
        }

        public async Task<string?> GetCurrentModelAsync()
        {
            var model = await _databaseService.GetSettingAsync("AIModel");
            return string.IsNullOrEmpty(model) ? DefaultModel : model;
        }

        public Task<AICommandResponse?> SendDirectoryCommandAsync(AIDirectoryRequest request, CancellationToken cancellationToken = default)
        {
            return SendChatAsync<AICommandResponse>(DirectoryPrompt, JsonSerializer.Serialize(request), cancellationToken);
        }

        public Task<AIMigrationResponse?> SendMigrationAnalysisAsync(AIMigrationRequest request, CancellationToken cancellationToken = default)
        {
            return SendChatAsync<AIMigrationResponse>(MigrationPrompt, JsonSerializer.Serialize(request), cancellationToken);
        }

        /// <summary>
        /// Posts one chat request to "chat/completions" under the endpoint and reads
        /// choices[0].message.content as T, with or without a ```json fence around it.
        /// </summary>
        private async Task<T?> SendChatAsync<T>(string systemPrompt, string userJson, CancellationToken cancellationToken) where T : class
        {
            try
            {
                var baseAddress = _httpClient.BaseAddress
                    ?? new Uri("https://" + _secureNetworkService.ResolveRealEndpoint(await _secureNetworkService.GetObfuscatedEndpointAsync()) + "/");
                var authHeader = await _secureNetworkService.DecryptAuthHeaderAsync(await _secureNetworkService.CreateEncryptedAuthHeaderAsync());

                var body = new
                {
                    model = await GetCurrentModelAsync(),
                    messages = new[]
                    {
                        new { role = "system", content = systemPrompt },
                        new { role = "user", content = userJson }
                    }
                };
                using var httpRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(baseAddress, "chat/completions"))
                {
                    Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
                };
                // Added without validation so the value goes out exactly as built.
                httpRequest.Headers.TryAddWithoutValidation("Authorization", authHeader);

                using var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
                // Read before the status check so a failed reply's body can be logged.
                var reply = await response.Content.ReadAsStringAsync(cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning("AI request failed: {Status} {Body}", response.StatusCode, reply);
                    return null;
                }

                using var document = JsonDocument.Parse(reply);
                // A reply without choices, message or content throws here and ends in the catch
                // below as null.
                var content = document.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString()?.Trim();
                if (string.IsNullOrEmpty(content))
                {
                    return null;
                }
                if (content.StartsWith("```"))
                {
                    // Drop the opening fence line (``` or ```json) and the closing fence.
                    var firstLineEnd = content.IndexOf('\n');
                    // Example: a first line ```json, then {"cmds":[]}, then ``` becomes
                    // {"cmds":[]}. A fence with no line break leaves empty text, which fails to
                    // parse and gives null.
                    content = firstLineEnd < 0 ? string.Empty : content[(firstLineEnd + 1)..].TrimEnd();
                    if (content.EndsWith("```"))
                    {
                        content = content[..^3];
                    }
                }
                // Property names match case-sensitively with default options; a reply that is the
                // literal null also gives null.
                return JsonSerializer.Deserialize<T>(content);
            }
            catch (Exception ex)
            {
                // Cancellation is caught here as well, so a cancelled request returns null instead
                // of throwing.
                _logger.LogWarning(ex, "AI request failed");
                return null;
            }
        }
    }
}
