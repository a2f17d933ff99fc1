namespace ReportingApp.Application.Exceptions;

/// <summary>
/// A request broke a business rule; the message is meant for the user.
/// </summary>
public class ValidationException : Exception
{
    public ValidationException(string message) : base(message)
    {
    }
}
