using System.Security.Cryptography;
using System.Text;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// AES-GCM encryption of stored secrets. The key is derived from program data and the machine and
/// user names, so text encrypted here decrypts only for the same user on the same machine.
/// </summary>
public class CryptoService : ICryptoService
{
    private const string KeySeed = "DiskSpaceCleaner|local-secrets|v1";
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly byte[] _key = SHA256.HashData(
        Encoding.UTF8.GetBytes($"{KeySeed}|{Environment.MachineName}|{Environment.UserName}"));

    /// <summary>
    /// Output is Base64 of nonce, tag and cipher text; a fresh random nonce is used each time.
    /// </summary>
    public string Encrypt(string data)
    {
        var plain = Encoding.UTF8.GetBytes(data);
        var output = new byte[NonceSize + TagSize + plain.Length];
        var nonce = output.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(_key, TagSize);
        aes.Encrypt(nonce, plain, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
        return Convert.ToBase64String(output);
    }

    /// <summary>
    /// Gives string.Empty for anything that is not Base64, too short, or not encrypted with this key.
    /// </summary>
    public string Decrypt(string encryptedData)
    {
        try
        {
            var input = Convert.FromBase64String(encryptedData);
            if (input.Length < NonceSize + TagSize)
            {
                return string.Empty;
            }

            var plain = new byte[input.Length - NonceSize - TagSize];
            using var aes = new AesGcm(_key, TagSize);
            aes.Decrypt(input.AsSpan(0, NonceSize), input.AsSpan(NonceSize + TagSize), input.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentNullException)
        {
            return string.Empty;
        }
    }
}
