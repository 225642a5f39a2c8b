/*
 * Represents the SSH channel-open failure message (code 92). It is either built locally with an
 * empty language tag or decoded from received bytes, and a different type byte raises a
 * SecureShellException. c_CHA writes the recipient, reason, description and language tag in the
 * order the decoding constructor reads them.
 */
using System;
using System.Text;
using ComponentPro.Net;

// Message code.
// * @C1@SSH_MSG_CHANNEL_OPEN_FAILURE@ 92
//
// * @S1@byte@SSH_MSG_CHANNEL_OPEN_FAILURE@
// * @S1@uint32@recipient channel@
// * @S1@uint32@code@
// * @S1@string@additional text@
// * @S1@string@language tag (as defined in RFC-1766)@
internal class c_N9C : c_QQC
{
	public c_N9C(UInt32 recipient, UInt32 reason, string text)
	{
		recipientChannel = recipient;
		reasonCode = reason;
		description = text;
		// An empty tag is still sent as an empty string field, so the layout matches what the
		// decoding constructor expects.
		languageTag = "";
	}

	public c_N9C(byte[] data, int offset, int count, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, count, encoding);
		byte packetType;
		if ((packetType = reader.c_SQC()) != 92)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unexpected packet {0}.", packetType));
		}
		recipientChannel = reader.c_O8C();
		reasonCode = reader.c_O8C();
		description = reader.c_WQC();
		languageTag = reader.c_WQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)92);
		c_QQC.c_CHA(writer, recipientChannel);
		c_QQC.c_CHA(writer, reasonCode);
		c_QQC.c_CHA(writer, description);
		c_QQC.c_CHA(writer, languageTag);
	}

	public UInt32 ReasonCode
	{
		get { return reasonCode; }
	}

	/// <summary>
	/// Description and c_Z5C return the same field, as do ReasonCode and c_R9C.
	/// </summary>
	public string Description
	{
		get { return description; }
	}

	public string c_Z5C
	{
		get { return description; }
	}

	public UInt32 c_R9C
	{
		get { return reasonCode; }
	}

	public UInt32 c_L9C
	{
		get { return recipientChannel; }
	}

	private string description;
	private string languageTag;
	private UInt32 reasonCode;
	private UInt32 recipientChannel;
}
