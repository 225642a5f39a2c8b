/*
 * Gives handlers a server public key so they can decide whether to accept it. Internal code builds
 * it with the server key, a client key string and an algorithm name. Accept starts false because
 * the field has no initializer.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class HostKeyVerifyingEventArgs : AsyncEventArgs
    {
        private bool m_accept;
        private readonly SecureShellPublicKey m_serverKey;
        private readonly string m_clientKey;
        private string m_hostKeyAlgorithm;

        internal HostKeyVerifyingEventArgs(AsyncOperation operation, SecureShellPublicKey serverKey, string clientKey, string hostKeyAlgorithm) 
            : base(operation)
        {
            m_serverKey = serverKey;
            m_clientKey = clientKey;
            m_hostKeyAlgorithm = hostKeyAlgorithm;
        }

        public bool Accept
        {
            get { return m_accept; }
            set { m_accept = value; }
        }

        public SecureShellFingerprint Fingerprint
        {
            get { return m_serverKey.Fingerprint; }
        }

        public SecureShellPublicKey ServerKey
        {
            get { return m_serverKey; }
        }

        public string HostKey
        {
            // Builds the text again on each read from the same fingerprint object that Fingerprint
            // returns.
            get { return m_serverKey.Fingerprint.ToString(); }
        }

        public string HostKeyAlgorithm
        {
            get { return m_hostKeyAlgorithm; }
        }

        /// <summary>
        /// Internal only, so handlers see the server key but never the client key string.
        /// </summary>
        internal string ClientKey
        {
            get { return m_clientKey; }
        }

    }
}
