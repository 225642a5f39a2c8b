/*
 * Parses and builds individual protocol packets. Each parsing constructor wraps the bytes in a
 * c_RQC reader, checks that the first byte equals the type code the class's c_CHA writes, and then
 * reads the fields in wire order, throwing SecureShellException if the code does not match. Each
 * c_CHA writes that type byte first and then the fields through the static c_QQC.c_CHA overloads.
 * The file also holds a counter-mode transform that turns a block encryptor into a keystream
 * cipher, and two DeriveBytes classes: one expands a key and seed by chained keyed hashing, the
 * other uses either one such expander or XORs the output of two.
 */
using System;
using System.Text;
using System.Globalization;

using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

using ComponentPro.Net;

/// <summary>
/// Has no fields, so parsing only checks the type byte and writing emits only the byte 21.
/// </summary>
internal class NewKeysMessage : c_QQC
{
	public NewKeysMessage() {
	}

	public NewKeysMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 21)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)21);
	}
}

internal class ServiceAcceptMessage : c_QQC
{
	private string serviceName;

	public ServiceAcceptMessage(string serviceName)
	{
		this.serviceName = serviceName;
	}

	public ServiceAcceptMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 6)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		this.serviceName = reader.c_WQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)6);
		c_QQC.c_CHA(writer, this.serviceName);
	}
}

internal class ServiceRequestMessage : c_QQC
{
	private string serviceName;

	public ServiceRequestMessage(string serviceName)
	{
		this.serviceName = serviceName;
	}

	public ServiceRequestMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 5)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		this.serviceName = reader.c_WQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)5);
		c_QQC.c_CHA(writer, this.serviceName);
	}
}

internal class UnimplementedMessage : c_QQC
{
	private uint sequenceNumber;

	public UnimplementedMessage(uint sequenceNumber)
	{
		this.sequenceNumber = sequenceNumber;
	}

	public UnimplementedMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 3)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		// The sequence number is read as a uint by c_O8C, matching the uint overload that c_CHA
		// uses to write it back.
		this.sequenceNumber = reader.c_O8C();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)3);
		c_QQC.c_CHA(writer, this.sequenceNumber);
	}
}

/// <summary>
/// Can only be parsed; it has no c_CHA override and no constructor for building one.
/// </summary>
internal class BannerMessage : c_QQC
{
	private string message;

	public BannerMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 53)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		string input = reader.c_WQC();
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < input.Length; i++)
		{
			char c = input[i];
			if ((c >= ' ' && c != '\u007f') || c == '\n')
			{
				stringBuilder.Append(c);
			}
			else
			{
				stringBuilder.Append(' ');
			}
		}
		this.message = stringBuilder.ToString();
		// Reads the string that follows the message and drops it; nothing on the object keeps it.
		reader.c_WQC();
	}

	public string Message
	{
		get
		{
			return this.message;
		}
	}
}

internal class AuthenticationFailureMessage : c_QQC
{
	private string[] authentications;

	private bool partialSuccess;

	public AuthenticationFailureMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 51)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		// c_HHD reads the whole list of names in one call, and the following flag is read only
		// after it, in wire order.
		this.authentications = reader.c_HHD();
		this.partialSuccess = reader.c_VQC();
	}

	public string[] Authentications
	{
		get
		{
			return this.authentications;
		}
	}

	public bool PartialSuccess
	{
		get
		{
			return this.partialSuccess;
		}
	}
}

/// <summary>
/// Can only be written; there is no parsing constructor, so Mic holds whatever array the caller
/// passed in.
/// </summary>
internal class GssapiMicMessage : c_QQC
{
	private byte[] mic;

	public GssapiMicMessage(byte[] mic)
	{
		this.mic = mic;
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)66);
		c_QQC.c_CHA(writer, this.mic, false);
	}

	public byte[] Mic
	{
		get
		{
			return this.mic;
		}
	}
}

internal class GssapiResponseMessage : c_QQC
{
	private ObjectIdentifier mechanism;

	public GssapiResponseMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 60)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		byte[] array = reader.c_DHD();
		// The raw bytes from c_DHD are turned into an ObjectIdentifier here, so any format error
		// surfaces from ObjectIdentifier.Parse during construction.
		this.mechanism = ObjectIdentifier.Parse(array);
	}

	public ObjectIdentifier Mechanism
	{
		get
		{
			return this.mechanism;
		}
	}
}

internal class GssapiTokenMessage : c_QQC
{
	private byte[] token;

	public GssapiTokenMessage(byte[] token)
	{
		this.token = token;
	}

	public GssapiTokenMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		if (b != 61)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		this.token = reader.c_DHD();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)61);
		c_QQC.c_CHA(writer, this.token, false);
	}

	public byte[] Token
	{
		get
		{
			return this.token;
		}
	}
}

internal class InfoRequestMessage : c_QQC
{
	private bool[] echoes;

	private string instruction;

	private string language;

	private string name;

	private string[] prompts;

