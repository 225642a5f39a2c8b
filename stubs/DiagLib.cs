// Stand-in for the maker's DiagLib diagnostics library, which no package registry serves. Only the
// members UPSWebServiceFunctions calls. It writes through the EvbeRoLog stand-in's global log, whose
// file is the one named by the registry value ExtLibs\DiagLib\DebugLogFile.
using System;

namespace DiagLib
{
    public static class Logger
    {
        public static void Debug(string message)
        {
            EvbeRoLog.Logger.Logger.Write("DEBUG", message);
        }

        public static void DebugFormat(string format, params object[] args)
        {
            Debug(string.Format(format, args));
        }

        public static void ErrorEx(string message, Exception ex)
        {
            EvbeRoLog.Logger.Logger.Write("ERROR", message + (ex != null ? " " + ex.GetType().Name + ": " + ex.Message : string.Empty));
        }
    }
}
