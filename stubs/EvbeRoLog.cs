// Stand-in for the maker's EvbeRoLog logging library (namespace EvbeRoLog.Logger), which no package
// registry serves. Only the members ExtensionLibBase calls: a global Logger that writes to a log file
// once file logging is on, and a TransactionLogger that keeps the text of one transaction.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace EvbeRoLog.Logger
{
    public static class Logger
    {
        private static readonly object _Lock = new object();
        private static string _LogFile;

        /// <summary>Switches the global log on or off; it starts off.</summary>
        public static bool Enabled { get; set; }

        /// <summary>Debug output is written whenever the global log is on.</summary>
        public static bool IsDebugEnabled()
        {
            return Enabled;
        }

        public static void EnableFileLogging(string path)
        {
            _LogFile = path;
        }

        public static void DisableFileLogging()
        {
            _LogFile = null;
        }

        public static void DebugEx(string message, Exception ex)
        {
            Write("DEBUG", message + (ex != null ? " " + ex.GetType().Name + ": " + ex.Message : string.Empty));
        }

        /// <summary>Writes one line to the log file, or to the trace listeners when no file is set.</summary>
        internal static void Write(string level, string message)
        {
            if (!Enabled)
                return;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            lock (_Lock)
            {
                if (_LogFile != null)
                    File.AppendAllText(_LogFile, line + Environment.NewLine);
                else
                    Trace.WriteLine(line);
            }
        }
    }

    /// <summary>Keeps the lines of one transaction; each line also goes to the global log.</summary>
    public class TransactionLogger
    {
        private readonly StringBuilder _Log = new StringBuilder();

        public TransactionLogger(bool debugEnabled)
        {
            DebugEnabled = debugEnabled;
        }

        /// <summary>Debug lines are kept only while this is set.</summary>
        public bool DebugEnabled { get; set; }

        public string LogString()
        {
            return _Log.ToString();
        }

        public void Clear()
        {
            _Log.Clear();
        }

        public void Info(string message) { Add("INFO", message); }
        public void Warn(string message) { Add("WARN", message); }
        public void Error(string message) { Add("ERROR", message); }
        public void Debug(string message)
        {
            if (DebugEnabled)
                Add("DEBUG", message);
        }

        public void InfoFormat(string format, params object[] args) { Info(string.Format(format, args)); }
        public void WarnFormat(string format, params object[] args) { Warn(string.Format(format, args)); }
        public void ErrorFormat(string format, params object[] args) { Error(string.Format(format, args)); }
        public void DebugFormat(string format, params object[] args) { Debug(string.Format(format, args)); }

        private void Add(string level, string message)
        {
            _Log.Append(level.PadRight(6)).Append("-->    ").Append(message).Append(Environment.NewLine);
            Logger.Write(level, message);
        }
    }
}
