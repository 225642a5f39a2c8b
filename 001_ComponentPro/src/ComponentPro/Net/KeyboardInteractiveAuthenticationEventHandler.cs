namespace ComponentPro.Net
{
	/// <summary>
	/// Represents the method that will handle the KeyboardInteractiveAuthentication event of an SecureShellClient
	/// </summary>
	/// <param name="sender">source of the event</param>
	/// <param name="e">A KeyboardInteractiveAuthenticationEventArgs that contains event data</param>
	public delegate void KeyboardInteractiveAuthenticationEventHandler (
		object sender,
		KeyboardInteractiveAuthenticationEventArgs e);
}
