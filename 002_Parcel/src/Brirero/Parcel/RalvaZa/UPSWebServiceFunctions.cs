/*
 * Turns UPS web service failures and response notifications into CommonError and CommonAlert
 * objects and hands them to an ExtensionLibBase instance. HandleWSException logs an exception and
 * picks a branch by its exact runtime type. For a SoapException it first pulls the UPS error
 * detail out with ParseErrorXML, then appends an entry for the exception itself. The SetUPS*
 * helpers wrap a single notification into an array, read its Code and Description by reflection
 * through GetErrors and GetAlerts, and pass the lists to SetErrorsAndAlerts. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using DiagLib;

namespace Brirero.Parcel.RalvaZa
{
    internal static class UPSWebServiceFunctions
    {
        /// <summary>
        /// Logs the failure with caller details, which the CallerMemberName, CallerFilePath and
        /// CallerLineNumber attributes fill from the call site. It then stores CRITICAL errors on
        /// extlibclass, using "ClassName:membername" as the error source. An empty message switches
        /// to a generic log text.
        /// </summary>
        public static void HandleWSException(string service, string message, ExtensionLibBase extlibclass, Exception ex, string transactionid = null, [CallerMemberName]string membername = null, [CallerFilePath]string sourcefilepath = null, [CallerLineNumber]int sourcelinenumber = 0)
        {
            if (!String.IsNullOrEmpty(message))
            {
                Logger.ErrorEx(message, ex);
                Logger.DebugFormat("Suspect: {0} Error caller: {1}, Error caller source file: {2}, Error caller line: {3}", extlibclass.GetType().Name, membername, sourcefilepath, sourcelinenumber);
            }
            else
            {
                Logger.ErrorEx("An exception has been raised in " + extlibclass.GetType().Name + ".", ex);
                Logger.DebugFormat("Error caller: {0}, Error caller source file: {1}, Error caller line: {2}", membername, sourcefilepath, sourcelinenumber);
            }

            CommonError err;
            // The branches compare exact types, so a subclass of SoapException or
            // CommunicationException falls through to the generic branch.
            if (ex.GetType() == typeof(SoapException))
            {
                var exc = (SoapException)ex;
                string UPSSeverity;
                List<CommonError> UPSErrors = new List<CommonError>();
                // With no Detail, UPSErrors stays the empty list created above, and only the
                // exception entry below is stored.
                if (exc.Detail != null)
                    UPSWebServiceFunctions.ParseErrorXML(service, exc.Detail, "http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1", transactionid, out UPSSeverity, out UPSErrors);
                // Added after any parsed UPS details, so the exception entry is always last in the
                // list.
                UPSErrors.Add(new CommonError(exc.HResult.ToString(), message, CommonError.CommonErrorSeverityType.CRITICAL, exc?.Message, extlibclass.GetType().Name + ":" + membername, exc.Actor ?? exc?.Source, transactionid));
                extlibclass._SetClassErrorProperties(UPSErrors);
            }
            else if (ex.GetType() == typeof(System.ServiceModel.CommunicationException))
            {
                var exc = (System.ServiceModel.CommunicationException)ex;
                err = new CommonError(exc.HResult.ToString(), message, CommonError.CommonErrorSeverityType.CRITICAL, exc.Message, extlibclass.GetType().Name + ":" + membername, exc?.Source, transactionid);
                extlibclass._SetClassErrorProperties(err);
            }
            else
            {
                err = new CommonError(ex.HResult.ToString(), message, CommonError.CommonErrorSeverityType.CRITICAL, ex.Message, extlibclass.GetType().Name + ":" + membername, ex?.Source, transactionid);
                extlibclass._SetClassErrorProperties(err);
            }
        }

        /// <summary>
        /// Reads the first Errors/ErrorDetail element in namespace xmlns and yields at most one
        /// CommonError. If either element is missing, Errors is empty and Severity is empty.
        /// </summary>
        public static void ParseErrorXML(string service, XmlNode ErrorXMLNode, string xmlns, string transactionid, out string Severity, out List<CommonError> Errors)
        {
            var navigator = ErrorXMLNode.CreateNavigator();
            Errors = new List<CommonError>();

            var severity = string.Empty;
            var xpath = string.Empty;
            var originalValue = string.Empty;
            var errorCode = string.Empty;
            var errorDescription = string.Empty;
            var errorOffset = string.Empty;

            navigator.MoveToRoot();

            // The && ensures ErrorDetail is looked for only inside Errors; a failed MoveToChild
            // leaves the navigator where it was.
            if (navigator.MoveToChild("Errors", xmlns) && navigator.MoveToChild("ErrorDetail", xmlns))
            {
                navigator.MoveToFirstChild();
                errorCode = string.Empty;
                errorDescription = string.Empty;

                // Walks the children of ErrorDetail as siblings. Inside this do-while, continue
                // jumps to the MoveToNext condition, so it acts like break and still advances.
                do
                {
                    Logger.Debug($"ParseErrorXML: Current Node: {navigator.Name}");

                    switch (navigator.LocalName)
                    {
                        case "Severity":
                            // For example, service "Ship" and Severity "Hard" give "Ship::Hard".
                            severity = service + "::" + navigator.Value;
                            continue;
                        // Primary and sub codes share these variables and each one clears them
                        // first, so the last code element in the detail wins.
                        case "PrimaryErrorCode":
                        case "SubErrorCode":
                            errorCode = string.Empty;
                            errorDescription = string.Empty;
                            if (navigator.MoveToChild("Code", xmlns))
                            {
                                errorCode = navigator.Value;
                                navigator.MoveToParent();
                            }

                            // If there is no Description, the navigator never moved into a child,
                            // so no MoveToParent is needed before continuing.
                            if (!navigator.MoveToChild("Description", xmlns))
                            {
                                continue;
                            }

                            errorDescription = navigator.Value;
                            navigator.MoveToParent();

                            continue;
                        case "Location":
                            if (navigator.MoveToChild("XPathOfElement", xmlns))
                            {
                                xpath = navigator.Value;
                                navigator.MoveToParent();
                            }

                            if (navigator.MoveToChild("OriginalValue", xmlns))
                            {
                                originalValue = navigator.Value;
                                navigator.MoveToParent();
                            }

                            // For example, XPathOfElement "/a/b" with OriginalValue "X" gives
                            // "/a/b" = "X" with the quotes kept.
                            errorOffset = $"\"{xpath}\" = \"{originalValue}\"";
                            break;
                    }
                }
                while (navigator.MoveToNext());

                if (string.IsNullOrEmpty(errorOffset))
                {
                    errorOffset = string.Empty;
                }

                // After the loop the navigator sits on the last sibling, so that element's name
                // goes into the error.
                Errors.Add(new CommonError(errorCode, errorDescription, CommonError.CommonErrorSeverityType.ERROR, errorOffset, severity, navigator.Name, transactionid));
            }

            Severity = severity;
        }

        /// <summary>
        /// Stores only alerts; errors are passed as null.
        /// </summary>
        public static void SetUPSAlerts<T>(ExtensionLibBase extlibclass, T[] notifications, string transactionid = null) where T : class
        {
            var alerts = GetAlerts<T>(notifications, transactionid);
            extlibclass.SetErrorsAndAlerts(null, alerts);
        }

        /// <summary>
        /// Wraps the single notification in a one-element array so it can share GetAlerts with the
        /// array overload.
        /// </summary>
        public static void SetUPSAlerts<T>(ExtensionLibBase extlibclass, T notification, string transactionid = null) where T : class
        {
            var alerts = GetAlerts<T>(new T[] { notification }, transactionid);
            extlibclass.SetErrorsAndAlerts(null, alerts);
        }

        /// <summary>
        /// Reads the same notifications twice, once as ERROR entries and once as WARNING alerts,
        /// and stores both lists.
        /// </summary>
        public static void SetUPSErrorsAndAlerts<T>(ExtensionLibBase extlibclass, T[] notifications, string transactionid = null) where T : class
        {
            var errors = GetErrors<T>(notifications, transactionid);
            var alerts = GetAlerts<T>(notifications, transactionid);

            extlibclass.SetErrorsAndAlerts(errors, alerts);
        }

        public static void SetUPSErrorsAndAlerts<T>(ExtensionLibBase extlibclass, T notification, string transactionid = null) where T : class
        {
            // Builds the array once and reuses it for both conversions.
            var nots = new T[] { notification };
            var errors = GetErrors<T>(nots, transactionid);
            var alerts = GetAlerts<T>(nots, transactionid);

            extlibclass.SetErrorsAndAlerts(errors, alerts);
        }

        /// <summary>
        /// Turns each element into an ERROR-severity CommonError. It reads each element's Code and
        /// Description by reflection, so T's runtime element type must have string properties with
        /// those names. A null array gives an empty list.
        /// </summary>
        public static List<CommonError> GetErrors<T>(T[] notifications, string transactionid = null) where T : class
        {
            var outErrors = new List<CommonError>();

            if (notifications == null)
            {
                return outErrors;
            }

            // An array type's Get method returns the element type. This yields the runtime element
            // type, even when it derives from T.
            var notType = notifications.GetType();

            if (notType.IsArray)
            {
                var getMethod = notType.GetMethod("Get");

                if (getMethod != null)
                {
                    notType = getMethod.ReturnType;
                }
            }

            var codeProp = notType.GetProperty("Code");
            var descProp = notType.GetProperty("Description");

            // GetUpperBound(0) is Length - 1, so every element is visited; an empty array adds
            // nothing.
            for (int i = 0; i <= notifications.GetUpperBound(0); i++)
            {
                var upsCode = (string)codeProp.GetValue(notifications[i]);
                var upsDesc = (string)descProp.GetValue(notifications[i]);
                var blujSeverity = CommonError.CommonErrorSeverityType.ERROR;

                // An empty transaction id is stored as null.
                outErrors.Add(new CommonError(upsCode, upsDesc, blujSeverity, null, null, null, String.IsNullOrEmpty(transactionid) ? null : transactionid));
            }

            return outErrors;
        }

        /// <summary>
        /// Works like GetErrors but builds WARNING-severity CommonAlert objects, which take no
        /// error offset.
        /// </summary>
        public static List<CommonAlert> GetAlerts<T>(T[] notifications, string transactionid = null) where T : class
        {
            var outAlerts = new List<CommonAlert>();

            if (notifications == null)
            {
                return outAlerts;
            }

            var notType = notifications.GetType();

            if (notType.IsArray)
            {
                var getMethod = notType.GetMethod("Get");

                if (getMethod != null)
                {
                    notType = getMethod.ReturnType;
                }
            }

            var codeProp = notType.GetProperty("Code");
            var descProp = notType.GetProperty("Description");

            for (int i = 0; i <= notifications.GetUpperBound(0); i++)
            {
                string upsCode = (string)codeProp.GetValue(notifications[i]);
                string upsDesc = (string)descProp.GetValue(notifications[i]);
                var blujSeverity = CommonAlert.CommonAlertSeverityType.WARNING;

                outAlerts.Add(new CommonAlert(upsCode, upsDesc, blujSeverity, null, null, String.IsNullOrEmpty(transactionid) ? null : transactionid));
            }
            return outAlerts;
        }
    }
}
