using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentPro.IO
{
    /// <summary>
    /// Path helpers shared by the file systems. Every method takes the separators of the file
    /// system the path belongs to; the first separator is the one written when paths are joined.
    /// </summary>
    internal static partial class FileSystemPath
    {
        internal static readonly char[] DefaultDirectorySeparators = new char[] { '/', '\\' };
        internal static readonly char[] DefaultRemoteDirectorySeparators = new char[] { '/' };
        internal static readonly char[] RemoteDirectorySeparators = DefaultRemoteDirectorySeparators;
        internal static readonly char[] WindowsDirectorySeparators = new char[] { '\\', '/' };
        internal static readonly char[] InvalidRemotePathChars = new char[] { '\0' };
        internal static readonly char[] InvalidMaskChars = new char[] { '\0', '/', '\\', ':', '"', '<', '>', '|' };

        internal static bool IsSeparator(char ch, char[] separators)
        {
            return Array.IndexOf(separators, ch) >= 0;
        }

        internal static bool ContainsSeparator(string path, char[] separators)
        {
            return path.IndexOfAny(separators) >= 0;
        }

        /// <summary>
        /// A path is rooted when it starts with a separator, or with a drive ("C:") where the
        /// backslash is a separator.
        /// </summary>
        internal static bool IsPathRooted(string path, char[] separators)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            if (IsSeparator(path[0], separators))
                return true;
            return path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]) && IsSeparator('\\', separators);
        }

        internal static string Combine(string path1, string path2, char[] separators)
        {
            if (string.IsNullOrEmpty(path1) || IsPathRooted(path2, separators))
                return path2;
            if (string.IsNullOrEmpty(path2))
                return path1;
            if (IsSeparator(path1[path1.Length - 1], separators))
                return path1 + path2;
            return path1 + separators[0] + path2;
        }

        /// <summary>
        /// Splits at the last separator: "/a/b" gives "/a" and "b", "/a" gives "/" and "a", and a
        /// path without separator gives "" and the path.
        /// </summary>
        internal static void SplitPath(string path, char[] separators, out string directoryPath, out string fileName)
        {
            int index = path.LastIndexOfAny(separators);
            if (index < 0)
            {
                directoryPath = string.Empty;
                fileName = path;
                return;
            }
            directoryPath = index == 0 ? path.Substring(0, 1) : path.Substring(0, index);
            fileName = path.Substring(index + 1);
        }

        internal static string GetDirectoryName(string path, char[] separators)
        {
            string directoryPath, fileName;
            SplitPath(path, separators, out directoryPath, out fileName);
            return directoryPath;
        }

        internal static string GetFileName(string path, char[] separators)
        {
            string directoryPath, fileName;
            SplitPath(path, separators, out directoryPath, out fileName);
            return fileName;
        }

        /// <summary>
        /// Tells whether path lies below basePath, for example "/a/b/c" below "/a/b".
        /// </summary>
        internal static bool IsSubPath(string path, string basePath, char[] separators, bool ignoreCase)
        {
            int length = basePath.Length;
            if (length > 0 && IsSeparator(basePath[length - 1], separators))
                length--;
            return path.Length > length + 1 && IsSeparator(path[length], separators) &&
                string.Compare(path, 0, basePath, 0, length, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// Joins the path's names with the first separator, dropping empty names and, when
        /// normalizeSpecialDirs is true, "." and the name before each "..". Auto keeps a leading
        /// or ending separator only when the path had one; Yes always writes it, No never.
        /// </summary>
        internal static string NormalizePath(string path, char[] separators, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            List<string> names = new List<string>();
            foreach (string name in path.Split(separators))
            {
                if (name.Length == 0 || normalizeSpecialDirs && name == ".")
                    continue;
                if (normalizeSpecialDirs && name == ".." && names.Count > 0 && names[names.Count - 1] != ".." &&
                    !(names.Count == 1 && names[0].EndsWith(":")))
                {
                    names.RemoveAt(names.Count - 1);
                    continue;
                }
                names.Add(name);
            }
            bool leading = persistLeadingSeparator == OptionValue.Yes || persistLeadingSeparator == OptionValue.Auto && IsSeparator(path[0], separators);
            bool ending = persistEndSeparator == OptionValue.Yes || persistEndSeparator == OptionValue.Auto && IsSeparator(path[path.Length - 1], separators);
            StringBuilder sb = new StringBuilder();
            if (leading)
                sb.Append(separators[0]);
            sb.Append(string.Join(separators[0].ToString(), names.ToArray()));
            if (ending && names.Count > 0)
                sb.Append(separators[0]);
            return sb.ToString();
        }

        internal static void ValidatePath(string path, string paramName, char[] invalidChars)
        {
            ValidatePathCanBeEmpty(path, paramName, invalidChars);
            if (path.Length == 0)
                throw new ArgumentException(ErrorMessages.ArgumentEmpty, paramName);
        }

        internal static void ValidatePathCanBeEmpty(string path, string paramName, char[] invalidChars)
        {
            if (path == null)
                throw new ArgumentNullException(paramName);
            if (path.IndexOfAny(invalidChars) >= 0)
                throw new ArgumentException(FileSystemMessages.IllegalPathCharacters, paramName);
        }

        internal static void ValidateLocalPath(string path, string paramName)
        {
            ValidatePath(path, paramName, Path.GetInvalidPathChars());
        }

        internal static void ValidateLocalPathCanBeEmpty(string path, string paramName)
        {
            ValidatePathCanBeEmpty(path, paramName, Path.GetInvalidPathChars());
        }

        internal static void ValidateRemotePath(string path, string paramName)
        {
            ValidatePath(path, paramName, InvalidRemotePathChars);
        }

        internal static void ValidateRemotePathCanBeEmpty(string path, string paramName)
        {
            ValidatePathCanBeEmpty(path, paramName, InvalidRemotePathChars);
        }

        /// <summary>
        /// Turns a mask with '*' and '?' into a regular expression matching whole names.
        /// </summary>
        internal static Regex MaskToRegex(string mask, bool caseSensitive)
        {
            string pattern = "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        }
    }
}
