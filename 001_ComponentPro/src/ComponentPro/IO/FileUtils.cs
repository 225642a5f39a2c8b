using System.IO;

namespace ComponentPro.IO
{
    /// <summary>
    /// Local file helpers of the remote file systems.
    /// </summary>
    internal static class FileUtils
    {
        // Creates the file, or empties an existing one, for writing.
        internal static Stream CreateFile(string path)
        {
            return LongPath.LongFile.Create(path);
        }
    }
}
