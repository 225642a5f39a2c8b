using ComponentPro.Compression;
using ComponentPro.Net;
using System.Windows.Forms;

namespace FenvaTra {
    /// <summary>
    /// Login credentials for the C# object
    /// </summary>
    internal sealed class ValsaNorCreds {
        public string Authentication;
        public string Server;
        public string Account;
        public string Password;
        public string UserName;
        /// <summary>
        /// Constructor for the C# ValsaNorCreds object
        /// </summary>
        public ValsaNorCreds(SspiAuthenticationMethod AuthenicationMethod,
            string mainServer, string accountNumber, string passWord, string loginName) {
            // Stores the enum member's name, not its numeric value.
            Authentication = AuthenicationMethod.ToString();
            Server = mainServer;
            Account = accountNumber;
            // The login name is the last constructor argument, after the password.
            UserName = loginName;
            Password = passWord;
        }
    }
}
