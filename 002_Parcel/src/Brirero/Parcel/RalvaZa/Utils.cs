using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// Helpers shared by the RalvaZa UPS clients.
    /// </summary>
    internal static class Utils
    {
        private const string UPSErrorNamespace = "http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1";

        /// <summary>
        /// Returns a random hexadecimal number of the given number of digits.
        /// </summary>
        public static string GetRandomHexNumber(int digits)
        {
            byte[] buffer = new byte[(digits + 1) / 2];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            StringBuilder result = new StringBuilder();
            foreach (byte b in buffer)
            {
                result.Append(b.ToString("X2"));
            }
            return result.ToString().Substring(0, digits);
        }

        /// <summary>
        /// Reads a UPS SOAP fault detail (Errors/ErrorDetail). ErrorType gets the severities, ErrorMessages
        /// one "Code: Description" entry per error code (null when the detail holds no ErrorDetail),
        /// ErrorPath and ErrorValue the last Location found. The out strings are never null.
        /// </summary>
        public static void ParseErrorXML(XmlNode ErrorXMLNode, out string ErrorType, out string[] ErrorMessages, out string ErrorPath, out string ErrorValue)
        {
            ErrorType = string.Empty;
            ErrorMessages = null;
            ErrorPath = string.Empty;
            ErrorValue = string.Empty;

            if (ErrorXMLNode == null)
            {
                return;
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(ErrorXMLNode.OwnerDocument != null ? ErrorXMLNode.OwnerDocument.NameTable : new NameTable());
            ns.AddNamespace("err", UPSErrorNamespace);

            XmlNodeList details = ErrorXMLNode.SelectNodes("descendant-or-self::err:ErrorDetail", ns);
            if (details == null || details.Count == 0)
            {
                return;
            }

            List<string> types = new List<string>();
            List<string> messages = new List<string>();
            foreach (XmlNode detail in details)
            {
                XmlNode severity = detail.SelectSingleNode("err:Severity", ns);
                if (severity != null && !types.Contains(severity.InnerText))
                {
                    types.Add(severity.InnerText);
                }
                foreach (XmlNode code in detail.SelectNodes("err:PrimaryErrorCode | err:SubErrorCode", ns))
                {
                    XmlNode codeValue = code.SelectSingleNode("err:Code", ns);
                    XmlNode description = code.SelectSingleNode("err:Description", ns);
                    messages.Add((codeValue != null ? codeValue.InnerText : string.Empty) + ": " + (description != null ? description.InnerText : string.Empty));
                }
                XmlNode xpath = detail.SelectSingleNode("err:Location/err:XPathOfElement", ns);
                if (xpath != null)
                {
                    ErrorPath = xpath.InnerText;
                }
                XmlNode value = detail.SelectSingleNode("err:Location/err:OriginalValue", ns);
                if (value != null)
                {
                    ErrorValue = value.InnerText;
                }
            }

            ErrorType = string.Join(", ", types);
            ErrorMessages = messages.ToArray();
        }

        /// <summary>
        /// Writes the text to the file as UTF-8. Returns false when the file exists and overwrite is
        /// false, or when writing fails.
        /// </summary>
        public static bool WriteStringToFile(string text, string file, bool overwrite)
        {
            try
            {
                if (!overwrite && File.Exists(file))
                {
                    return false;
                }
                File.WriteAllText(file, text, new UTF8Encoding(false));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the file's bytes as base64, or an empty string when the file cannot be read.
        /// </summary>
        public static string Base64EncodeImage(string file)
        {
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(file));
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool IsValidEmailAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            try
            {
                return new MailAddress(address).Address == address.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the path names an existing file with the given extension and, when fileName is
        /// not null, that file name.
        /// </summary>
        public static bool ValidateDllPath(string path, string fileName, string extension)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return false;
                }
                if (extension != null && !string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return fileName == null || string.Equals(Path.GetFileName(path), fileName, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text of a resource embedded under this namespace (e.g. "tracking_style.css"), or
        /// an empty string when there is none.
        /// </summary>
        public static string GetEmbeddedStringResource(string name)
        {
            using (Stream stream = typeof(Utils).Assembly.GetManifestResourceStream(typeof(Utils).Namespace + "." + name))
            {
                if (stream == null)
                {
                    return string.Empty;
                }
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
