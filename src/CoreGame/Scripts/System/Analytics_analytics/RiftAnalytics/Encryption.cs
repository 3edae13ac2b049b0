/*
 * Encrypts and decrypts UTF-8 text with AES using a key supplied by the caller, and derives such a
 * key from a string by SHA-256 hashing. Both directions use the same fixed IV field, so a message
 * decrypts only with the key it was encrypted with. Encryption returns raw bytes and decryption
 * returns text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Encryption
{
    /// <summary>
    /// Shared by both methods; changing it makes ciphertext produced earlier unreadable.
    /// </summary>
    private static byte[] _sDefaultIV = new byte[16];

    //encrypts a message with provided key
    public static byte[] EncryptMessage(string _sText, byte[] _aoKey)
    {
        using (Aes aesAlgorithm = Aes.Create())
        {
            aesAlgorithm.Key = _aoKey;
            aesAlgorithm.IV = _sDefaultIV;

            ICryptoTransform encryptor = aesAlgorithm.CreateEncryptor(aesAlgorithm.Key, aesAlgorithm.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plainTextBytes = Encoding.UTF8.GetBytes(_sText);
                    csEncrypt.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block, and reading the stream before
                    // it would return truncated ciphertext.
                    csEncrypt.FlushFinalBlock();
                    return msEncrypt.ToArray();
                }
            }
        }
    }

    //decrpyts a cifed message with provided key
    public static string decryptMessage(byte[] _aoEncryptedMessage, byte[] _aoKey)
    {
        // Any failure, such as a wrong key or bad padding, gives an empty string, the same result
        // as decrypting an empty message.
        try {
            using (Aes aesAlgorithm = Aes.Create())
            {
                aesAlgorithm.Key = _aoKey;
                aesAlgorithm.IV = _sDefaultIV;

                ICryptoTransform decryptor = aesAlgorithm.CreateDecryptor(aesAlgorithm.Key, aesAlgorithm.IV);

                using (MemoryStream msDecrypt = new MemoryStream(_aoEncryptedMessage))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8))
                        {
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
        catch (Exception) {
            return "";
        }
    }

    //generate key from text to encrypt
    public static byte[] generateKeyFromString(string _sText, int _iKeySize)
    {
        // SHA-256 yields 32 bytes, so a size of 16 keeps the first 16 and a size of 32 keeps all
        // of them, while a larger size leaves the extra bytes zero. AES accepts only 16, 24 or 32
        // byte keys.
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] keyBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(_sText));
            byte[] resizedKey = new byte[_iKeySize];
            Array.Copy(keyBytes, resizedKey, Math.Min(keyBytes.Length, _iKeySize));
            return resizedKey;
        }
    }

}
