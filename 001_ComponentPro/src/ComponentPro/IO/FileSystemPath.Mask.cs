namespace ComponentPro.IO
{
    internal static partial class FileSystemPath
    {
        /// <summary>
        /// Moves a mask ('*' or '?' in the last name) from the end of the path into the search
        /// condition: "/dir/*.txt" leaves "/dir" and a name condition for "*.txt". With combine
        /// the mask is joined to a given condition with And; otherwise a given condition stays as
        /// it is.
        /// </summary>
        internal static void PreprocessPath(ref string path, char[] separators, ref SearchCondition searchCondition, bool combine)
        {
            string directoryPath, mask;
            SplitPath(path, separators, out directoryPath, out mask);
            if (mask.IndexOfAny(NameMatcher.WildcardChars) < 0)
                return;
            path = directoryPath;
            SearchCondition maskCondition = new NameSearchCondition(mask);
            if (searchCondition == null)
                searchCondition = maskCondition;
            else if (combine)
                searchCondition = searchCondition & maskCondition;
        }

        internal static void SplitSearchCondition(ref string path, char[] separators, ref SearchCondition searchCondition, bool combine) { PreprocessPath(ref path, separators, ref searchCondition, combine); }
        internal static void c_M6K(ref string path, char[] separators, ref SearchCondition searchCondition, bool combine) { PreprocessPath(ref path, separators, ref searchCondition, combine); }
    }
}
