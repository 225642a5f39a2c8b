/*
 * Builds an SSH channel data message (code 94) to send. It keeps a reference to the caller's array
 * segment, so those bytes must stay unchanged until c_CHA writes the type, the recipient and the
 * data.
 */
using System;
using ComponentPro.Net;

// Message code.
// * @C1@SSH_MSG_CHANNEL_DATA@ 94
//
// * @S1@byte@SSH_MSG_CHANNEL_DATA@
// * @S1@uint32@recipient channel@
// * @S1@string@data@
internal class c_J8C : c_QQC
{
	public c_J8C(UInt32 recipient, byte[] data, int offset, int count)
	{
		recipientChannel = recipient;
		buffer = data;
		bufferOffset = offset;
		bufferCount = count;
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)94);
		c_QQC.c_CHA(writer, recipientChannel);
		c_QQC.c_CHA(writer, buffer, bufferOffset, bufferCount, false);
	}

	private byte[] buffer;
	private int bufferCount;
	private int bufferOffset;
	private UInt32 recipientChannel;
}
