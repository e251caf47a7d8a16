using System.Security.Cryptography;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for cryptographic operations (encryption/decryption).
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>
        /// Encrypts text using AES encryption.
        /// </summary>
        string Encrypt(string data);

        /// <summary>
        /// Decrypts text that was encrypted with Encrypt() method.
        /// </summary>
        string Decrypt(string encryptedData);
    }
}
