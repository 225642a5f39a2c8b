/// <summary>
/// Declares two internal exception types that add nothing to System.Exception beyond their own
/// type, so catch clauses can tell them apart.
/// </summary>
internal class PrimarySpecialException : System.Exception
{
    public PrimarySpecialException(string message) : base(message) { }
    /// <summary>
    /// Keeps the causing exception reachable through InnerException.
    /// </summary>
    public PrimarySpecialException(string message, System.Exception innerException) : base(message, innerException) { }
}

internal class SecondarySpecialException : System.Exception
{
    public SecondarySpecialException(string message) : base(message) { }
    public SecondarySpecialException(string message, System.Exception innerException) : base(message, innerException) { }
}
