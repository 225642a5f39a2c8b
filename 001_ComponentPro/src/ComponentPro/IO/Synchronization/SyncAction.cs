/*
 * Synchronization actions in which each suspended form is the negative of its active one, for
 * example SuspendedDelete -3 against Delete 3.
 */
namespace ComponentPro.IO.Synchronization
{
    public enum SyncAction
    {
        CreateOrOverwriteWithMaster = 2,
        Resume = 4,
        Delete = 3,
        None = 0,
        OverwriteAttributesOnly = 1,
        Process = -10,
        SuspendedCreateOrOverwrite = -2,
        SuspendedDelete = -3,
        SuspendedResume = -4
    }
}
