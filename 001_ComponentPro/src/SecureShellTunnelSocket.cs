/*
 * Presents an SSH TCP/IP tunnel channel as an ISocket, so code written against that interface can
 * send and receive through an SSH connection. A socket either starts with only the connection, or
 * wraps a channel that already exists. In the first case, Connect gets the channel by asking the
 * connection to open a tunnel to the given host and port. Send, Receive, Poll, Shutdown and Close
 * pass through to the channel, while accept, listen and asynchronous send and receive throw
 * NotSupportedException. Asynchronous connect hands the matching Connect overload's MethodInfo and
 * arguments to a c_TSC object and rethrows failures as SecureShellException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ComponentPro.Net;
using SocketInformation = ComponentPro.Net.SocketInformation;

internal class SecureShellTunnelSocket : ISocket {
	private SecureShellChannel channel;

	private readonly SecureShellConnection connection;

	/// <summary>
	/// Resolved once by name and parameter types. Renaming or changing the Connect overloads would
	/// leave these null, which would break BeginConnect and EndConnect.
	/// </summary>
	private static readonly MethodInfo ConnectEndPointMethod = typeof(SecureShellTunnelSocket).GetMethod("Connect", new Type[1] { typeof(EndPoint) });

	private static readonly MethodInfo ConnectHostMethod = typeof(SecureShellTunnelSocket).GetMethod("Connect", new Type[2] { typeof(string), typeof(int) });

	/// <summary>
	/// Returns channel.Available when it is positive; otherwise it asks the channel through
	/// c_OHD(0) and turns a negative result into 0.
	/// </summary>
	public int Available {
		get {
			int available = channel.Available;
			if (available > 0) {
				return available;
			}
			return Math.Max(0, channel.c_OHD(0));
		}
	}

	/// <summary>
	/// A socket still counts as connected while unread data remains, even after the channel state
	/// has left Connected, which lets a reader keep draining data.
	/// </summary>
	public bool Connected {
		get {
			if (channel != null) {
				if (Available <= 0) {
					return channel.State == SecureShellChannelState.Connected;
				}
				return true;
			}
			return false;
		}
	}

	public ISocketFactory Factory => connection.ToSocketFactory();

	/// <summary>
	/// A tunnel reports neither a local nor a remote endpoint; both properties return null.
	/// </summary>
	public EndPoint LocalEndPoint => null;

	SocketInformation ISocket.Information => null;

	public EndPoint RemoteEndPoint => null;

	public int Timeout {
		get {
			return connection.Timeout;
		}
		set {
		}
	}

	internal SecureShellTunnelSocket(SecureShellConnection connection) {
		this.connection = connection;
	}

	/// <summary>
	/// Wraps a channel that is already open; the owning connection is taken from the channel's
	/// c_R8C.
	/// </summary>
	internal SecureShellTunnelSocket(SecureShellChannel channel) {
		connection = channel.c_R8C;
		this.channel = channel;
	}

	public ISocket Accept() {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public IAsyncResult BeginAccept(AsyncCallback callback, object state) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	/// <summary>
	/// Checked here as well as in Connect, so a non-IP endpoint throws at once from BeginConnect
	/// instead of being passed on.
	/// </summary>
	public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state) {
		if (!(remoteEP is IPEndPoint)) {
			throw new ArgumentException("Only IPEndPoint is supported at the moment.");
		}
		// c_BSB is called on the new c_TSC, and that same object is returned as the IAsyncResult
		// that EndConnect later receives.
		c_TSC obj = new c_TSC(this, ConnectEndPointMethod, callback, state, remoteEP);
		obj.c_BSB();
		return obj;
	}

	public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state) {
		c_TSC obj = new c_TSC(this, ConnectHostMethod, callback, state, serverName, serverPort);
		obj.c_BSB();
		return obj;
	}

	public IAsyncResult BeginListen(ISocket controlSocket, AsyncCallback callback, object state) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public IAsyncResult BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public IAsyncResult BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state) {
		throw new NotSupportedException("The method or operation is not supported.");
	}

	public void Close() {
		if (channel != null) {
			channel.Close();
		}
	}

	public void Connect(EndPoint remoteEP) {
		if (!(remoteEP is IPEndPoint iPEndPoint)) {
			throw new ArgumentException("Only IPEndPoint is supported at the moment.");
		}
		// The address goes to OpenTcpIpTunnel as text, together with the port.
		channel = connection.OpenTcpIpTunnel(iPEndPoint.Address.ToString(), iPEndPoint.Port);
	}

	public void Connect(string serverName, int serverPort) {
		channel = connection.OpenTcpIpTunnel(serverName, serverPort);
	}

	public ISocket EndAccept(IAsyncResult asyncResult) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public void EndConnect(IAsyncResult asyncResult) {
		CompleteAsync(this, asyncResult, ConnectEndPointMethod);
	}

	public EndPoint EndListen(IAsyncResult asyncResult) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public int EndReceive(IAsyncResult asyncResult) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public int EndSend(IAsyncResult asyncResult) {
		throw new NotSupportedException("The method or operation is not supported.");
	}

	/// <summary>
	/// c_T0 returns either a result or an Exception object. A result is returned as it is. An
	/// exception is rethrown wrapped in a new SecureShellException, which keeps c_RTD and c_STD
	/// when the exception already was one, and otherwise uses c_TQC.c_OTD and false.
	/// </summary>
	private static object CompleteAsync(object obj, IAsyncResult iar, MethodInfo method) {
		c_TSC obj2 = iar as c_TSC;
		object obj3 = obj2.c_T0(obj, method);
		if (!(obj3 is Exception innerException)) {
			return obj3;
		}
		if (obj3 is SecureShellException ex) {
			throw new SecureShellException(ex.c_RTD, ex.c_STD, innerException.Message, innerException);
		}
		throw new SecureShellException(c_TQC.c_OTD, false, innerException.Message, innerException);
	}

	/// <summary>
	/// Follows the same rule as Connected: buffered data counts as connected before the channel
	/// state is checked.
	/// </summary>
	public SocketState GetSessionStatus() {
		if (channel == null) {
			return SocketState.NotConnected;
		}
		if (channel.Available > 0) {
			return SocketState.Connected;
		}
		if (channel.State == SecureShellChannelState.Connected) {
			return SocketState.Connected;
		}
		return SocketState.NotConnected;
	}

	public EndPoint Listen(ISocket controlSocket) {
		throw new NotSupportedException("The method or operation is not implemented.");
	}

	public bool Poll(int microSeconds, SocketSelectMode mode) {
		return channel.Poll(microSeconds, mode);
	}

	/// <summary>
	/// Throws until a Connect call has set the channel; after that, the read count comes straight
	/// from the channel.
	/// </summary>
	public int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags) {
		if (channel == null) {
			throw new InvalidOperationException("Socket is not connected.");
		}
		return channel.Receive(buffer, offset, count);
	}

	public int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags) {
		if (channel == null) {
			throw new InvalidOperationException("Socket is not connected.");
		}
		return channel.Send(buffer, offset, count);
	}

	public void Shutdown(SocketShutdown how) {
		if (channel != null) {
			channel.Shutdown();
		}
	}
}
