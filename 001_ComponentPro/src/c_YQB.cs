using System.IO;

/// <summary>
/// Base of the remote file streams: closing the stream runs c_PSB once.
/// </summary>
internal abstract class c_YQB : Stream
{
	private bool closed;

	/// <summary>
	/// Releases what the stream holds; called once, on the first Close or Dispose.
	/// </summary>
	protected virtual void c_PSB()
	{
	}

	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing && !closed)
			{
				closed = true;
				c_PSB();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
}
