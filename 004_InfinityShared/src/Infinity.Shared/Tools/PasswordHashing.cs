/*
 * Derives password hashes with PBKDF2 through Rfc2898DeriveBytes at 10000 iterations, and produces
 * random salts as base64 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Infinity.Shared.Tools;

public static class PasswordHashing
{
    private static readonly RandomNumberGenerator Random;

    static PasswordHashing()
    {
        Random = new RNGCryptoServiceProvider();
    }

    public static string Hash(string password, string salt)
    {
        // The salt must be valid base64, such as a salt from GenerateSalt; other text makes
        // FromBase64String throw.
        var bytes = Convert.FromBase64String(salt);

        var pbkdf2 = new Rfc2898DeriveBytes(password, bytes)
        {
            IterationCount = 10000
        };
        // The same password and salt always give the same 128-byte key, so a hash is checked by
        // recomputing it and comparing the two.
        byte[] key = pbkdf2.GetBytes(128);

        return Convert.ToBase64String(key);
    }

    public static string GenerateSalt()
    {
        // A 16-byte salt encodes to 24 base64 characters.
        return GenerateSalt(Random, 16);
    }

    public static string GenerateSalt(this RandomNumberGenerator random, int length)
    {
        if (length < 1)
        {
            throw new Exception("Salt length must be at least 1");
        }

        var buffer = new byte[length];
        random.GetBytes(buffer);
        return Convert.ToBase64String(buffer);
    }
}
