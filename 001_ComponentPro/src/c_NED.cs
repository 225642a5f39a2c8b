using System;

/// <summary>
/// Done handshake message.
/// </summary>
internal class c_NED: c_G6C
{
	/// <summary>
	/// Creates new instance.
	/// </summary>
	public c_NED()
		: base(c_H6C.c_YED)
	{
	}

	/// <summary>
	/// Creates new instance.
	/// </summary>
	public c_NED(byte[] buffers, int start_pos, int length)
		: base(c_H6C.c_YED)
	{
	}

	/// <summary>
	/// Serializes object to byte array.
	/// </summary>
	/// <param name="buffer">Buffer to which to serialize.</param>
	/// <param name="offset">Position in buffer to start copying.</param>
	public override void c_FEA(byte[] buffer, int offset)
	{
		// This message has no body, so only the base header is written.
		base.c_FEA(buffer, offset);
	}

	/// <summary>
	/// Gets length of serialized data.
	/// </summary>
	public override int c_YM
	{
		get
		{
			// Header only: the 4 bytes written by the base.
			return 4;
		}
	}
}
