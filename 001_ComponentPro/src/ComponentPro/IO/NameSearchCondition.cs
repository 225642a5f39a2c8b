using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
namespace ComponentPro.IO
{
    /// <summary>
    /// Represents a search condition that finds files where the file name matches any 
    /// of the regular expression patterns specified or all files are matched if no 
    /// regular expression patterns is specified.
    /// </summary>
    public class NameRegexSearchCondition : SearchCondition
    {
        /// <summary>
        /// Null means no name filtering; both Matches overloads return true for every name.
        /// </summary>
        private Regex _regex;

        /// <summary>
        /// Initializes a new instance of the <see cref="NameRegexSearchCondition"/> class with 
        /// the regex pattern specified to perform a search that finds files where the file 
        /// name matches the regular expression pattern specified.
        /// </summary>
        /// <param name="pattern">The regex.</param>
        /// <remarks>
        /// All files are found if the <paramref name="pattern"/> parameter is null.
        /// </remarks>
        public NameRegexSearchCondition(string pattern)
            : this(pattern == null ? null : new Regex(pattern), SearchConditionFileTypes.FileOrSymlink)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameRegexSearchCondition"/> class with 
        /// the regular expression <see cref="Regex"/> object to perform a search that finds files 
        /// where the file name matches the regular expression pattern specified.
        /// </summary>
        /// <param name="regex">A <see cref="Regex"/> object that specifies  the 
        /// regular expression used to match file names.</param>
        /// <param name="fileTypes">The condition applied to file types.</param>
        /// <remarks>
        /// All files are found if the <paramref name="regex"/> parameter is null.
        /// </remarks>
        /// <seealso cref="Regex"/>
        public NameRegexSearchCondition(Regex regex, SearchConditionFileTypes fileTypes)
            : base(fileTypes)
        {
            _regex = regex;
        }

        /// <summary>
        /// Convert to string representation of the condition.
        /// </summary>
        /// <returns>string representation of the condition</returns>
        public override string ToString()
        {
            return string.Format("Regex: {0}, FileType: {1}", _regex, FileTypes);
        }

        /// <summary>
        /// Determines whether the specified file name matches.
        /// </summary>
        /// <param name="fileName">string file name.</param>
        /// <returns><c>true</c> if it matches; otherwise, <c>false</c>.</returns>
        public bool Matches(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if (_regex == null)
            {
                return true;
            }

            // With no file-type filter here, a name-only check; a directory name can match as well
            // as a file name.
            return _regex.Match(fileName).Success;
        }

        /// <summary>
        /// Determines whether the specified <see cref="FileInfoBase"/> matches this condition.
        /// </summary>
        /// <param name="file">A <see cref="FileInfoBase"/> object that represents a file.</param>
        /// <returns><c>true</c> if the specified <see cref="FileInfoBase"/> matches; otherwise, <c>false</c>.</returns>
        public override bool Matches(FileInfoBase file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            // A null regex matches everything before the file-type filter runs, so a null pattern
            // also lets directories through whatever FileTypes says.
            if (_regex == null)
            {
                return true;
            }

            // first check whether the file type matches.
            if (this.FileTypes != SearchConditionFileTypes.Any)
            {
                // file
                if ((this.FileTypes & SearchConditionFileTypes.File) == 0 && file.IsFile)
                {
                    return false;
                }
                // directory
                if ((this.FileTypes & SearchConditionFileTypes.Directory) == 0 && file.IsDirectory)
                {
                    return false;
                }
            }

            // check the filename.
            return _regex.Match(file.Name).Success;
        }
    }

    /// <summary>
    /// Represents a set of criteria for matching a search result that matches both file names 
    /// and path names specified by wildmask patterns.
    /// </summary>
    public class NameSearchCondition : SearchCondition
    {
        private bool _ignoreCase;
        private List<string> _fileMasks;
        private List<string> _directoryMasks;
        /// <summary>
        /// Initializes a new instance of the <see cref="NameSearchCondition"/> class.
        /// </summary>
        /// <param name="pattern">The strings that specifies the file masks to match file names.
        /// Multiple file masks can be separated by |, ; or ,</param>
        /// <remarks>
        /// If fileMasks and directoryPathMasks are both empty, all files will be found as query result.
        /// If fileMasks is empty but directoryPathMasks is not empty, all files under the
        /// directories specified by directoryPathMasks will be found as search result.
        /// All string comparison is case-insensitive.
        /// </remarks>
        public NameSearchCondition(string pattern)
            : this(pattern, true)
        { 
        }

