namespace ComponentPro.Net
{
    internal sealed class AssemblyInfo
    {
        public const string TestFramework = ".NET 2.0 -> 3.5";

        public const string EditionString = "(Production)";

        public const string VersionString = "6.8.20.4119";

        public const string ComponentName = "Sftp";
    }
}
