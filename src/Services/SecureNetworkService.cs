/*
 * Maps alias host names to a real API endpoint, and builds and checks signed authorization
 * headers. One alias is picked at random once and kept in the settings table through
 * DatabaseService, and ResolveRealEndpoint turns an alias back into its endpoint.
 * CreateEncryptedAuthHeaderAsync signs the stored API key together with a timestamp and a random
 * nonce. DecryptAuthHeaderAsync undoes the encoding, checks age, signature and nonce reuse, and
 * returns a bearer header carrying the real key. Both header methods read the same encrypted
 * setting, so a header verifies only while that stored key is unchanged.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// 安全网络服务 - 提供端点混淆和加密传输功能
    /// </summary>
    public class SecureNetworkService
    {
        private readonly ILogger<SecureNetworkService> _logger;
        private readonly ICryptoService _cryptoService;
        private readonly DatabaseService _databaseService;
        private readonly HttpClient _httpClient;
        // 已接受的认证头随机数，同一认证头不能再次使用
        private readonly ConcurrentDictionary<string, bool> _usedNonces = new();
        
        // 端点混淆映射
        private readonly Dictionary<string, string> _endpointMapping = new()
        {
            ["api-gateway-01.example.com"] = "api.siliconflow.cn/v1",
            ["ml-service-hub.local"] = "api.siliconflow.cn/v1", 
            ["ai-proxy-endpoint.internal"] = "api.siliconflow.cn/v1"
        };

        public SecureNetworkService(
            ILogger<SecureNetworkService> logger,
            ICryptoService cryptoService,
            DatabaseService databaseService,
            HttpClient httpClient)
        {
            _logger = logger;
            _cryptoService = cryptoService;
            _databaseService = databaseService;
            _httpClient = httpClient;
        }

        /// <summary>
        /// 获取混淆后的API端点
        /// </summary>
        public async Task<string> GetObfuscatedEndpointAsync()
        {
            try
            {
                // 获取存储的混淆端点，如果没有则生成一个
                var obfuscatedEndpoint = await _databaseService.GetSettingAsync("ObfuscatedApiEndpoint");
                
                // The first call, or any call after the setting is cleared, picks an alias at
                // random and stores it, so later calls return the same one.
                if (string.IsNullOrEmpty(obfuscatedEndpoint))
                {
                    // 随机选择一个端点
                    var endpoints = _endpointMapping.Keys.ToArray();
                    var randomIndex = new Random().Next(endpoints.Length);
                    obfuscatedEndpoint = endpoints[randomIndex];
                    
                    await _databaseService.SetSettingAsync("ObfuscatedApiEndpoint", obfuscatedEndpoint);
                    _logger.LogInformation("设置混淆端点: {Endpoint}", obfuscatedEndpoint);
                }
                
                return obfuscatedEndpoint;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed save of a freshly picked alias, returns a fixed
                // alias that is also a key of the mapping.
                _logger.LogError(ex, "获取混淆端点失败");
                // 回退到默认端点
                return "api-gateway-01.example.com";
            }
        }

        /// <summary>
        /// 解析混淆端点到真实端点
        /// </summary>
        public string ResolveRealEndpoint(string obfuscatedEndpoint)
        {
            // A stored value that is not a key of the mapping resolves to the same fallback
            // endpoint instead of failing.
            if (_endpointMapping.TryGetValue(obfuscatedEndpoint, out var realEndpoint))
            {
                return realEndpoint;
            }
            
            _logger.LogWarning("未找到混淆端点映射: {ObfuscatedEndpoint}", obfuscatedEndpoint);
            // 回退到默认的真实端点
            return "api.siliconflow.cn/v1";
        }

        /// <summary>
        /// 创建加密的认证头
        /// </summary>
        public async Task<string> CreateEncryptedAuthHeaderAsync()
        {
            try
            {
                // 获取存储的加密API密钥
                var encryptedApiKey = await _databaseService.GetSettingAsync("OpenAIApiKey");
                // A missing or undecryptable key stops header creation with
                // InvalidOperationException, which the catch below logs and rethrows.
                if (string.IsNullOrEmpty(encryptedApiKey))
                {
                    throw new InvalidOperationException("API密钥未配置");
                }
                
                // 解密API密钥
                var apiKey = _cryptoService.Decrypt(encryptedApiKey);
                if (string.IsNullOrEmpty(apiKey))
                {
                    throw new InvalidOperationException("API密钥解密失败");
                }
                
                // 创建时间戳和随机数以防止重放攻击
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Sixteen random bytes give a 24-character Base64 nonce. Base64 never contains
                // '|', and neither does the Base64 signature, so splitting the decoded token on
                // '|' yields exactly three parts.
                var nonce = GenerateNonce();
                
                // 组合数据用于签名
                var signatureData = $"{apiKey}|{timestamp}|{nonce}";
                
                // 简单签名验证 - 使用固定盐值而非硬件ID
                var signature = ComputeHmacSha256(signatureData, "your-secret-salt");
                
                // 创建加密的认证头
                var authToken = $"Bearer tk_{Convert.ToBase64String(Encoding.UTF8.GetBytes($"{timestamp}|{nonce}|{signature}"))}";
                
                // 清理敏感数据
                ClearString(ref apiKey);
                // Clearing happens after authToken is built, since interpolation already copied
                // what it needed into a new string. The token carries only the timestamp, nonce
                // and HMAC, never the key itself.
                ClearString(ref signatureData);
                
                return authToken;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "创建加密认证头失败");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// 解密收到的认证头并返回原始认证信息
        /// </summary>
        public async Task<string> DecryptAuthHeaderAsync(string encryptedAuthHeader)
        {
            try
            {
                // A null header throws NullReferenceException here, which is logged and rethrown
                // like every other failure.
                if (!encryptedAuthHeader.StartsWith("Bearer tk_"))
                {
                    throw new ArgumentException("无效的认证头格式");
                }
                
                // Ten is the length of "Bearer tk_": six letters, a space and three characters.
                var tokenData = encryptedAuthHeader.Substring(10); // 移除 "Bearer tk_"
                // Text that is not valid Base64 makes FromBase64String throw FormatException.
                var decodedData = Encoding.UTF8.GetString(Convert.FromBase64String(tokenData));
                var parts = decodedData.Split('|');
                
                if (parts.Length != 3)
                {
                    throw new ArgumentException("认证头数据格式错误");
                }
                
                // A non-numeric first part makes long.Parse throw.
                var timestamp = long.Parse(parts[0]);
                var nonce = parts[1];
                var receivedSignature = parts[2];
                
                // 验证时间戳 (5分钟内有效)
                var currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The window is symmetric: a timestamp 300 seconds in the past or the future
                // passes, while 301 fails.
                if (Math.Abs(currentTimestamp - timestamp) > 300) // 5分钟
                {
                    throw new SecurityException("认证头已过期");
                }
                
                // 从存储获取API密钥并解密
                var encryptedApiKey = await _databaseService.GetSettingAsync("OpenAIApiKey");
                var apiKey = _cryptoService.Decrypt(encryptedApiKey);
                
                // 验证签名
                var signatureData = $"{apiKey}|{timestamp}|{nonce}";
                var expectedSignature = ComputeHmacSha256(signatureData, "your-secret-salt");
                
                // The check recomputes the HMAC from the stored key and the received timestamp and
                // nonce, so a change to any of them makes the strings differ.
                if (receivedSignature != expectedSignature)
                {
                    throw new SecurityException("认证头签名验证失败");
                }

                // The nonce is recorded only after the signature matches, so a header with a wrong
                // signature never uses up a nonce. A second header with the same nonce is then
                // rejected for as long as this instance lives.
                if (!_usedNonces.TryAdd(nonce, true))
                {
                    throw new SecurityException("认证头已被使用");
                }
                
                // The result is built before the key is cleared, for the same reason as in
                // CreateEncryptedAuthHeaderAsync.
                var result = $"Bearer {apiKey}";
                ClearString(ref apiKey);
                ClearString(ref signatureData);
                
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "解密认证头失败");
                throw;
            }
        }

        private string GenerateNonce()
        {
            // The bytes come from a cryptographic random generator.
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        private string ComputeHmacSha256(string data, string key)
        {
            // The UTF-8 key and data give a 32-byte HMAC-SHA256, returned as 44 Base64 characters.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Pins the string and writes '\0' over each of its characters in place, then points the
        /// caller's variable at an empty string. Null or empty input is left as it is. Requires
        /// compiling with unsafe code allowed.
        /// </summary>
        private unsafe void ClearString(ref string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                fixed (char* ptr = str)
                {
                    for (int i = 0; i < str.Length; i++)
                    {
                        ptr[i] = '\0';
                    }
                }
                str = string.Empty;
            }
        }
    }
    
    /// <summary>
    /// 安全异常
    /// </summary>
    public class SecurityException : Exception
    {
        /// <summary>
        /// This type lives in DiskSpaceCleaner.Services and the file does not import
        /// System.Security, so the throws above create this exception, not
        /// System.Security.SecurityException.
        /// </summary>
        public SecurityException(string message) : base(message) { }
        public SecurityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
