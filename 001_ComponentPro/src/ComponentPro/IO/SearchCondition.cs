using System;
using System.Collections.Generic;
using System.IO;

namespace ComponentPro.IO
{
    /// <summary>
    ///     Defines search conditions.
    /// </summary>
    /// <remarks>
    ///      <para>
    ///          Search conditions can be composed by using the following methods and operators:
    ///          <see cref="And" />, <see cref="AndNot" />, <see cref="Or" />, <see cref="Reverse" />, <c>&amp;</c> operator, 
    ///          <c>|</c> operator, <c>&amp;</c> operator and <c>!</c> operator.
    ///      </para>
    /// </remarks>
    public abstract class SearchCondition
    {

        internal SearchConditionFileTypes c_BHM;
        private SearchCondition parent;

        internal QuickOptimizations QuickOptimization;

        // The optimization flags under the names the transfer code uses.
        internal QuickOptimizations Methods { get { return QuickOptimization; } }

        internal static class MethodsSet
        {
            internal const QuickOptimizations Default = QuickOptimizations.AllFilesMatch;
            internal const QuickOptimizations Directories = QuickOptimizations.Requires_File_DirectoryStatus;
        }
        private NameSearchCondition includeNameCondition;
        private NameSearchCondition excludeNameCondition;

        /// <summary>
        ///     Determines if the given item matches the search condition.
        /// </summary>
        /// <param name="file">The file to match.</param>
        /// <returns>true if the given item matches the search condition.</returns>
        public abstract bool Matches(FileInfoBase file);

        /// <summary>
        ///     Constructs the search condition.
        /// </summary>
        protected SearchCondition(SearchConditionFileTypes fileTypes)
        {
            c_BHM = fileTypes;
        }

        /// <summary>
        ///     Gets the string that represents this search condition.
        /// </summary>
        /// <returns>A string that represents this search condition.</returns>
        public override string ToString()
        {
            return "SearchCondition, FileType: " + FileTypes;
        }

        /// <summary>
        ///     Called when the file types of this search condition is changed.
        /// </summary>
        protected virtual void OnFileTypesUpdateRequired()
        {
        }

        /// <summary>
        ///     Gets or sets the parent search condition.
        /// </summary>
        /// <value>The parent search condition. null for a root <see cref="SearchCondition" />.</value>
        protected internal SearchCondition Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        ///     Gets or sets the search scope of this search condition.
        /// </summary>
        /// <value>A <see cref="SearchConditionFileTypes" /> value.</value>
        /// <example>The sample code below searches for both files and directories with name contains "test".
        /// <code>
        /// FileSystem fs = new FileSystem();
        /// SearchCondition condition = new NameSearchCondition("test");
        /// condition.FileTypes = SearchConditionFileTypes.FileOrDirectory;
        /// fs.SetCurrentDirectory("/home");
        /// var files = fs.Find(condition);
        /// foreach (FileInfo file in files)
        /// {
        ///     Log.WriteLine(file.FullName);
        /// }
        /// </code>
        /// </example>
        /// <summary>
        ///     Gets or sets which directories a recursive search descends into.
        /// </summary>
        public SearchInPolicy SearchInPolicy { get; set; }

        public virtual SearchConditionFileTypes FileTypes
        {
            get { return c_BHM; }

            set
            {
                c_BHM = value;
                if (parent != null)
                    parent.OnFileTypesUpdateRequired();
            }
        }

