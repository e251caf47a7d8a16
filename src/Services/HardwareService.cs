using System.IO;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using DiskSpaceCleaner.Models;
using Microsoft.Win32;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Reads the machine's hardware through WMI. Only Windows is supported: elsewhere the hardware ID is
/// "not-supported", which activation never binds to.
/// </summary>
public class HardwareService : IHardwareService
{
    private const string StorageScope = @"root\Microsoft\Windows\Storage";
    private const string SsdMediaType = "4";

    /// <summary>
    /// SHA-256 of system disk volume serial, primary MAC, baseboard serial and CPU name. "unknown"
    /// when WMI fails or gives none of them.
    /// </summary>
    public string GetHardwareId()
    {
        if (!OperatingSystem.IsWindows())
        {
            return "not-supported";
        }

        try
        {
            var parts = new[]
            {
                SystemDiskSerial(),
                MacAddresses().FirstOrDefault() ?? string.Empty,
                FirstValue("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber"),
                FirstValue("SELECT Name FROM Win32_Processor", "Name")
            };
            return parts.All(string.IsNullOrEmpty) ? "unknown" : Hash(string.Join("|", parts));
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Accepts "C", "C:" or "C:\". The partition of the letter gives the disk number, whose
    /// physical disk MediaType 4 means SSD. False when unknown or not on Windows.
    /// </summary>
    public bool IsSSD(string driveLetter)
    {
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(driveLetter))
        {
            return false;
        }

        try
        {
            var letter = char.ToUpperInvariant(driveLetter[0]);
            var partition = Query(StorageScope, "SELECT DriveLetter, DiskNumber FROM MSFT_Partition")
                .FirstOrDefault(p => p["DriveLetter"] is char c && char.ToUpperInvariant(c) == letter);
            if (partition == null)
            {
                return false;
            }

            var diskNumber = partition["DiskNumber"]?.ToString();
            return Query(StorageScope, "SELECT DeviceId, MediaType FROM MSFT_PhysicalDisk")
                .Any(d => d["DeviceId"]?.ToString() == diskNumber && d["MediaType"]?.ToString() == SsdMediaType);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Components that cannot be read stay empty; SummaryHash covers all of them plus the salt.
    /// </summary>
    public HardwareFingerprint GetHardwareFingerprintComponents(string? hashSalt = null)
    {
        var fingerprint = new HardwareFingerprint { DeviceName = Environment.MachineName };
        if (OperatingSystem.IsWindows())
        {
            try
            {
                fingerprint.SystemDiskSerial = SystemDiskSerial();
                fingerprint.MacAddresses = MacAddresses();
                fingerprint.MotherboardSerial = FirstValue("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");
                fingerprint.CpuId = FirstValue("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
                fingerprint.MachineGuid = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? string.Empty;
            }
            catch (Exception)
            {
                // The components read so far are kept.
            }
        }

        fingerprint.SummaryHash = Hash(string.Join("|",
            fingerprint.FingerprintVersion, fingerprint.MotherboardSerial, fingerprint.CpuId, fingerprint.SystemDiskSerial,
            string.Join(",", fingerprint.MacAddresses), fingerprint.MachineGuid, fingerprint.DeviceName, hashSalt));
        return fingerprint;
    }

    private static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    [SupportedOSPlatform("windows")]
    private static string SystemDiskSerial()
    {
        var systemDrive = Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\') ?? "C:";
        return Query(@"root\cimv2", "SELECT DeviceID, VolumeSerialNumber FROM Win32_LogicalDisk")
            .Where(d => string.Equals(d["DeviceID"]?.ToString(), systemDrive, StringComparison.OrdinalIgnoreCase))
            .Select(d => d["VolumeSerialNumber"]?.ToString()?.Trim() ?? string.Empty)
            .FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Physical adapters in WMI order; the first is taken as the primary one.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static List<string> MacAddresses() =>
        Values("SELECT MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND MACAddress IS NOT NULL", "MACAddress");

    [SupportedOSPlatform("windows")]
    private static string FirstValue(string wql, string property) => Values(wql, property).FirstOrDefault() ?? string.Empty;

    [SupportedOSPlatform("windows")]
    private static List<string> Values(string wql, string property) =>
        Query(@"root\cimv2", wql)
            .Select(o => o[property]?.ToString()?.Trim() ?? string.Empty)
            .Where(v => v.Length > 0)
            .ToList();

    [SupportedOSPlatform("windows")]
    private static List<ManagementBaseObject> Query(string scope, string wql)
    {
        using var searcher = new ManagementObjectSearcher(scope, wql);
        return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }
}
