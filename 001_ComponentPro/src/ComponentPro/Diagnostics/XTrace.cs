// One trace-category enum under the names the code uses for it.
global using TraceCategory = LogCategory;
global using c_VZ = LogCategory;
global using verbosity = LogCategory;
global using TraceEvent = LogCategory;
using System;
using System.Text;

namespace ComponentPro.Diagnostics
{
    /// <summary>
    /// Writes the components' trace lines to System.Diagnostics.Trace (whose listeners the host
    /// application configures) when their level is at or below <see cref="Level"/>.
    /// </summary>
    public class XTrace
    {
        private static readonly XTrace defaultManager = new XTrace();
        private TraceEventType level = TraceEventType.Information;

        public static XTrace Default
        {
            get { return defaultManager; }
        }

        /// <summary>
        /// The highest level written; TraceEventType.None writes nothing.
        /// </summary>
        public TraceEventType Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Tells whether a line of the given type from the given source would be written.
        /// </summary>
        public bool ShouldLog(object source, TraceEventType type)
        {
            return type != TraceEventType.None && level != TraceEventType.None && type <= level;
        }

        public static bool ShouldLog(XTrace manager, TraceEventType type)
        {
            return manager != null && manager.ShouldLog((object)null, type);
        }

        public void WriteLine(object source, TraceEventType type, string category, string format, params object[] args)
        {
            if (ShouldLog(source, type))
                System.Diagnostics.Trace.WriteLine(string.Format("{0} {1} {2}", DateTime.Now.ToString("HH:mm:ss.fff"), source, args == null || args.Length == 0 ? format : string.Format(format, args)), category);
        }

        public void WriteLine(object source, TraceEventType type, string category, string message, byte[] data, int offset, int count)
        {
            if (!ShouldLog(source, type))
                return;
            StringBuilder sb = new StringBuilder(message);
            for (int i = 0; i < count; i++)
                sb.Append(i % 16 == 0 ? "\r\n " : " ").Append(data[offset + i].ToString("x2"));
            WriteLine(source, type, category, sb.ToString());
        }

        /// <summary>
        /// Writes through the source's own listener manager; nothing when it has none.
        /// </summary>
        public static void WriteLine(ITraceSource source, TraceEventType type, string category, string message)
        {
            if (source != null && source.TraceListenerManager != null)
                source.TraceListenerManager.WriteLine(source.TraceSource ?? source, type, category, message);
        }
    }

    /// <summary>
    /// Ids of the Sftp commands run through AsyncHelper.BeginExecute; their names also serve as trace
    /// categories.
    /// </summary>
    internal enum CommandType
    {
        SystemCommand = 0,
        SpecialCommand = 1,
        Download = 2,
        Upload = 3,
        List = 4,
    }
}