        /// <summary>
        /// Flattens mixed input into conditions: nested arrays are expanded recursively, strings
        /// become name conditions, FileAttributes become attribute conditions, and any other type
        /// throws ArgumentException.
        /// </summary>
        internal static SearchCondition[] c_WGM(params object[] conditions)
        {
            if (conditions == null || conditions.Length == 0) return new SearchCondition[0];
            // A real SearchCondition array is returned as is, not copied, so the caller and the
            // result share one array.
            if (conditions.GetType() == typeof (SearchCondition[])) return (SearchCondition[]) conditions;

            var list = new List<SearchCondition>();
            for (int i = 0; i < conditions.Length; i++)
            {
                object item = conditions[i];
                var array = item as Array;
                if (array != null)
                {
                    var conditionArray = array as SearchCondition[];
                    if (conditionArray != null)
                        list.AddRange(conditionArray);
                    else
                    {
                        for (int j = 0; j < array.Length; j++)
                            list.AddRange(c_WGM(array.GetValue(j)));
                    }
                }
                else if (item is string)
                {
                    // Trailing whitespace is trimmed and a blank pattern is dropped, so an
                    // all-space string adds no condition.
                    string pattern = ((string) item).TrimEnd();
                    if (pattern.Length > 0)
                        list.Add(new NameSearchCondition(pattern));
                }
                else if (item is FileAttributes)
                    list.Add(new AttributeSearchCondition((FileAttributes) item));
                else if (item is SearchCondition)
                    list.Add((SearchCondition) item);
                else
                    throw new ArgumentException(
                        "Unrecognized search condition type in the conditions parameter array.",
                        "conditions");
            }
            return list.ToArray();
        }

        /// <summary>
        /// Auto means no opinion; only a result of No stops Matches(file, basePath, ...) before the
        /// full match.
        /// </summary>
        internal virtual OptionValue MatchesRecursivelyCondition(FileInfoBase file, string basePath)
        {
            return OptionValue.Auto;
        }

        public virtual bool Matches(FileInfoBase file, string basePath, bool returnsTrueIfFileTypeNotMatch)
        {
            // When asked, items outside this condition's file types pass without being tested.
            if (returnsTrueIfFileTypeNotMatch && !MatchesFileType(file))
                return true;
            if (MatchesRecursivelyCondition(file, basePath) == OptionValue.No)
                return false;
            return Matches(file);
        }

        /// <summary>
        ///     Determines whether the specified file matches the search condition within the specified search scope.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="fileTypes">The search scope.</param>
        /// <returns>A <see cref="SearchConditionResult" /> value.</returns>
        public virtual SearchConditionResult Matches(FileInfoBase file, SearchConditionFileTypes fileTypes)
        {
            // OutOfScope when this condition's types and the requested types share no flag, before
            // any match is tried.
            if ((FileTypes & fileTypes) == SearchConditionFileTypes.None)
                return SearchConditionResult.OutOfScope;
            if (!Matches(file))
                return SearchConditionResult.No;
            return SearchConditionResult.Yes;
        }

        
        /// <summary>
        /// Any matches every item; otherwise the item's first true kind, checked as file, then
        /// directory, then symlink, must be in FileTypes, and an item of no known kind never
        /// matches.
        /// </summary>
        protected virtual bool MatchesFileType(FileInfoBase file)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (FileTypes == SearchConditionFileTypes.Any)
                return true;
            if (file.IsFile)
                return (FileTypes & SearchConditionFileTypes.File) == SearchConditionFileTypes.File;
            if (file.IsDirectory)
                return (FileTypes & SearchConditionFileTypes.Directory) == SearchConditionFileTypes.Directory;
            if (file.IsSymlink)
                return (FileTypes & SearchConditionFileTypes.Symlink) == SearchConditionFileTypes.Symlink;
            return false;
        }

