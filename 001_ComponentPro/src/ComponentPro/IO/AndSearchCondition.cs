using System;

namespace ComponentPro.IO
{
    /// <summary>
    ///     Defines search conditions composed of one or more conditions with the and operator.
    /// </summary>
    public class AndSearchCondition : SearchCondition
    {
        /// <summary>
        /// Children are set to point back to this instance as Parent, so changing a child's
        /// FileTypes marks these cached types out of date.
        /// </summary>
        private readonly SearchCondition[] childConditions;
        private bool fileTypesUpdateRequired;

        /// <summary>
        ///     Constructs an instance of <see cref="AndSearchCondition" />.
        /// </summary>
        /// <param name="conditions">
        ///      An array of conditions. Each item in the array can be one of the following objects:
        ///      <list type="bullet">
        ///          <item>A string that represents a file name pattern.</item>
        ///          <item>A <see cref="System.IO.FileAttributes" /> that represents a file attribute.</item>
        ///          <item>An array of conditions.</item>
        ///          <item>An instance of <see cref="SearchCondition" />.</item>
        ///      </list>
        /// </param>
        public AndSearchCondition(params object[] conditions) : base(SearchConditionFileTypes.Any)
        {
            // File types are worked out from the flattened children before the count check, so
            // children get their Parent set even when the constructor then throws for fewer than
            // two.
            childConditions = SearchCondition.c_WGM(conditions);
            c_BHM = DoUpdateFileTypes(childConditions);
            if (childConditions.Length < 2)
                throw new ArgumentOutOfRangeException("conditions", (object) childConditions.Length,
                    "An AndSearchCondition requires at least two conditions.");
        }

        public override bool Matches(FileInfoBase item)
        {
            return MatchesAllConditions(item, childConditions);
        }

        /// <summary>
        /// Any child returning No ends the loop with No; otherwise Yes wins over Auto.
        /// </summary>
        internal override OptionValue MatchesRecursivelyCondition(FileInfoBase file, string basePath)
        {
            OptionValue result = OptionValue.Auto;
            for (int i = 0; i < childConditions.Length; i++)
            {
                switch (childConditions[i].MatchesRecursivelyCondition(file, basePath))
                {
                    case OptionValue.No:
                        return OptionValue.No;
                    case OptionValue.Yes:
                        result = OptionValue.Yes;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        ///     Gets the search conditions composed by this instance.
        /// </summary>
        /// <value>An array of <see cref="IO.SearchCondition" />.</value>
        public SearchCondition[] Conditions
        {
            get { return childConditions; }
        }

        /// <summary>
        /// Combines children's file types with OR and merges their QuickOptimization flags;
        /// AllFilesMatch is cleared when any child covering files lacks it.
        /// </summary>
        private SearchConditionFileTypes DoUpdateFileTypes(SearchCondition[] conditions)
        {
            SearchConditionFileTypes fileTypes = SearchConditionFileTypes.None;
            bool hasFileCondition = false;
            for (int i = 0; i < conditions.Length; i++)
            {
                SearchCondition condition = conditions[i];
                condition.Parent = this;
                fileTypes |= condition.FileTypes;
                if (condition.FileTypes == SearchConditionFileTypes.Directory)
                {
                    QuickOptimization |= QuickOptimizations.Requires_File_DirectoryStatus;
                }
                if ((condition.QuickOptimization & QuickOptimizations.AllFilesMatch) == 0 && (condition.FileTypes & SearchConditionFileTypes.File)!=0)
                    hasFileCondition = true;
                QuickOptimization |= condition.QuickOptimization;
            }
            if (hasFileCondition)
                QuickOptimization &= ~QuickOptimizations.AllFilesMatch;
            return fileTypes;
        }

        private void DoUpdateFileTypes(SearchCondition[] conditions, SearchConditionFileTypes fileTypes)
        {
            for (int i = 0; i < conditions.Length; i++)
                conditions[i].FileTypes = fileTypes;
        }

        protected override void OnFileTypesUpdateRequired()
        {
            fileTypesUpdateRequired = true;
        }

        public override SearchConditionFileTypes FileTypes
        {
            get
            {
                // Recomputed lazily, only after a child has reported a file-type change.
                if (fileTypesUpdateRequired)
                {
                    c_BHM = DoUpdateFileTypes(childConditions);
                    fileTypesUpdateRequired = false;
                }
                return c_BHM;
            }
            // Setting the types pushes the same value down to every child, replacing each child's
            // own types.
            set
            {
                c_BHM = value;
                DoUpdateFileTypes(childConditions, value);
            }
        }
    }
}