        /// <summary>
        /// Convert to string representation of the condition.
        /// </summary>
        /// <returns>string representation of the condition</returns>
        public override string ToString()
        {
            string result;
            if (_fileMasks == null)
            {
                result = "*.*";
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < _fileMasks.Count; i++)
                    sb.Append(_fileMasks[i] + "|");

                if (sb.Length > 0)
                    sb.Length--;

                result = sb.ToString();
            }

            var s = string.Format("FileMasks: {0}, FileType: {1}", result, this.FileTypes);

            if (_directoryMasks != null)
                return s + ", PathMasks: " + string.Join(", ", _directoryMasks.ToArray());

            return s;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameSearchCondition"/> class with the 
        /// string that specifies the name pattern and <see cref="bool"/> specifies whether to ignore case in string comparison.
        /// </summary>
        /// <param name="pattern">The strings that specifies the name masks to match names.
        /// Multiple file masks can be separated by |, ; or ,. If the pattern starts with ":",
        /// the string comparison is case-sensitive.
        /// </param>
        /// <param name="ignoreCase">
        /// <c>true</c> to ignore case in string comparison; otherwise, <c>false</c>.
        /// </param>
        /// <remarks>
        /// If fileMasks and directoryPathMasks are both empty, all files will be found as query result.
        /// If fileMasks is empty but directoryPathMasks is not empty, all files under the
        /// directories specified by directoryPathMasks will be found as search result.
        /// </remarks>
        public NameSearchCondition(string pattern, bool ignoreCase)
            : this(pattern, ignoreCase, SearchConditionFileTypes.FileOrSymlink)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameSearchCondition"/> class with 
        /// file masks and directory path masks.
        /// </summary>
        /// <param name="pattern">The strings that specifies the file masks to match file names.
        /// Multiple file masks can be separated by |, ; or ,</param>
        /// <param name="fileTypes">The condition applied to file types.</param>
        public NameSearchCondition(string pattern, SearchConditionFileTypes fileTypes)
            : this(pattern, true, fileTypes)
        {
        }

