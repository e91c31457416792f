using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Opens the encrypted round updates: base64 of a 16-byte IV followed by the AES-256-CBC (PKCS7)
/// cipher text of the JSON. The key is the SHA-256 of the phrase shared with the game server.
/// </summary>
public static class Crypto
{
    static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("crash-round-updates"));

    public static string Decrypt(string cipherText)
    {
        byte[] data = Convert.FromBase64String(cipherText);
        using Aes aes = Aes.Create();
        aes.Key = _key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}
