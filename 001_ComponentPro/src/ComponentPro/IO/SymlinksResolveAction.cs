namespace ComponentPro.IO
{
	/// <summary>
	/// Symlink resolve actions taken when a symbolic link is found while listing directory or transferring files
	/// </summary>
	public enum SymlinksResolveAction {
		/// <summary>
		/// Follow symlinks
		/// </summary>
		Follow,
		/// <summary>
		/// Follow symlinks and ignore detected recursive symbolic links
		/// </summary>
		FollowAndIgnoreRecursiveSymlinks,
		/// <summary>
		/// Skip symlinks
		/// </summary>
		Skip,
		/// <summary>
		/// Confirm action with user in file transfer methods.  An error occur in listing methods.
		/// </summary>
		Confirm,
		/// <summary>
		/// Follow symlinks without confirmation; a recursive symbolic link is an error
		/// </summary>
		ThrowError
	}
}
