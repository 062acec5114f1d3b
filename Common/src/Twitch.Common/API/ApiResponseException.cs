/*
 * Carries the RateLimit details of a failed API call, given directly or read from an
 * HttpResponseMessage.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;

public class ApiResponseException : Exception
{
	private readonly RateLimit _errorDetails;

	public RateLimit ErrorDetails => _errorDetails;

	public ApiResponseException(RateLimit errorDetails)
	{
		_errorDetails = errorDetails;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ApiResponseException(HttpResponseMessage response)
	{
		RateLimit rateLimit = RateLimit.FromResponse(response);
		// When FromResponse yields null, a plain Exception is thrown from the constructor, so the
		// caller gets that instead.
		if (rateLimit == null)
		{
			throw CreateException(Module.s<string>(1632015400));
		}
		_errorDetails = rateLimit;
	}

	private static Exception CreateException(string message)
	{
		return new Exception(message);
	}
}
