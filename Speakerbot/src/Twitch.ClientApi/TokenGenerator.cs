/*
 * Builds random tokens by filling a byte buffer from a cryptographic generator and base64-encoding
 * it with text replacements. It also picks between optional GUIDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

public class TokenGenerator
{
	/// <summary>
	/// The length counts random bytes, not characters: base64 gives four characters per three bytes
	/// before replacements.
	/// </summary>
	public static string GenerateRandomToken(uint length)
	{
		RNGCryptoServiceProvider generator = CreateRandomNumberGenerator();
		byte[] bytes = new byte[(int)length];
		FillRandomBytes(generator, bytes);
		return ToUrlSafeBase64(bytes);
	}

	/// <summary>
	/// Applies three replacements to the base64 text in order, and the last one deletes its
	/// matches.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string ToUrlSafeBase64(byte[] bytes)
	{
		return ReplaceText(ReplaceText(ReplaceText(ToBase64String(bytes), Module.q<string>(1501748227), Module.r<string>(787444945)), Module.r<string>(-939869324), Module.p<string>(1464113053)), Module.t<string>(-1622785395), "");
	}

	/// <summary>
	/// A missing value yields the fallback, but Guid.Empty yields null: (null, G) gives G, while
	/// (Empty, G) gives null.
	/// </summary>
	public static Guid? PickNonEmptyGuid(Guid? value, Guid? fallback)
	{
		if (!value.HasValue)
		{
			return fallback;
		}
		if (value.Value == Guid.Empty)
		{
			return null;
		}
		return value;
	}

	internal static RNGCryptoServiceProvider CreateRandomNumberGenerator()
	{
		return new RNGCryptoServiceProvider();
	}

	internal static void FillRandomBytes(RandomNumberGenerator generator, byte[] bytes)
	{
		generator.GetBytes(bytes);
	}

	internal static string ToBase64String(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	internal static string ReplaceText(string text, string oldValue, string newValue)
	{
		return text.Replace(oldValue, newValue);
	}
}
