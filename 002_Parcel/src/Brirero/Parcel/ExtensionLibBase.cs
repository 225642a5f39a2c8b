using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using EvbeRoLog.Logger;

namespace Brirero.Parcel
{
    /// <source>
    /// @(Demand classes="Back_Connection")
    /// </source>
    [ComVisible(true), Guid("402C458B-B8E7-41D9-92CD-BA2A686BF4F7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ExtensionLibBase : IExtensionLib, IDisposable

    {
        /// <summary>
        /// Always set by the constructor, and cleared only by Dispose(true). Every use checks it
        /// for null.
        /// </summary>
        protected TransactionLogger _TransLog;

        // Error Codes/Messages
        protected List<CommonError> _ErrorList = new List<CommonError>();
        /// <summary>
        /// Errors and alerts are kept in separate lists. Both start empty and are cleared by Reset.
        /// </summary>
        protected List<CommonAlert> _AlertList = new List<CommonAlert>();

        protected string _ResultString = string.Empty;
        protected ExtensionLibResultCode _ResultCode = ExtensionLibResultCode.Unknown;
        protected string _TransactionLog = string.Empty;
        protected bool _LogFlag = false;
        protected bool _TestFlag = false;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionLibBase" /> class.
        /// </summary>
        public ExtensionLibBase()
        {
            // Check if EvbeRoLog is in Debug Mode
            // Initialize TransactionLog
            if (Logger.IsDebugEnabled() == true)
            {
                // The flag passed to the transaction logger follows the logger's debug state, so a
                // transaction log is kept in either case but marked for debug only here.
                _TransLog = new TransactionLogger(true);
                _TransLog.DebugEnabled = true;
                
                _LogFlag = true;
                Logger.Enabled = true;
                // Sends file logging to the registry path, falling back to a fixed file when the
                // value is unset. StartFileLogging uses the same key, value and default.
                Logger.EnableFileLogging(
                    RegistryUtils.GetRegStringValue(
                        "ExtLibs\\DiagLib",
                        "DebugLogFile",
                        @"C:\ExtLibDebug.log")
                    );
            }
            else
            {
                // The logger is still created when debug is off, so all later calls that check
                // _TransLog for null still log to it.
                _TransLog = new TransactionLogger(false);
            }
        }// ExtensionLibBase

        #endregion Constructors and Destructors

        #region External Access Properties

        /// <summary>
        /// Gets or sets the ExteralLibVersion property.
        /// </summary>
        public string ExtLibVer
        {
            get { return ReqExtDefines.GetExtLibVersion(); }
        }// ExtLibVer

        /// <summary>
        /// Gets or sets the ExtLibInternalRevision property.
        /// </summary>
        public int ExtLibIRev
        {
            // A fixed internal revision. It is separate from the assembly version returned by
            // ExtLibVer.
            get { return 2; }
        }// ExtLibIRev

        /// <summary>
        /// Gets or sets the LoggingEnabled property.
        /// </summary>
        public bool LoggingEnabled
        {
            get { return _LogFlag; }
            set 
            { 
                _LogFlag = value;
                // Also switches the global Logger, so the change affects every instance that
                // shares it, not just this one.
                Logger.Enabled = value;
            } 
        }// LoggingEnabled

        /// <summary>
        /// Gets or sets test environment flag.
        /// </summary>
        public bool IsTest
        {
            get { return _TestFlag; }
            set { _TestFlag = value; }
        }// IsTest

        /// <summary>
        /// Has Error.
        /// </summary>
        public bool HasError
        {
            get
            {
                // Stays null-safe because SetErrorsAndAlerts can replace the list with the
                // caller's own list.
                if (_ErrorList == null)
                {
                    return (false);
                }
                else
                {
                    return (_ErrorList.Count > 0);
                }
            }
        }// HasError

        /// <summary>
        /// Gets the number of errors in the error list.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                return ((_ErrorList != null) ? _ErrorList.Count : 0);
            }
        }// ErrorCount

        /// <summary>
        /// Gets the complete error object list.
        /// </summary>
        public List<CommonError> Errors
        {
            get
            {
                // Returns the live list rather than a copy. Callers can change this instance's
                // errors through it.
                return (_ErrorList);
            }
        }// Errors

        /// <summary>
        /// Has Alert.
        /// </summary>
        public bool HasAlert
        {
            get
            {
                if (_AlertList == null)
                {
                    return (false);
                }
                else
                {
                    return (_AlertList.Count > 0);
                }
            }
        }// HasAlert

        /// <summary>
        /// Gets the number of alerts in the alert list.
        /// </summary>
        public int AlertCount
        {
            get
            {
                return ((_AlertList != null) ? _AlertList.Count : 0);
            }
        }// AlertCount

        /// <summary>
        /// Gets the complete alert object list.
        /// </summary>
        public List<CommonAlert> Alerts
        {
            get
            {
                return (_AlertList);
            }
        }// Alerts

        /// <summary>
        /// Gets the result string.
        /// </summary>
        public string ResultString
        {
            get { return _ResultString; }
        }// ResultString

        /// <summary>
        /// Gets the result code.
        /// </summary>
        public ExtensionLibResultCode ResultCode
        {
            get { return _ResultCode; }
        }// ResultCode

        /// <summary>
        /// Gets the transaction log.  This property is not writable.
        /// </summary>
        public string TransactionLog
        {
            // Returns null after Dispose, because the logger reference is released there.
            get { return (_TransLog?.LogString()); }
        }// TransactionLog

        #endregion External Access Properties

        #region Logging Calls

        /// <summary>
        /// Starts the file logging.
        /// </summary>
        public static void StartFileLogging()
        {
            // Reads the same registry value and default as the constructor, so both paths write to
            // the same file.
            Logger.EnableFileLogging(RegistryUtils.GetRegStringValue("ExtLibs\\DiagLib", "DebugLogFile", @"C:\ExtLibDebug.log"));
        }// StartFileLogging

        /// <summary>
        /// Stops the file logging.
        /// </summary>
        public static void StopFileLogging()
        {
            Logger.DisableFileLogging();
        }// StopFileLogging

        #endregion Logging Calls

        #region Generic Methods

        /// <summary>
        /// Resets this instance to an initial default state.
        /// </summary>
        public virtual void Reset()
        {
            // Flags and the transaction logger object are kept. Only the collected results and the
            // log text are reset.
            _ErrorList?.Clear();
            _AlertList?.Clear();

            _ResultString = string.Empty;
            _ResultCode = ExtensionLibResultCode.Unknown;

            _TransLog?.Clear();
        }// Reset

        /// <summary>
        /// Sets the result.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        protected void SetResult(ExtensionLibResultCode code, string message)
        {
            _ResultCode = code;
            _ResultString = message;

            // Log if TransactionLogging is enabled
            if (_TransLog != null)
            {
                // Only Pass is logged at Info. Every other result code, including Unknown, is
                // logged as a warning.
                if (code == ExtensionLibResultCode.Pass)
                    _TransLog.Info(message);
                else
                    _TransLog.Warn(message);
            }
        }// SetResult

        /// <summary>
        /// Retrieves the error string for the given error in the Error List.
        /// Set errorindex = -1 to retrieve all errors in the list.
        /// </summary>
        /// <param name="errorindex">The index in the Error List of the error to string.</param>
        /// <returns>The described error message.</returns>
        public string GetErrorString(int errorindex)
        {
            // Unlike HasError, this does not check for null, so it relies on _ErrorList never
            // being null.
            if (_ErrorList.Count > 0)
            {
                string outStr = string.Empty;

                // Any negative index means all errors, numbered from 1 and each ended with a
                // newline. For example, two errors give "Error 1=...\nError 2=...\n".
                if (errorindex < 0)
                {
                    int erri = 1;

                    foreach (CommonError _er in _ErrorList)
                    {
                        outStr += string.Format("Error {0}={1}\n", erri, _er.ToString());
                        erri++;
                    }
                }
                else
                {
                    // Throws ArgumentOutOfRangeException
                    try
                    {
                        // An index past the end is logged and yields an empty string, not an
                        // exception.
                        outStr = _ErrorList.ElementAt(errorindex).ToString();
                    }
                    catch (Exception _ex)
                    {
                        Logger.DebugEx("Could not retrieve transaction error at index " + errorindex.ToString(), _ex);
                    }
                }

                return (outStr);
            }
            else
            {
                return (string.Empty);
            }
        }// GetErrorString

        /// <summary>
        /// Retrieves the short error string for the given error in the Error List.
        /// Set errorindex = -1 to retrieve all errors in the list.
        /// </summary>
        /// <param name="errorindex">The index in the Error List of the error to string.</param>
        /// <returns>The described error message.</returns>
        public string GetShortErrorString(int errorindex)
        {
            if (_ErrorList.Count > 0)
            {
                string outStr = string.Empty;

                // Any negative index lists every error in short form, numbered from 1.
                if (errorindex < 0)
                {
                    int erri = 1;

                    foreach (CommonError _er in _ErrorList)
                    {
                        outStr += string.Format("Error {0}={1}\n", erri, _er.ToShortString());
                        erri++;
                    }
                }
                else
                {
                    // Throws ArgumentOutOfRangeException
                    try
                    {
                        // A bad index is logged, and an empty string is returned.
                        outStr = _ErrorList.ElementAt(errorindex).ToShortString();
                    }
                    catch (Exception _ex)
                    {
                        Logger.DebugEx("Could not retrieve transaction error at index " + errorindex.ToString(), _ex);
                    }
                }

                return (outStr);
            }
            else
            {
                return (string.Empty);
            }
        }// GetShortErrorString

        /// <summary>
        /// Retrieves the alert string for the given alert in the Alert List.
        /// Set alertindex = -1 to retrieve all alerts in the list.
        /// </summary>
        /// <param name="alertindex">The index in the Alert List of the alert to string.</param>
        /// <returns>The described alert message.</returns>
        public string GetAlertString(int alertindex)
        {
            if (_AlertList.Count > 0)
            {
                string outStr = string.Empty;

                // Any negative index lists every alert, numbered from 1 and ended with newlines.
                if (alertindex < 0)
                {
                    int erri = 1;

                    foreach (CommonAlert _er in _AlertList)
                    {
                        outStr += string.Format("Alert {0}={1}\n", erri, _er.ToString());
                        erri++;
                    }
                }
                else
                {
                    // Throws ArgumentOutOfRangeException
                    try
                    {
                        // An index past the end is logged and gives an empty string.
                        outStr = _AlertList.ElementAt(alertindex).ToString();
                    }
                    catch (Exception _ex)
                    {
                        Logger.DebugEx("Could not retrieve transaction alert at index " + alertindex.ToString(), _ex);
                    }
                }

                return (outStr);
            }
            else
            {
                return (string.Empty);
            }
        }// GetAlertString

        /// <summary>
        /// Retrieves the short alert string for the given alert in the Alert List.
        /// Set alertindex = -1 to retrieve all alerts in the list.
        /// </summary>
        /// <param name="alertindex">The index in the Alert List of the alert to string.</param>
        /// <returns>The described alert message.</returns>
        public string GetShortAlertString(int alertindex)
        {
            if (_AlertList.Count > 0)
            {
                string outStr = string.Empty;

                // Any negative index lists every alert in short form.
                if (alertindex < 0)
                {
                    int erri = 1;

                    foreach (CommonAlert _er in _AlertList)
                    {
                        outStr += string.Format("Alert {0}={1}\n", erri, _er.ToShortString());
                        erri++;
                    }
                }
                else
                {
                    // Throws ArgumentOutOfRangeException
                    try
                    {
                        // A bad index is logged and results in an empty string.
                        outStr = _AlertList.ElementAt(alertindex).ToShortString();
                    }
                    catch (Exception _ex)
                    {
                        Logger.DebugEx("Could not retrieve transaction alert at index " + alertindex.ToString(), _ex);
                    }
                }

                return (outStr);
            }
            else
            {
                return (string.Empty);
            }
        }// GetShortAlertString

        /// <summary>
        /// Sets the errors and alert arrays.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="alerts">The alerts.</param>
        public void SetErrorsAndAlerts(List<CommonError> errors, List<CommonAlert> alerts)
        {
            if ((errors != null) && errors.Count > 0)
            {
                if (_TransLog != null)
                    _TransLog.Warn("Discovered " + errors.Count + " transaction error(s).");

                // Appends to the existing list when there is one. The caller's list is adopted
                // only when ours is null, and from then on it is shared with the caller.
                if (_ErrorList != null)
                    _ErrorList.AddRange(errors);
                else
                    _ErrorList = errors;

                // Log if TransactionLogging is enabled
                int erri = 1;
                foreach (CommonError _er in errors)
                {
                    if (_TransLog != null)
                    {
                        // Logs each error at the level that matches its severity. UNKNOWN is
                        // logged as an error.
                        if (_er.Severity == CommonError.CommonErrorSeverityType.DEBUG)
                            _TransLog.Debug(_er.ToString());
                        else if (_er.Severity == CommonError.CommonErrorSeverityType.ERROR ||
                            _er.Severity == CommonError.CommonErrorSeverityType.CRITICAL)
                            _TransLog.Error(_er.ToString());
                        else if (_er.Severity == CommonError.CommonErrorSeverityType.UNKNOWN)
                            _TransLog.Error(_er.ToString());
                    }

                    erri++;
                }
            }

            // A null or empty alerts list leaves the alerts unchanged and logs nothing.
            if ((alerts != null) && alerts.Count > 0)
            {
                if (_TransLog != null)
                    _TransLog.Warn("Discovered " + alerts.Count + " transaction alert(s).");

                if (_AlertList != null)
                    _AlertList.AddRange(alerts);
                else
                    _AlertList = alerts;

                // Log if TransactionLogging is enabled
                int erri = 1;
                foreach (CommonAlert _er in alerts)
                {
                    if (_TransLog != null)
                    {
                        // UNKNOWN alerts are logged at Info, alongside INFO.
                        if (_er.Severity == CommonAlert.CommonAlertSeverityType.DEBUG)
                            _TransLog.Debug(_er.ToString());
                        else if (_er.Severity == CommonAlert.CommonAlertSeverityType.INFO ||
                            _er.Severity == CommonAlert.CommonAlertSeverityType.UNKNOWN)
                            _TransLog.Info(_er.ToString());
                        else if (_er.Severity == CommonAlert.CommonAlertSeverityType.WARNING)
                            _TransLog.Warn(_er.ToString());
                    }

                    erri++;
                }
            }
        }// SetErrorsAndAlerts

        #endregion Generic Methods

        #region Error Handling Utilities

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void SetError(string message)
        {
            // Errors built from a message alone always get code "0" and CRITICAL severity.
            CommonError _err = new CommonError("0", message, CommonError.CommonErrorSeverityType.CRITICAL, null, null, null, null);
            _ErrorList?.Add(_err);

            if (_TransLog != null)
                _TransLog.ErrorFormat("Error: {0}", _err.Message);
        }// SetError

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected void SetError(Exception ex)
        {
            // The code is the exception's HResult written as a decimal string, for example
            // -2147024809 becomes "-2147024809". The code is therefore never empty.
            CommonError _err = new CommonError(ex.HResult.ToString(), ex.Message, CommonError.CommonErrorSeverityType.CRITICAL, null, null, null, null);
            _ErrorList?.Add(_err);

            if (_TransLog != null)
                _TransLog.ErrorFormat("Error {0}: {1}", _err.Code, _err.Message);
        }// SetError

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        protected void SetError(string message, Exception ex)
        {
            // The caller's message becomes the main text, and the exception's message moves into
            // Detail.
            CommonError _err = new CommonError(ex.HResult.ToString(), message, CommonError.CommonErrorSeverityType.CRITICAL, ex.Message, null, null, null);
            _ErrorList?.Add(_err);

            if (_TransLog != null)
                _TransLog.ErrorFormat("Error {0}: {1} {2}", _err.Code, _err.Message, _err.Detail);
        }// SetError

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="error">The error.</param>
        protected void SetError(CommonError error)
        {
            _ErrorList?.Add(error);
            
            if (_TransLog != null)
            {
                // A null detail is logged as an empty string rather than left out of the format.
                _TransLog.ErrorFormat("Error {0}: {1} {2}", error.Code, error.Message, 
                    (string.IsNullOrEmpty(error.Detail) == true) ? string.Empty : error.Detail);
                _TransLog.DebugFormat("Error Source: {0} {1}", error.Source, error.Element);
            }
        }// SetError

        /// <summary>
        /// Clears the error.
        /// </summary>
        protected void ClearError()
        {
            // Unlike Reset, this clears only errors, and it does not check the list for null.
            _ErrorList.Clear();
        }// ClearError

        #endregion Error Handling Utilities

        #region Alert Handling Utilities

        /// <summary>
        /// Sets the information alert.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="extlibclass">The extlibclass.</param>
        /// <param name="membername">The membername.</param>
        protected void SetInfoAlert(string message, ExtensionLibBase extlibclass, [CallerMemberName] string membername = null)
        {
            // The source is the caller's type name and member name, for example "MyLib:Ship".
            // CallerMemberName fills in the member when it is left out.
            CommonAlert _err = new CommonAlert("0", message, CommonAlert.CommonAlertSeverityType.INFO, extlibclass.GetType().Name + ":" + membername, null, null);
            _AlertList?.Add(_err);

            if (_TransLog != null)
                _TransLog.InfoFormat("Alert: {0}", _err.Message);
        }// SetInfoAlert

        /// <summary>
        /// Sets the information alert.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="source">The source.</param>
        protected void SetInfoAlert(string message, string source)
        {
            // Here the source is the string the caller gives, stored as it is.
            CommonAlert _err = new CommonAlert("0", message, CommonAlert.CommonAlertSeverityType.INFO, source, null, null);
            _AlertList?.Add(_err);

            if (_TransLog != null)
                _TransLog.InfoFormat("Alert: {0}", _err.Message);
        }// SetInfoAlert

        /// <summary>
        /// Sets the warning alert.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="extlibclass">The extlibclass.</param>
        /// <param name="membername">The membername.</param>
        protected void SetWarningAlert(string message, ExtensionLibBase extlibclass, [CallerMemberName] string membername = null)
        {
            // Builds the source from the type name and calling member, as SetInfoAlert does, but
            // with WARNING severity.
            CommonAlert _err = new CommonAlert("0", message, CommonAlert.CommonAlertSeverityType.WARNING, extlibclass.GetType().Name + ":" + membername, null, null);
            _AlertList?.Add(_err);

            if (_TransLog != null)
                _TransLog.WarnFormat("Alert: {0}", _err.Message);
        }// SetWarningAlert

        /// <summary>
        /// Sets the warning alert.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="source">The source.</param>
        protected void SetWarningAlert(string message, string source)
        {
            CommonAlert _err = new CommonAlert("0", message, CommonAlert.CommonAlertSeverityType.WARNING, source, null, null);
            _AlertList?.Add(_err);

            if (_TransLog != null)
                _TransLog.WarnFormat("Alert: {0}", _err.Message);
        }// SetWarningAlert

        #endregion Alert Handling Utilities

        #region Utility Methods

        /* Allows C#-assigned properties of the base class to be passed 
         * from the library to the extended/inheriting class */
        public TransactionLogger _GetTransactionLogger()
        {
            return (_TransLog);
        }// _GetTransactionLogger

        /* Allows C#-assigned properties of the base class to be passed 
         * from the library to the extended/inheriting class */
        public void _SetClassErrorProperties(CommonError error)
        {
            // Goes through SetError so the error is logged as well as added to the list.
            SetError(error);
        }// _SetClassErrorProperties

        /* Allows C#-assigned properties of the base class to be passed 
         * from the library to the extended/inheriting class */
        public void _SetClassErrorProperties(List<CommonError> errors)
        {
            // Each error is added and logged one at a time. A null list throws.
            foreach (CommonError _err in errors)
                SetError(_err);
        }// _SetClassErrorProperties

        #endregion Utility Methods

        #region IDisposable Support

        protected bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Performs application-defined tasks associated
        /// with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the reference is released. Later use of TransactionLog returns null,
                    // and the SetError and alert methods skip logging.
                    if (_TransLog != null)
                        _TransLog = null;
                }

                // Marking the object disposed makes repeated Dispose calls do nothing.
                disposedValue = true;
            }
        }// Dispose

        /// <summary>
        /// Performs application-defined tasks associated 
        /// with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

            // Calls SuppressFinalize so a derived type that adds a finalizer does not run cleanup
            // a second time.
            GC.SuppressFinalize(this);
        }// Dispose

        #endregion IDisposable Support
    }// ExtensionLibBase

}
