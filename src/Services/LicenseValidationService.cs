using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Models.Api;
using Microsoft.EntityFrameworkCore;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Reads the activation record that SecureActivationService stores after the server accepts a key.
/// A licence is valid only while that record exists for this hardware ID, its key decrypts and it is
/// less than a year old.
/// </summary>
public class LicenseValidationService : ILicenseValidationService
{
    private readonly IDbContextFactory<ConfigDbContext> _contextFactory;
    private readonly IHardwareService _hardwareService;
    private readonly ICryptoService _cryptoService;
    private readonly SecureActivationService _activationService;

    public LicenseValidationService(
        IDbContextFactory<ConfigDbContext> contextFactory,
        IHardwareService hardwareService,
        ICryptoService cryptoService,
        SecureActivationService activationService)
    {
        _contextFactory = contextFactory;
        _hardwareService = hardwareService;
        _cryptoService = cryptoService;
        _activationService = activationService;
    }

    /// <summary>
    /// The key is sent to the server only through SecureActivationService; success is reported only
    /// when a valid licence results.
    /// </summary>
    public async Task<ActivationResponse> ActivateLicenseAsync(string licenseKey)
    {
        var accepted = await _activationService.AttemptActivationAsync(licenseKey);
        var license = GetCurrentLicense();
        var success = accepted && license.Status == "Active";
        return new ActivationResponse
        {
            IsSuccess = success,
            Message = success ? "Activation succeeded." : accepted ? "The licence has expired." : "Activation was refused.",
            ExpirationDate = license.ExpirationDate,
            Status = license.Status
        };
    }

    public bool ValidateHardwareMatch() => FindActivation().Record != null;

    /// <summary>
    /// Status "Free" without a usable record; otherwise "Active" or "Expired" by the one-year term.
    /// </summary>
    public LicenseInfo GetCurrentLicense()
    {
        var (record, key) = FindActivation();
        if (record == null || string.IsNullOrEmpty(key))
        {
            return new LicenseInfo { Status = "Free" };
        }

        var expiration = record.ActivationDate.AddYears(1);
        return new LicenseInfo
        {
            LicenseKey = key,
            HardwareFingerprintHash = record.HardwareId,
            ActivatedAt = record.ActivationDate,
            ExpirationDate = expiration,
            Status = DateTime.UtcNow < expiration ? "Active" : "Expired"
        };
    }

    public bool IsLicenseValid() => GetCurrentLicense().Status == "Active";

    /// <summary>
    /// Removes this machine's activation record; the program returns to the free plan.
    /// </summary>
    public void DeactivateLicense()
    {
        var hardwareId = _hardwareService.GetHardwareId();
        using var context = _contextFactory.CreateDbContext();
        context.Activations.RemoveRange(context.Activations.Where(a => a.HardwareId == hardwareId));
        context.SaveChanges();
    }

    /// <summary>
    /// The record for this hardware ID and its decrypted key; none for the IDs that are never bound.
    /// </summary>
    private (Activation? Record, string Key) FindActivation()
    {
        var hardwareId = _hardwareService.GetHardwareId();
        if (hardwareId == "not-supported" || hardwareId == "unknown")
        {
            return (null, string.Empty);
        }

        using var context = _contextFactory.CreateDbContext();
        var record = context.Activations.AsNoTracking().FirstOrDefault(a => a.HardwareId == hardwareId);
        return (record, record == null ? string.Empty : _cryptoService.Decrypt(record.ActivationKey));
    }
}
