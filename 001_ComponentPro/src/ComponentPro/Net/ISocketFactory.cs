namespace ComponentPro.Net
{
	/// <summary>
	/// Represents a ISocket implementation factory.
	/// </summary>
	public interface ISocketFactory {
		/// <summary>
		/// Creates a new ISocket instance
		/// </summary>
		/// <returns></returns>
		ISocket CreateSocket ();
	}
}
