using System;
using System.Security.Cryptography;

public class RandomTokenGenerator
{
    /// <summary>
    /// Generates a Base64-encoded cryptographically secure string using the URL-compatible
    /// Base64 "variant" as defined by RFC 4648.  Uses the -_ character set instead of +/.
    /// </summary>
    public static string GenerateRandomString(uint byteLength)
    {
        var csp = new RNGCryptoServiceProvider();
        // Zero length yields an empty string.
        byte[] bytes = new byte[byteLength];
        csp.GetBytes(bytes);
        return ToUrlSafeBase64(bytes);
    }

    /// <summary>
    /// Encodes an array of bytes as a string in Base64, using the URL-Safe alternative.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static string ToUrlSafeBase64(byte[] inArray)
    {
        // Dropping padding leaves a length that need not be a multiple of four, so decoders must
        // restore it; 16 bytes encode to 24 chars ending "==", returned as 22.
        return Convert.ToBase64String(inArray, 0, inArray.Length)
            .Replace("+", "-") // RFC 4648 §5 replacements
            .Replace("/", "_")
            .Replace("=", ""); // remove padding
    }

    /// <summary>
    /// The override is used only when state has no value; Guid.Empty yields null instead.
    /// </summary>
    public static Guid? CoalesceGuid(Guid? state, Guid? overrideState)
    {
        // if state is not set, use the override
        if (!state.HasValue)
        {
            return overrideState;
        }

        // an empty Guid counts as not set
        if (state.Value == Guid.Empty)
        {
            return null;
        }

        return state;
    }
}
