/// <summary>
/// Exception that carries only a message for API error cases.
/// </summary>
public class ApiErrorException : System.Exception
{
	public ApiErrorException(string message)
		: base(message)
	{
	}
}
