/*
 * Hashes passwords with a fresh random salt and verifies them against the stored value in fixed
 * time.
 */
using System.Security.Cryptography;

namespace ALBELOR.ContextComponents.UserManagement.BC.User;

/// <summary>
/// Salted PBKDF2 password hashes, stored as "salt:hash" in Base64.
/// </summary>
public static class PasswordHelper
{
    private const int SaltLength = 16;

    private const int HashLength = 32;

    /// <summary>
    /// The iteration count is not stored with the hash, so changing it makes every existing stored
    /// hash fail to match.
    /// </summary>
    private const int Iterations = 100_000;

    private static readonly HashAlgorithmName Algorithm = HashAlgorithmName.SHA256;

    public static string HashAndSalt(string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(SaltLength);
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, Algorithm, HashLength);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    public static bool IsPasswordMatch(string password, string hash)
    {
        string[] parts = hash.Split(':');
        byte[] expected = Convert.FromBase64String(parts[1]);
        // Salt and hash lengths come from the stored value itself, so old hashes survive a change
        // of the length constants; a stored value without a colon throws.
        byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), Iterations, Algorithm, expected.Length);
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}
