using System;

namespace ComponentPro.Net
{
	/// <summary>
	/// Defines a minimum set of members for an SSH (Secure SHell) client
	/// </summary>
	public interface ISecureShellClient {
		/// <summary>
		/// Authenticate with GssApi credentials
		/// </summary>
		/// <param name="gssApiAuthenticationSettings">GssApi authentication settings</param>
		void Authenticate (SecureShellGssApiCredentials gssApiAuthenticationSettings);
		/// <summary>
		/// Authenticate with keyboard interactive authentication
		/// </summary>
		/// <param name="userName">User name</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">Event handler for keyboard interactive authentication, if NULL, keyboard interactive authentication won't be used.</param>
		void Authenticate (string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler);
		/// <summary>
		/// Authenticate with password and keyboard interactive authentication
		/// </summary>
		/// <param name="userName">User name</param>
		/// <param name="password">Password</param>
		/// <param name="keyboardInteractiveAuthenticationHandler">Event handler for keyboard interactive authentication, if NULL, keyboard interactive authentication won't be used.</param>
		void Authenticate (string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler);
		/// <summary>
		/// Authenticate with private key
		/// </summary>
		/// <param name="userName">User name</param>
		/// <param name="password">Password</param>
		/// <param name="privateKey">Private key for public key authentication</param>
		void Authenticate (string userName, string password, SecureShellPrivateKey privateKey);
		/// <summary>
		/// Authenticate with private key
		/// </summary>
		/// <param name="userName">User name</param>
		/// <param name="privateKey">Private key for public key authentication</param>
		void Authenticate (string userName, SecureShellPrivateKey privateKey);
		/// <summary>
		/// Authenticate with password
		/// </summary>
		/// <param name="userName">User name</param>
		/// <param name="password">Password</param>
		void Authenticate (string userName, string password);
		/// <summary>
		/// Change password for the specified user name.
		/// </summary>
		/// <param name="userName">User name of the account that password will be changed</param>
		/// <param name="oldPassword">Old password</param>
		/// <param name="newPassword">New password</param>
		/// <returns></returns>
		SecureShellChangePasswordResult ChangePassword (string userName, string oldPassword, string newPassword);

		/// <summary>
		/// Keep-alive the SSH connection
		/// </summary>
		void KeepAlive ();
		/// <summary>
		/// Reuse the specified SSH connection
		/// </summary>
		/// <param name="connection">SSH connection</param>
		void ReuseConnection (SecureShellConnection connection);
		/// <summary>
		/// Reuse connection of another SSH client object.
		/// </summary>
		/// <param name="sshClient">Another SSH client object</param>
		void ReuseConnection (ISecureShellClient sshClient);


		/// <summary>
		/// Banner carries the text the server sends before login.
		/// </summary>
		event EventHandler<BannerEventArgs> Banner;
		/// <summary>
		/// Raised so the caller can accept or reject the server's host key before the session
		/// proceeds.
		/// </summary>
		event EventHandler<HostKeyVerifyingEventArgs> HostKeyVerifying;
		/// <summary>
		/// Raised when the server demands a new password during login.
		/// </summary>
		event EventHandler<PasswordChangeRequestEventArgs> PasswordChangeRequest;
		/// <summary>
		/// Used by the Authenticate overloads that take a keyboard-interactive handler.
		/// </summary>
		event KeyboardInteractiveAuthenticationEventHandler KeyboardInteractiveAuthentication;

		/// <summary>
		/// Server SSH ID
		/// </summary>
		string ServerId { get; }
		/// <summary>
		/// Server host key
		/// </summary>
		string HostKey { get; }
		/// <summary>
		/// Indicates whether SSH client has been authenticated
		/// </summary>
		bool IsAuthenticated { get; }
		/// <summary>
		/// SSH connection
		/// </summary>
		SecureShellConnection Connection { get; set; }
	}
}
