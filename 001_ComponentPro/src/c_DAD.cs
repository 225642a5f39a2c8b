/*
 * Outbound SSH message holding a type and a recipient channel. The constructor accepts only five
 * c_EAD values, and c_CHA writes the type byte and then the channel.
 */
using System;

internal class c_DAD : c_QQC
{
	public c_DAD(c_EAD type, UInt32 recipient)
	{
		switch (type)
		{
			case c_EAD.c_FAD:
			case c_EAD.c_GAD:
			case c_EAD.c_HAD:
			case c_EAD.c_JAD:
			case c_EAD.c_KAD:
				messageType = type;
				recipientChannel = recipient;
				break;
			default:
				throw new NotSupportedException();
		}
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)messageType);
		c_QQC.c_CHA(writer, recipientChannel);
	}

	private c_EAD messageType;
	private UInt32 recipientChannel;
}
