/*
 * Encrypts and decrypts strings with DES in CBC mode with zero padding, plus two extra steps that
 * decryption undoes in reverse order. Encrypt draws a fresh random IV, derives an 8-byte key from
 * the key string and that IV through CalcKey, encrypts, flips every 8th ciphertext byte with
 * SwapBytes and returns Base64 of the IV followed by the ciphertext. Decrypt splits off the IV,
 * derives the same key, undoes the flip and then decrypts.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// Class for encrypting and decrypting a plain text using a 56-bit DES algorithm
public class Des56Bit
{
    private const string defaultKey = "DEFAULT_KEY_PLACEHOLDER";
    /// <summary>
    /// Number of key bytes DES takes, and also the stride SwapBytes uses.
    /// </summary>
    private const int keyLength = 8;

    public Des56Bit() { }

    public static string Encrypt(string plainText)
    {
        return Encrypt(plainText, defaultKey);
    }

    public static string Encrypt(string plainText, string key)
    {
        byte[] encryptedBytes = null;

        try
        {
            DES des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.Zeros;
            // A new IV on each call means the same text and key give different output each time;
            // the IV is placed in front of the result so Decrypt can rebuild both the key and the
            // flip.
            des.GenerateIV();
            byte[] byteIV = des.IV;

            byte[] byteKey = CalcKey(key, byteIV);

            var ms = new MemoryStream();
            var encryptor = des.CreateEncryptor(byteKey, byteIV);
            var crStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
            byte[] byteArray = Encoding.UTF8.GetBytes(plainText);
            crStream.Write(byteArray, 0, byteArray.Length);
            crStream.FlushFinalBlock();
            byte[] encrypted = ms.ToArray();
            // The flip is applied after encryption, so Decrypt must undo it before decrypting.
            encrypted = SwapBytes(encrypted, byteIV);
            encryptedBytes = byteIV.Concat(encrypted).ToArray();
            crStream.Close();
            ms.Close();
        }
        catch (Exception intException)
        {
            Debug.Log("Encryption error: " + intException.Message);
        }

        return Convert.ToBase64String(encryptedBytes);
    }

    public static string Decrypt(string encryptedText)
    {
        return Decrypt(encryptedText, defaultKey);
    }

    public static string Decrypt(string encryptedText, string key)
    {
        byte[] byteIV;
        // This call sits outside the try, so text that is not valid Base64 throws to the caller
        // instead of giving an empty result.
        byte[] byteSource = Convert.FromBase64String(encryptedText);
        string plainText = string.Empty;

        try
        {
            DES des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.Zeros;

            if (byteSource == null || byteSource.Length <= 0)
            {
                throw new ArgumentNullException("source");
            }
            // DES blocks are 64 bits, so the first 8 bytes are the IV; input of 8 bytes or fewer
            // holds no ciphertext and is rejected.
            int ivLength = des.BlockSize / 8;
            if (byteSource.Length <= ivLength)
            {
                throw new ArgumentNullException("source");
            }

            byteIV = byteSource.Take(ivLength).ToArray();
            byte[] byteEncrypted = byteSource.Skip(ivLength).Take(byteSource.Length - ivLength).ToArray();

            byte[] byteKey = CalcKey(key, byteIV);

            byteEncrypted = SwapBytes(byteEncrypted, byteIV);

            var ms = new MemoryStream(byteEncrypted);
            var decryptor = des.CreateDecryptor(byteKey, byteIV);
            var crStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
            byte[] byteDecrypted = new byte[byteEncrypted.Length];
            crStream.Read(byteDecrypted, 0, byteDecrypted.Length);
            plainText = Encoding.UTF8.GetString(byteDecrypted);

            // Zero padding leaves NUL characters after the text, which are trimmed here; an
            // exception before this point leaves plainText empty.
            plainText = plainText.Trim(new char[] { '\0', '\x4' });
            
            crStream.Close();
            ms.Close();
        }
        catch (Exception)
        {
        }

        return plainText;
    }

    private static byte[] CalcKey(string key, byte[] byteIV)
    {
        if (key.Length < keyLength)
        {
            key = defaultKey;
        }
        
        byte[] byteKey;
        byteKey = Encoding.UTF8.GetBytes(key);

        if (key.Length > keyLength)
        {
            // For keys longer than 8 characters, the first IV byte picks an 8-byte window: a
            // 12-character key with IV[0] = 7 starts at 7 % 5 = 2 and takes bytes 2 to 9.
            int startAt = (Convert.ToInt16(byteIV[0]) % (key.Length - keyLength + 1));
            byteKey = byteKey.Skip(startAt).Take(keyLength).ToArray();
        }

        return byteKey;
    }

    private static byte[] SwapBytes(byte[] encrypted, byte[] byteIV)
    {
        int encryptedLength = encrypted.Length;
        // Starting at IV[1] % 8, every 8th byte b becomes (256 - b) mod 256, in place; doing it
        // twice restores the input, e.g. 3 → 253 → 3, and 0 stays 0.
        for (int i = (Convert.ToInt16(byteIV[1]) % keyLength); i < encryptedLength; i += keyLength)
        {
            encrypted[i] = (byte)(256 - Convert.ToInt16(encrypted[i]));
        }
        return encrypted;
    }
}
