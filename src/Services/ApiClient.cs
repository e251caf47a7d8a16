/*
 * Sends the app's requests to a remote HTTP backend and turns every outcome into a response object
 * that carries IsSuccess and Message instead of an exception. The activation, folder-name upload
 * and database-update calls go through PostAsync, which signs the exact JSON body with
 * CreateSignature and adds timestamp and signature headers. The folder-description and
 * migration-suggestion calls use relative table paths and send plain JSON without those headers.
 * All requests share the one injected HttpClient, so relative paths resolve against its
 * BaseAddress. CreateHandlerWithCertPinning builds a handler that a caller can pass to an
 * HttpClient when constructing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Net.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DiskSpaceCleaner.Models.Api;
using Microsoft.Extensions.Logging;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// API客户端实现，包含HMAC签名和证书固定逻辑
/// </summary>
public class ApiClient : IApiClient
{
    /// <summary>
    /// Shared by every method. The endpoints below are relative, so they resolve only when this
    /// client has a BaseAddress.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<ApiClient> _logger;

    // CRITICAL: This must match the server's public key.
    private const string ServerPublicKeyHashPlaceholder = "SERVER_PUBLIC_KEY_HASH_PLACEHOLDER";

    // CRITICAL: This secret must be stored securely, e.g., in a configuration file or environment variable, not hardcoded in production.
    private const string SharedSecretPlaceholder = "YOUR_SUPER_SECRET_SHARED_KEY";

    /// <summary>
    /// Neither argument is checked for null. A null client shows up later as an exception inside
    /// each method's catch, which turns it into a failure response.
    /// </summary>
    public ApiClient(HttpClient httpClient, ILogger<ApiClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// There are two failure shapes. A null from PostAsync, meaning the body did not parse as
    /// ActivationResponse, becomes the deserialize message; any thrown exception, whether network
    /// or JSON, becomes the generic message and its detail is dropped.
    /// </summary>
    public async Task<ActivationResponse> ValidateActivationKeyAsync(ActivationRequest request)
    {
        try
        {
            // A non-success status whose body still parses as ActivationResponse is returned as
            // is, so IsSuccess comes from the server's JSON rather than from the HTTP status.
            return await PostAsync<ActivationRequest, ActivationResponse>("api/activate", request)
                ?? new ActivationResponse { IsSuccess = false, Message = "Failed to deserialize response." };
        }
        catch (Exception)
        {
            return new ActivationResponse { IsSuccess = false, Message = "An unexpected error occurred." };
        }
    }

    /// <summary>
    /// Same pattern as activation: a signed POST, with null mapped to a deserialize failure and
    /// exceptions mapped to a generic one.
    /// </summary>
    public async Task<ApiResponse> UploadFolderNamesAsync(UploadFolderNamesRequest request)
    {
        try
        {
            return await PostAsync<UploadFolderNamesRequest, ApiResponse>("api/folders/upload", request)
                ?? new ApiResponse { IsSuccess = false, Message = "Failed to deserialize response." };
        }
        catch (Exception)
        {
            return new ApiResponse { IsSuccess = false, Message = "An unexpected error occurred." };
        }
    }

    /// <summary>
    /// A signed POST whose reply model is DownloadDbUpdateResponse. Error handling mirrors
    /// ValidateActivationKeyAsync.
    /// </summary>
    public async Task<DownloadDbUpdateResponse> DownloadDatabaseUpdatesAsync(DownloadDbUpdateRequest request)
    {
        try
        {
            return await PostAsync<DownloadDbUpdateRequest, DownloadDbUpdateResponse>("api/database/updates", request)
                ?? new DownloadDbUpdateResponse { IsSuccess = false, Message = "Failed to deserialize response." };
        }
        catch (Exception)
        {
            return new DownloadDbUpdateResponse { IsSuccess = false, Message = "An unexpected error occurred." };
        }
    }

    /// <summary>
    /// Posts to the pending table without the HMAC headers that PostAsync adds. Only the five
    /// projected properties of each description are serialized, as a JSON array using the default
    /// PascalCase names. A null Descriptions list throws and ends in the catch below.
    /// </summary>
    public async Task<ApiResponse> UploadFolderDescriptionAsync(UploadFolderDescriptionRequest request)
    {
        try
        {
            var supabaseRequest = new HttpRequestMessage(HttpMethod.Post, "folder_descriptions_pending")
            {
                Content = new StringContent(
                    JsonSerializer.Serialize(request.Descriptions.Select(d => new { d.PathPattern, d.Description, d.CleanupRecommendation, d.IsFromAI, d.Tag })),
                    Encoding.UTF8,
                    "application/json")
            };

            var response = await _httpClient.SendAsync(supabaseRequest);

            if (response.IsSuccessStatusCode)
            {
                return new ApiResponse { IsSuccess = true, Message = "Successfully uploaded descriptions to pending review." };
            }
            else
            {
                // On an error status the raw response body becomes part of Message, so the caller
                // sees the server's own error text.
                var error = await response.Content.ReadAsStringAsync();
                return new ApiResponse { IsSuccess = false, Message = $"Upload failed: {error}" };
            }
        }
        catch (Exception)
        {
            // Unlike the download methods, this catch does not pass the exception message on.
            return new ApiResponse { IsSuccess = false, Message = "An unexpected error occurred." };
        }
    }

    /// <summary>
    /// folder_descriptions is required and migration_suggestions is optional. A failure of the
    /// first fails the whole call, while a failure of the second only drops the migration data from
    /// the result.
    /// </summary>
    public async Task<DownloadFolderDescriptionsResponse> DownloadFolderDescriptionsAsync()
    {
        try
        {
            System.Diagnostics.Debug.WriteLine("[ApiClient] ========== 开始从 Supabase 下载文件夹描述和迁移建议 ==========");

            // 同时请求 folder_descriptions 和 migration_suggestions
            var descriptionsTask = _httpClient.GetAsync("folder_descriptions?select=*");
            // Both GETs are started before either is awaited, so the two requests run
            // concurrently.
            var migrationsTask = _httpClient.GetAsync("migration_suggestions?select=*");

            try
            {
                // Task.WhenAll throws only after both tasks have finished, if either one faulted
                // or was canceled, so the filter below sees the final state of descriptionsTask.
                // The filter swallows the exception only when the descriptions request succeeded;
                // otherwise the exception propagates to the outer catch and the call fails.
                await Task.WhenAll(descriptionsTask, migrationsTask);
            }
            catch when (descriptionsTask.IsCompletedSuccessfully)
            {
                // The migration suggestions are optional: their failed request alone does not fail the download.
            }

            var descriptionsResponse = await descriptionsTask;
            // Result does not block here because the task has already completed. A faulted
            // migration request leaves null, which the null-conditional checks below treat as a
            // failed request.
            var migrationsResponse = migrationsTask.IsCompletedSuccessfully ? migrationsTask.Result : null;

            System.Diagnostics.Debug.WriteLine($"[ApiClient] folder_descriptions 响应状态码: {descriptionsResponse.StatusCode}");
            System.Diagnostics.Debug.WriteLine($"[ApiClient] migration_suggestions 响应状态码: {migrationsResponse?.StatusCode}");

            // Only an HTTP error status on the required table stops the call here. An error on
            // migration_suggestions is handled further down.
            if (!descriptionsResponse.IsSuccessStatusCode)
            {
                var error = await descriptionsResponse.Content.ReadAsStringAsync();
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 下载 folder_descriptions 失败: {error}");
                return new DownloadFolderDescriptionsResponse { IsSuccess = false, Message = $"Download folder_descriptions failed: {error}" };
            }

            // 解析 folder_descriptions
            var descriptionsContent = await descriptionsResponse.Content.ReadAsStringAsync();
            // Default serializer options match JSON names case-sensitively, which is why the
            // private model uses the table's snake_case column names verbatim. A body consisting
            // of the literal null deserializes to null.
            var supabaseDescriptions = JsonSerializer.Deserialize<List<SupabaseFolderDescription>>(descriptionsContent);

            if (supabaseDescriptions == null)
            {
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ⚠️ folder_descriptions 反序列化结果为 null");
                return new DownloadFolderDescriptionsResponse { IsSuccess = false, Message = "Failed to parse folder_descriptions" };
            }

            System.Diagnostics.Debug.WriteLine($"[ApiClient] ✓ 成功解析 {supabaseDescriptions.Count} 条 folder_descriptions 记录");

            // 创建一个字典用于合并数据
            var mergedData = new Dictionary<string, FolderDescriptionDto>();

            // 首先添加 folder_descriptions 的数据
            foreach (var desc in supabaseDescriptions)
            {
                // Rows are keyed by pattern using ordinal, case-sensitive comparison. A null
                // pattern becomes the empty-string key, and a repeated pattern overwrites the
                // earlier row, so the last one wins.
                var pathPattern = desc.path_pattern ?? string.Empty;
                // Each row starts with no migration data. The merge below fills MigrationReason
                // and Recommended for patterns that match.
                mergedData[pathPattern] = new FolderDescriptionDto
                {
                    PathPattern = pathPattern,
                    EnDescription = desc.en_description,
                    ZhDescription = desc.zh_description,
                    DeDescription = desc.de_description,
                    RuDescription = desc.ru_description,
                    JaDescription = desc.ja_description,
                    FrDescription = desc.fr_description,
                    EsDescription = desc.es_description,
                    Description = desc.description,
                    CleanupRecommendation = desc.cleanup_recommendation,
                    IsFromAI = desc.is_from_ai,
                    Tag = desc.tag,
                    MigrationReason = null, // 默认无迁移建议
                    Recommended = false
                };
            }

            // 如果 migration_suggestions 请求成功，解析并合并
            if (migrationsResponse?.IsSuccessStatusCode == true)
            {
                var migrationsContent = await migrationsResponse.Content.ReadAsStringAsync();
                var supabaseMigrations = JsonSerializer.Deserialize<List<SupabaseMigrationSuggestion>>(migrationsContent);

                // A migration body that parses to null is skipped without logging a failure, and
                // the call still succeeds with descriptions only.
                if (supabaseMigrations != null)
                {
                    System.Diagnostics.Debug.WriteLine($"[ApiClient] ✓ 成功解析 {supabaseMigrations.Count} 条 migration_suggestions 记录");

                    foreach (var migration in supabaseMigrations)
                    {
                        // Uses the same key rule as the descriptions, so a migration row merges
                        // only when its pattern matches exactly, including case. For example,
                        // "Temp" and "temp" become two separate records.
                        var pathPattern = migration.path_pattern ?? string.Empty;

                        // 如果该记录已存在，合并迁移建议数据
                        if (mergedData.ContainsKey(pathPattern))
                        {
                            // Only the two migration fields are overwritten. The description
                            // fields, including IsFromAI and Tag, stay as downloaded.
                            mergedData[pathPattern].MigrationReason = migration.reason;
                            mergedData[pathPattern].Recommended = migration.recommended;
                            System.Diagnostics.Debug.WriteLine($"[ApiClient]   ✓ 合并迁移建议: {pathPattern}");
                        }
                        else
                        {
                            // 如果 folder_descriptions 中没有该记录，只添加迁移建议
                            mergedData[pathPattern] = new FolderDescriptionDto
                            {
                                PathPattern = pathPattern,
                                MigrationReason = migration.reason,
                                Recommended = migration.recommended,
                                IsFromAI = migration.is_from_ai
                            };
                            // A migration-only record leaves every description field and Tag null,
                            // and takes IsFromAI from the migration row instead.
                            System.Diagnostics.Debug.WriteLine($"[ApiClient]   + 添加仅迁移建议记录: {pathPattern}");
                        }
                    }
                }
            }
            else
            {
                // Reached when the migration request faulted or returned an error status. In the
                // faulted case, the null migrationsResponse makes the comparison with true come
                // out false.
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ⚠️ migration_suggestions 下载失败，仅使用 folder_descriptions 数据");
            }

            // Migration-only patterns are included alongside described ones, so this count can
            // exceed the number of folder_descriptions rows.
            var descriptions = mergedData.Values.ToList();

            System.Diagnostics.Debug.WriteLine($"[ApiClient] ✓ 合并完成，共 {descriptions.Count} 条记录");
            if (descriptions.Any())
            {
                System.Diagnostics.Debug.WriteLine("[ApiClient] 前3条合并记录示例:");
                foreach (var desc in descriptions.Take(3))
                {
                    System.Diagnostics.Debug.WriteLine($"  - PathPattern: {desc.PathPattern}");
                    // Prints at most the first 50 characters: a 120-character description shows
                    // 50, and a 30-character one shows all 30. A null description prints only the
                    // trailing dots, because ?. skips Substring.
                    System.Diagnostics.Debug.WriteLine($"    EnDescription: {desc.EnDescription?.Substring(0, Math.Min(50, desc.EnDescription?.Length ?? 0))}...");
                    System.Diagnostics.Debug.WriteLine($"    Tag: {desc.Tag}, Recommended: {desc.Recommended}");
                }
            }

            return new DownloadFolderDescriptionsResponse { IsSuccess = true, Descriptions = descriptions, Message = $"Downloaded and merged {descriptions.Count} records." };
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 下载文件夹描述时发生异常: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"[ApiClient] 异常堆栈: {ex.StackTrace}");
            // Parse errors and the propagated descriptions failure land here. Unlike the POST
            // wrappers, this catch passes the exception text on in Message.
            return new DownloadFolderDescriptionsResponse { IsSuccess = false, Message = $"An unexpected error occurred: {ex.Message}" };
        }
    }

    // Supabase 文件夹描述响应模型
    private class SupabaseFolderDescription
    {
        /// <summary>
        /// Property names must equal the JSON column names exactly, because the serializer runs
        /// with default, case-sensitive options. A missing or null string column stays null.
        /// </summary>
        public string path_pattern { get; set; }
        public string en_description { get; set; }
        public string zh_description { get; set; }
        public string de_description { get; set; }
        public string ru_description { get; set; }
        public string ja_description { get; set; }
        public string fr_description { get; set; }
        public string es_description { get; set; }
        public string description { get; set; }
        public string cleanup_recommendation { get; set; }
        /// <summary>
        /// A missing column leaves false. A JSON null in this column cannot go into a bool, so it
        /// throws during deserialization and the download fails.
        /// </summary>
        public bool is_from_ai { get; set; }
        public string tag { get; set; }
    }

    /// <summary>
    /// Standalone fetch of the migration table, also used by FetchMigrationSuggestionsAsync. Unlike
    /// the merged download, it keeps the description column.
    /// </summary>
    public async Task<DownloadMigrationSuggestionsResponse> DownloadMigrationSuggestionsAsync()
    {
        try
        {
            System.Diagnostics.Debug.WriteLine("[ApiClient] ========== 开始从 Supabase 下载迁移建议 ==========");
            System.Diagnostics.Debug.WriteLine($"[ApiClient] 请求 URL: {_httpClient.BaseAddress}migration_suggestions?select=*");

            // 使用 Supabase v1 API 格式查询 migration_suggestions 表
            var response = await _httpClient.GetAsync("migration_suggestions?select=*");

            System.Diagnostics.Debug.WriteLine($"[ApiClient] HTTP 响应状态码: {response.StatusCode}");

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var supabaseData = JsonSerializer.Deserialize<List<SupabaseMigrationSuggestion>>(content);

                if (supabaseData != null)
                {
                    // Null patterns and reasons become empty strings, but Description may stay
                    // null. That is why the log lines below use ?. on it.
                    System.Diagnostics.Debug.WriteLine($"[ApiClient] ✓ 成功解析 {supabaseData.Count} 条 Supabase 迁移建议记录");

                    // 转换为 Models.Api.MigrationSuggestionDto
                    var suggestions = supabaseData.Select(d => new MigrationSuggestionDto
                    {
                        PathPattern = d.path_pattern ?? string.Empty,
                        Reason = d.reason ?? string.Empty,
                        Description = d.description,
                        Recommended = d.recommended,
                        IsFromAI = d.is_from_ai
                    }).ToList();

                    if (suggestions.Any())
                    {
                        System.Diagnostics.Debug.WriteLine($"[ApiClient] 前3条记录示例:");
                        foreach (var sug in suggestions.Take(3))
                        {
                            System.Diagnostics.Debug.WriteLine($"  - PathPattern: {sug.PathPattern}");
                            System.Diagnostics.Debug.WriteLine($"    Reason: {sug.Reason?.Substring(0, Math.Min(50, sug.Reason?.Length ?? 0))}...");
                            System.Diagnostics.Debug.WriteLine($"    Description: {sug.Description?.Substring(0, Math.Min(50, sug.Description?.Length ?? 0))}...");
                            System.Diagnostics.Debug.WriteLine($"    Recommended: {sug.Recommended}, IsFromAI: {sug.IsFromAI}");
                        }
                    }

                    // Suggestions come back in the order the server returned the rows. No merging
                    // or de-duplication is done here.
                    return new DownloadMigrationSuggestionsResponse
                    {
                        IsSuccess = true,
                        Suggestions = suggestions,
                        Message = $"Downloaded {suggestions.Count} migration suggestions."
                    };
                }
                else
                {
                    // Falls through to the shared failure return below, so this case reports
                    // "Download failed" with the body text even though the status was successful.
                    System.Diagnostics.Debug.WriteLine($"[ApiClient] ⚠️ 反序列化结果为 null");
                }
            }

            // Reached both for an error status and for a successful status whose body parsed to
            // null. In both cases the body text is read into the message.
            var error = await response.Content.ReadAsStringAsync();
            System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 从 Supabase 下载迁移建议失败: Status={response.StatusCode}");
            System.Diagnostics.Debug.WriteLine($"[ApiClient] 错误内容: {error}");

            return new DownloadMigrationSuggestionsResponse { IsSuccess = false, Message = $"Download failed: {error}" };
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 下载迁移建议时发生异常: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"[ApiClient] 异常堆栈: {ex.StackTrace}");
            return new DownloadMigrationSuggestionsResponse { IsSuccess = false, Message = $"An unexpected error occurred: {ex.Message}" };
        }
    }

    // Supabase 返回的模型（对应实际的Supabase表结构）
    private class SupabaseMigrationSuggestion
    {
        /// <summary>
        /// Same case-sensitive name matching as SupabaseFolderDescription. recommended and
        /// is_from_ai default to false when the column is absent.
        /// </summary>
        public string path_pattern { get; set; }
        public string reason { get; set; }
        public string description { get; set; }
        public bool recommended { get; set; }
        public bool is_from_ai { get; set; }
    }

    /// <summary>
    /// Works in two steps: read the patterns already pending, then post only the suggestions whose
    /// pattern is not among them. If the first step fails for any reason, the set stays empty or
    /// partial and more suggestions are posted.
    /// </summary>
    public async Task<ApiResponse> UploadMigrationSuggestionAsync(UploadMigrationSuggestionRequest request)
    {
        try
        {
            System.Diagnostics.Debug.WriteLine($"[ApiClient] ========== 开始上传迁移建议到待审核表 ==========");
            // A null Suggestions list throws here and ends in the outer catch as a failure.
            System.Diagnostics.Debug.WriteLine($"[ApiClient] 上传数量: {request.Suggestions.Count}");

            // 第一步：查询已存在的记录，避免重复上传
            var existingPatterns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Errors in this query are contained: the inner catch only logs, keeping whatever
            // patterns were collected before the error.
            try
            {
                // Selecting only path_pattern keeps each returned row to a single column.
                var queryRequest = new HttpRequestMessage(HttpMethod.Get, "migration_suggestions_pending?select=path_pattern");
                var queryResponse = await _httpClient.SendAsync(queryRequest);

                if (queryResponse.IsSuccessStatusCode)
                {
                    var content = await queryResponse.Content.ReadAsStringAsync();
                    // Rows are read as generic dictionaries, so extra columns do not break
                    // parsing, and a row without path_pattern is skipped.
                    var existing = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(content);
                    if (existing != null)
                    {
                        foreach (var item in existing)
                        {
                            if (item.TryGetValue("path_pattern", out var pattern))
                            {
                                // GetString returns null for a JSON null, which is stored as the
                                // empty string, and throws for a non-string value, which ends the
                                // loop in the inner catch. The set ignores case, so a pending
                                // "Temp" also filters a new "temp", unlike the case-sensitive
                                // merge in DownloadFolderDescriptionsAsync.
                                existingPatterns.Add(pattern.GetString() ?? "");
                            }
                        }
                        System.Diagnostics.Debug.WriteLine($"[ApiClient] 查询到 {existingPatterns.Count} 条已存在的记录");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ⚠️ 查询已存在记录失败: {ex.Message}");
            }

            // 过滤掉已存在的记录
            var newSuggestions = request.Suggestions
                .Where(s => !existingPatterns.Contains(s.PathPattern))
                .ToList();

            // The filter compares only against server rows, so two request entries with the same
            // pattern both pass. With 5 suggestions of which 2 are pending, 3 are posted; if all 5
            // are pending, nothing is posted and the call still reports success.
            if (newSuggestions.Count == 0)
            {
                System.Diagnostics.Debug.WriteLine($"[ApiClient] 所有记录都已存在，无需上传");
                return new ApiResponse { IsSuccess = true, Message = "All suggestions already exist, no upload needed." };
            }

            if (newSuggestions.Count < request.Suggestions.Count)
            {
                System.Diagnostics.Debug.WriteLine($"[ApiClient] 过滤掉 {request.Suggestions.Count - newSuggestions.Count} 条重复记录");
            }

            // 第二步：上传新记录
            var supabaseRequest = new HttpRequestMessage(HttpMethod.Post, "migration_suggestions_pending")
            {
                Content = new StringContent(
                    JsonSerializer.Serialize(newSuggestions.Select(s => new
                    {
                        s.PathPattern,
                        s.Reason,
                        s.Recommended,
                        s.IsFromAI
                    })),
                    Encoding.UTF8,
                    "application/json")
            };

            // Like the description upload, this POST carries no signature headers. The four
            // projected properties are sent with PascalCase names.
            var response = await _httpClient.SendAsync(supabaseRequest);

            if (response.IsSuccessStatusCode)
            {
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ✓ 成功上传 {newSuggestions.Count} 条迁移建议到待审核表");
                return new ApiResponse { IsSuccess = true, Message = "Successfully uploaded migration suggestions to pending review." };
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 上传迁移建议失败: {error}");
                return new ApiResponse { IsSuccess = false, Message = $"Upload failed: {error}" };
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[ApiClient] ❌ 上传迁移建议时发生异常: {ex.Message}");
            return new ApiResponse { IsSuccess = false, Message = $"An unexpected error occurred: {ex.Message}" };
        }
    }

    /// <summary>
    /// Core method to send a POST request with HMAC signature.
    /// </summary>
    private async Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest request)
        where TResponse : class
    {
        // 1. Serialize the request object to JSON
        var requestJson = JsonSerializer.Serialize(request);

        // 2. Get current timestamp
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

        // 3. Create HMAC signature
        var signature = CreateSignature(requestJson, timestamp);

        // 4. Create and send the request
        var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint)
        {
            Content = new StringContent(requestJson, Encoding.UTF8, "application/json")
        };

        // Add custom signature headers
        httpRequest.Headers.Add("X-Request-Timestamp", timestamp);
        // The timestamp travels with the signature so the receiver can rebuild the same
        // "timestamp.body" payload. Both headers describe the exact requestJson string placed in
        // the content, which is why the body is serialized once and that one string is reused.
        httpRequest.Headers.Add("X-Request-Signature", signature);

        // Transport failures and timeouts are not caught here. They propagate to the public
        // wrapper's catch.
        var response = await _httpClient.SendAsync(httpRequest);

        // 5. Handle response
        if (response.IsSuccessStatusCode)
        {
            // A 2xx reply whose JSON does not fit TResponse throws JsonException here. Unlike in
            // the error branch, that exception is not caught in this method.
            return await response.Content.ReadFromJsonAsync<TResponse>();
        }
        else
        {
            // Try to read error response even on failure
            try
            {
                 // An error status still returns a parsed model when the body fits TResponse,
                 // leaving the caller to read IsSuccess from it.
                 return await response.Content.ReadFromJsonAsync<TResponse>();
            }
            catch (JsonException)
            {
                // Only JSON errors become null. Other exceptions raised while reading the body
                // still propagate.
                return null; // Could not deserialize the error response into the expected model
            }
        }
    }

    /// <summary>
    /// 发送GET请求的核心方法
    /// </summary>
    private async Task<TResponse?> GetAsync<TResponse>(string endpoint)
        where TResponse : class
    {
        // 1. Get current timestamp
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

        // 2. Create HMAC signature (for GET request, request body is empty)
        var signature = CreateSignature(string.Empty, timestamp);

        // 3. Create and send the request
        var httpRequest = new HttpRequestMessage(HttpMethod.Get, endpoint);

        // Add custom signature headers
        httpRequest.Headers.Add("X-Request-Timestamp", timestamp);
        // Same header scheme as PostAsync. With no body, the signed payload is the timestamp
        // followed by the dot.
        httpRequest.Headers.Add("X-Request-Signature", signature);

        var response = await _httpClient.SendAsync(httpRequest);

        // 4. Handle response
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<TResponse>();
        }
        else
        {
            // Try to read error response even on failure
            try
            {
                 // Mirrors PostAsync: a parsed error body is returned, and one that cannot be
                 // parsed becomes null.
                 return await response.Content.ReadFromJsonAsync<TResponse>();
            }
            catch (JsonException)
            {
                return null; // Could not deserialize the error response into the expected model
            }
        }
    }

    /// <summary>
    /// Creates the HMAC-SHA256 signature.
    /// The payload format is `timestamp.request_body`.
    /// </summary>
    private string CreateSignature(string requestBody, string timestamp)
    {
        // For timestamp T and body B the signed text is "T.B", so any change to either part, even
        // extra whitespace in the JSON, produces a different signature.
        var payload = $"{timestamp}.{requestBody}";
        // A new HMACSHA256 instance is created for each call and disposed when the method returns.
        // Its key is the UTF-8 bytes of the shared secret constant.
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SharedSecretPlaceholder));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));
        // SHA-256 yields 32 bytes, which Base64 encodes as 44 characters ending in one '=' pad.
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Never returns null. A failed download, a null list or an exception caught inside
    /// DownloadMigrationSuggestionsAsync all yield an empty list, so callers cannot tell a failure
    /// from an empty table.
    /// </summary>
    public async Task<List<MigrationSuggestionDto>> FetchMigrationSuggestionsAsync()
    {
        var response = await DownloadMigrationSuggestionsAsync();
        return response.IsSuccess && response.Suggestions != null ? response.Suggestions : new List<MigrationSuggestionDto>();
    }

    /// <summary>
    /// Creates a SocketsHttpHandler that validates the server certificate against a pinned public key.
    /// This is a simplified implementation of certificate pinning.
    /// </summary>
    public static SocketsHttpHandler CreateHandlerWithCertPinning()
    {
        var handler = new SocketsHttpHandler();
        // The callback runs on each TLS handshake made through this handler. Returning false
        // aborts the connection, so the pending request fails with an exception.
        handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
        {
            // For simplicity, we first check if the cert is valid in general
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                // Any chain, name or availability error rejects the certificate before its key is
                // examined.
                return false;
            }

            // Then, we pin the public key
            if (certificate != null)
            {
                // GetPublicKeyString returns the key as a hexadecimal string, and the comparison
                // below ignores case. The certificate passes only when that string equals the
                // constant.
                var publicKey = certificate.GetPublicKeyString();
                // We do a simple string comparison on the encoded public key.
                return String.Equals(publicKey, ServerPublicKeyHashPlaceholder, StringComparison.OrdinalIgnoreCase);
            }

            // Reached only when no certificate was supplied.
            return false;
        };

        // The handler is returned unattached, so the check applies only to HttpClient instances
        // constructed with it.
        return handler;
    }
}
