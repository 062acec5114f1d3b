/*
 * Exception pairing a message with the HttpStatusCode it concerns, readable through StatusCode.
 */
using System;
using System.Net;

public class ServiceStatusException : Exception
{
	private readonly HttpStatusCode _statusCode;

	public HttpStatusCode StatusCode => _statusCode;

	public ServiceStatusException(HttpStatusCode statusCode, string message)
		: base(message)
	{
		_statusCode = statusCode;
	}
}
