/*
 * Holds five process-wide string-to-integer dictionaries. None is created here, so each stays null
 * until other code assigns it.
 */
namespace ComponentPro.Security.Certificates
{
    internal class StoreInformation
    {
        internal static System.Collections.Generic.Dictionary<string, int> FirstTable;

        internal static System.Collections.Generic.Dictionary<string, int> SecondTable;

        internal static System.Collections.Generic.Dictionary<string, int> ThirdTable;

        internal static System.Collections.Generic.Dictionary<string, int> FourthTable;

        internal static System.Collections.Generic.Dictionary<string, int> FifthTable;
    }
}