	public InfoRequestMessage(byte[] data, int offset, int length, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, length, encoding);
		byte b = reader.c_SQC();
		// GssapiResponseMessage expects the same type byte 60, so the byte alone does not tell the
		// two apart and the caller decides which parser to use.
		if (b != 60)
		{
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", new object[]
			{
				b
			}));
		}
		this.name = reader.c_WQC();
		this.instruction = reader.c_WQC();
		// The language string is read so the count that follows is reached, but no property
		// exposes it.
		this.language = reader.c_WQC();
		uint num = reader.c_O8C();
		// Limits the count to 1024 before the two arrays are allocated from a value that comes
		// from the packet.
		if (num > 1024u)
		{
			throw new InvalidOperationException();
		}
		this.prompts = new string[(int)num];
		this.echoes = new bool[(int)num];
		// Prompts and echoes are read in pairs, so echoes[i] is the flag for prompts[i].
		for (int i = 0; i < this.prompts.Length; i++)
		{
			this.prompts[i] = reader.c_WQC();
			this.echoes[i] = reader.c_VQC();
		}
	}

	public bool[] Echoes
	{
		get
		{
			return this.echoes;
		}
	}

	public string Instruction
	{
		get
		{
			return this.instruction;
		}
	}

	public string Name
	{
		get
		{
			return this.name;
		}
	}

	public string[] Prompts
	{
		get
		{
			return this.prompts;
		}
	}
}

internal class InfoResponseMessage : c_QQC
{
	private string[] responses;

	public InfoResponseMessage(params string[] responses)
	{
		this.responses = responses;
	}

	public override void c_CHA(c_K8C writer)
	{
		// Uses the same type byte 61 as GssapiTokenMessage; the count comes first and then one
		// string per response.
		c_QQC.c_CHA(writer, (byte)61);
		c_QQC.c_CHA(writer, (uint)this.responses.Length);
		for (int i = 0; i < this.responses.Length; i++)
		{
			c_QQC.c_CHA(writer, this.responses[i]);
		}
	}
}

/// <summary>
/// Builds a keystream by encrypting successive counter values and XORs it with the input, so the
/// same call both encrypts and decrypts.
/// </summary>
internal class CounterModeCryptoTransform : ICryptoTransform, IDisposable
{
	private readonly int blockSize;
	private readonly byte[] buffer;
	private readonly byte[] counter;
	private readonly ICryptoTransform encryptor;

	public CounterModeCryptoTransform(ICryptoTransform encryptor, byte[] initialValue)
	{
		this.blockSize = initialValue.Length;
		// The caller's array is used directly as the counter and is advanced in place as data is
		// processed.
		this.counter = initialValue;
		this.encryptor = encryptor;
		// Rounds 4096 down to a whole number of blocks, e.g. a 16-byte block gives 4096 and a
		// 24-byte block gives 4080.
		this.buffer = new byte[4096 / this.blockSize * this.blockSize];
	}

	/// <summary>
	/// Disposing this object also disposes the wrapped encryptor.
	/// </summary>
	public void Dispose()
	{
		if (this.encryptor != null)
		{
			this.encryptor.Dispose();
		}
	}

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		int result = inputCount;
		while (inputCount > 0)
		{
			int num = Math.Min(this.buffer.Length, inputCount);
			int num2 = 0;
			// Writes one counter value per block into the buffer; a partial final block still uses
			// up a whole counter value, so its unused keystream is not kept for the next call.
			for (int i = num; i > 0; i -= this.blockSize)
			{
				Array.Copy(this.counter, 0, this.buffer, num2, this.blockSize);
				num2 += this.blockSize;
				int num3 = this.blockSize;
				byte b;
				// Adds one as a big-endian number: the last byte is incremented and the carry
				// moves left while a byte wraps to zero, so ..00 FF becomes ..01 00, and the loop
				// stops at the first byte.
				while ((b = (this.counter[--num3] += 1)) == 0 && num3 != 0)
				{
				}
			}
			// Encrypts all the counter blocks in one call, in place, and the results are then
			// XORed with the input.
			this.encryptor.TransformBlock(this.buffer, 0, num, this.buffer, 0);
			for (int j = 0; j < num; j++)
			{
				outputBuffer[outputOffset++] = (byte)(inputBuffer[inputOffset++] ^ this.buffer[j]);
			}
			inputCount -= num;
		}
		return result;
	}

	/// <summary>
	/// Only TransformBlock works; any caller that ends with TransformFinalBlock gets
	/// NotSupportedException.
	/// </summary>
	public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		throw new NotSupportedException();
	}

	public bool CanReuseTransform
	{
		get
		{
			return this.encryptor.CanReuseTransform;
		}
	}

	public bool CanTransformMultipleBlocks
	{
		get
		{
			return this.encryptor.CanTransformMultipleBlocks;
		}
	}

	public int InputBlockSize
	{
		get
		{
			return this.encryptor.InputBlockSize;
		}
	}

	public int OutputBlockSize
	{
		get
		{
			return this.encryptor.OutputBlockSize;
		}
	}
}

