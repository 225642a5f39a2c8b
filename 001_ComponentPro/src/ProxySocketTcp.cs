/*
 * Opens direct TCP connections and single-use listeners for the proxy socket layer. Each Begin
 * method wraps a synchronous Do method in a CommonAsyncResult and starts it at once. The matching
 * End method checks the operation name, passes the result to FinishSar, and rethrows any stored
 * failure as a ProxySocketException. DoListen must run before DoAccept, since it creates the
 * listener that DoAccept uses and then closes.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Net;

namespace ComponentPro.Net;

internal class ProxySocketTcp : InternalProxySocket
{
	/// <summary>
	/// Created by DoListen and used by DoAccept; Close also closes it if it was ever set.
	/// </summary>
	private Socket listenSocket;

	public void DoAccept()
	{
		try
		{
			// Accept blocks until a peer connects. The accepted socket becomes this object's
			// socket and the listener is closed, so each listen yields exactly one connection.
			Socket socket = listenSocket.Accept();
			InitSocket(socket, false);
			listenSocket.Close();
		}
		catch (SocketException ex)
		{
			throw new ProxySocketException(ex);
		}
	}

	public override IAsyncResult BeginAccept(AsyncCallback callback, object state)
	{
		return BeginOperation(callback, state, "Accept", new AsyncMethodDelegate(DoAccept));
	}

	private delegate void AsyncMethodDelegate();

	protected IAsyncResult BeginOperation(AsyncCallback callback, object state, string methodName, Delegate method, params object[] arguments)
	{
		if (arguments == null)
			arguments = new object[] { null };     // somewhat a hack to avoid "params object[] arguments = null" and "Method(null)" ambiguity
		InternalProxySocket.CommonAsyncResult sar = new InternalProxySocket.CommonAsyncResult(methodName, method, callback, state, arguments);
		sar.StartProcess();

		return sar;
	}


	protected delegate void ConnectDelegate(string host, IPAddress remoteAddress, int port);

	public override IAsyncResult BeginConnect(IPEndPoint remoteEndPoint, AsyncCallback callback, object state)
	{
		// The host is passed as null, so DoConnect skips name resolution and uses the endpoint's
		// address directly.
		return BeginOperation(callback, state, "Connect",
			new ConnectDelegate(DoConnect),
			null, remoteEndPoint.Address, remoteEndPoint.Port);
	}

	public override IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
	{
		// DoConnect ignores remoteAddress when host is non-null, so IPAddress.None is never used
		// for the connection.
		return BeginOperation(callback, state, "Connect",
			new ConnectDelegate(DoConnect),
			host, IPAddress.None, port);
	}

	private delegate IPEndPoint ListenDelegate(InternalProxySocket acceptedConnection);

	public override IAsyncResult BeginListen(InternalProxySocket acceptedConnection, AsyncCallback callback, object state)
	{
		return BeginOperation(callback, state, "Listen",
			new ListenDelegate(DoListen),
			acceptedConnection);
	}

	public override void Close()
	{
		base.Close();

		if (listenSocket != null)
			listenSocket.Close();
	}

	internal void DoConnect(string host, IPAddress remoteAddress, int port)
	{
		IPEndPoint remoteEndPoint;
		// A non-null host wins over remoteAddress, and any resolution failure is reported as
		// UnknownHost.
		if (host != null)
		{
			IPHostEntry hostEntry;
			try
			{
				hostEntry = Resolve(host);
			}
			catch (Exception error)
			{
				throw new ProxySocketException("Unable to resolve host name: " + error.Message, ProxySocketExceptionStatus.UnknownHost, error);
			}

			remoteEndPoint = GetResolvedEndPoint(hostEntry, port);
		}
		else
			remoteEndPoint = new IPEndPoint(remoteAddress, port);

		Finish();

		InitSocket(NewSocket(remoteEndPoint.AddressFamily), true);

		try
		{
			// Connect to the remote endpoint.
			socket.Connect(remoteEndPoint);
		}
		catch (SocketException ex)
		{
			// Only socket errors run Finish again before being wrapped as ConnectionFailed; other
			// exceptions are wrapped without it.
			Finish();
			throw new ProxySocketException(ex, ProxySocketExceptionStatus.ConnectionFailed);
		}
		catch (Exception ex)
		{
			throw new ProxySocketException(ex.Message, ProxySocketExceptionStatus.ConnectionFailed, ex);
		}
	}

	public override void EndAccept(IAsyncResult asyncResult)
	{
		EndOperation(asyncResult, "Accept");
	}

	protected object EndOperation(IAsyncResult asyncResult, string methodName)
	{
		InternalProxySocket.CommonAsyncResult sar = asyncResult as InternalProxySocket.CommonAsyncResult;
		// A result from one operation cannot end another: a BeginConnect result passed to
		// EndListen carries MethodName "Connect", not "Listen", and is rejected.
		if (sar == null || sar.MethodName != methodName)
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
				"The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", methodName), "asyncResult");

		FinishSar(sar);

		object returnValue = sar.ReturnValue;

		// ReturnValue holds either what the Do method returned or the exception it threw, so an
		// Exception value means the operation failed.
		Exception exception = returnValue as Exception;
		if (exception == null)
			return returnValue;

		ProxySocketException proxyException = exception as ProxySocketException;

		// This keeps the status and error code of the worker's exception and adds it as the inner
		// exception.
		if (proxyException != null)
			throw new ProxySocketException(proxyException.Message, proxyException.Status, proxyException.ErrorCode, proxyException);
		else
			throw new ProxySocketException("Asynchronous call exception.", ProxySocketExceptionStatus.AsyncError, exception);
	}

	public override void EndConnect(IAsyncResult asyncResult)
	{
		EndOperation(asyncResult, "Connect");
	}


	public override IPEndPoint EndListen(IAsyncResult asyncResult)
	{
		return (IPEndPoint) EndOperation(asyncResult, "Listen");
	}

	public IPEndPoint DoListen(InternalProxySocket acceptedConnection)
	{
		try
		{
			// The listener binds to the local address of the already connected socket, so it
			// listens on the same interface.
			IPEndPoint endPoint = (IPEndPoint) acceptedConnection.socket.LocalEndPoint;
			listenSocket = NewSocket(endPoint.AddressFamily);

			Socks5Utils.BindSocket(listenSocket, endPoint.Address);

			// The backlog is 0, matching the one Accept that DoAccept performs.
			listenSocket.Listen(0);
			// This returns the endpoint the socket was actually bound to, which EndListen passes
			// back to the caller.
			return (IPEndPoint) listenSocket.LocalEndPoint;
		}
		catch (SocketException ex)
		{
			throw new ProxySocketException(ex);
		}
	}
}
