/// <summary>
/// Memory stream that collects an encoding; c_A2B returns the bytes written.
/// </summary>
internal class c_Z1B : System.IO.MemoryStream
{
	public byte[] c_A2B()
	{
		return ToArray();
	}
}
