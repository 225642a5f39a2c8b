/*
 * Holds the switches that steer a synchronization run as public, mutable fields. A shared Default
 * instance supplies the baseline values. The copy constructor, Clone and Reset all go through
 * CopyTo, which copies the fields one by one. A field left out of CopyTo therefore keeps its type
 * default after cloning and is not restored by Reset.
 */
namespace ComponentPro.IO.Synchronization
{
    public class SyncOptions : System.ICloneable
    {
        /// <summary>
        /// Only the reference is readonly; its fields stay writable, and Reset copies from this
        /// instance, so changing a field here changes what every later Reset restores.
        /// </summary>
        public static readonly SyncOptions Default = new SyncOptions();
        public bool AllowCreations;

        public bool AllowResuming;

        public bool AllowDeletions;

        public bool AutoConflictResolution;

        public bool BuildDirectoryTree;

        public FileComparer Comparer;

        public bool PerformRefresh;

        public bool PreviewOnly;

        public bool PerformSecondSyncOnUnnecessaryFolders;

        public bool Recursive;

        public bool UseMetaData;

        public TimeResolution TimeResolution;

        /// <summary>
        /// AllowResuming and TimeResolution are not assigned here and keep their type defaults.
        /// </summary>
        public SyncOptions()
        {
            this.PreviewOnly = false;
            this.PerformRefresh = true;
            this.AllowDeletions = false;
            this.AllowCreations = true;
            this.AutoConflictResolution = false;
            this.BuildDirectoryTree = true;
            this.Comparer = FileComparers.FileContentComparer;
            this.Recursive = true;
            this.PerformSecondSyncOnUnnecessaryFolders = true;
            this.UseMetaData = true;
        }

        /// <summary>
        /// Copies every field from options; passing null throws a NullReferenceException from the
        /// CopyTo call.
        /// </summary>
        public SyncOptions(SyncOptions options)
        {
            options.CopyTo(this);
        }

        public object Clone()
        {
            return new SyncOptions(this);
        }

        public void CopyTo(SyncOptions options)
        {
            options.PreviewOnly = this.PreviewOnly;
            options.PerformRefresh = this.PerformRefresh;
            options.AllowDeletions = this.AllowDeletions;
            options.AllowCreations = this.AllowCreations;
            options.AllowResuming = this.AllowResuming;
            options.AutoConflictResolution = this.AutoConflictResolution;
            options.BuildDirectoryTree = this.BuildDirectoryTree;
            options.Comparer = this.Comparer;
            options.Recursive = this.Recursive;
            options.PerformSecondSyncOnUnnecessaryFolders = this.PerformSecondSyncOnUnnecessaryFolders;
            options.UseMetaData = this.UseMetaData;
            options.TimeResolution = this.TimeResolution;
        }

        /// <summary>
        /// Overwrites all twelve option fields with the current values of Default.
        /// </summary>
        public void Reset()
        {
            SyncOptions.Default.CopyTo(this);
        }
    }
}
