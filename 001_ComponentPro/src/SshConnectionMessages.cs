global using SshMessages = SshMessageType;
global using SshPacket = c_QQC;
global using SshReader = c_RQC;
global using SshOpenChannel = c_N8C;
global using SshConfirmOpenChannel = c_F9C;
global using SshOpenChannelFailure = c_N9C;
global using SshPacketWindowAdjust = c_PAD;
global using SshPacketChannelData = c_J8C;
global using SshRequestKind = c_NDD;
global using SshRequestReply = ComponentPro.Net.SshRequestSuccessMessage;
global using SecureShellSocket = SecureShellTunnelSocket;
global using c_YUW = ComponentPro.Net.ThrottledChannel;

using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using ComponentPro.Net;

/// <summary>
/// The channel messages that carry nothing but the recipient channel: c_FAD EOF (96), c_GAD CLOSE
/// (97), c_HAD SUCCESS (99), c_JAD FAILURE (100); c_KAD is not sent by this code.
/// </summary>
internal enum c_EAD : byte
{
	c_FAD = 96,
	c_GAD = 97,
	c_HAD = 99,
	c_JAD = 100,
	c_KAD = 0
}

internal class SshPacketEof : c_DAD
{
	public SshPacketEof(uint recipient) : base(c_EAD.c_FAD, recipient) { }
}

internal class SshPacketClose : c_DAD
{
	public SshPacketClose(uint recipient) : base(c_EAD.c_GAD, recipient) { }
}

internal class SshPacketChannelFailure : c_DAD
{
	public SshPacketChannelFailure(uint recipient) : base(c_EAD.c_JAD, recipient) { }
}

/// <summary>
/// The global requests: c_ODD keepalive@openssh.com, c_PDD cancel-tcpip-forward, c_QDD
/// tcpip-forward (whose success reply carries the bound port).
/// </summary>
internal enum c_NDD
{
	c_ODD,
	c_PDD,
	c_QDD
}

internal enum SshRequestTarget
{
	Connection,
	Channel
}

internal enum SshRequestResult
{
	None,
	Success,
	Failure
}

internal static class SshTransportStream
{
	public static readonly Encoding StringAsUTF8 = new UTF8Encoding(false);
}

// Message code.
// * @C1@SSH_MSG_CHANNEL_OPEN@ 90
//
// * @S1@byte@SSH_MSG_CHANNEL_OPEN@
// * @S1@string@channel type@
// * @S1@uint32@sender channel@
// * @S1@uint32@initial window size@
// * @S1@uint32@maximum packet size@
// * @S1@....@channel type specific data follows@
internal class c_N8C : c_QQC
{
	private string channelType;
	private uint senderChannel;
	private uint windowSize;
	private uint maxPacketSize;
	private object[] values;

	public c_N8C(string type, uint sender, uint initialWindow, uint maxPacket, params object[] data)
	{
		channelType = type;
		senderChannel = sender;
		windowSize = initialWindow;
		maxPacketSize = maxPacket;
		values = data;
	}

	/// <summary>
	/// Parses an open request of the server; for forwarded-tcpip the connected address and port
	/// and the originator address and port follow.
	/// </summary>
	public c_N8C(byte[] data, int offset, int count, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, count, encoding);
		byte packetType;
		if ((packetType = reader.c_SQC()) != 90)
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", packetType));
		channelType = reader.c_WQC();
		senderChannel = reader.c_O8C();
		windowSize = reader.c_O8C();
		maxPacketSize = reader.c_O8C();
		if (channelType == "forwarded-tcpip")
			values = new object[] { reader.c_WQC(), reader.c_O8C(), reader.c_WQC(), reader.c_O8C() };
		else
			values = new object[0];
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)90);
		c_QQC.c_CHA(writer, channelType);
		c_QQC.c_CHA(writer, senderChannel);
		c_QQC.c_CHA(writer, windowSize);
		c_QQC.c_CHA(writer, maxPacketSize);
		c_QQC.c_CHA(writer, values);
	}

	public uint SenderChannel
	{
		get { return senderChannel; }
	}

	public uint InitialWindowSize
	{
		get { return windowSize; }
	}

	public uint MaxPacketSize
	{
		get { return maxPacketSize; }
	}

	public object[] Values
	{
		get { return values; }
	}
}

// Message code.
// * @C1@SSH_MSG_CHANNEL_REQUEST@ 98
//
// * @S1@byte@SSH_MSG_CHANNEL_REQUEST@
// * @S1@uint32@recipient channel@
// * @S1@string@request type@
// * @S1@boolean@want reply@
// * @S1@....@type-specific data follows@
internal class SshChannelRequest : c_QQC
{
	private uint recipientChannel;
	private string name;
	private bool wantReply;
	private Encoding encoding;
	private object[] values;
	private c_RQC reader;

	/// <summary>
	/// The strings among the values are written in the given encoding.
	/// </summary>
	public SshChannelRequest(uint recipient, string requestName, bool reply, Encoding valueEncoding, params object[] data)
	{
		recipientChannel = recipient;
		name = requestName;
		wantReply = reply;
		encoding = valueEncoding;
		values = data;
	}

