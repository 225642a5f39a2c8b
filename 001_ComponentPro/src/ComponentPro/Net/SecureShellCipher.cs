/*
 * Holds a fixed record of the algorithms chosen for an SSH session. It records the key exchange,
 * the host key and the signature hash, and for each direction the encryption and MAC algorithm,
 * the name of each, and whether compression is on. The internal constructor sets every field once,
 * and the class has no setters, so an instance keeps its values after construction. ToString turns
 * the record into one summary line. The Empty instance comes from the private parameterless
 * constructor and leaves every field at its default.
 */
using System;
using System.Text;
using ComponentPro.Security.Certificates;

namespace ComponentPro.Net {
    [Serializable]
    public class SecureShellCipher {
        /// <summary>
        /// Shared placeholder whose enum fields hold their default values and whose name strings
        /// are null.
        /// </summary>
        internal static readonly SecureShellCipher Empty = new SecureShellCipher();

        /// <summary>
        /// The names are kept beside the enum values because ToString prints these strings, not the
        /// enum members.
        /// </summary>
        private string outgoingMacName;

        private SignatureHashAlgorithm signatureHashAlgorithm;

        private string incomingMacName;

        private SecureShellHostKeyAlgorithm hostKeyAlgorithm;

        private SecureShellKeyExchangeAlgorithm keyExchangeAlgorithm;

        private SecureShellEncryptionAlgorithm incomingEncryptionAlgorithm;

        private string incomingEncryptionName;

        private SecureShellMacAlgorithm incomingMacAlgorithm;

        private bool incomingCompressionEnabled;

        private SecureShellEncryptionAlgorithm outgoingEncryptionAlgorithm;

        private string outgoingEncryptionName;

        private SecureShellMacAlgorithm outgoingMacAlgorithm;

        private bool outgoingCompressionEnabled;

        private SecureShellCipher() { }

        /// <summary>
        /// Each c_TTD or c_UTD argument gives both an enum value (c_CUD or c_GUD) and a name (c_EUD
        /// or c_JUD). Both are copied, so the getters return the enum while ToString prints the
        /// name.
        /// </summary>
        internal SecureShellCipher(c_TTD outgoingMac, c_TTD incomingMac, c_UTD outgoingEncryption, c_UTD incomingEncryption, SecureShellKeyExchangeAlgorithm keyExchange, SecureShellHostKeyAlgorithm hostKey, SignatureHashAlgorithm signatureHash, bool outgoingCompression, bool incomingCompression) {
            outgoingMacAlgorithm = outgoingMac.c_CUD;
            outgoingMacName = outgoingMac.c_EUD;
            outgoingEncryptionAlgorithm = outgoingEncryption.c_GUD;
            outgoingEncryptionName = outgoingEncryption.c_JUD;
            incomingMacAlgorithm = incomingMac.c_CUD;
            incomingMacName = incomingMac.c_EUD;
            incomingEncryptionAlgorithm = incomingEncryption.c_GUD;
            incomingEncryptionName = incomingEncryption.c_JUD;
            keyExchangeAlgorithm = keyExchange;
            hostKeyAlgorithm = hostKey;
            signatureHashAlgorithm = signatureHash;
            outgoingCompressionEnabled = outgoingCompression;
            incomingCompressionEnabled = incomingCompression;
        }

        /// <summary>
        /// Builds comma-separated groups after the "SSH 2.0" prefix. Each direction pair is written
        /// outgoing first, then incoming, joined by a slash. For example, group-14 key exchange and
        /// an RSA host key, with encryption name A and MAC name M in both directions and no
        /// compression, give "SSH 2.0, Diffie-Hellman-Group14-SHA1, RSA/&lt;hash enum name&gt;,
        /// A/A, M/M".
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SSH 2.0, ");
            // Only the two group key exchanges get a hand-written label; any other value falls
            // back to the enum's own ToString text.
            switch (keyExchangeAlgorithm) {
                case SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1:
                    stringBuilder.Append("Diffie-Hellman-Group1-SHA1");
                    break;
                case SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1:
                    stringBuilder.Append("Diffie-Hellman-Group14-SHA1");
                    break;
                default:
                    stringBuilder.Append(keyExchangeAlgorithm);
                    break;
            }
            stringBuilder.Append(", ");
            // Certificate host keys print as X509; values not listed print their enum name.
            switch (hostKeyAlgorithm) {
                case SecureShellHostKeyAlgorithm.RSA:
                    stringBuilder.Append("RSA");
                    break;
                case SecureShellHostKeyAlgorithm.DSS:
                    stringBuilder.Append("DSS");
                    break;
                case SecureShellHostKeyAlgorithm.Certificate:
                    stringBuilder.Append("X509");
                    break;
                default:
                    stringBuilder.Append(hostKeyAlgorithm);
                    break;
            }
            stringBuilder.Append("/");
            stringBuilder.Append(signatureHashAlgorithm.ToString());
            stringBuilder.Append(", ");
            stringBuilder.Append(outgoingEncryptionName);
            stringBuilder.Append("/");
            stringBuilder.Append(incomingEncryptionName);
            stringBuilder.Append(", ");
            stringBuilder.Append(outgoingMacName);
            stringBuilder.Append("/");
            stringBuilder.Append(incomingMacName);
            // The compression group appears only when at least one direction compresses, so an
            // uncompressed session ends after the MAC pair; with only outgoing compression on, it
            // reads ", ZLIB/NONE".
            if (outgoingCompressionEnabled || incomingCompressionEnabled) {
                stringBuilder.Append(", ");
                stringBuilder.Append(outgoingCompressionEnabled ? "ZLIB" : "NONE");
                stringBuilder.Append("/");
                stringBuilder.Append(incomingCompressionEnabled ? "ZLIB" : "NONE");
            }
            return stringBuilder.ToString();
        }

        public SecureShellHostKeyAlgorithm HostKeyAlgorithm => hostKeyAlgorithm;

        public bool IncomingCompressionEnabled => incomingCompressionEnabled;

        public SecureShellEncryptionAlgorithm IncomingEncryptionAlgorithm => incomingEncryptionAlgorithm;

        public SecureShellMacAlgorithm IncomingMacAlgorithm => incomingMacAlgorithm;

        public SecureShellKeyExchangeAlgorithm KeyExchangeAlgorithm => keyExchangeAlgorithm;

        public bool OutgoingCompressionEnabled => outgoingCompressionEnabled;

        public SecureShellEncryptionAlgorithm OutgoingEncryptionAlgorithm => outgoingEncryptionAlgorithm;

        public SecureShellMacAlgorithm OutgoingMacAlgorithm => outgoingMacAlgorithm;

        public SignatureHashAlgorithm SignatureHashAlgorithm => signatureHashAlgorithm;
    }
}
