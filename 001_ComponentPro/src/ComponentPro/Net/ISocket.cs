/*
 * Socket abstraction covering connect, listen, accept, send, receive, polling and shutdown.
 * Connect, listen, accept, send and receive also come as Begin/End pairs in the .NET asynchronous
 * programming model, where the IAsyncResult from a Begin call is passed to the matching End call
 * to finish it and get its result. New instances come from the ISocketFactory exposed as Factory.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ComponentPro.Net
{
	public interface ISocket {
		#region Synchronous members

		void Close ();
		void Connect (EndPoint remoteEP);
		void Connect (string serverName, int serverPort);
		/// <summary>
		/// Listen takes another ISocket as its control socket and returns an EndPoint; Accept then
		/// yields a separate ISocket for the accepted connection.
		/// </summary>
		EndPoint Listen (ISocket controlSocket);
		ISocket Accept ();
		bool Poll (int microSeconds, SocketSelectMode mode);
		int Receive (byte[] buffer, int offset, int count, SocketFlags socketFlags);
		int Send (byte[] buffer, int offset, int count, SocketFlags socketFlags);
		void Shutdown (SocketShutdown how);
		SocketState GetSessionStatus ();

		#endregion

		#region Asynchronous members

		IAsyncResult BeginAccept (AsyncCallback callback, object state);
		IAsyncResult BeginConnect (EndPoint remoteEP, AsyncCallback callback, object state);
		IAsyncResult BeginConnect (string serverName, int serverPort, AsyncCallback callback, object state);
		IAsyncResult BeginListen (ISocket controlSocket, AsyncCallback callback, object state);
		IAsyncResult BeginReceive (byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state);
		IAsyncResult BeginSend (byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state);
		ISocket EndAccept (IAsyncResult asyncResult);
		void EndConnect (IAsyncResult asyncResult);
		EndPoint EndListen (IAsyncResult asyncResult);
		int EndReceive (IAsyncResult asyncResult);
		int EndSend (IAsyncResult asyncResult);

		#endregion

		#region Properties

		int Available { get; }
		bool Connected { get; }
		ISocketFactory Factory { get; }
		SocketInformation Information { get; }
		EndPoint LocalEndPoint { get; }
		EndPoint RemoteEndPoint { get; }
		int Timeout { get; set; }

		#endregion
	}
}
