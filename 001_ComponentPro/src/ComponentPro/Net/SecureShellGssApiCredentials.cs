using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// The settings of a gssapi-with-mic login (RFC 4462): the mechanisms to offer, the user name
    /// and the host name of the service principal.
    /// </summary>
    [Serializable]
    public class SecureShellGssApiCredentials
    {
        private string userName;
        private string targetName;
        private SecureShellGssApiMechanisms mechanisms = SecureShellGssApiMechanisms.KerberosV5;

        public SecureShellGssApiCredentials()
        {
        }

        public SecureShellGssApiCredentials(string userName, string targetName)
        {
            this.userName = userName;
            this.targetName = targetName;
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Gets or sets the host name of the target service; null means the server's name.
        /// </summary>
        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        public SecureShellGssApiMechanisms Mechanisms
        {
            get { return mechanisms; }
            set { mechanisms = value; }
        }

        public SecureShellGssApiCredentials Clone()
        {
            return (SecureShellGssApiCredentials)MemberwiseClone();
        }
    }
}
