/*
 * Same shape as ServiceStatusException: a message plus an HttpStatusCode fixed in the constructor.
 */
using System;
using System.Net;

public class StatusCodeException : Exception
{
	private readonly HttpStatusCode _statusCode;

	public HttpStatusCode StatusCode => _statusCode;

	public StatusCodeException(HttpStatusCode statusCode, string message)
		: base(message)
	{
		_statusCode = statusCode;
	}
}
