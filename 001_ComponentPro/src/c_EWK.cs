using System.ComponentModel;
using ComponentPro.IO;

/// <summary>
/// State of one listing: the operation it runs for (raised with each listed item) and whether a
/// cancel has been asked for (non-zero).
/// </summary>
internal sealed class c_EWK
{
	private readonly FileSystem fileSystem;

	public readonly AsyncOperation Arguments;

	public c_EWK(FileSystem fileSystem, AsyncOperation asyncOp)
	{
		this.fileSystem = fileSystem;
		Arguments = asyncOp;
	}

	public int CancelTokenSource
	{
		get { return fileSystem.IsCanceling(Arguments) ? 1 : 0; }
	}
}
