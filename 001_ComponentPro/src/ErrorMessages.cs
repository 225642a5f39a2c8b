/// <summary>
/// Shared message texts, kept as compile-time constants so they can be used in attributes and
/// constant expressions.
/// </summary>
internal static class ErrorMessages
{
    public const string ArgumentOutOfRange = "Argument is out of range of valid values.";
    /// <summary>
    /// Format string: {0} and {1} receive the lower and upper bound through string.Format.
    /// </summary>
    public const string ArgumentOutOfRangeWithBounds = "Argument is out of range of valid values. It must be in a range from {0} to {1}.";
    public const string ArgumentEmpty = "Argument cannot be empty.";
    public const string ObjectDisposed = "Object was disposed.";
    public const string TimeoutExceeded = "Timeout exceeded.";
    /// <summary>
    /// The platform messages come in pairs: one says the component does not support a platform, and
    /// the other says this build targets that platform and runs only on non-Windows systems.
    /// </summary>
    public const string CompactFrameworkNotSupported = "This component does not support .NET Compact Framework. Please use assemblies compiled for .NET Compact Framework.";
    public const string XamarinIosNotSupported = "This component does not support Xamarin iOS. Please use assemblies compiled for Xamarin iOS.";
    public const string XamarinAndroidNotSupported = "This component does not support Xamarin Android. Please use assemblies compiled for Xamarin Android.";
    public const string CompiledForXamarinIos = "This component has been compiled for Xamarin iOS. It can be used on non-Windows systems only.";
    public const string CompiledForXamarinAndroid = "This component has been compiled for Xamarin Android. It can be used on non-Windows systems only.";
    /// <summary>
    /// Three distinct texts for a local path: it cannot be accessed, it cannot be found, or it is a
    /// directory.
    /// </summary>
    public const string LocalPathNotAccessible = "Local path is not a file path or you do not have permission to access it.";
    public const string LocalPathNotFound = "Local path is not a file path or a part of the path doesn't exists.";
    public const string LocalPathIsDirectory = "Local path is not a file but a directory.";
}
