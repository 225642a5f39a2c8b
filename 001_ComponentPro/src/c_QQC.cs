global using c_K8C = ComponentPro.Net.SshDataStream;

using System;
using System.Text;

/// <summary>
/// Base of the SSH and SFTP messages: c_CHA writes the message to an c_K8C in wire order, and the
/// static c_CHA writers put single SSH data types (RFC 4251 section 5).
/// </summary>
internal abstract class c_QQC
{
	private readonly byte type;

	protected c_QQC()
	{
	}

	protected c_QQC(byte type)
	{
		this.type = type;
	}

	/// <summary>
	/// The message type byte given to the constructor.
	/// </summary>
	public byte c_AVA
	{
		get { return type; }
	}

	public virtual void c_CHA(c_K8C writer)
	{
		throw new NotSupportedException();
	}

	public static void c_CHA(c_K8C writer, byte value)
	{
		writer.WriteByte(value);
	}

	public static void c_CHA(c_K8C writer, bool value)
	{
		writer.WriteByte(value ? (byte)1 : (byte)0);
	}

	public static void c_CHA(c_K8C writer, uint value)
	{
		writer.WriteByte((byte)(value >> 24));
		writer.WriteByte((byte)(value >> 16));
		writer.WriteByte((byte)(value >> 8));
		writer.WriteByte((byte)value);
	}

	public static void c_CHA(c_K8C writer, long value)
	{
		c_CHA(writer, (uint)((ulong)value >> 32));
		c_CHA(writer, (uint)value);
	}

	public static void c_CHA(c_K8C writer, string value)
	{
		byte[] data = writer.c_TDD.GetBytes(value ?? "");
		c_CHA(writer, data, 0, data.Length, false);
	}

	/// <summary>
	/// A name-list: the names joined by commas, as one string.
	/// </summary>
	public static void c_CHA(c_K8C writer, string[] values)
	{
		c_CHA(writer, string.Join(",", values));
	}

	/// <summary>
	/// Writes each value by its type: byte, bool, uint, int (as uint), long, string, string[] or
	/// byte[] (as a string).
	/// </summary>
	public static void c_CHA(c_K8C writer, object[] values)
	{
		foreach (object value in values)
		{
			if (value is byte) c_CHA(writer, (byte)value);
			else if (value is bool) c_CHA(writer, (bool)value);
			else if (value is uint) c_CHA(writer, (uint)value);
			else if (value is int) c_CHA(writer, (uint)(int)value);
			else if (value is long) c_CHA(writer, (long)value);
			else if (value is string) c_CHA(writer, (string)value);
			else if (value is string[]) c_CHA(writer, (string[])value);
			else if (value is byte[]) c_CHA(writer, (byte[])value, false);
			else throw new ArgumentException("Unsupported value type.", "values");
		}
	}

	/// <summary>
	/// With raw the bytes alone; otherwise an SSH string (a uint32 length, then the bytes).
	/// </summary>
	public static void c_CHA(c_K8C writer, byte[] data, bool raw)
	{
		c_CHA(writer, data, 0, data.Length, raw);
	}

	public static void c_CHA(c_K8C writer, byte[] data, int offset, int count, bool raw)
	{
		if (!raw)
			c_CHA(writer, (uint)count);
		writer.Write(data, offset, count);
	}

	/// <summary>
	/// The bytes as lowercase hex digits.
	/// </summary>
	public static string c_ASA(byte[] data)
	{
		if (data == null)
			return "";
		StringBuilder sb = new StringBuilder(data.Length * 2);
		foreach (byte b in data)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}
}
