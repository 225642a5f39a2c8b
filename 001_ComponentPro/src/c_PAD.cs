/*
 * Represents the SSH channel window-adjust message (code 93). It is either built to send or
 * decoded from received bytes, with a SecureShellException for any other type byte. c_CHA writes
 * the type, the recipient channel and the byte count in the order the decoder reads them.
 */
using System;
using System.Globalization;
using System.Text;
using ComponentPro.Net;

// Message code.
// * @C1@SSH_MSG_CHANNEL_WINDOW_ADJUST@ 93
//
// * @S1@byte@SSH_MSG_CHANNEL_WINDOW_ADJUST@
// * @S1@uint32@recipient channel@
// * @S1@uint32@bytes to add@
internal class c_PAD : c_QQC
{
	public c_PAD(UInt32 recipient, UInt32 bytes)
	{
		recipientChannel = recipient;
		bytesToAdd = bytes;
	}

	public c_PAD(byte[] data, int offset, int count, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, count, encoding);
		byte packetType = reader.c_SQC();
		if (packetType != 93)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture,
				"Unexpected packet {0}.", packetType));
		}
		recipientChannel = reader.c_O8C();
		bytesToAdd = reader.c_O8C();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)93);
		c_QQC.c_CHA(writer, recipientChannel);
		c_QQC.c_CHA(writer, bytesToAdd);
	}

	/// <summary>
	/// BytesToAdd and c_SAD return the same field.
	/// </summary>
	public UInt32 BytesToAdd
	{
		get { return bytesToAdd; }
	}

	public UInt32 c_SAD
	{
		get { return bytesToAdd; }
	}

	public UInt32 c_L9C
	{
		get { return recipientChannel; }
	}

	private UInt32 bytesToAdd;
	private UInt32 recipientChannel;
}
