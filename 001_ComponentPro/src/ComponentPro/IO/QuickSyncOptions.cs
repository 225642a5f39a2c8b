using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentPro.IO
{
    /// <summary>
    /// Represents the options used for QuickCopy.
    /// </summary>
    public sealed class QuickSyncOptions : ICloneable
    {
        /// <summary>
        /// FileNameComparer is the default comparer; the setter refuses null so there is always a
        /// comparer.
        /// </summary>
        private FileComparer _comparer = FileComparers.FileNameComparer;
        private bool _allowDeletion = true;
        private bool _allowCreation = true;
        private bool _allowResuming = true;
        private bool _recursive = true;

        /// <summary>
        /// Internal field behind SearchCondition; it may be null.
        /// </summary>
        internal SearchCondition SC;

        /// <summary>
        /// The same field as SC; masks at the end of the source path are combined into it.
        /// </summary>
        internal ref SearchCondition c_WLM
        {
            get { return ref SC; }
        }

        /// <summary>
        /// Gets or sets the <see cref="FileComparer"/> to use to compare files.
        /// </summary>
        /// <value>
        /// The comparer to compare files.
        /// </value>
        /// <remarks>
        /// The <see cref="FileComparers.FileNameComparer"/> is used by default.
        /// </remarks>
        /// <exception cref="ArgumentNullException">If the specified value is null.</exception>
        public FileComparer Comparer
        {
            get
            {
                return _comparer;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _comparer = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow to delete destination files.
        /// </summary>
        /// <value>
        /// <c>true</c> if allow to delete destination files; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If the file on destination does not exist on source, then it is deleted, no matter whether this 
        /// property is set to <c>true</c> or <c>false</c>.
        /// For example, the directory to copy is A, after syncronization, the storage will be 
        /// changed from file0, file1 and file2 to file0 and file3.
        /// <list type="number">
        /// <item><description>On source: file0, file3; </description></item>
        /// <item><description>On destination: file0, file1, file2.</description></item>
        /// </list>
        /// </remarks>
        public bool AllowDeletion
        {
            get { return _allowDeletion; }
            set { _allowDeletion = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow create new files on destination.
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow creation] of destination files; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If new files are found, then they are copied to the destination, no matter whether 
        /// this property is set to <c>true</c> or <c>false</c>. Only file overwrite option will 
        /// be applied.
        /// For example, the directory to copy is A, after syncronization, the storage will be 
        /// changed from file1 and file2 to file1, file2, file3, and file3 would not be copied 
        /// into the destination.
        /// <list type="number">
        /// <item><description>On source: file1, file2, file3; </description></item>
        /// <item><description>On destination: file1, file2;</description></item>        
        /// </list>
        /// </remarks>
        public bool AllowCreation
        {
            get { return _allowCreation; }
            set { _allowCreation = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether QuickCopy allows to resume file copying.
        /// </summary>
        /// <value>
        /// <c>true</c> if allow to resume file transferring; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If <see cref="ComponentPro.IO.FileCopyMode.AppendIfNewer"/> or <see cref="ComponentPro.IO.FileCopyMode.AppendIfDifferent"/> is specified on <see cref="ComponentPro.IO.FileCopyOptions.Mode"/>,
        /// it resumes file transferring if file is different and the source file has been 
        /// modified since the last copying.
        /// </remarks>
        public bool AllowResuming
        {
            get { return _allowResuming; }
            set { _allowResuming = value; }
        }
     

        /// <summary>
        /// Gets or sets whether to copy recursively.
        /// </summary>
        /// <value>
        /// <c>true</c> if subdirectories will also be copied.
        /// </value>
        public bool Recursive
        {
            get { return _recursive; }
            set { _recursive = value; }
        }


        /// <summary>
        /// Gets or sets the search condition.
        /// </summary>
        public SearchCondition SearchCondition
        {
            get { return SC; }
            set { SC = value; }
        }

        /// <summary>
        /// The explicit ICloneable form forwards to the typed Clone so both return the same shallow
        /// copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current <see cref="QuickSyncOptions"/> object.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        /// <remarks>The members which are object references are copied by reference.</remarks>
        public QuickSyncOptions Clone()
        {
            // A shallow copy: the comparer and the search condition are shared with the original,
            // so changing a condition after cloning affects both.
            return (QuickSyncOptions)this.MemberwiseClone();
        }
    }
}
