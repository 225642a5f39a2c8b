/*
 * Event data that lets a handler answer one forwarding request on an SSH connection. Accepting has
 * the connection open a channel through c_DED; rejecting goes through c_EED. The nullable Accepted
 * records the answer: it is null until one of the two is called, then true or false.
 */
using System.ComponentModel;
using System;

namespace ComponentPro.Net
{
   public class ForwardingRequestEventArgs : AsyncEventArgs
   {
      private bool? accepted;
      private SecureShellForwardingHandle handle;
      private SecureShellConnection connection;
      private c_N8C request;

      internal ForwardingRequestEventArgs(AsyncOperation asyncOperation, SecureShellConnection shellConnection, SecureShellForwardingHandle forwardingHandle, c_N8C forwardingRequest) : base(asyncOperation)
      {
         connection = shellConnection;
         this.Handle = forwardingHandle;
         request = forwardingRequest;
      }

      /// <summary>
      /// Accepts a remote application's forwarding request.
      /// </summary>
      /// <returns>Opened SSH channel.</returns>
      public SecureShellChannel Accept()
      {
         // Only one answer is allowed. Accepted is set before the connection is called, so if
         // c_DED throws, the request still counts as answered and a second call fails.
         if (Accepted.HasValue)
         {
            throw new InvalidOperationException("Already accepted or rejected.");
         }
         Accepted = true;
         return connection.c_DED(request);
      }

      /// <summary>
      /// Rejects a remote application's forwarding request.
      /// </summary>
      public void Reject()
      {
         if (Accepted.HasValue)
         {
            throw new InvalidOperationException("Already accepted or rejected.");
         }
         // Set before c_EED for the same reason as in Accept: any later Accept or Reject throws.
         Accepted = false;
         connection.c_EED(request);
      }

      internal bool? Accepted
      {
         get
         {
            return accepted;
         }
         private set
         {
            accepted = value;
         }
      }

      /// <summary>
      /// Gets the channel forwarding handle.
      /// </summary>
      public SecureShellForwardingHandle Handle
      {
         get
         {
            return handle;
         }
         private set
         {
            handle = value;
         }
      }
   } // ForwardingRequestEventArgs
} // ComponentPro.Net
