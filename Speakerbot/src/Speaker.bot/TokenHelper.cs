/*
 * Produces random text tokens: GenerateToken fills a buffer from a cryptographic generator and
 * Base64-encodes it, then EncodeToken applies three fixed text substitutions. CoalesceGuid handles
 * optional Guids separately.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

public class TokenHelper
{
	public static string GenerateToken(uint length)
	{
		var rng = CreateRng();
		// Length counts random bytes, not characters: 32 bytes give 44 Base64 characters before
		// the substitutions change the count.
		byte[] bytes = new byte[length];
		FillRandomBytes(rng, bytes);
		return EncodeToken(bytes);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string EncodeToken(byte[] bytes)
	{
		return ReplaceText(ReplaceText(ReplaceText(ToBase64(bytes), Module.q<string>(706934984), Module.p<string>(-800740777)), Module.p<string>(-2144526044), Module.r<string>(364616981)), Module.r<string>(-1567517609), "");
	}

	public static Guid? CoalesceGuid(Guid? value, Guid? fallback)
	{
		// A null value takes the fallback, Guid.Empty becomes null even when a fallback exists,
		// and any other value passes through unchanged.
		if (!value.HasValue)
		{
			return fallback;
		}
		if (value.GetValueOrDefault() == Guid.Empty)
		{
			return null;
		}
		return value;
	}

	public TokenHelper()
	{
	}

	internal static RNGCryptoServiceProvider CreateRng()
	{
		return new RNGCryptoServiceProvider();
	}

	internal static void FillRandomBytes(RandomNumberGenerator rng, byte[] buffer)
	{
		rng.GetBytes(buffer);
	}

	internal static string ToBase64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	internal static string ReplaceText(string text, string oldValue, string newValue)
	{
		return text.Replace(oldValue, newValue);
	}
}
