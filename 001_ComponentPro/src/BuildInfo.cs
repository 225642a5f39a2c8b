/*
 * Holds constants describing the build: target framework, configuration, version number and
 * product name.
 */
#pragma warning disable 1591

internal sealed class BuildInfo
{
    public const string TargetFramework = ".NET 2.0 -> 3.5";
    public const string Configuration = "(Production)";
    public const string Version = "6.8.20.4119";
    public const string ProductName = "FileSystem";
}