internal class HashExpansionDeriveBytes : DeriveBytes
{
	public HashExpansionDeriveBytes(c_MMB algorithm, byte[] key, byte[] seed)
	{
		this.seed = seed;
		// Sets up a keyed hash over the key; hashInput is sized for c_GLB / 8 bytes of previous
		// output followed by the seed.
		c_HMB c_HMB = new c_HMB(algorithm);
		c_HMB.c_WLB = c_SMB.c_WMB;
		c_HMB.c_SLB(key);
		this.hasher = c_HMB.c_UMB();
		this.hashInput = new byte[this.hasher.c_GLB / 8 + seed.Length];
		this.Reset();
	}

	public void Clear()
	{
		this.previousHash = null;
		this.seed = null;
		this.hashInput = null;
	}

	public override byte[] GetBytes(int count)
	{
		byte[] array;
		// Each round hashes the previous value into a new chain value, then hashes that value
		// followed by the seed and appends the result; rounds continue until buffer holds at least
		// count bytes.
		while (this.buffer.Length < count)
		{
			this.hasher.c_SG(this.previousHash, 0, this.previousHash.Length);
			this.previousHash = this.hasher.c_VMB();
			this.hasher.c_RG();
			Array.Copy(this.previousHash, 0, this.hashInput, 0, this.previousHash.Length);
			Array.Copy(this.seed, 0, this.hashInput, this.previousHash.Length, this.seed.Length);
			this.hasher.c_SG(this.hashInput, 0, this.hashInput.Length);
			array = this.hasher.c_VMB();
			this.hasher.c_RG();
			this.buffer.Write(array, 0, array.Length);
		}
		// Returns the first count bytes and then passes count to c_K5C, so output left in buffer
		// is used by the next call before new rounds run.
		array = this.buffer.c_J5C(0, count);
		this.buffer.c_K5C(count);
		return array;
	}

	public override void Reset()
	{
		this.buffer.c_NE();
		// Restarts the chain from the seed, so the same key and seed give the same byte sequence
		// again after Reset.
		this.previousHash = this.seed;
	}

	private byte[] previousHash;

	private c_KMB hasher;

	private byte[] seed;

	private byte[] hashInput;

	private c_H5C buffer = new c_H5C();
}

internal class PseudoRandomDeriveBytes : DeriveBytes
{
	public PseudoRandomDeriveBytes(c_MMB algorithm, byte[] secret, string label, byte[] seed)
	{
		this.Initialize(algorithm, secret, c_A7.c_P7.GetBytes(label), seed);
	}

	public PseudoRandomDeriveBytes(c_MMB algorithm, byte[] secret, byte[] label, byte[] seed)
	{
		this.Initialize(algorithm, secret, label, seed);
	}

	public void Clear()
	{
	}

	public override byte[] GetBytes(int cb)
	{
		// With a non-default algorithm one expander produces the output; with the default value,
		// two expanders run and their outputs are XORed byte by byte.
		if (this.algorithm != default(c_MMB))
		{
			return this.singleBytes.GetBytes(cb);
		}
		byte[] bytes = this.firstHalfBytes.GetBytes(cb);
		byte[] bytes2 = this.secondHalfBytes.GetBytes(cb);
		byte[] array = new byte[cb];
		for (int i = 0; i < cb; i++)
		{
			array[i] = (byte)(bytes[i] ^ bytes2[i]);
		}
		return array;
	}

	private void Initialize(c_MMB algorithm, byte[] secret, byte[] label, byte[] seed)
	{
		this.algorithm = algorithm;
		byte[] array = new byte[label.Length + seed.Length];
		Array.Copy(label, 0, array, 0, label.Length);
		Array.Copy(seed, 0, array, label.Length, seed.Length);
		if (this.algorithm != default(c_MMB))
		{
			this.singleBytes = new HashExpansionDeriveBytes(algorithm, secret, array);
			return;
		}
		// Splits the secret into two halves of (n + 1) / 2 bytes; for 5 bytes the halves are bytes
		// 0–2 and 2–4 and share the middle byte, and for 4 bytes they are 0–1 and 2–3.
		int num = (secret.Length + 1) / 2;
		byte[] array2 = new byte[num];
		byte[] array3 = new byte[num];
		Array.Copy(secret, 0, array2, 0, num);
		Array.Copy(secret, secret.Length - num, array3, 0, num);
		// Each half keys its own expander with a different fixed algorithm, and both expanders use
		// the same label-plus-seed input.
		this.firstHalfBytes = new HashExpansionDeriveBytes(c_MMB.c_XMB, array2, array);
		this.secondHalfBytes = new HashExpansionDeriveBytes(c_MMB.c_LMB, array3, array);
	}

	public override void Reset()
	{
		if (this.algorithm != default(c_MMB))
		{
			this.singleBytes.Reset();
			return;
		}
		this.firstHalfBytes.Reset();
		this.secondHalfBytes.Reset();
	}

	private HashExpansionDeriveBytes secondHalfBytes;

	private HashExpansionDeriveBytes singleBytes;

	private HashExpansionDeriveBytes firstHalfBytes;

	private c_MMB algorithm;
}
