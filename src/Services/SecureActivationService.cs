/*
 * Decides whether this machine is activated and records new activations. Records sit in the
 * configuration database, keyed by the ID from the hardware service, with the activation key
 * encrypted by the crypto service. The two read methods look up that record and treat a key that
 * decrypts to null or empty as not activated. AttemptActivationAsync asks the API client to
 * validate a key only when the machine has no record, and stores one after the server accepts it.
 */
using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// 负责处理产品激活逻辑，包括秘钥验证和设备限制的服务
    /// </summary>
    public class SecureActivationService
    {
        private readonly ConfigDbContext _configDbContext;
        private readonly IHardwareService _hardwareService;
        private readonly ICryptoService _cryptoService;
        private readonly IApiClient _apiClient;
        private readonly ILogger<SecureActivationService> _logger;

        public SecureActivationService(
            ConfigDbContext configDbContext,
            IHardwareService hardwareService,
            ICryptoService cryptoService,
            IApiClient apiClient,
            ILogger<SecureActivationService> logger)
        {
            _configDbContext = configDbContext;
            _hardwareService = hardwareService;
            _cryptoService = cryptoService;
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// 检查产品是否已被激活
        /// </summary>
        /// <returns>如果已激活则返回 true</returns>
        public async Task<bool> IsActivatedAsync()
        {
            // Unlike the other two public methods, no hardware ID value is rejected here; whatever
            // the service returns is looked up.
            var hardwareId = _hardwareService.GetHardwareId();
            var activation = await _configDbContext.Activations.FirstOrDefaultAsync(a => a.HardwareId == hardwareId);

            if (activation == null)
            {
                _logger.LogInformation("No activation record found for hardware ID: {HardwareId}", hardwareId);
                return false;
            }

            // The decrypted key is checked only for being non-empty; its value is not compared
            // with anything.
            var decryptedKey = _cryptoService.Decrypt(activation.ActivationKey);
            if (string.IsNullOrEmpty(decryptedKey))
            {
                 _logger.LogError("Failed to decrypt activation key for hardware ID: {HardwareId}. Activation data may be corrupt.", hardwareId);
                return false;
            }

            _logger.LogInformation("Product is activated for hardware ID: {HardwareId}", hardwareId);
            return true;
        }

        /// <summary>
        /// 尝试使用提供的激活码进行激活
        /// </summary>
        /// <param name="activationKey">用户输入的激活码</param>
        /// <returns>如果激活成功则返回 true</returns>
        public async Task<bool> AttemptActivationAsync(string activationKey)
        {
            string hardwareId = _hardwareService.GetHardwareId();
            // These two hardware ID values are refused before any database or server call.
            if (hardwareId == "not-supported" || hardwareId == "unknown")
            {
                _logger.LogError("Cannot activate due to invalid hardware ID.");
                return false;
            }

            // 检查是否已激活
            var existingActivation = await _configDbContext.Activations.FirstOrDefaultAsync(a => a.HardwareId == hardwareId);
            // An existing record ends the call with success without validating the given key,
            // which may differ from the stored one.
            if (existingActivation != null)
            {
                _logger.LogInformation("This machine (Hardware ID: {HardwareId}) is already activated.", hardwareId);
                return true;
            }

            var request = new ActivationRequest
            {
                ActivationKey = activationKey,
                HardwareId = hardwareId
            };

            var response = await _apiClient.ValidateActivationKeyAsync(request);

            // Only the success flag decides the outcome; the message is just logged.
            if (!response.IsSuccess)
            {
                _logger.LogWarning("Activation failed on the server. Message: {Message}", response.Message);
                return false;
            }

            // 激活成功，保存激活记录
            var encryptedKey = _cryptoService.Encrypt(activationKey);
            // ActivationDate is stored in UTC, and the expiry shown by
            // GetCurrentActivationInfoAsync is computed from it.
            var newActivation = new Activation
            {
                ActivationKey = encryptedKey,
                HardwareId = hardwareId,
                ActivationDate = DateTime.UtcNow,
            };

            // AddAsync only tracks the entity; SaveChangesAsync writes the row, and an exception
            // from either reaches the caller.
            await _configDbContext.Activations.AddAsync(newActivation);
            await _configDbContext.SaveChangesAsync();

            // (可选) 在注册表中存储
            StoreTokenInRegistry(encryptedKey);

            _logger.LogInformation("Activation successful for hardware ID: {HardwareId}", hardwareId);
            return true;
        }

        private void StoreTokenInRegistry(string token)
        {
            // 占位符
            _logger.LogInformation("Placeholder for storing validation token in registry.");
        }

        private bool IsTokenValidInRegistry()
        {
            // 占位符
            _logger.LogInformation("Placeholder for validating token from registry.");
            return true;
        }
        
        /// <summary>
        /// 获取当前激活的密钥和有效期
        /// </summary>
        /// <returns>包含激活密钥和有效期的元组，如果未激活则 ExpirationDate 为 null</returns>
        public async Task<(string activationKey, DateTime? expirationDate)> GetCurrentActivationInfoAsync()
        {
            var hardwareId = _hardwareService.GetHardwareId();
            // The same two hardware ID values as in AttemptActivationAsync give an empty result,
            // like a missing record.
            if (hardwareId == "not-supported" || hardwareId == "unknown")
            {
                return (null, null);
            }

            var activation = await _configDbContext.Activations.FirstOrDefaultAsync(a => a.HardwareId == hardwareId);

            if (activation == null)
            {
                return (null, null);
            }
            
            // A record whose key fails to decrypt reads as not activated, like a missing one.
            var decryptedKey = _cryptoService.Decrypt(activation.ActivationKey);
            if (string.IsNullOrEmpty(decryptedKey))
            {
                return (null, null);
            }
            
            // For display purposes the expiration date is calculated as 1 year from activation.
            var expirationDate = activation.ActivationDate.AddYears(1);

            // The key is returned decrypted, together with an expiry one calendar year after
            // ActivationDate.
            return (decryptedKey, expirationDate);
        }
    }
}