        internal NameSearchCondition(string pattern, bool ignoreCase, SearchConditionFileTypes fileTypes) 
            : base(fileTypes)
        {
            // A null or empty pattern leaves _fileMasks and _directoryMasks null, so every name
            // and every directory passes; only the all-files shortcut is recorded.
            if (pattern == null || pattern.Length == 0)
            {
                ProcessFileTypesForSingleAsterisk(pattern);
                return;
            }

            // trim
            pattern = pattern.TrimEnd();
            if (pattern.Length == 0)
            {
                throw new ArgumentException("The fileMasks is an empty string, or contains only whitespace.", "pattern");
            }

            // A leading ":" forces case-sensitive matching whatever ignoreCase says, and is
            // stripped before splitting, so ":*.TXT" matches "A.TXT" but not "a.txt".
            if (pattern.StartsWith(":"))
            {
                _ignoreCase = false;
                pattern = pattern.Remove(0, 1);
            }
            else
            {
                _ignoreCase = ignoreCase;
            }

            char[] pipeSign = new char[] { ';', '|', ',' };

            // file masks and path masks separated by path separator
            string directoryMasks;
            // A trailing separator means the whole pattern is a directory mask; _fileMasks stays
            // null, so every file under a matching directory passes. For example "logs\" gives
            // directory mask "logs".
            if (FileSystemPath.IsSeparator(pattern[pattern.Length - 1], FileSystemPath.WindowsDirectorySeparators))
            {
                directoryMasks = pattern.Substring(0, pattern.Length - 1);
            }
            else
            {
                string fileMasks;
                // Splits at the last separator: "src\*.cs;*.h" gives directory mask "src" and file
                // masks "*.cs" and "*.h". Separators inside the directory part are not split on
                // ';', '|' or ','.
                FileSystemPath.SplitPath(pattern, FileSystemPath.WindowsDirectorySeparators, out directoryMasks, out fileMasks);

                _fileMasks = new List<string>(fileMasks.Split(pipeSign));
                // The shortcut is tested with the whole pattern, so "dir\*" does not qualify; only
                // a bare "*" or "*.*" does.
                if (_fileMasks.Count == 1)
                {
                    ProcessFileTypesForSingleAsterisk(pattern);
                }
            }

            // An empty directory part becomes null rather than a list holding "", so
            // MatchesRecursivelyCondition returns Auto instead of testing an empty mask.
            _directoryMasks = directoryMasks.Length > 0 ? new List<string>(new string[] { directoryMasks }) : null;
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="NameSearchCondition"/> class with 
        /// file masks and directory path masks.
        /// </summary>
        /// <param name="fileMasks">The strings that specifies the file masks to match file names.
        /// Multiple file masks can be separated by |, ; or ,</param>
        /// <param name="directoryPathMasks">The string that specifies the directory path to match.</param>
        /// <param name="ignoreCase">
        /// <c>true</c> to ignore case in string comparison; otherwise, <c>false</c>.
        /// </param>
        /// <param name="fileTypes">The condition applied to file types.</param>
        /// <remarks>
        /// If fileMasks and directoryPathMasks are both empty, all files will be found as query result.
        /// If fileMasks is empty but directoryPathMasks is not empty, all files under the
        /// directories specified by directoryPathMasks will be found as search result.
        /// </remarks>
        public NameSearchCondition(string[] fileMasks, string[] directoryPathMasks, bool ignoreCase, SearchConditionFileTypes fileTypes)
            : base(fileTypes)
        {
            // The arrays are copied into new lists, so later changes to the caller's arrays do not
            // affect this condition.
            _fileMasks = fileMasks != null ? new List<string>(fileMasks) : null;
            _directoryMasks = directoryPathMasks != null ? new List<string>(directoryPathMasks) : null;
            _ignoreCase = ignoreCase;
            // Only a single-mask list can set the all-files shortcut; "*" among several masks does
            // not.
            if (_fileMasks != null && _fileMasks.Count == 1)
            {
                ProcessFileTypesForSingleAsterisk(fileMasks[0]);
            }
        }

        internal static string[] c_NNM(string masks)
        {
            if (masks == null)
                return new string[0];

            // trim
            masks = masks.TrimEnd();
            if (masks.Length == 0)
            {
                throw new ArgumentException("The fileMasks is an empty string, or contains only whitespace.", "masks");
            }
            // Only the platform separator is rejected; on Windows a '/' inside a mask is not
            // caught here.
            if (masks.IndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
            {
                throw new ArgumentException("The fileMasks contains a path.", "masks");
            }

            return masks.Split(pipeSign);
        }
        private static readonly char[] pipeSign = new char[] { ';', '|', ',' };

        /// <summary>
        /// Sets the AllowFilesMatch flag only when File is among the file types and the mask is
        /// null, empty, "*" or "*.*". The flag is never cleared, so replacing the masks later
        /// leaves an earlier flag in place.
        /// </summary>
        private void ProcessFileTypesForSingleAsterisk(string masks)
        {
            if ((this.FileTypes & SearchConditionFileTypes.File) != 0)
            if (string.IsNullOrEmpty(masks) ||
                (masks.Length == 1 && masks[0] == '*') ||
                (masks.Length == 3 && masks[0] == '*' && masks[1] == '.' && masks[2] == '*'))
            {
                // "*"
                this.QuickOptimization |= QuickOptimizations.AllFilesMatch;
            }
        }

        /// <summary>
        /// Returns Yes when the file's directory matches any directory mask, No when none does, and
        /// Auto when there are no directory masks, so a caller can tell "no rule" from "rule
        /// failed".
        /// </summary>
        internal override OptionValue MatchesRecursivelyCondition(FileInfoBase file, string basePath)
        {
            if (_directoryMasks == null)
                return OptionValue.Auto;

            string fileDirectory = file.DirectoryName;
            int count = _directoryMasks.Count;
            for (int i = 0; i < count; i++)
            {
                string directoryMask = _directoryMasks[i];// If directoryMasks is empty, it might still match.

                // Without a base path, each mask is matched against the file's full directory
                // path.
                if (basePath == null)
                {
                    // We have to list all the files under current directory, and then we must
                    // ensure we specify the |fileDirectory| parameter to be the full path.

                    if (StringPatternMatcher.IsMatchWithPath(directoryMask, fileDirectory, file.FileSystem.DirectorySeparators, _ignoreCase))
                        return OptionValue.Yes;
                }
                else
                {
                    string matchDir;

                    // A rooted mask, or a directory outside basePath, is compared against the
                    // absolute directory; otherwise the path relative to basePath is used.
                    if (file.FileSystem.IsPathRooted(directoryMask) || !file.FileSystem.IsBasePath(fileDirectory, basePath))
                    {
                        // If the file's directory is exactly the base path, we do provide basePath as string.Empty
                        // This is done for the sake of performance so we can avoid another string comparison
                        // to make sure the directoryMask is "\" for example.
                        if (string.Compare(fileDirectory, basePath, _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0)
                        {
                            // If the file's directory is same as the base path.
                            // Remember, we don't need to handle the wild mask, because it is handled
                            // by IsMatchWithPath().
                            if (directoryMask.Length == 1 && FileSystemPath.IsSeparator(directoryMask[0], file.FileSystem.DirectorySeparators))
                            {
                                return OptionValue.Yes;
                            }
                            // A file directly in basePath is matched as the empty relative path
                            // "", unless the mask is rooted, which is matched against the absolute directory.
                            matchDir = file.FileSystem.IsPathRooted(directoryMask) ? fileDirectory : "";
                        }
                        else
                        {
                            matchDir = fileDirectory;
                        }
                    }
                    else
                    {
                        matchDir = file.FileSystem.GetRelativePath(fileDirectory, basePath);
                    }

                    if (StringPatternMatcher.IsMatchWithPath(directoryMask, matchDir, file.FileSystem.DirectorySeparators, _ignoreCase))
                        return OptionValue.Yes;
                }
            }

            return OptionValue.No;
        }

        /// <summary>
        /// Determines whether the specified file name matches.
        /// </summary>
        /// <param name="fileName">string file name.</param>
        /// <returns><c>true</c> if it matches; otherwise, <c>false</c>.</returns>
        public bool Matches(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if (_fileMasks == null)
            {
                return true;
            }

            int count = _fileMasks.Count;
            for (int i = 0; i < count; i++)
            {
                string mask = _fileMasks[i];
                // Returns on the first mask that matches; the masks are alternatives (OR).
                if (StringPatternMatcher.IsMatch(mask, fileName, _ignoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="FileInfoBase"/> matches this condition.
        /// </summary>
        /// <param name="file">A <see cref="FileInfoBase"/> object that represents a file.</param>
        /// <returns><c>true</c> if the specified <see cref="FileInfoBase"/> matches; otherwise, <c>false</c>.</returns>
        public override bool Matches(FileInfoBase file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // With no file masks every entry passes before the file-type test, directories
            // included.
            if (_fileMasks == null)
            {
                return true;
            }

            // Unlike NameRegexSearchCondition, the type test here sits in the base class
            // MatchesFileType.
            if (!MatchesFileType(file))
            {
                return false;
            }

            int count = _fileMasks.Count;
            for (int i = 0; i < count; i++)
            {
                string mask = _fileMasks[i];
                if (StringPatternMatcher.IsMatch(mask, file.Name, _ignoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore case in string comparison.
        /// </summary>
        /// <value>
        /// <c>true</c> if case are ignored in string comparison; otherwise, <c>false</c>.
        /// </value>
        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }
        /// <summary>
        /// Gets or sets file masks to match file names.
        /// </summary>
        /// <value>
        /// The file masks.
        /// </value>
        public List<string> FileMasks
        {
            get { return _fileMasks; }
            // Setting one mask re-evaluates the all-files shortcut; setting several, or null, does
            // not clear an earlier flag.
            set 
            {
                _fileMasks = value;
                if (_fileMasks != null && _fileMasks.Count == 1)
                {
                    ProcessFileTypesForSingleAsterisk(_fileMasks[0]);
                }
            }
        }

        /// <summary>
        /// Gets or sets the strings that specifies the directory path pattern to match.
        /// </summary>
        /// <value>
        /// The directory path pattern.
        /// </value>
        public List<string> DirectoryPathMasks
        {
            get { return _directoryMasks; }
            // The assigned list is stored by reference, so later changes to it by the caller take
            // effect here.
            set { _directoryMasks = value; }
        }
    }

    /// <summary>
    /// Represents NOT operation in search condition.
    /// </summary>
    public class NotSearchCondition : SearchCondition
    {
        private readonly SearchCondition _condition;
        private OptionValue _recursiveResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotSearchCondition"/> class.
        /// </summary>
        /// <param name="condition">The <see cref="SearchCondition"/> object.</param>
        public NotSearchCondition(SearchCondition condition)
            : base(condition.FileTypes)
        {
            _condition = condition;
            // A negated condition that covers files needs each entry's file status, so the flag is
            // requested for the enumerator.
            if ((_condition.FileTypes & SearchConditionFileTypes.File) != 0)
            {
                this.QuickOptimization |= QuickOptimizations.Requires_File_FileStatus;
            }
            // A directory-only inner condition needs each entry's directory status to be negated
            // correctly.
            if (_condition.FileTypes == SearchConditionFileTypes.Directory)
            {
                this.QuickOptimization |= QuickOptimizations.Requires_File_DirectoryStatus;
            }
        }
        /// <summary>
        /// Determines whether the specified <see cref="FileInfoBase"/> matches this condition.
        /// </summary>
        /// <param name="file">A <see cref="FileInfoBase"/> object that represents a file.</param>
        /// <returns><c>true</c> if the specified <see cref="FileInfoBase"/> matches; otherwise, <c>false</c>.</returns>
        public override bool Matches(FileInfoBase file)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            // When the inner condition's directory rule said No, the negation accepts the entry
            // without testing names. This relies on MatchesRecursivelyCondition having run first
            // for the same entry, as the three-argument Matches does.
            if (_recursiveResult == OptionValue.No)
            {
                return true;
            }
            return !_condition.Matches(file); 
        }
        /// <summary>
        /// Determines whether the specified <see cref="FileInfoBase"/> matches this condition.
        /// </summary>
        /// <param name="file">A <see cref="FileInfoBase"/> object that represents a file.</param>
        /// <param name="basePath">The base directory used to test any path name condition.</param>
        /// <param name="returnsTrueIfFileTypeNotMatch">if set to <c>true</c>, returns true if file type did not match; 
        /// otherwise, process on whether other condition matches.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="FileInfoBase"/> matches; otherwise, <c>false</c>.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override bool Matches(FileInfoBase file, string basePath, bool returnsTrueIfFileTypeNotMatch)
        {
            // Entries of a type outside this condition are passed through rather than filtered.
            if (returnsTrueIfFileTypeNotMatch && !MatchesFileType(file))
                return true;

            OptionValue recur = this.MatchesRecursivelyCondition(file, basePath);
            if (recur == OptionValue.Yes)
                return true;

            return Matches(file);
        }
        internal override OptionValue MatchesRecursivelyCondition(FileInfoBase file, string basePath)
        {
            OptionValue opVal = _condition.MatchesRecursivelyCondition(file, basePath);

            // The inner result is cached per instance for the next Matches call, so one instance
            // must not be evaluated for two entries at once.
            _recursiveResult = opVal;
            switch (opVal)
            {
                // Yes and No swap; Auto stays Auto because an undecided rule stays undecided when
                // negated.
                case OptionValue.No:
                    return OptionValue.Yes;
                case OptionValue.Yes:
                    return OptionValue.No;
                default:
                    return OptionValue.Auto; // we know nothing...
            }
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public SearchCondition Condition
        {
            get { return _condition; }
        }

        /// <summary>
        /// Gets or sets the condition applied to file types.
        /// </summary>
        /// <value>
        /// The file types condition.
        /// </value>
        public override SearchConditionFileTypes FileTypes
        {
            get 
            {
                return _condition.FileTypes;
            }
            set 
            {
                // Setting FileTypes writes through to the wrapped condition; this object keeps no
                // value of its own.
                _condition.FileTypes = value;
            }
        }
    }

    /// <summary>
    /// Represents OR operation in search condition.
    /// </summary>
    public class OrSearchCondition : SearchCondition
    {
        private readonly SearchCondition[] _conditions;
        private SearchConditionFileTypes _fileTypes;
        private bool _updateFileTypes;
        /// <summary>
        /// Initializes a new instance of the <see cref="OrSearchCondition"/> class.
        /// </summary>
        /// <param name="conditions">The <see cref="SearchCondition"/> objects that specify all individual conditions.</param>
        /// <remarks>
        /// At least two conditions is required, otherwise, <see cref="ArgumentOutOfRangeException"/> is thrown.
        /// </remarks>
        public OrSearchCondition(params object[] conditions)
            : base(SearchConditionFileTypes.Any)
        {
            _conditions = SearchCondition.c_WGM(conditions);
            if (_conditions.Length < 2)
                throw new ArgumentOutOfRangeException("conditions", _conditions.Length, "An OrSearchCondition requires at least two conditions.");

            // The combined type set and optimisation flags are computed once here and recomputed
            // lazily only after OnFileTypesUpdateRequired.
            _fileTypes = ComputeFileTypes();
        }

        /// <summary>
        /// Determines whether the specified <see cref="FileInfoBase"/> matches this condition.
        /// </summary>
        /// <param name="file">A <see cref="FileInfoBase"/> object that represents a file.</param>
        /// <returns><c>true</c> if the specified <see cref="FileInfoBase"/> matches; otherwise, <c>false</c>.</returns>
        public override bool Matches(FileInfoBase file)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            // Any result other than No counts as a match, so an undecided inner result lets the
            // entry through.
            return SearchCondition.MatchesOneCondition(file, _conditions, this.FileTypes) != SearchConditionResult.No;
        }

        internal override OptionValue MatchesRecursivelyCondition(FileInfoBase file, string basePath)
        {
            // Yes(T) / No(F) / Auto (U)
            // T T->T, T F->T, T U->T, F F->F, F U->F, U U->U 

            OptionValue result = OptionValue.Auto;
            int count = _conditions.Length;

            // Short-circuits on the first Yes; otherwise one No makes the result No, and only all
            // Auto gives Auto. For example Auto, No, Auto gives No.
            for (int i = 0; i < count; i++)
            {
                switch (_conditions[i].MatchesRecursivelyCondition(file, basePath))
                {
                    case OptionValue.Yes:
                        return OptionValue.Yes;
                    case OptionValue.No:
                        result = OptionValue.No;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the conditions.
        /// </summary>
        /// <value>The conditions.</value>
        public SearchCondition[] Conditions
        {
            get { return _conditions; }
        }

        /// <summary>
        /// Called when file types update is required.
        /// </summary>
        protected override void OnFileTypesUpdateRequired()
        {
            // Only marks the cache stale; the union is rebuilt on the next FileTypes read.
            _updateFileTypes = true;
        }

        /// <summary>
        /// Gets or sets the condition applied to file types.
        /// </summary>
        /// <value>
        /// The file types condition.
        /// </value>
        /// <remarks>
        /// After setting within this property, all individual search conditions will be set to this value.
        /// </remarks>
        public override SearchConditionFileTypes FileTypes
        {
            get
            {
                if (_updateFileTypes)
                {
                    _fileTypes = ComputeFileTypes();
                    _updateFileTypes = false;
                }
                return _fileTypes;
            }
            set
            {
                // The setter pushes the value to every child but does not assign _fileTypes; the
                // getter may still return the old union until a child requests an update.
                for (int i = 0; i < _conditions.Length; i++)
                {
                    _conditions[i].FileTypes = value;
                }
            }
        }

        private SearchConditionFileTypes ComputeFileTypes()
        {
            SearchConditionFileTypes types = SearchConditionFileTypes.None;
            // Optimisation flags are reset and rebuilt as the union of the children's flags, so a
            // flag set by one child applies to the whole OR.
            this.QuickOptimization = 0;
            for (int i = 0; i < _conditions.Length; i++)
            {
                SearchCondition sc = _conditions[i];
                types |= sc.FileTypes;
                this.QuickOptimization |= sc.QuickOptimization;
                if (sc.FileTypes == SearchConditionFileTypes.Directory)
                {
                    this.QuickOptimization |= QuickOptimizations.Requires_File_DirectoryStatus;
                }
            }
            return types;
        }
    }
}
