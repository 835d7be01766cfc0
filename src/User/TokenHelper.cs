/*
 * Issues and checks tokens that carry a JSON payload together with a creation time and a one-byte
 * purpose. CreateToken lays out timestamp, purpose byte and JSON, then encrypts them with AES-GCM
 * under a fresh random nonce and Base64-encodes nonce, ciphertext and tag. IsValidToken reverses
 * these steps and rejects a token whose purpose byte differs. It also rejects one older than the
 * validity period, unless that period is default. A shared thread-safe map records the purpose
 * strings used so far, so that two purposes hashing to the same byte can be detected.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;

namespace ALBELOR.ContextComponents.UserManagement.BC.User;

using Logging;

public static class TokenHelper
{
    /// <summary>
    /// Holds each purpose seen by CreateToken. It is used for collision checks and for naming a
    /// purpose in mismatch logs, while validation recomputes the byte from the hash.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Purposes = new();

    public static string ChangePasswordOrCreateLoginPurpose { get; } = "change pw or create login";

    private readonly static byte[] Key = Guid.Empty.ToByteArray();

    // AES-GCM nonce and authentication tag lengths in bytes
    private const int NonceLength = 12;

    private const int TagLength = 16;

    // DateTime.UtcNow.ToBinary() is Int64 of 8 byte length
    private const int TimestampLength = 8;

    // purposes for tokens are encoded as 1 byte, the first byte of the purpose's SHA-256 hash, so every process agrees on it
    private const int PurposeLength = 1;

    /// <summary>
    /// The payload starts at offset 9: eight timestamp bytes, then the purpose byte.
    /// </summary>
    private const int PayloadStartIndex = TimestampLength + PurposeLength;

    public static string? CreateToken<T>(T payload, string purpose)
    {
        byte[]? tokenBytes = CreateTokenInternal(payload, purpose);
        // A null payload yields no token at all rather than an encrypted empty one.
        return tokenBytes == null ? null : Convert.ToBase64String(EncryptToken(tokenBytes));
    }

    public static bool IsValidToken<T>(string encryptedToken, string purpose, TimeSpan validityPeriod, [NotNullWhen(true)] out T? payload)
    {
        try
        {
            // Any failure is logged and reported as an invalid token with a default payload. That
            // includes bad Base64, a too-short or altered ciphertext, malformed JSON or a blank
            // purpose.
            return IsValidTokenInternal(DecryptToken(Convert.FromBase64String(encryptedToken)), purpose, validityPeriod, out payload);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            payload = default;
            return false;
        }
    }

    private static byte[]? CreateTokenInternal<T>(T payload, string purpose)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        if (payload == null)
        {
            return null;
        }
        // get or assign purpose byte to purpose string
        if (!Purposes.TryGetValue(purpose, out byte purposeByte))
        {
            lock (Purposes)
            {
                int purposeCount = Purposes.Count;
                // byte.MaxValue - 5 is 250, so a new purpose is still accepted with 250 stored and
                // refused once 251 are stored.
                if (purposeCount > byte.MaxValue - 5)
                {
                    Log.Error("maximum count of different token purposes reached");
                    return null;
                }
                purposeByte = PurposeByte(purpose);
                // Only one hash byte is kept, so different purposes can collide. A colliding new
                // purpose is refused so its tokens cannot pass as tokens of the other purpose.
                if (Purposes.Any(kvp => kvp.Value == purposeByte && kvp.Key != purpose))
                {
                    Log.Error("token purpose " + purpose + " has the same byte as another purpose");
                    return null;
                }
                Purposes.TryAdd(purpose, purposeByte);
            }
        }

        // JSON-serialize payload
        byte[] data = JsonSerializer.SerializeToUtf8Bytes(payload);
        
        // compose final byte array with DATA section and prepare spans to write subsections respectively
        byte[] bytes = new byte[TimestampLength + PurposeLength + data.Length];
        Span<byte> span = bytes.AsSpan();
        // ToBinary keeps the DateTimeKind, so FromBinary restores a UTC time that can be compared
        // with DateTime.UtcNow.
        _ = BitConverter.TryWriteBytes(span[..TimestampLength], DateTime.UtcNow.ToBinary());
        bytes[TimestampLength] = purposeByte;
        Array.Copy(data, 0, bytes, PayloadStartIndex, data.Length);
        return bytes;
    }
    
    private static bool IsValidTokenInternal<T>(byte[] token, string purpose, TimeSpan validityPeriod, [NotNullWhen(true)] out T? payload)
    {
        // check token validity time
        payload = default;
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        // A decrypted token shorter than nine bytes throws here or at the purpose byte, and
        // IsValidToken catches it.
        DateTime tokenCreation = DateTime.FromBinary(BitConverter.ToInt64(token, 0));
        // checking purpose consistency
        byte tokenPurposeByte = token[TimestampLength];
        // Comparing against the hash of the given purpose works even for purposes this process
        // never registered.
        if (tokenPurposeByte != PurposeByte(purpose))
        {
            string? tokenPurpose = Purposes.FirstOrDefault(kvp => kvp.Value == tokenPurposeByte).Key;
            Log.Info("token purpose mismatch, token is for " + (tokenPurpose ?? "[null]") + ", validity is checked for " + purpose);
            return false;
        }
        // read token to valid JSON string and create T from its contents
        payload = JsonSerializer.Deserialize<T>(token.AsSpan()[PayloadStartIndex..]);
        // With a one-hour period, a token created at 10:00 UTC passes only while the current time
        // is before 11:00. A default (zero) period disables expiry.
        return validityPeriod == default || tokenCreation.Add(validityPeriod) > DateTime.UtcNow;
    }

    private static byte PurposeByte(string purpose) => SHA256.HashData(Encoding.UTF8.GetBytes(purpose))[0];

    // Encrypts a byte array using AES
    private static byte[] EncryptToken(byte[] token)
    {
        // The output is 12 nonce bytes, then ciphertext as long as the plaintext, then a 16-byte
        // tag. A 30-byte token therefore encrypts to 58 bytes.
        byte[] result = new byte[NonceLength + token.Length + TagLength];
        Span<byte> nonce = result.AsSpan(0, NonceLength);
        // The nonce is random for each token and stored up front so decryption can read it back.
        RandomNumberGenerator.Fill(nonce);
        using AesGcm aesAlg = new(Key, TagLength);
        aesAlg.Encrypt(nonce, token, result.AsSpan(NonceLength, token.Length), result.AsSpan(NonceLength + token.Length, TagLength));
        return result;
    }

    // Decrypts a byte array using AES
    private static byte[] DecryptToken(byte[] encryptedBytes)
    {
        // 28 bytes is the minimum, since even an empty ciphertext carries the nonce and the tag.
        if (encryptedBytes.Length < NonceLength + TagLength)
        {
            throw new CryptographicException("token is too short");
        }
        int cipherLength = encryptedBytes.Length - NonceLength - TagLength;
        byte[] result = new byte[cipherLength];
        using AesGcm aesAlg = new(Key, TagLength);
        // Decrypt checks the tag and throws CryptographicException if the nonce, ciphertext or tag
        // was changed.
        aesAlg.Decrypt(
            encryptedBytes.AsSpan(0, NonceLength),
            encryptedBytes.AsSpan(NonceLength, cipherLength),
            encryptedBytes.AsSpan(NonceLength + cipherLength, TagLength),
            result);
        return result;
    }
}
