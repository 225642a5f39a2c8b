using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using ComponentPro.IO;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
	/// <summary>
	/// Implements an SFTP client component.
	/// </summary>
	public partial class Sftp : FileSystem, IRemoteFileSystem, ISecureShellClient
	{
		#region IRemoteFileSystem Members

		#region Methods

		void IRemoteFileSystem.Authenticate(params object[] parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			if (parameters.Length == 1)
			{
				SecureShellGssApiCredentials credentials = parameters[0] as SecureShellGssApiCredentials;
				if (credentials == null)
				{
					throw new ArgumentException("There is one parameter. First parameter should be an instance of the SecureShellGssApiCredentials class", "parameters");
				}
				this.AuthenticateCore(credentials, null);
			}
			else
			{
                // Since in most cases the first parameter is user name, the second one could be:
                // 1. KeyboardInteractiveAuthenticationEventHandler
                // 2. private key
                // 3. password
				string userName = parameters[0] as string;
                KeyboardInteractiveAuthenticationEventHandler ki;
                SecureShellPrivateKey key;
				if (parameters.Length == 2)
				{
                    string pw = parameters[1] as string;
                    ki = parameters[1] as KeyboardInteractiveAuthenticationEventHandler;
                    key = parameters[1] as SecureShellPrivateKey;
                    AuthenticateCore(userName, pw, key, ki, null);
				}
				else if (parameters.Length == 3)
				{
                    // 'second parameter string, third parameter string' 
                    // 'second parameter string, third parameter stream'
					string pw = parameters[1] as string;
					Stream inputStream = parameters[1] as Stream;
					string privateKeyFilePath = parameters[1] as string;
					string passphrase = parameters[2] as string;
					key = parameters [2] as SecureShellPrivateKey;
					ki = parameters [2] as KeyboardInteractiveAuthenticationEventHandler;
                    if (key != null || ki != null)
                    {
                        AuthenticateCore(userName, pw, key, ki, null);
                        return;
                    }

					if (inputStream != null)
					{
						this.Authenticate(userName, inputStream, passphrase);
					}
					else
					{
						this.Authenticate(userName, privateKeyFilePath, passphrase);
					}
				}
				else if (parameters.Length == 4)
				{
					// userName, password, privateKeyFileName, Passphrase
					// userName, password, privateKeyStream, Passphrase
					string password = parameters[1] as string;
					string privateKeyFilePath = parameters[2] as string;
					Stream privateKeyStream = parameters[2] as Stream;
					string passphrase = parameters[3] as string;
					key = parameters[2] as SecureShellPrivateKey;
					ki = parameters[3] as KeyboardInteractiveAuthenticationEventHandler;
					if (key != null || ki != null)
					{
						AuthenticateCore(userName, password, key, ki, null);
						return;
					}

					if (privateKeyStream != null)
					{
						this.Authenticate(userName, password, privateKeyStream, passphrase);
					}
					else
					{
						this.Authenticate(userName, password, privateKeyFilePath, passphrase);
					}
				}
				else
				{
					throw new ArgumentException("Wrong authentication parameters. Please see parameters of other Authenticate methods.", "parameters");
				}
			}
		}

		#endregion

		#endregion

		#region ISecureShellClient Members

		#region Methods

		/// <summary>
		/// Authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="password"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string password)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}

			AuthenticateCore(userName, password, null, null, null);
		}

		/// <summary>
		/// Authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="keyboardInteractiveAuthenticationHandler"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
		{
			Authenticate(userName, null, keyboardInteractiveAuthenticationHandler);
		}

        /// <summary>
		/// Authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="keyboardInteractiveAuthenticationHandler"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
		{
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (keyboardInteractiveAuthenticationHandler == null)
            {
                throw new ArgumentNullException("keyboardInteractiveAuthenticationHandler");
            }

            AuthenticateCore(userName, password, null, keyboardInteractiveAuthenticationHandler, null);
        }

		/// <summary>
		/// Authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKeyFilePath">Path to the file contained the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyFilePath"/> file.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="privateKeyFilePath"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string privateKeyFilePath, string passphrase)
		{
			if (privateKeyFilePath == null)
			{
				throw new ArgumentNullException("privateKeyFilePath");
			}
			this.Authenticate(userName, null, privateKeyFilePath, passphrase);
		}

		/// <summary>
		/// Authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKeyStream">A stream contains the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyStream"/> stream.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="privateKeyStream"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, Stream privateKeyStream, string passphrase)
		{
			if (privateKeyStream == null)
			{
				throw new ArgumentNullException("privateKeyStream");
			}
			this.Authenticate(userName, null, privateKeyStream, passphrase);
		}

		/// <summary>
		/// Authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyFilePath">Path to the file contained the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyFilePath"/> file.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string, or both <paramref name="password"/> and <paramref name="privateKeyFilePath"/> are null reference.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> parameter is a null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string password, string privateKeyFilePath, string passphrase)
		{
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
			if (userName.Length == 0)
			{
				throw new ArgumentException("Argument cannot be empty.", "userName");
			}
			if (password == null && privateKeyFilePath == null)
			{
				throw new ArgumentException("Either private key or password must be specified.");
			}

			SecureShellPrivateKey key = null;
			if (privateKeyFilePath != null)
			{
				key = new SecureShellPrivateKey(privateKeyFilePath, passphrase);
			}
			AuthenticateCore(userName, password, key, null, null);
		}

		/// <summary>
		/// Authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyStream">A stream contains the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyStream"/> stream.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string, or both <paramref name="password"/> and <paramref name="privateKeyStream"/> are null reference.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> parameter is a null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string password, Stream privateKeyStream, string passphrase)
		{
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyStream == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            SecureShellPrivateKey key = null;
            if (privateKeyStream != null)
            {
                key = new SecureShellPrivateKey(privateKeyStream, passphrase);
            }
            AuthenticateCore(userName, password, key, null, null);
		}

		/// <summary>
		/// Authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="userName"/> or <paramref name="privateKey"/> parameters are null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, SecureShellPrivateKey privateKey)
		{
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (privateKey == null)
		    {
                throw new ArgumentNullException("privateKey");
		    }
            AuthenticateCore(userName, null, privateKey, null, null);
		}

		/// <summary>
		/// Authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <exception cref="InvalidOperationException">Component is not connected to the server or
		/// authentication is already in progress.</exception>
		/// <exception cref="ArgumentException"><paramref name="userName"/> parameter is an empty string, or both <paramref name="password"/> and <paramref name="privateKey"/> are null reference.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="userName"/> parameter is a null reference.</exception>
		/// <exception cref="SecureShellException">Secure Shell protocol error while authenticating to the server.</exception>
		/// <exception cref="UserAuthenticationException">User authentication failed.</exception>
		public void Authenticate(string userName, string password, SecureShellPrivateKey privateKey)
		{
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKey == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }
            AuthenticateCore(userName, password, privateKey, null, null);
		}

		/// <summary>
		/// Authenticates to the server using GSSAPI authentication.
		/// </summary>
		/// <param name="credentials">An instance of the <see cref="SecureShellGssApiCredentials"/> class that
		/// implements the GSSAPI authentication method API.</param>
		public void Authenticate(SecureShellGssApiCredentials credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}

			AuthenticateCore(credentials, null);
		}


		/// <summary>
		/// Reuses an existing connection to the server.
		/// </summary>
		/// <param name="connection">A <see cref="SecureShellConnection"/> object represents a connection to the server.</param>
		/// <exception cref="ArgumentNullException"><paramref name="connection"/> is a null reference.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="connection"/> is not authenticated to the server.</exception>
		/// <remarks>
		/// This method provides the capability for one Secure Shell client to 
		/// use a connection created by another. One application may establish an Secure Shell
		/// connection to a remote host, authenticate to the server, and then
		/// pass the connection to a <see cref="Sftp"/> 
		/// instance without exposing the authentication credentials used to establish the
		/// connection. The connections established in this manner can have different sets of component capabilities. For example, an application with a reference to an 
		/// <see cref="Sftp"/> instance will be able to upload 
		/// and download files, whereas the other application may only have access to an
		///  unauthenticated <see cref="Shell"/> instance.
		/// </remarks>
		public void ReuseConnection(SecureShellConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (!connection.IsAuthenticated)
			{
				throw new InvalidOperationException("Not authenticated to the server.");
			}
			AttachSession(connection, null);
		}

        /// <summary>
        /// Cancels all pending asynchronous operations.
        /// </summary>
        /// <param name="userState">The user supplied state object that was passed to <see cref="FileSystem.CancelAsync"/></param>
        /// <returns>Returns true if cancel is successful, otherwise false is returned.</returns>
        /// <remarks>
        /// If user state object was specified in <see cref="FileSystem.CancelAsync"/> method, only the pending 
        /// operation that belongs to the specified userState will be cancelled, other operations are not 
        /// cancelled.
        /// </remarks>
        public override bool Cancel(object userState)
        {
            // If the component is currently connecting to the server, the connection will terminated,
            // then other operations will be cancelled.
            if (c_J == RemoteFileSystemState.Connecting)
            {
                Disconnect();
            }
            return base.Cancel(userState);
        }

		/// <summary>
		/// Reuses an existing connection to the server.
		/// </summary>
		/// <param name="sshClient">An instance of the <see cref="ISecureShellClient"/> interface such as the <see cref="SecureShellClient"/>
		/// that represents a connection to the server.</param>
		/// <exception cref="ArgumentNullException"><paramref name="sshClient"/> is a null reference.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="sshClient"/> is not authenticated to the server.</exception>
		/// <remarks>
		/// This method provides the capability for one Secure Shell client to 
		/// use a connection created by another. One application may establish an Secure Shell
		/// connection to a remote host, authenticate to the server, and then
		/// pass the connection to a <see cref="Sftp"/> 
		/// instance without exposing the authentication credentials used to establish the
		/// connection. The connections established in this manner can have different sets of component capabilities. For example, an application with a reference to an 
		/// <see cref="Sftp"/> instance will be able to upload 
		/// and download files, whereas the other application may only have access to an
		///  unauthenticated <see cref="Shell"/> instance.
		/// </remarks>
		public void ReuseConnection(ISecureShellClient sshClient)
		{
			if (sshClient == null)
			{
				throw new ArgumentNullException("sshClient");
			}
			if (!sshClient.IsAuthenticated)
			{
                throw new InvalidOperationException("Not authenticated to the server.");
			}
			AttachSession(sshClient.Connection, null);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Secure Shell connection created by this component.
		/// </summary>
		/// <value>A connection to the server created by the component.</value>
        /// <exception cref="InvalidOperationException">Not connected to the server.</exception>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SecureShellConnection Connection
        {
            get
            {
                lock (c_Q)
                {
                    if (c_HRD == null)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    return c_HRD;
                }
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (!value.IsAuthenticated)
                {
                    throw new InvalidOperationException("Not authenticated to the server.");
                }
                AttachSession(value, null);
            }
        }

        /// <summary>
        /// Returns a string that identifies the server.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ServerId
        {
            get
            {
                return c_HRD.ServerIdentification;
            }
        }

        /// <summary>
        /// Returns an enum value that identifies the SFTP server.
        /// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SftpServerBrand ServerBrand
        {
            get
            {
                return c_D0W;
            }
        }

		/// <summary>
		/// Gets the fingerprint of the remote host's key.
		/// </summary>
		/// <value>A string representing the fingerprint of the remote host's key.</value>
        /// <exception cref="InvalidOperationException">Not connected to the server.</exception>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HostKey
        {
            get
            {
                lock (c_Q)
                {
                    if (c_HRD == null)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    return c_HRD.Fingerprint.ToString();
                }
            }
        }
		#endregion

		#region Events

		/// <summary>
		/// Occurs after a ChangePasswordAsync operation completes.
		/// </summary>
		[Description("Occurs after a ChangePasswordAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> ChangePasswordCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kp += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kp -= value;
			}
		}

		/// <summary>
		/// Raises the ChangePasswordCompleted event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnChangePasswordCompleted(object sender, ExtendedAsyncCompletedEventArgs<SecureShellChangePasswordResult> e)
		{
			ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> handler = kp;
			if( handler != null)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Occurs after a AuthenticateAsync operation completes.
		/// </summary>
		[Description("Occurs after a AuthenticateAsync operation completes.")]
		public event AsyncCompletedEventHandler AuthenticateCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kq += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kq -= value;
			}
		}

		/// <summary>
		/// Raises the AuthenticateCompleted event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnAuthenticateCompleted(object sender, AsyncCompletedEventArgs e)
		{
			AsyncCompletedEventHandler handler = kq;
			if( handler != null)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Occurs after a ConnectAsync operation completes.
		/// </summary>
		[Description("Occurs after a ConnectAsync operation completes.")]
		public event AsyncCompletedEventHandler ConnectCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kr += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kr -= value;
			}
		}

		/// <summary>
		/// Raises the ConnectCompleted event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnConnectCompleted(object sender, AsyncCompletedEventArgs e)
		{
			AsyncCompletedEventHandler handler = kr;
			if( handler != null)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Occurs after a DisconnectAsync operation completes.
		/// </summary>
		[Description("Occurs after a DisconnectAsync operation completes.")]
		public event AsyncCompletedEventHandler DisconnectCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ks += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ks -= value;
			}
		}

		/// <summary>
		/// Raises the DisconnectCompleted event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnDisconnectCompleted(object sender, AsyncCompletedEventArgs e)
		{
			AsyncCompletedEventHandler handler = ks;
			if( handler != null)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Occurs after a ReuseConnectionAsync operation completes.
		/// </summary>
		[Description("Occurs after a ReuseConnectionAsync operation completes.")]
		public event AsyncCompletedEventHandler ReuseConnectionCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kt += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kt -= value;
			}
		}

		/// <summary>
		/// Raises the ReuseConnectionCompleted event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnReuseConnectionCompleted(object sender, AsyncCompletedEventArgs e)
		{
			AsyncCompletedEventHandler handler = kt;
			if( handler != null)
			{
				handler(sender, e);
			}
		}


		/// <summary>
		/// Occurs when a banner message is received from the server.
		/// </summary>
		[Description("Occurs when a banner message is received from the server.")]
		public event EventHandler<BannerEventArgs> Banner
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ku += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ku -= value;
			}
		}

		/// <summary>
		/// Raises the Banner event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnBanner(object sender, BannerEventArgs e)
		{
			EventHandler<BannerEventArgs> handler = ku;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		/// <summary>
		/// Occurs when a fingerprint is received from the server and needs to be validated.
		/// </summary>
		[Description("Occurs when a fingerprint is received from the server and needs to be validated.")]
		public event EventHandler<HostKeyVerifyingEventArgs> HostKeyVerifying
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kv += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kv -= value;
			}
		}

		/// <summary>
		/// Raises the HostKeyVerifying event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnHostKeyVerifying(object sender, HostKeyVerifyingEventArgs e)
		{
			EventHandler<HostKeyVerifyingEventArgs> handler = kv;
			if (handler != null)
			{
				handler(this, e);
			}
			else
			{
				e.Accept = false;
			}
		}

		/// <summary>
		/// Occurs when an authentication request is received from the server that cannot be answered programatically.
		/// </summary>
		[Description("Occurs when an authentication request is received from the server that cannot be answered programatically.")]
		public event KeyboardInteractiveAuthenticationEventHandler KeyboardInteractiveAuthentication
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kw += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kw -= value;
			}
		}

		/// <summary>
		/// Raises the KeyboardInteractiveAuthentication event. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnKeyboardInteractiveAuthentication(object sender, KeyboardInteractiveAuthenticationEventArgs e)
		{
			KeyboardInteractiveAuthenticationEventHandler handler = kw;
			if (handler != null)
			{
				handler(this, e);
			}
			else
			{
				e.Ignore();
			}
		}
		
		/// <summary>
		/// Occurs when user's password need to be changed.
		/// </summary>
		[Description("Occurs when user's password need to be changed.")]
		public event EventHandler<PasswordChangeRequestEventArgs> PasswordChangeRequest
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kx += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kx -= value;
			}
		}

		/// <summary>
		/// Raises the PasswordChangeRequest event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnPasswordChangeRequest(object sender, PasswordChangeRequestEventArgs e)
		{
			EventHandler<PasswordChangeRequestEventArgs> handler = kx;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Occurs when a command has been sent to or a response has been received from the server.
		/// </summary>
		[Description("Occurs when a command has been sent to or a response has been received from the server.")]
		public event EventHandler<CommandResponseEventArgs> CommandResponse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ky += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ky -= value;
			}
		}

		/// <summary>
		/// Raises the CommandResponse event. 
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnCommandResponse(CommandResponseEventArgs e)
		{
			AsyncHelper.RaiseEvent(ky, this, e);
		}

		#endregion

		#region Async

		/// <summary>
		/// Starts an asynchronous operation to change an expired password.
		/// </summary>
		/// <param name="userName">User name of account.</param>
		/// <param name="oldPassword">Old password of account.</param>
		/// <param name="newPassword">New password of account.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ChangePassword method. If the operation completes successfully, 
		/// the ChangePasswordCompletedHandler method will be called. If the operation encounters
		/// an error, the ChangePasswordCompletedHandler method passes a SshException into the та>Error property of its
		/// event argument.</remarks>
		public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword, string newPassword, ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> callback, object userState)
		{
            return AsyncHelper.Start<SecureShellChangePasswordResult>(this, callback, userState, 
                  m_DISPATCHER, 5, userName, oldPassword, newPassword);
		}

		/// <summary>
		/// Starts an asynchronous operation to change an expired password.
		/// </summary>
		/// <param name="userName">User name of account.</param>
		/// <param name="oldPassword">Old password of account.</param>
		/// <param name="newPassword">New password of account.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ChangePassword method. If the operation completes successfully, 
		/// the ChangePasswordCompleted event will be raised. If the operation encounters
		/// an error, the ChangePasswordCompleted event passes a SshException into the та>Error property of its
		/// event argument.</remarks>
		public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword, string newPassword, object userState)
		{
			return ChangePasswordAsync(userName, oldPassword, newPassword, new ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult>(OnChangePasswordCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to change an expired password.
		/// </summary>
		/// <param name="userName">User name of account.</param>
		/// <param name="oldPassword">Old password of account.</param>
		/// <param name="newPassword">New password of account.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ChangePassword method. If the operation completes successfully, 
		/// the ChangePasswordCompleted event will be raised. If the operation encounters
		/// an error, the ChangePasswordCompleted event passes a SshException into the та>Error property of its
		/// event argument.</remarks>
		public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword, string newPassword)
		{
			return ChangePasswordAsync(userName, oldPassword, newPassword, new ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult>(OnChangePasswordCompleted), null);
		}
		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using GSSAPI authentication.
		/// </summary>
		/// <param name="credentials">An instance of the <see cref="SecureShellGssApiCredentials"/> class that
		/// implements the GSSAPI authentication method API.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials, AsyncCompletedEventHandler callback, object userState)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}

			return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 7, credentials);
		}

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using GSSAPI authentication.
		/// </summary>
		/// <param name="credentials">An instance of the <see cref="SecureShellGssApiCredentials"/> class that
		/// implements the GSSAPI authentication method API.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials, object userState)
		{
			return AuthenticateAsync(credentials, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using GSSAPI authentication.
		/// </summary>
		/// <param name="credentials">An instance of the <see cref="SecureShellGssApiCredentials"/> class that
		/// implements the GSSAPI authentication method API.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials)
		{
			return AuthenticateAsync(credentials, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
		}

        /// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (keyboardInteractiveAuthenticationHandler == null)
            {
                throw new ArgumentNullException("keyboardInteractiveAuthenticationHandler");
            }

            return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 6, userName, password, null, keyboardInteractiveAuthenticationHandler);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler, object userState)
        {
            return AuthenticateAsync(userName, password, keyboardInteractiveAuthenticationHandler, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            return AuthenticateAsync(userName, password, keyboardInteractiveAuthenticationHandler, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler, AsyncCompletedEventHandler callback, object userState)
        {
            return AuthenticateAsync(userName, null, keyboardInteractiveAuthenticationHandler, callback, userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler, object userState)
        {
            return AuthenticateAsync(userName, keyboardInteractiveAuthenticationHandler, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">The event handler that
		/// generates responses to the interactive requests.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            return AuthenticateAsync(userName, keyboardInteractiveAuthenticationHandler, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKey == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }
            return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 6, userName, password, privateKey, null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey, object userState)
        {
            return AuthenticateAsync(userName, password, privateKey, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey)
        {
            return AuthenticateAsync(userName, password, privateKey, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey, AsyncCompletedEventHandler callback, object userState)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 6, userName, null, privateKey, null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey, object userState)
        {
            return AuthenticateAsync(userName, privateKey, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="privateKey">A private key that pairs the local host's public key.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey)
        {
            return AuthenticateAsync(userName, privateKey, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyFilePath">Path to the file contained the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyFilePath"/> file.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath, string passphrase, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyFilePath == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            return AuthenticateAsync(userName, password, privateKeyFilePath != null ? new SecureShellPrivateKey(privateKeyFilePath, passphrase) : null, callback, userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyFilePath">Path to the file contained the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyFilePath"/> file.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath, string passphrase, object userState)
        {
            return AuthenticateAsync(userName, password, privateKeyFilePath, passphrase, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyFilePath">Path to the file contained the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyFilePath"/> file.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath, string passphrase)
        {
            return AuthenticateAsync(userName, password, privateKeyFilePath, passphrase, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyStream">A stream contains the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyStream"/> stream.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream, string passphrase, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyStream == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            return AuthenticateAsync(userName, password, privateKeyStream != null ? new SecureShellPrivateKey(privateKeyStream, passphrase) : null, callback, userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyStream">A stream contains the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyStream"/> stream.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream, string passphrase, object userState)
        {
            return AuthenticateAsync(userName, password, privateKeyStream, passphrase, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using private key or password user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="privateKeyStream">A stream contains the private key that pairs the local host's public key.</param>
		/// <param name="passphrase">Passphrase of the <paramref name="privateKeyStream"/> stream.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream, string passphrase)
        {
            return AuthenticateAsync(userName, password, privateKeyStream, passphrase, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompletedHandler method will be called. If the operation encounters
		/// an error, the AuthenticateCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, AsyncCompletedEventHandler callback, object userState)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 6, userName, password, null, null);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, object userState)
        {
            return AuthenticateAsync(userName, password, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

		/// <summary>
		/// Starts an asynchronous operation to authenticate to the server using the password-based user authentication.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password for the account.</param>		
		/// <remarks>
		/// This method is the asynchronous version of the Authenticate method. If the operation completes successfully, 
		/// the AuthenticateCompleted event will be raised. If the operation encounters
		/// an error, the AuthenticateCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password)
        {
            return AuthenticateAsync(userName, password, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

		/// <summary>
		/// Starts an asynchronous operation to establish a TCP connection to the server.
		/// </summary>
		/// <param name="serverName">Address or host name of the server.</param>
		/// <param name="serverPort">Port number of the server.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Connect method. If the operation completes successfully, 
		/// the ConnectCompletedHandler method will be called. If the operation encounters
		/// an error, the ConnectCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, AsyncCompletedEventHandler callback, object userState)
		{
			ValidateServerArgument(ref serverName, serverPort);

			return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 8, serverName, serverPort);
		}

		/// <summary>
		/// Starts an asynchronous operation to establish a TCP connection to the server.
		/// </summary>
		/// <param name="serverName">Address or host name of the server.</param>
		/// <param name="serverPort">Port number of the server.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Connect method. If the operation completes successfully, 
		/// the ConnectCompleted event will be raised. If the operation encounters
		/// an error, the ConnectCompleted event passes a SshException into the !Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, object userState)
		{
			return ConnectAsync(serverName, serverPort, new AsyncCompletedEventHandler(OnConnectCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to establish a TCP connection to the server.
		/// </summary>
		/// <param name="serverName">Address or host name of the server.</param>
		/// <param name="serverPort">Port number of the server.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Connect method. If the operation completes successfully, 
		/// the ConnectCompleted event will be raised. If the operation encounters
		/// an error, the ConnectCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort)
		{
			return ConnectAsync(serverName, serverPort, new AsyncCompletedEventHandler(OnConnectCompleted), null);
		}

		/// <summary>
		/// Starts an asynchronous operation to disconnect from the server.
		/// </summary>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Disconnect method. If the operation completes successfully, 
		/// the DisconnectCompletedHandler method will be called. If the operation encounters
		/// an error, the DisconnectCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult DisconnectAsync(AsyncCompletedEventHandler callback, object userState)
		{
			return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 9);
		}

		/// <summary>
		/// Starts an asynchronous operation to disconnect from the server.
		/// </summary>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the Disconnect method. If the operation completes successfully, 
		/// the DisconnectCompleted event will be raised. If the operation encounters
		/// an error, the DisconnectCompleted event passes a SshException into the !Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult DisconnectAsync(object userState)
		{
			return DisconnectAsync(new AsyncCompletedEventHandler(OnDisconnectCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to disconnect from the server.
		/// </summary>		
		/// <remarks>
		/// This method is the asynchronous version of the Disconnect method. If the operation completes successfully, 
		/// the DisconnectCompleted event will be raised. If the operation encounters
		/// an error, the DisconnectCompleted event passes a SshException into the !Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult DisconnectAsync()
		{
			return DisconnectAsync(new AsyncCompletedEventHandler(OnDisconnectCompleted), null);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="connection">A <see cref="SecureShellConnection"/> object represents a connection to the server.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompletedHandler method will be called. If the operation encounters
		/// an error, the ReuseConnectionCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection, AsyncCompletedEventHandler callback, object userState)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			return AsyncHelper.Start(this, callback, userState, m_DISPATCHER, 10, connection);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="connection">A <see cref="SecureShellConnection"/> object represents a connection to the server.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompleted event will be raised. If the operation encounters
		/// an error, the ReuseConnectionCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection, object userState)
		{
			return ReuseConnectionAsync(connection, new AsyncCompletedEventHandler(OnReuseConnectionCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="connection">A <see cref="SecureShellConnection"/> object represents a connection to the server.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompleted event will be raised. If the operation encounters
		/// an error, the ReuseConnectionCompleted event passes a SshException into the !Error property.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection)
		{
			return ReuseConnectionAsync(connection, new AsyncCompletedEventHandler(OnReuseConnectionCompleted), null);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="sshClient">A <see cref="ISecureShellClient"/> interface represents a connection to the server.</param>
		/// <param name="callback">Callback to execute upon completion.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompletedHandler method will be called. If the operation encounters
		/// an error, the ReuseConnectionCompletedHandler method passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient, AsyncCompletedEventHandler callback, object userState)
		{
			if (sshClient == null)
			{
				throw new ArgumentNullException("sshClient");
			}
			if (!sshClient.IsAuthenticated)
			{
                throw new InvalidOperationException("Not authenticated to the server.");
			}

			return ReuseConnectionAsync(sshClient.Connection, callback, userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="sshClient">A <see cref="ISecureShellClient"/> interface represents a connection to the server.</param>
		/// <param name="userState">User supplied state object.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompleted event will be raised. If the operation encounters
		/// an error, the ReuseConnectionCompleted event passes a SshException into the !Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient, object userState)
		{
			return ReuseConnectionAsync(sshClient, new AsyncCompletedEventHandler(OnReuseConnectionCompleted), userState);
		}

		/// <summary>
		/// Starts an asynchronous operation to use an existing connection to the server.
		/// </summary>
		/// <param name="sshClient">A <see cref="ISecureShellClient"/> interface represents a connection to the server.</param>
		/// <remarks>
		/// This method is the asynchronous version of the ReuseConnection method. If the operation completes successfully,
		/// the ReuseConnectionCompleted event will be raised. If the operation encounters
		/// an error, the ReuseConnectionCompleted event passes a SshException into the та>Error property
		/// of its event argument.</remarks>
		public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient)
		{
			return ReuseConnectionAsync(sshClient, new AsyncCompletedEventHandler(OnReuseConnectionCompleted), null);
		}
		#endregion

		#endregion
	}

}
