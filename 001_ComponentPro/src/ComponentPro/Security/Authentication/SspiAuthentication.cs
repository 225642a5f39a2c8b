using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ComponentPro.Security.Certificates;

namespace ComponentPro.Security.Authentication
{
    /// <summary>
    /// Client side of an SSPI (secur32.dll, Windows) authentication such as NTLM: each call to
    /// Authenticate takes the server's token and gives the next token to send.
    /// </summary>
    internal class SspiAuthentication : IDisposable
    {
        /// <summary>
        /// SEC_E_OK and SEC_I_CONTINUE_NEEDED are the two statuses accepted from
        /// InitializeSecurityContext; SECBUFFER_TOKEN marks a buffer as a token.
        /// </summary>
        private const int SecEOk = 0;
        private const int SecIContinueNeeded = 0x00090312;
        private const int SecBufferToken = 2;
        /// <summary>
        /// Each round offers this many bytes for the output token.
        /// </summary>
        private const int MaxTokenSize = 12288;

        private readonly string _package;
        private readonly string _targetName;
        private readonly AuthIdentity _identity;
        private readonly bool _useIdentity;
        private CredentialsBuffer _credentials;
        private SecurityContextBuffer _context;
        private bool _hasContext;

        /// <summary>
        /// Without a user name the credentials of the logged-on user are used.
        /// </summary>
        public SspiAuthentication(string package, string userName, string password, string domain, string targetName)
        {
            _package = package;
            _targetName = targetName;
            // An empty user name counts as none and selects the logged-on user's credentials.
            _useIdentity = !string.IsNullOrEmpty(userName);
            if (_useIdentity)
                _identity = new AuthIdentity(userName, password, domain);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public byte[] Authenticate(byte[] token, out bool completed)
        {
            // Credentials are acquired once, on the first round, and reused for every later round.
            if (_credentials == null)
            {
                _credentials = new CredentialsBuffer();
                long expiry;
                // Copied to a local because a readonly field cannot be passed by ref outside the
                // constructor.
                AuthIdentity identity = _identity;
                // The IntPtr overload passes null auth data, which makes SSPI use the current
                // logon.
                int status = _useIdentity
                    ? AcquireCredentialsHandle(null, _package, (int)SspiCredentialTarget.Outbound, IntPtr.Zero, ref identity, IntPtr.Zero, IntPtr.Zero, _credentials.GetHandle(), out expiry)
                    : AcquireCredentialsHandle(null, _package, (int)SspiCredentialTarget.Outbound, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, _credentials.GetHandle(), out expiry);
                if (status != SecEOk)
                    throw new SspiException("Unable to acquire credentials.", status);
            }

            HandleBuffer input = HandleBuffer.Empty;
            // The first round has no server token, so no input buffer is passed.
            if (token != null && token.Length > 0)
            {
                input = new HandleBuffer(1);
                input.SetBuffer(0, SecBufferToken, token);
            }
            HandleBuffer output = new HandleBuffer(1);
            output.SetBuffer(0, SecBufferToken, new byte[MaxTokenSize]);

            if (_context == null)
                _context = new SecurityContextBuffer();
            int attributes;
            long contextExpiry;
            // The first call passes no existing context, and SSPI creates one in _context; later
            // calls continue that same context.
            int result = InitializeSecurityContext(_credentials.GetHandle(), _hasContext ? _context.GetHandle() : IntPtr.Zero,
                _targetName, (int)SspiContextRequirement.Connection, 0, (int)SspiTargetDataRepresentation.Native,
                input.GetHandle(), 0, _context.GetHandle(), output.GetHandle(), out attributes, out contextExpiry);
            if (result != SecEOk && result != SecIContinueNeeded)
                throw new SspiException("Unable to initialize the security context.", result);
            // Set only after an accepted status, so a failed first round retries without a
            // context.
            _hasContext = true;

            // Completed can be true while a final token still has to be sent, so the output is
            // returned either way.
            completed = result == SecEOk;
            return output.GetBuffer(0);
        }

        /// <summary>
        /// Fields are set to null so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
            if (_credentials != null)
            {
                _credentials.Dispose();
                _credentials = null;
            }
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static void DeleteSecurityContext(IntPtr context)
        {
            int status = NativeDeleteSecurityContext(context);
            if (status != SecEOk)
                throw new SspiException("Unable to delete the security context.", status);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static void FreeCredentialsHandle(IntPtr credentials)
        {
            int status = NativeFreeCredentialsHandle(credentials);
            if (status != SecEOk)
                throw new SspiException("Unable to free the credentials.", status);
        }

        /// <summary>
        /// CharSet.Unicode binds the W entry points, so strings are passed as UTF-16.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
        private static extern int AcquireCredentialsHandle(string principal, string package, int credentialUse, IntPtr logonId,
            ref AuthIdentity authData, IntPtr getKeyFunction, IntPtr getKeyArgument, IntPtr credential, out long expiry);

        /// <summary>
        /// This overload lets IntPtr.Zero be passed as the auth data.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
        private static extern int AcquireCredentialsHandle(string principal, string package, int credentialUse, IntPtr logonId,
            IntPtr authData, IntPtr getKeyFunction, IntPtr getKeyArgument, IntPtr credential, out long expiry);

        [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
        private static extern int InitializeSecurityContext(IntPtr credential, IntPtr context, string targetName, int contextRequirements,
            int reserved1, int targetDataRepresentation, IntPtr input, int reserved2, IntPtr newContext, IntPtr output,
            out int contextAttributes, out long expiry);

        [DllImport("secur32.dll", EntryPoint = "DeleteSecurityContext")]
        private static extern int NativeDeleteSecurityContext(IntPtr context);

        [DllImport("secur32.dll", EntryPoint = "FreeCredentialsHandle")]
        private static extern int NativeFreeCredentialsHandle(IntPtr credentials);
    }
}
