/*
 * Makes random Base64 tokens from cryptographic bytes and resolves optional GUIDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

public class RandomTokenGenerator
{
    public static string GenerateRandomToken(uint size)
    {
        using RNGCryptoServiceProvider crypto = new();
        byte[] result = new byte[size];
        crypto.GetBytes(result);

        return ToUrlSafeBase64(result);
    }

    /// <summary>
    /// "+" becomes "-", while "/" and "=" padding are dropped, so token length varies.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToUrlSafeBase64(byte[] data) => Convert.ToBase64String(data).Replace("+", "-").Replace("/", "").Replace("=", "");

    public static Guid? CoalesceGuid(Guid? id, Guid? defaultValue)
    {
        // Null takes the default, while Guid.Empty forces null.
        return id is null ? defaultValue : id == Guid.Empty ? null : id;
    }
}
