/*
 * Shared public types: a completion-event delegate carrying a typed result, and three option enums
 * whose zero members (Include, Auto, Ascending) are the defaults.
 */
namespace ComponentPro {
    public delegate void ExtendedAsyncCompletedEventHandler<TResult>(object sender, ExtendedAsyncCompletedEventArgs<TResult> e);

    public enum IncludeMode : int {
        Include = 0,
        Exclude = 1,
    }

    public enum OptionValue : int {
        Auto = 0,
        Yes = 1,
        No = 2,
    }

    public enum SortingOrder : int {
        Ascending = 0,
        Descending = 1,
    }
}
