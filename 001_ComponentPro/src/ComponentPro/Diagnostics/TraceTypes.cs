/*
 * Tracing contracts: a holder for a trace source and its listener manager, a source-match filter,
 * and event levels where each named level except None takes its own bit.
 */
namespace ComponentPro.Diagnostics {
    public interface ITraceSource {
        object TraceSource { get; set; }
        XTrace TraceListenerManager { get; set; }
    }

    public interface ITraceSourceFilter {
        bool Matches(object source);
    }

    public enum TraceEventType : int {
        None = 0,
        Critical = 1,
        Error = 2,
        Warning = 4,
        Information = 8,
        Debug = 16,
        Verbose = 4096,
    }
}
