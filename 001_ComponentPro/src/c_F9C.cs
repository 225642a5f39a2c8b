/*
 * Represents the SSH channel-open confirmation message (code 91). One constructor decodes it from
 * received bytes and throws a SecureShellException for any other type byte. The other constructor
 * builds one to send. c_CHA writes the fields in the same order the decoder reads them.
 */
using System;
using System.Text;
using ComponentPro.Net;

// Message code.
// * @C1@SSH_MSG_CHANNEL_OPEN_CONFIRMATION@ 91
//
// * @S1@byte@SSH_MSG_CHANNEL_OPEN_CONFIRMATION@
// * @S1@uint32@recipient channel@
// * @S1@uint32@sender channel@
// * @S1@uint32@initial window size@
// * @S1@uint32@maximum packet size@
internal class c_F9C : c_QQC
{
	public c_F9C(byte[] data, int offset, int count, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, count, encoding);
		byte packetType;
		if ((packetType = reader.c_SQC()) != 91)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unexpected packet {0}.", packetType));
		}
		recipientChannel = reader.c_O8C();
		senderChannel = reader.c_O8C();
		windowSize = reader.c_O8C();
		maxPacketSize = reader.c_O8C();
	}

	/// <summary>
	/// The offered maximum packet size is capped at 0x1F800. A caller asking for 200000 gets the
	/// cap, while 32768 passes through unchanged.
	/// </summary>
	public c_F9C(UInt32 recipient, UInt32 sender, UInt32 initialWindow, int maxPacket)
	{
		recipientChannel = recipient;
		senderChannel = sender;
		windowSize = initialWindow;
		maxPacketSize = (UInt32)Math.Min(0x1F800, maxPacket); //// 126k = 129024
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)91);
		c_QQC.c_CHA(writer, recipientChannel);
		c_QQC.c_CHA(writer, senderChannel);
		c_QQC.c_CHA(writer, windowSize);
		c_QQC.c_CHA(writer, maxPacketSize);
	}

	/// <summary>
	/// The peer may send any 32-bit value, so sizes above Int32.MaxValue, such as 0xFFFFFFFF, are
	/// clamped to Int32.MaxValue instead of turning negative.
	/// </summary>
	public int c_M9C
	{
		get
		{
			if (maxPacketSize <= Int32.MaxValue)
			{
				return (int)maxPacketSize;
			}
			else
			{
				return Int32.MaxValue;
			}
		}
	}

	/// <summary>
	/// MaximumPacketSize, SenderChannel and InitialWindowSize return the same values as c_M9C,
	/// c_D9C and c_E9C.
	/// </summary>
	public int MaximumPacketSize
	{
		get { return c_M9C; }
	}

	public UInt32 SenderChannel
	{
		get { return senderChannel; }
	}

	public UInt32 InitialWindowSize
	{
		get { return windowSize; }
	}

	public UInt32 c_L9C
	{
		get { return recipientChannel; }
	}

	public UInt32 c_D9C
	{
		get { return senderChannel; }
	}

	public UInt32 c_E9C
	{
		get { return windowSize; }
	}

	private UInt32 windowSize;
	private UInt32 maxPacketSize;
	private UInt32 recipientChannel;
	private UInt32 senderChannel;
}
