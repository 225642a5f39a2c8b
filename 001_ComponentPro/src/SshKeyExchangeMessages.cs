
using System;
using System.Globalization;
using System.Text;
using ComponentPro.Net;
using ComponentPro.Security.Cryptography;

/// <summary>
/// How a message is read; SSH-2 has the one format.
/// </summary>
internal enum SshMessageFormat
{
	Default
}

/// <summary>
/// SSH_MSG_KEXDH_INIT (30), or with code 32 SSH_MSG_KEX_DH_GEX_INIT: the client's public value e.
/// </summary>
internal class KexDhInitMessage : c_QQC
{
	private readonly byte code;
	private readonly byte[] value;

	public KexDhInitMessage(byte[] value)
		: this((byte)SshMessageType.KexDhInit, value)
	{
	}

	public KexDhInitMessage(byte code, byte[] value)
		: base(code)
	{
		this.code = code;
		this.value = value;
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, code);
		c_QQC.c_CHA(writer, value, false);
	}
}

/// <summary>
/// SSH_MSG_KEXDH_REPLY (31) or SSH_MSG_KEX_DH_GEX_REPLY (33): the host key blob, the server's
/// public value f (kept as its mpint bytes) and the signature blob.
/// </summary>
internal class KexDhReplyMessage
{
	private readonly byte[] hostKey;
	private readonly byte[] serverValue;
	private readonly byte[] signature;

	public KexDhReplyMessage(byte[] data, int offset, int length, SshMessageFormat format)
	{
		c_RQC reader = new c_RQC(data, offset, length, Encoding.ASCII);
		byte b = reader.c_SQC();
		if (b != (byte)SshMessageType.KexDhReply && b != (byte)SshMessageType.KexDhGexReply)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", b));
		}
		hostKey = reader.c_DHD();
		serverValue = reader.c_JHD(false);
		signature = reader.c_DHD();
	}

	public byte[] GetHostKey()
	{
		return hostKey;
	}

	public byte[] GetServerValue()
	{
		return serverValue;
	}

	public byte[] GetSignature()
	{
		return signature;
	}
}

/// <summary>
/// SSH_MSG_KEY_DH_GEX_REQUEST (34): the minimal, preferred and maximal group size in bits.
/// </summary>
internal class KexDhGexRequestMessage : c_QQC
{
	private readonly uint min;
	private readonly uint preferred;
	private readonly uint max;

	public KexDhGexRequestMessage(uint min, uint preferred, uint max)
		: base((byte)SshMessageType.KexDhGexRequest)
	{
		this.min = min;
		this.preferred = preferred;
		this.max = max;
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)SshMessageType.KexDhGexRequest);
		c_QQC.c_CHA(writer, min);
		c_QQC.c_CHA(writer, preferred);
		c_QQC.c_CHA(writer, max);
	}
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_GROUP (31): the prime p and the generator g (mpint bytes as received).
/// </summary>
internal class KexDhGexGroupMessage
{
	public readonly byte[] Prime;
	public readonly byte[] Generator;

	public KexDhGexGroupMessage(byte[] data, int offset, int length)
	{
		c_RQC reader = new c_RQC(data, offset, length, Encoding.ASCII);
		byte b = reader.c_SQC();
		if (b != (byte)SshMessageType.KexDhGexGroup)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", b));
		}
		Prime = reader.c_JHD(false);
		Generator = reader.c_JHD(false);
	}
}

/// <summary>
/// SSH_MSG_DISCONNECT (1): reason code, description and language tag.
/// </summary>
internal class DisconnectMessage : c_QQC
{
	public readonly c_TQC ReasonCode;
	public readonly string Description;

	public DisconnectMessage(c_TQC reasonCode, string description)
		: base((byte)SshMessageType.Disconnect)
	{
		ReasonCode = reasonCode;
		Description = description;
	}

	public DisconnectMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		reader.c_SQC();
		ReasonCode = (c_TQC)reader.c_O8C();
		Description = reader.c_WQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)SshMessageType.Disconnect);
		c_QQC.c_CHA(writer, (uint)ReasonCode);
		c_QQC.c_CHA(writer, Description);
		c_QQC.c_CHA(writer, "");
	}
}

/// <summary>
/// SSH_MSG_DEBUG (4): always-display flag, message and language tag.
/// </summary>
internal class DebugMessage
{
	public readonly bool AlwaysDisplay;
	public readonly string Message;

	public DebugMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		reader.c_SQC();
		AlwaysDisplay = reader.c_VQC();
		Message = reader.c_WQC();
	}
}

internal enum SshHashType
{
	Sha1
}

/// <summary>
/// Makes writers that hash what is written to them; SHA-1 is the one type callers name.
/// </summary>
internal class SshHash
{
	public SshHash(SshHashType type)
	{
	}

	public SshHashWriter CreateWriter()
	{
		return new SshHashWriter(new c_HMB(c_MMB.c_LMB).c_UMB());
	}
}

internal class SshHashWriter
{
	private c_KMB hash;

	public SshHashWriter(c_KMB hash)
	{
		this.hash = hash;
		hash.c_RG();
	}

	public void Write(byte[] data, int offset, int count)
	{
		hash.c_SG(data, offset, count);
	}

	public byte[] ComputeHash()
	{
		return hash.c_VMB();
	}

	public void Close()
	{
		hash = null;
	}
}

/// <summary>
/// The fixed groups: the key size picks Oakley group 2 (1024 bits) or group 14 (2048 bits).
/// </summary>
internal enum DiffieHellmanGroup
{
	Default
}

/// <summary>
/// One side of a Diffie-Hellman agreement: a key pair in a fixed group or a given group, its
/// public value and the shared secret with the peer's public value.
/// </summary>
internal class DiffieHellmanKeyAgreement : IDisposable
{
	private DiffieHellmanManaged dh;

	public void GenerateKeyPair(DiffieHellmanGroup group, int keySize)
	{
		dh = new DiffieHellmanManaged(keySize);
	}

	public void GenerateKeyPair(byte[] prime, byte[] generator)
	{
		dh = new DiffieHellmanManaged();
		DiffieHellmanParameters parameters = new DiffieHellmanParameters();
		parameters.P = prime;
		parameters.G = generator;
		dh.c_KXA(parameters);
	}

	/// <summary>
	/// The own public value; the argument is not used.
	/// </summary>
	public byte[] CreateKeyExchange(byte[] data)
	{
		return dh.c_ZEA();
	}

	public byte[] ComputeSharedSecret(byte[] otherValue)
	{
		return dh.c_QXA(otherValue, false);
	}

	public void Dispose()
	{
		if (dh != null)
			((IDisposable)dh).Dispose();
		dh = null;
	}
}
