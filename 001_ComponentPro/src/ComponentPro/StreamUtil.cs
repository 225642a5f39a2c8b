using System;
using System.IO;

namespace ComponentPro
{
    internal static class StreamUtil
    {
        /// <summary>
        /// An offset from the beginning may not be negative and one from the end may not be
        /// positive.
        /// </summary>
        public static void CheckArguments(SeekOrigin origin, long offset, string offsetName)
        {
            if (origin != SeekOrigin.Begin && origin != SeekOrigin.Current && origin != SeekOrigin.End)
                throw new ArgumentOutOfRangeException("origin", origin, "Argument is out of range of valid values.");
            if ((origin == SeekOrigin.Begin && offset < 0) || (origin == SeekOrigin.End && offset > 0))
                throw new ArgumentOutOfRangeException(offsetName, offset, "Argument is out of range of valid values.");
        }
    }
}
