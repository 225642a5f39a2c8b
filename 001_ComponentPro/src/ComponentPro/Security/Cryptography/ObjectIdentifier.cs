using ComponentPro.Security.Cryptography;
using System.Security.Cryptography;
using System;

namespace ComponentPro.Security.Cryptography
{
    // Represents an ASN.1 object identifier.
    public sealed class ObjectIdentifier
    {
        private string friendlyName;
        private string oidValue;

        // Initializes a new instance of the ObjectIdentifier class.
        internal ObjectIdentifier() { }

        // Initializes a new instance of the ObjectIdentifier class using an existing ObjectIdentifier object.
        public ObjectIdentifier(ObjectIdentifier oid)
        {
            // Copies both fields without running Validate again.
            if (oid == null)
                throw new ArgumentNullException(nameof(oid));

            oidValue = oid.oidValue;
            friendlyName = oid.friendlyName;
        }

        // Initializes a new instance of the ObjectIdentifier class using a string that represents an object identifier.
        public ObjectIdentifier(string oid)
            : this(oid, null)
        { }

        internal ObjectIdentifier(string oid, string name)
        {
            // Null or empty input yields an empty value and friendly name instead of an exception.
            // The implicit conversion, by contrast, throws on null.
            if (oid != null && oid.Length > 0)
            {
                Validate(oid);
                c_QQA(oid, name);
            }
            else
            {
                oidValue = "";
                friendlyName = "";
            }
        }

        private static string GetFriendlyName(string oid)
        {
            return oid;
        }

        /// <summary>
        /// Throws on null, so a null string never converts silently to an empty identifier.
        /// </summary>
        public static implicit operator ObjectIdentifier(string oid)
        {
            if (oid == null)
                throw new ArgumentNullException(nameof(oid));
            return new ObjectIdentifier(oid);
        }

        public static ObjectIdentifier Parse(byte[] buffer)
        {
            return c_UQA.c_AFA(buffer).c_RRA;
        }

        internal void c_QQA(string oid, string name)
        {
            oidValue = oid;
            // An empty name is treated like a missing one and falls back to the identifier string.
            if (name != null && name.Length > 0)
            {
                friendlyName = name;
            }
            else
            {
                // GetFriendlyName returns its argument, so the friendly name equals the value
                // unless a name was given.
                friendlyName = GetFriendlyName(oid);
                if (friendlyName == null)
                {
                    friendlyName = oid;
                }
            }
        }

        // Converts an ObjectIdentifier to an array of bytes.
        public byte[] ToArray()
        {
            return ToArray(false);
        }

        // Converts an ObjectIdentifier to an array of bytes, optionally using distinguished encoding rules (DER).
        public byte[] ToArray(bool useDer)
        {
            // The non-DER form comes from the same c_YQA call that Validate uses.
            if (useDer)
                return c_BHA.c_WQA(new c_UQA(oidValue));
            else
                return c_UQA.c_YQA(oidValue);
        }

        // Returns a string that represents an object identifier.
        public override string ToString()
        {
            return oidValue;
        }

        /// <summary>
        /// Result is discarded. Any rejection of a malformed string comes only from c_YQA.
        /// </summary>
        private static void Validate(string oid)
        {
            c_UQA.c_YQA(oid);
        }

        // Gets the value of an ObjectIdentifier object.
        public string Value
        {
            get { return oidValue; }
        }
    }
}
