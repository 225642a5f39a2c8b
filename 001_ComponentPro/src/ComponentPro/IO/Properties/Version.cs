/*
 * Holds fixed product, release, framework and build-kind strings as constants visible only inside
 * this assembly.
 */
namespace ComponentPro.IO.Properties
{
    internal sealed class Version {
        internal const string Functionality = "(Production)";
        internal const string Release = "6.8.20.4119";
        internal const string Framework = ".NET 2.0 -> 3.5";
        internal const string Product = "Network";
    }
}