        /// <summary>
        ///     Determined if the input item match all specified conditions.
        /// </summary>
        /// <param name="file">The file to match.</param>
        /// <param name="conditions">The conditions.</param>
        /// <returns>True if the input item match all specified conditions; False if none of the conditions matches the item.</returns>
        /// <remarks>
        ///     This method returns False if <paramref name="file" />'s file type is not supported by all specified conditions.
        /// </remarks>
        public static bool MatchesAllConditions(FileInfoBase file, SearchCondition[] conditions)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (conditions == null) throw new ArgumentNullException("conditions");
            // Conditions whose file type does not cover the item are skipped; the result is true
            // only if at least one condition applied and none failed, so an empty array gives
            // false.
            bool found = false;
            for (int ci = 0; ci < conditions.Length; ci++)
            {
                SearchCondition cond = conditions[ci];
                if (cond.MatchesFileType(file))
                {
                    if (cond.Matches(file))
                    {
                        found = true;
                    }
                    else
                    {
                        return false;
                    }
                }                
            }
            return found;
        }

        public static SearchConditionResult MatchesAllConditions(FileInfoBase file, SearchCondition[] conditions,
            SearchConditionFileTypes fileTypes)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (conditions == null) throw new ArgumentNullException("conditions");
            // Stays OutOfScope while every condition is out of scope; any No ends at once, so No
            // outranks Yes.
            var result = SearchConditionResult.OutOfScope;
            for (int ci = 0; ci < conditions.Length; ci++)
            {
                SearchCondition cond = conditions[ci];
                switch (cond.Matches(file, fileTypes))
                {
                    case SearchConditionResult.No:
                        return SearchConditionResult.No;
                    case SearchConditionResult.Yes:
                        result = SearchConditionResult.Yes;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        ///     Determined if the input item match any of the specified conditions.
        /// </summary>
        /// <param name="file">The file to match.</param>
        /// <param name="conditions">The conditions.</param>
        /// <remarks>The <paramref name="file" />'s file type includes at least one file type that supported by one of the conditions specified.</remarks>
        /// <returns>
        ///     True if the input item match one of the specified conditions.<br /> False if the input item doesn't match
        ///     any of the specified conditions or if none of the conditions supports the input item.
        /// </returns>
        public static bool MatchesOneCondition(FileInfoBase file, SearchCondition[] conditions)
        {
            if (file == null) throw new ArgumentNullException("file");
            // A null array gives false here, while the overload taking fileTypes throws.
            if (conditions == null)
                return false;
            bool hasType = false;
            for (int ci = 0; ci < conditions.Length; ci++)
            {
                SearchCondition cond = conditions[ci];
                if (cond.MatchesFileType(file))
                {
                    hasType = true;
                    if (cond.Matches(file))
                        return true;
                }
            }
            // When no condition covers the item's type, the item counts as a match, so an empty
            // array gives true.
            return !hasType;
        }

        /// <summary>
        ///     Determined if the input item match any of the specified conditions.
        /// </summary>
        /// <param name="file">The file to match.</param>
        /// <param name="conditions">The conditions.</param>
        /// <remarks>The <paramref name="file" />'s file type includes at least one file type that supported by one of the conditions specified.</remarks>
        /// <returns>
        ///     A <see cref="SearchConditionResult" /> values.
        /// </returns>
        public static SearchConditionResult MatchesOneCondition(FileInfoBase file, SearchCondition[] conditions,
            SearchConditionFileTypes fileTypes)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (conditions == null) throw new ArgumentNullException("conditions");
            // Any Yes ends at once; No is kept only when no condition says Yes.
            var result = SearchConditionResult.OutOfScope;
            for (int ci = 0; ci < conditions.Length; ci++)
            {
                SearchCondition cond = conditions[ci];
                switch (cond.Matches(file, fileTypes))
                {
                    case SearchConditionResult.No:
                        result = SearchConditionResult.No;
                        break;
                    case SearchConditionResult.Yes:
                        return SearchConditionResult.Yes;
                }
            }
            return result;
        }

        /// <summary>
        ///     Composes a search condition composed of one or more conditions with the And logical operation.
        /// </summary>
        /// <param name="a">A search condition.</param>
        /// <param name="b">A search condition.</param>
        /// <returns>A search condition composed of both conditions with the And logical operation.</returns>
        public static SearchCondition operator +(SearchCondition a, SearchCondition b)
        {
            return new AndSearchCondition(a, b);
        }

        /// <summary>
        ///     Composes a search condition composed of one or more conditions with the And logical operation.
        /// </summary>
        /// <seealso cref="And" />
        public static SearchCondition operator &(SearchCondition a, SearchCondition b)
        {
            return new AndSearchCondition(a, b);
        }

        /// <summary>
        ///     Composes a search condition composed of one or more conditions with the Or logical operation.        
        /// </summary>
        /// <seealso cref="Or" />
        public static SearchCondition operator |(SearchCondition a, SearchCondition b)
        {
            return new OrSearchCondition(a, b);
        }

       /// <summary>
        ///     Composes a search condition composed of one or more conditions with the And and Not logical operations.        
        /// </summary>
        /// <param name="a">A search condition.</param>
        /// <param name="b">The search condition to reverse.</param>
        /// <returns>A search condition composed of one or more conditions with the And and Not logical operations.</returns>
        /// <seealso cref="AndNot" />
        public static SearchCondition operator -(SearchCondition a, SearchCondition b)
        {
            return new AndSearchCondition(a, new NotSearchCondition(b));
        }

        /// <summary>
        ///     Composes a search condition composed of one or more conditions with the Not logical operation.        
        /// </summary>
        /// <param name="a">A search condition.</param>
        /// <returns>A search condition composed of one or more conditions with the Not logical operation.</returns>
        /// <seealso cref="Reverse" />
        public static SearchCondition operator !(SearchCondition a)
        {
            return new NotSearchCondition(a);
        }

        /// <summary>
        ///     Creates a <see cref="NameSearchCondition" /> from a string value.
        /// </summary>
        /// <param name="searchPattern">The file or directory name to match.</param>
        /// <returns>The created <see cref="NameSearchCondition" />.</returns>
        public static implicit operator SearchCondition(string searchPattern)
        {
            return new NameSearchCondition(searchPattern);
        }

        /// <summary>
        ///     Creates a <see cref="AndSearchCondition" /> from one or more search conditions.
        /// </summary>
        /// <param name="searchConditions">The search conditions to combine.</param>
        /// <returns>The created <see cref="AndSearchCondition" />.</returns>
        public static SearchCondition Create(params SearchCondition[] searchConditions)
        {
            return new AndSearchCondition(searchConditions);
        }

        /// <summary>
        ///     Creates a <see cref="NameSearchCondition" /> from one or more file or directory name patterns.
        /// </summary>
        /// <param name="masks">The file or directory name patterns to match.</param>
        /// <returns>The created <see cref="NameSearchCondition" />.</returns>
        public static SearchCondition Create(params string[] masks)
        {
            return Create(false, masks);
        }

        /// <summary>
        ///     Creates a <see cref="NameSearchCondition" /> from one or more file or directory name patterns.
        /// </summary>
        /// <param name="exclude">Whether the search conditions describes file names that should not match.</param>
        /// <param name="masks">The file or directory name patterns to match.</param>
        /// <returns>The created <see cref="NameSearchCondition" />.</returns>
        public static SearchCondition Create(bool exclude, params string[] masks)
        {
            // A null mask array matches every name through the "*" pattern.
            if (masks==null)
            {
                return new NameSearchCondition("*");
            }
            // Masks are joined with ';' into one pattern, e.g. {"*.txt","*.log"} becomes
            // "*.txt;*.log".
            var sc = new NameSearchCondition(String.Join(";", masks));
            if (exclude)
            {
                SearchCondition notCondition = !sc;
                // The name condition is remembered on the Not wrapper so later ExcludeMasks calls
                // can extend it instead of wrapping again.
                notCondition.excludeNameCondition = sc;
                return notCondition;
            }
            // The condition records itself as its include name condition so later IncludeMasks
            // calls add masks to it in place.
            return sc.includeNameCondition = sc;
        }

        /// <summary>
        ///     Creates a <see cref="TimeSearchCondition" />.
        /// </summary>
        /// <param name="from">Matches the items which was lastly modified after this time.</param>
        /// <param name="to">Matches the items which was lastly modified before this time.</param>
        /// <returns>The created <see cref="TimeSearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        /// <seealso cref="ModifiedBefore" />
        /// <seealso cref="ModifiedAfter" />
        /// <seealso cref="ModifiedBetween" />
        public static SearchCondition Create(DateTime from, DateTime to)
        {
            return Create(false, from, to);
        }

        /// <summary>
        ///     Creates a <see cref="TimeSearchCondition" />.
        /// </summary>
        /// <param name="exclude">Whether the search conditions describes items that should not match.</param>
        /// <param name="from">Matches the items which was lastly modified after this time.</param>
        /// <param name="to">Matches the items which was lastly modified before this time.</param>
        /// <returns>The created <see cref="TimeSearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        /// <seealso cref="ModifiedBefore" />
        /// <seealso cref="ModifiedAfter" />
        /// <seealso cref="ModifiedBetween" />
        public static SearchCondition Create(bool exclude, DateTime from, DateTime to)
        {
            var sc = new TimeSearchCondition(from, to);
            return exclude ? !sc : sc;
        }

        /// <summary>
        ///     Creates a <see cref="SizeSearchCondition" />.
        /// </summary>
        /// <param name="from">Matches the items whose size is larger than this value.</param>
        /// <param name="to">Matches the items whose size is smaller than this value.</param>
        /// <returns>The created <see cref="SizeSearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition Create(long from, long to)
        {
            return Create(false, from, to);
        }

        /// <summary>
        ///     Creates a <see cref="SizeSearchCondition" />.
        /// </summary>
        /// <param name="exclude">Whether the search conditions describes file sizes that should not match.</param>
        /// <param name="from">Matches the items whose size is larger than this value.</param>
        /// <param name="to">Matches the items whose size is smaller than this value.</param>
        /// <returns>The created <see cref="SizeSearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition Create(bool exclude, long from, long to)
        {
            var sc = new SizeSearchCondition(from, to);
            return exclude ? !sc : sc;
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items which were lastly modified before the specified time.
        /// </summary>
        /// <param name="before">The specified time.</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        public static SearchCondition ModifiedBefore(DateTime before)
        {
            // Subtracting one millisecond keeps the given time out, assuming the time range is
            // inclusive, as ModifiedBetween documents.
            return new TimeSearchCondition(DateTime.MinValue, before.AddMilliseconds(-1));
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items which were lastly modified after the specified time.
        /// </summary>
        /// <param name="after">The specified time.</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        public static SearchCondition ModifiedAfter(DateTime after)
        {
            // Adding one millisecond keeps the given time out of the inclusive range.
            return new TimeSearchCondition(after.AddMilliseconds(1), DateTime.MaxValue);
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items which were lastly modified during the specified time
        ///     period.
        /// </summary>
        /// <param name="from">The start time (inclusive).</param>
        /// <param name="to">The end time (inclusive).</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        public static SearchCondition ModifiedBetween(DateTime from, DateTime to)
        {
            return new TimeSearchCondition(@from, to);
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items whose size equals a specific value.
        /// </summary>
        /// <param name="size">The size to match.</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition SizeEqualTo(long size)
        {
            return new SizeSearchCondition(size, size);
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items whose size larger than a specific value.
        /// </summary>
        /// <param name="size">The size to check.</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition SizeGreaterThan(long size)
        {
            // Turns the inclusive range into "greater than", e.g. size 100 gives
            // 101..long.MaxValue; size long.MaxValue overflows in unchecked arithmetic.
            return new SizeSearchCondition(size + 1, long.MaxValue);
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items whose size less than a specific value.
        /// </summary>
        /// <param name="size">The size to check.</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition SizeLessThan(long size)
        {
            // Lower bound 0 with size - 1 makes the bound exclusive, e.g. size 100 gives 0..99;
            // size 0 gives the empty range 0..-1.
            return new SizeSearchCondition(0, size - 1);
        }

        /// <summary>
        ///     Creates a <see cref="SearchCondition" /> matching items whose size is in the specific range.
        /// </summary>
        /// <param name="from">The start size (inclusive).</param>
        /// <param name="to">The end size (inclusive).</param>
        /// <returns>The created <see cref="SearchCondition" />.</returns>
        /// <seealso cref="SizeSearchCondition" />
        public static SearchCondition SizeInRange(long from, long to)
        {
            return new SizeSearchCondition(from, to);
        }

        /// <summary>
        ///     Combines the specified search conditions with current search conditions using And logical operation.
        /// </summary>
        /// <param name="searchConditions">The search conditions to combine.</param>
        /// <returns>The <see cref="AndSearchCondition" />.</returns>
        public SearchCondition And(params SearchCondition[] searchConditions)
        {
            // An empty array throws, since the And condition needs at least two parts; a null
            // array throws NullReferenceException here.
            if (searchConditions.Length == 0)
                throw new ArgumentOutOfRangeException("searchConditions");
            // The current condition goes first, ahead of the given ones, in a new array.
            var conditions = new object[searchConditions.Length + 1];
            Array.Copy(searchConditions, 0, conditions, 1, searchConditions.Length);
            conditions[0] = this;
            return new AndSearchCondition(conditions);
        }

        /// <summary>
        ///     Combines the specified search condition with current search condition using And-Not logical operation.
        /// </summary>
        /// <param name="searchCondition">The search condition to combine.</param>
        /// <returns>The <see cref="AndSearchCondition" />.</returns>
        public SearchCondition AndNot(SearchCondition searchCondition)
        {
            return new AndSearchCondition(this, !searchCondition);
        }

        /// <summary>
        ///     Combines the specified search conditions with current search conditions using Or logical operation.
        /// </summary>
        /// <param name="searchConditions">The search conditions to combine.</param>
        /// <returns>The <see cref="OrSearchCondition" />.</returns>
        public SearchCondition Or(params SearchCondition[] searchConditions)
        {
            // Same rule as And: at least one extra condition is required.
            if (searchConditions.Length == 0)
                throw new ArgumentOutOfRangeException("searchConditions");
            var conditions = new object[searchConditions.Length + 1];
            Array.Copy(searchConditions, 0, conditions, 1, searchConditions.Length);
            conditions[0] = this;
            return new OrSearchCondition(conditions);
        }

        /// <summary>
        ///     Reverses the meaning of the current search condition.
        /// </summary>
        /// <returns>The <see cref="NotSearchCondition" />.</returns>
        public SearchCondition Reverse()
        {
            return new NotSearchCondition(this);
        }

        /// <summary>
        ///     Combines the search condition with a <see cref="SearchCondition" /> matching items which were lastly modified
        ///     before the specified time using And logical operation.
        /// </summary>
        /// <param name="before">The specified time.</param>
        /// <returns>The <see cref="AndSearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        /// <seealso cref="ModifiedBefore" />
        /// <seealso cref="And" />
        public SearchCondition AndModifiedBefore(DateTime before)
        {
            return And(new TimeSearchCondition(DateTime.MinValue, before.AddMilliseconds(-1)));
        }

        /// <summary>
        ///     Combines the search condition with a <see cref="SearchCondition" /> matching items which were lastly modified
        ///     after the specified time using And logical operation.
        /// </summary>
        /// <param name="after">The specified time.</param>
        /// <returns>The <see cref="AndSearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        /// <seealso cref="ModifiedAfter" />
        /// <seealso cref="And" />
        public SearchCondition AndModifiedAfter(DateTime after)
        {
            return And(new TimeSearchCondition(after.AddMilliseconds(1), DateTime.MaxValue));
        }

        /// <summary>
        ///     Combines the search condition with a <see cref="SearchCondition" /> matching items which were lastly modified
        ///     during the specified time period using And logical operation.
        /// </summary>
        /// <param name="from">The start time (inclusive).</param>
        /// <param name="to">The end time (inclusive).</param>
        /// <returns>The <see cref="AndSearchCondition" />.</returns>
        /// <seealso cref="TimeSearchCondition" />
        /// <seealso cref="ModifiedBetween" />
        /// <seealso cref="And" />
        public SearchCondition AndModifiedBetween(DateTime from, DateTime to)
        {
            return And(new TimeSearchCondition(from, to));
        }

        public SearchCondition AndSizeEqualTo(long size)
        {
            return And(new SizeSearchCondition(size, size));
        }

        public SearchCondition AndSizeGreaterThan(long size)
        {
            // Same exclusive bound as SizeGreaterThan: size + 1 up to long.MaxValue.
            return And(new SizeSearchCondition(size + 1, long.MaxValue));
        }

        public SearchCondition AndSizeLessThan(long size)
        {
            // Same exclusive bound as SizeLessThan: 0 to size - 1.
            return And(new SizeSearchCondition(0, size - 1));
        }

        public SearchCondition AndSizeInRange(long from, long to)
        {
            return And(new SizeSearchCondition(from, to));
        }

        public SearchCondition IncludeMasks(string pattern)
        {
            // Without explicit file types, masks apply to files and symlinks, not directories.
            return DoIncludeMasks(SearchConditionFileTypes.FileOrSymlink, pattern);
        }

        public SearchCondition IncludeMasks(string pattern, SearchConditionFileTypes fileTypes)
        {
            return DoIncludeMasks(fileTypes, pattern);
        }
        
        public SearchCondition IncludePathMasks(string pattern)
        {
            // A trailing '/' marks the pattern as a directory path mask in DoIncludeMasks.
            return IncludeMasks(pattern + '/');
        }

        public SearchCondition ExcludeMasks(string pattern)
        {
            return DoExcludeMasks(SearchConditionFileTypes.FileOrSymlink, pattern);
        }

        public SearchCondition ExcludeMasks(string pattern, SearchConditionFileTypes fileTypes)
        {
            return DoExcludeMasks(fileTypes, pattern);
        }
        
        public SearchCondition ExcludePathMasks(string pattern)
        {
            return ExcludeMasks(pattern + '/');
        }

        private SearchCondition DoIncludeMasks(SearchConditionFileTypes fileTypes, string pattern)
        {
            // A null or empty pattern leaves the condition unchanged and returns the same
            // instance.
            if (String.IsNullOrEmpty(pattern)) return this;
            NameSearchCondition nameCondition = includeNameCondition;
            // A pattern ending in a separator is treated entirely as a directory path mask,
            // without its last character.
            bool isDirectoryPattern = FileSystemPath.IsSeparator(pattern[pattern.Length - 1], FileSystemPath.WindowsDirectorySeparators);
            // Masks are merged into the existing name condition only when its file types cover
            // every requested type; otherwise a new And-combined condition is built.
            if (nameCondition!=null && (nameCondition.FileTypes & fileTypes) == fileTypes)
            {
                if (isDirectoryPattern)
                {
                    if (nameCondition.DirectoryPathMasks == null) nameCondition.DirectoryPathMasks = new List<string>();
                    nameCondition.DirectoryPathMasks.AddRange(NameSearchCondition.c_NNM(pattern.Substring(0, pattern.Length - 1)));
                }
                else
                {
                    string directoryPath;
                    string fileName;
                    FileSystemPath.SplitPath(pattern, FileSystemPath.WindowsDirectorySeparators, out directoryPath, out fileName);
                    if (fileName != null)
                    {
                        if (nameCondition.FileMasks == null) nameCondition.FileMasks = new List<string>();
                        nameCondition.FileMasks.AddRange(NameSearchCondition.c_NNM(fileName));
                    }
                    if (!string.IsNullOrEmpty(directoryPath))
                    {
                        if (nameCondition.DirectoryPathMasks == null) nameCondition.DirectoryPathMasks = new List<string>();
                        nameCondition.DirectoryPathMasks.AddRange(NameSearchCondition.c_NNM(directoryPath));
                    }
                }
                // Merging changes the condition in place and returns this, so every holder of this
                // instance sees the added masks.
                return this;
            }            
            else
            {
                nameCondition = new NameSearchCondition(pattern, fileTypes);
                SearchCondition result=And(nameCondition);
                // The new And condition takes over both remembered name conditions so later mask
                // calls keep merging into them.
                result.excludeNameCondition = excludeNameCondition;
                result.includeNameCondition = nameCondition;
                return result;
            }
        }

        private SearchCondition DoExcludeMasks(SearchConditionFileTypes fileTypes, string pattern)
        {
            if (String.IsNullOrEmpty(pattern)) return this;
            NameSearchCondition nameCondition = excludeNameCondition;
            // Directory-only patterns never merge into the exclude condition; they always build a
            // new AndNot.
            if (nameCondition != null && (nameCondition.FileTypes & fileTypes) == fileTypes && !FileSystemPath.IsSeparator(pattern[pattern.Length - 1], FileSystemPath.WindowsDirectorySeparators))
            {
                string directoryPath;
                string fileName;
                FileSystemPath.SplitPath(pattern, FileSystemPath.WindowsDirectorySeparators, out directoryPath, out fileName);
                if (fileName != null)
                {
                    if (nameCondition.FileMasks == null) nameCondition.FileMasks = new List<string>();
                    nameCondition.FileMasks.AddRange(NameSearchCondition.c_NNM(fileName));
                }
                if (!string.IsNullOrEmpty(directoryPath))
                {
                    if (nameCondition.DirectoryPathMasks == null) nameCondition.DirectoryPathMasks = new List<string>();
                    nameCondition.DirectoryPathMasks.AddRange(NameSearchCondition.c_NNM(directoryPath));
                }
                return this;
            }
            else
            {
                nameCondition = new NameSearchCondition(pattern, fileTypes);
                SearchCondition result=AndNot(nameCondition);
                result.includeNameCondition = includeNameCondition;
                result.excludeNameCondition = nameCondition;
                return result;
            }
        }
    }
}