	/// <summary>
	/// Parses a request of the server; the type-specific data stays to be read by AddExitStatus.
	/// </summary>
	public SshChannelRequest(byte[] data, int offset, int count, Encoding encoding)
	{
		reader = new c_RQC(data, offset, count, encoding);
		byte packetType;
		if ((packetType = reader.c_SQC()) != 98)
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", packetType));
		recipientChannel = reader.c_O8C();
		name = reader.c_WQC();
		wantReply = reader.c_VQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)98);
		c_QQC.c_CHA(writer, recipientChannel);
		c_QQC.c_CHA(writer, name);
		c_QQC.c_CHA(writer, wantReply);
		foreach (object value in values)
		{
			if (value is string)
				c_QQC.c_CHA(writer, encoding.GetBytes((string)value), false);
			else
				c_QQC.c_CHA(writer, new object[] { value });
		}
	}

	public string Name
	{
		get { return name; }
	}

	public bool WantReply
	{
		get { return wantReply; }
	}

	/// <summary>
	/// exit-status carries the code (RFC 4254 section 6.10); exit-signal the signal name, the
	/// core-dumped flag and the error message.
	/// </summary>
	public void AddExitStatus(SecureShellChannelExitStatus status)
	{
		if (name == "exit-status")
		{
			status.ExitCode = (int)reader.c_O8C();
		}
		else
		{
			status.ExitSignal = reader.c_WQC();
			status.CoreDumped = reader.c_VQC();
			status.ErrorMessage = reader.c_WQC();
		}
	}
}

// Message code.
// * @C1@SSH_MSG_GLOBAL_REQUEST@ 80
//
// * @S1@byte@SSH_MSG_GLOBAL_REQUEST@
// * @S1@string@request name@
// * @S1@boolean@want reply@
// * @S1@....@request-specific data follows@
internal class SshGlobalRequest : c_QQC
{
	private string name;
	private bool wantReply;
	private object[] values;

	public SshGlobalRequest(string requestName, bool reply, params object[] data)
	{
		name = requestName;
		wantReply = reply;
		values = data;
	}

	/// <summary>
	/// Parses a request of the server.
	/// </summary>
	public SshGlobalRequest(byte[] data, int offset, int count, Encoding encoding)
	{
		c_RQC reader = new c_RQC(data, offset, count, encoding);
		byte packetType;
		if ((packetType = reader.c_SQC()) != 80)
			throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", packetType));
		name = reader.c_WQC();
		wantReply = reader.c_VQC();
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)80);
		c_QQC.c_CHA(writer, name);
		c_QQC.c_CHA(writer, wantReply);
		c_QQC.c_CHA(writer, values);
	}

	public string Name
	{
		get { return name; }
	}

	public bool WantReply
	{
		get { return wantReply; }
	}
}

// Message code.
// * @C1@SSH_MSG_USERAUTH_REQUEST@ 50
//
// * @S1@byte@SSH_MSG_USERAUTH_REQUEST@
// * @S1@string@user name@
// * @S1@string@service name@
// * @S1@string@method name@
// * @S1@....@method specific fields@
internal class UserAuthRequestMessage : c_QQC
{
	private string userName;
	private string method;
	private object[] values;

	public UserAuthRequestMessage(string user, string methodName, params object[] data)
	{
		userName = user;
		method = methodName;
		values = data;
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)50);
		c_QQC.c_CHA(writer, userName);
		c_QQC.c_CHA(writer, "ssh-connection");
		c_QQC.c_CHA(writer, method);
		c_QQC.c_CHA(writer, values);
	}
}

/// <summary>
/// A read buffer of a fixed capacity: Add appends received data, Read takes from the front.
/// </summary>
internal class SshBuffer
{
	private readonly c_H5C data = new c_H5C();
	private readonly int capacity;

	public SshBuffer(int capacity)
	{
		this.capacity = capacity;
	}

	public int InitialCapacity
	{
		get { return capacity; }
	}

	public int Capacity
	{
		get { return capacity; }
	}

	public int Length
	{
		get { lock (data) return data.Length; }
	}

	public void Add(byte[] buffer, int offset, int count)
	{
		lock (data)
			data.Write(buffer, offset, count);
	}

	public int Read(byte[] buffer, int offset, int count)
	{
		lock (data)
		{
			count = Math.Min(count, data.Length);
			Array.Copy(data.c_J5C(0, count), 0, buffer, offset, count);
			data.c_K5C(count);
			return count;
		}
	}
}

/// <summary>
/// Runs a method of a target object on the thread pool; c_T0 waits for it and gives its result,
/// or the exception it threw as the value.
/// </summary>
internal class c_TSC : c_NJD
{
	private readonly object target;
	private readonly MethodInfo method;
	private readonly object[] arguments;
	private object returnValue;

	public c_TSC(object target, MethodInfo method, AsyncCallback callback, object state, params object[] arguments)
		: base(target, method.Name, callback, state)
	{
		this.target = target;
		this.method = method;
		this.arguments = arguments;
	}

	public void c_BSB()
	{
		ThreadPool.QueueUserWorkItem(delegate
		{
			try
			{
				returnValue = method.Invoke(target, arguments);
			}
			catch (TargetInvocationException e)
			{
				returnValue = e.InnerException;
			}
			c_T0();
		});
	}

	public object c_T0(object owner, MethodInfo endMethod)
	{
		if (owner != target)
			throw new ArgumentException("The asynchronous result does not belong to this object.");
		AsyncWaitHandle.WaitOne();
		return returnValue;
	}
}
