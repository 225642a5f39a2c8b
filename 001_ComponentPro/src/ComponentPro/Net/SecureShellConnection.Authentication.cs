/*
 * Takes a session in the Ready state to a logged-in user and then carries its channels and global
 * requests. AuthenticateCore tries one credential method after another. Each method sends a
 * USERAUTH_REQUEST and reads the answer through ReceiveAuthReply, which passes over banners and
 * sits on ReceiveMessage; ReceiveMessage loops ReadMessage under receiveLock while transport and
 * global messages are handled along the way. After login, channel and keepalive calls send a
 * request and block in WaitFor, which polls the socket in slices of at most 100 ms and feeds each
 * packet to ProcessPacket until a predicate on the channel or pending request holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
    /// <summary>
    /// User authentication (RFC 4252, 4256, 4462) and the connection protocol (RFC 4254): the
    /// channel table, the packet pump the channels wait on, global requests and tunnels.
    /// </summary>
    public partial class SecureShellConnection
    {
        /// <summary>
        /// WaitFor's test returns true once the wait is over and puts its value in result; arg is
        /// what it examines, such as a channel or a pending request.
        /// </summary>
        internal delegate bool WaitForDelegate<T, U>(out T result, U arg);

        /// <summary>
        /// With SuppressTimeout a timeout gives timeoutResult; with SuppressErrors any exception
        /// gives errorResult, and so does a timeout when SuppressTimeout is not set; with None both
        /// throw.
        /// </summary>
        [Flags]
        internal enum WaitOptions
        {
            None = 0,
            SuppressErrors = 1,
            SuppressTimeout = 2
        }

        /// <summary>
        /// ReceiveMessage and WaitFor each take this lock around reading, so packets are read by
        /// one thread at a time.
        /// </summary>
        private readonly object receiveLock = new object();
        /// <summary>
        /// Channels are keyed by local number; every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<uint, SecureShellChannel> channels = new Dictionary<uint, SecureShellChannel>();
        /// <summary>
        /// Holds global requests sent with want-reply, oldest first, because replies carry no
        /// request id and come back in order.
        /// </summary>
        private readonly Queue<PendingRequest> pendingRequests = new Queue<PendingRequest>();
        /// <summary>
        /// Local channel numbers are handed out in increasing order, and CloseChannel does not give
        /// them back.
        /// </summary>
        private uint nextChannel;
        private string delayedCompressionOut;
        private string delayedCompressionIn;

        public event EventHandler<BannerEventArgs> Banner;
        public event KeyboardInteractiveAuthenticationEventHandler KeyboardInteractiveAuthentication;
        public event EventHandler<PasswordChangeRequestEventArgs> PasswordChangeRequest;

        #region User authentication

        /// <summary>
        /// Logs in with the given credentials. The methods are tried in this order: gssapi-with-mic,
        /// publickey, then password and keyboard-interactive (password first when
        /// SshOptions.TryPasswordFirst is set or no prompt handler is given), skipping the ones the
        /// server's last failure did not list. With tryNoneFirst a "none" request goes first.
        /// </summary>
        internal void AuthenticateCore(string userName, string password, SecureShellPrivateKey privateKey, SecureShellGssApiCredentials credentials, bool tryNoneFirst, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveHandler, AsyncOperation asyncOp)
        {
            // Logging in twice, or before the session is Ready, is refused before anything is
            // sent.
            if (authenticated)
                throw new InvalidOperationException(SshErrorMessages.AlreadyAuthenticated);
            if (state != SecureShellState.Ready)
                throw new InvalidOperationException(SshErrorMessages.InvalidSessionState);
            // asyncOp replaces the current operation only when given, and banner and prompt events
            // carry it; a null keeps the previous one.
            if (asyncOp != null)
                currentAsyncOperation = asyncOp;
            // The GSSAPI credentials' user name, when set, is used for every method, not only for
            // GSSAPI.
            if (credentials != null && credentials.UserName != null)
                userName = credentials.UserName;

            List<string> methods = new List<string>();
            // Example: a password and a key with no prompt handler and TryPasswordFirst off make
            // passwordFirst true, so the order is publickey, password, keyboard-interactive;
            // passing a handler moves password after keyboard-interactive.
            if (credentials != null)
                methods.Add("gssapi-with-mic");
            if (privateKey != null)
                methods.Add("publickey");
            bool interactive = keyboardInteractiveHandler != null || KeyboardInteractiveAuthentication != null || password != null;
            bool passwordFirst = (options & SshOptions.TryPasswordFirst) != 0 || keyboardInteractiveHandler == null;
            if (password != null && passwordFirst)
                methods.Add("password");
            // keyboard-interactive is left out whenever GSSAPI credentials are given, even with a
            // password or a prompt handler.
            if (interactive && credentials == null)
                methods.Add("keyboard-interactive");
            if (password != null && !passwordFirst)
                methods.Add("password");

            string[] allowed = null;
            bool partial = false;
            string lastMethod = null;
            // "none" is sent first when asked for or when there is nothing else to try. Success
            // ends the login, and a refusal's list filters the methods below; with no methods, the
            // errors below follow with the server's list.
            if (tryNoneFirst || methods.Count == 0)
            {
                if (SendAuthRequest(userName, "none", out allowed, out partial))
                    return;
            }
            foreach (string method in methods)
            {
                // allowed is null until the first failure, so every method is tried; after that,
                // each failure's list replaces it and filters the methods still to come.
                if (allowed != null && Array.IndexOf(allowed, method) < 0)
                    continue;
                Trace(TraceEventType.Verbose, TraceCategory.Ssh, "Trying '{0}' authentication.", method);
                bool success;
                switch (method)
                {
                    case "gssapi-with-mic":
                        success = AuthenticateGssApi(userName, credentials, out allowed, out partial);
                        break;
                    case "publickey":
                        success = AuthenticatePublicKey(userName, privateKey, out allowed, out partial);
                        break;
                    case "password":
                        success = AuthenticatePassword(userName, password, out allowed, out partial);
                        break;
                    default:
                        success = AuthenticateKeyboardInteractive(userName, password, keyboardInteractiveHandler, out allowed, out partial);
                        break;
                }
                if (success)
                    return;
                // Only methods actually tried are remembered; skipped ones leave lastMethod
                // unchanged.
                lastMethod = method;
            }

            // The server's most recent list goes into the error text, or an empty string when none
            // was received.
            string list = allowed == null ? "" : string.Join(",", allowed);
            // A partial success outranks the last method: the message names the methods the server
            // still wants.
            if (partial)
                throw new SecureShellException(c_TQC.AuthCancelledByUser, string.Format(CultureInfo.InvariantCulture, SshErrorMessages.PartialAuthentication, list));
            // When no method was tried, as when the server's list excluded them all, no case
            // matches and the fallback error is thrown.
            switch (lastMethod)
            {
                case "password":
                    throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.InvalidPassword);
                case "publickey":
                    throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.InvalidPublicKey);
                case "keyboard-interactive":
                    throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.CredentialsRejected);
                case "gssapi-with-mic":
                    throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.GssapiFailed);
            }
            throw new SecureShellException(c_TQC.NoMoreAuthMethodsAvailable, string.Format(CultureInfo.InvariantCulture, SshErrorMessages.NoSuitableAuthenticationMethod, list));
        }

        internal void c_PVD(string userName, string password, SecureShellPrivateKey privateKey, SecureShellGssApiCredentials credentials, bool tryNoneFirst, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveHandler, AsyncOperation asyncOp)
        {
            AuthenticateCore(userName, password, privateKey, credentials, tryNoneFirst, keyboardInteractiveHandler, asyncOp);
        }

        /// <summary>
        /// data holds the method's own fields and goes into the request after user and method; the
        /// answer is read past banners and judged by AuthReply.
        /// </summary>
        private bool SendAuthRequest(string user, string method, out string[] allowed, out bool partial, params object[] data)
        {
            Send(new UserAuthRequestMessage(user, method, data), false);
            return AuthReply(user, ReceiveAuthReply(), out allowed, out partial);
        }

        /// <summary>
        /// SUCCESS logs the user in; FAILURE gives the methods that may go on and the partial
        /// success flag.
        /// </summary>
        private bool AuthReply(string user, byte[] reply, out string[] allowed, out bool partial)
        {
            allowed = null;
            partial = false;
            // The first byte is the message type; anything other than SUCCESS or FAILURE is a
            // protocol error reported with that byte.
            switch ((SshMessageType)reply[0])
            {
                case SshMessageType.UserAuthSuccess:
                    OnAuthenticated(user);
                    return true;
                case SshMessageType.UserAuthFailure:
                    AuthenticationFailureMessage failure = new AuthenticationFailureMessage(reply, 0, reply.Length, encoding);
                    allowed = failure.Authentications;
                    partial = failure.PartialSuccess;
                    return false;
            }
            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, SshErrorMessages.UnexpectedPacket, reply[0]));
        }

        private void OnAuthenticated(string user)
        {
            // userName becomes the name the server accepted, which may be the GSSAPI name rather
            // than the caller's.
            userName = user;
            authenticated = true;
            // zlib@openssh.com starts with the first packet after USERAUTH_SUCCESS.
            if (delayedCompressionOut == "zlib@openssh.com")
                encoder.EnableCompression();
            if (delayedCompressionIn == "zlib@openssh.com")
                decoder.EnableCompression();
            Trace(TraceEventType.Information, TraceCategory.Ssh, "User '{0}' authenticated.", user);
        }

        /// <summary>
        /// Waits for the answer to an authentication request; banners on the way raise Banner.
        /// </summary>
        private byte[] ReceiveAuthReply()
        {
            while (true)
            {
                // Transport and global messages are already dealt with inside ReceiveMessage. Any
                // number of banners may come before the answer, and with no Banner subscriber they
                // are dropped.
                byte[] message = ReceiveMessage();
                if (message[0] != (byte)SshMessageType.UserAuthBanner)
                    return message;
                BannerMessage banner = new BannerMessage(message, 0, message.Length, encoding);
                EventHandler<BannerEventArgs> handler = Banner;
                if (handler != null)
                    handler(this, new BannerEventArgs(currentAsyncOperation, banner.Message));
            }
        }

        /// <summary>
        /// A password login; a change request of the server raises PasswordChangeRequest, whose
        /// new password is sent with the old one until the server takes it or the handler cancels.
        /// </summary>
        private bool AuthenticatePassword(string user, string password, out string[] allowed, out bool partial)
        {
            // The first request has the change flag false and carries only the current password.
            Send(new UserAuthRequestMessage(user, "password", false, password), false);
            bool lastAttemptFailed = false;
            while (true)
            {
                byte[] reply = ReceiveAuthReply();
                if (reply[0] != (byte)SshMessageType.UserAuthPasswdChangeReq)
                    return AuthReply(user, reply, out allowed, out partial);
                PasswordChangeRequestMessage request = new PasswordChangeRequestMessage(reply, 0, reply.Length, encoding);
                // lastAttemptFailed is false on the first change prompt and true on each later
                // one, telling the handler that its previous new password drew another change
                // request.
                PasswordChangeRequestEventArgs e = new PasswordChangeRequestEventArgs(currentAsyncOperation, request.Prompt, request.Language, lastAttemptFailed);
                EventHandler<PasswordChangeRequestEventArgs> handler = PasswordChangeRequest;
                if (handler != null)
                    handler(this, e);
                // The loop ends only here, when the handler cancels or gives no new password, or
                // on a reply that is not a change request.
                if (e.Cancel || e.NewPassword == null)
                    throw new SecureShellException(SecureShellExceptionStatus.PasswordChangeRequired, SshErrorMessages.MustChangePassword);
                // The change request carries the flag true, the current password and the new one.
                Send(new UserAuthRequestMessage(user, "password", true, password, e.NewPassword), false);
                // The new password becomes the current one, so a further change prompt sends it as
                // the old password.
                password = e.NewPassword;
                lastAttemptFailed = true;
            }
        }

        /// <summary>
        /// Changes the password of a user who is not logged in yet (RFC 4252 section 8): SUCCESS
        /// means changed and logged in, FAILURE with partial success changed but more
        /// authentication is needed, any other answer not changed.
        /// </summary>
        public SecureShellChangePasswordResult ChangePassword(string userName, string oldPassword, string newPassword)
        {
            if (userName == null)
                throw new ArgumentNullException("userName");
            if (oldPassword == null)
                throw new ArgumentNullException("oldPassword");
            if (newPassword == null)
                throw new ArgumentNullException("newPassword");
            if (authenticated)
                throw new InvalidOperationException(SshErrorMessages.AlreadyAuthenticated);
            // A single change request is sent with the flag true; unlike AuthenticatePassword
            // there is no loop of further prompts.
            Send(new UserAuthRequestMessage(userName, "password", true, oldPassword, newPassword), false);
            byte[] reply = ReceiveAuthReply();
            // A new change request means the new password was not acceptable; it is reported as
            // Failure without another attempt.
            if (reply[0] == (byte)SshMessageType.UserAuthPasswdChangeReq)
            {
                Trace(TraceEventType.Information, TraceCategory.Ssh, SshErrorMessages.NewPasswordNotAcceptable);
                return SecureShellChangePasswordResult.Failure;
            }
            string[] allowed;
            bool partial;
            // SUCCESS goes through OnAuthenticated, so afterwards the connection is logged in as
            // userName.
            if (AuthReply(userName, reply, out allowed, out partial))
                return SecureShellChangePasswordResult.Success;
            if (partial)
            {
                Trace(TraceEventType.Information, TraceCategory.Ssh, SshErrorMessages.PasswordChangedButFailed);
                return SecureShellChangePasswordResult.ChangedButNotAuthenticated;
            }
            Trace(TraceEventType.Information, TraceCategory.Ssh, SshErrorMessages.PasswordNotChanged);
            return SecureShellChangePasswordResult.Failure;
        }

        /// <summary>
        /// A public key login with the signature sent at once (RFC 4252 section 7): the key signs
        /// the session identifier and the request.
        /// </summary>
        private bool AuthenticatePublicKey(string user, SecureShellPrivateKey privateKey, out string[] allowed, out bool partial)
        {
            string algorithm = privateKey.KeyAlgorithmId;
            byte[] blob = privateKey.GetPublicKey();
            // The signed bytes are the session identifier followed by the request with its
            // signature flag true, the algorithm and the public key blob; the server rebuilds the
            // same bytes to verify the signature.
            c_K8C data = new c_K8C(encoding);
            c_QQC.c_CHA(data, sessionId, false);
            new UserAuthRequestMessage(user, "publickey", true, algorithm, blob).c_CHA(data);
            // The signature blob holds the algorithm name and then the raw signature of those
            // bytes.
            c_K8C signature = new c_K8C(encoding);
            c_QQC.c_CHA(signature, algorithm);
            c_QQC.c_CHA(signature, privateKey.Sign(data.ToArray()), false);
            // The request sent repeats the flag, the algorithm and the blob and adds the
            // signature; a refused key comes back as an ordinary FAILURE.
            return SendAuthRequest(user, "publickey", out allowed, out partial, true, algorithm, blob, signature.ToArray());
        }

        /// <summary>
        /// A keyboard-interactive login (RFC 4256). Each round of prompts goes to the given handler,
        /// or else to the KeyboardInteractiveAuthentication event; a secret prompt left unanswered
        /// gets the password in the first round. Ignore on the event gives up this method.
        /// </summary>
        private bool AuthenticateKeyboardInteractive(string user, string password, KeyboardInteractiveAuthenticationEventHandler handler, out string[] allowed, out bool partial)
        {
            // The two empty strings leave the language tag and the submethods list empty.
            Send(new UserAuthRequestMessage(user, "keyboard-interactive", "", ""), false);
            int pass = 0;
            while (true)
            {
                byte[] reply = ReceiveAuthReply();
                if (reply[0] != (byte)SshMessageType.UserAuthInfoRequest)
                    return AuthReply(user, reply, out allowed, out partial);
                // pass counts INFO_REQUEST rounds from 1; the password fallback below applies only
                // in round 1.
                pass++;
                InfoRequestMessage request = new InfoRequestMessage(reply, 0, reply.Length, encoding);
                KeyboardInteractiveAuthenticationEventArgs e = new KeyboardInteractiveAuthenticationEventArgs(currentAsyncOperation, request.Name, request.Instruction, request.Prompts, request.Echoes);
                // The event is used only when no handler was passed, and once chosen it serves all
                // later rounds.
                if (handler == null)
                    handler = KeyboardInteractiveAuthentication;
                // A round with no prompts calls no handler and is answered with responses built
                // from e.Requests as it stands.
                if (handler != null && request.Prompts.Length > 0)
                    handler(this, e);
                if (e.Cancel)
                    throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.AuthenticationCanceled);
                // allowed is set to null here, so AuthenticateCore tries the remaining methods
                // without filtering them by a server list.
                if (e.IsCanceled)
                {
                    allowed = null;
                    partial = false;
                    return false;
                }
                string[] responses = new string[e.Requests.Count];
                for (int i = 0; i < responses.Length; i++)
                {
                    KeyboardInteractiveRequest prompt = e.Requests[i];
                    responses[i] = prompt.Response;
                    // Example: in round 1 a secret prompt is left unanswered and a password was
                    // given, so the password is sent; the same prompt in round 2 throws
                    // PromptNotAnswerable naming the prompt and round 2.
                    if (responses[i] == null && prompt.IsSecret && password != null && pass == 1)
                        responses[i] = password;
                    if (responses[i] == null)
                        throw new SecureShellException(c_TQC.AuthCancelledByUser, string.Format(CultureInfo.InvariantCulture, SshErrorMessages.PromptNotAnswerable, prompt.Prompt, pass));
                }
                Send(new InfoResponseMessage(responses), false);
            }
        }

        /// <summary>
        /// gssapi-with-mic (RFC 4462 section 3): the mechanisms are offered; the code holds no GSSAPI
        /// security context to build tokens with, so a mechanism the server picks ends the login.
        /// </summary>
        private bool AuthenticateGssApi(string user, SecureShellGssApiCredentials credentials, out string[] allowed, out bool partial)
        {
            // A missing target name stops the login before any request is sent.
            if (credentials.TargetName == null)
                throw new InvalidOperationException(SshErrorMessages.MissingTargetHostname);
            List<object> mechanisms = new List<object>();
            // Only exactly KerberosV5 or exactly Ntlm is accepted; any other value throws
            // GssapiNoAlgorithm.
            if (credentials.Mechanisms == SecureShellGssApiMechanisms.KerberosV5)
                mechanisms.Add(CryptoConfig.EncodeOID("1.2.840.113554.1.2.2"));
            else if (credentials.Mechanisms == SecureShellGssApiMechanisms.Ntlm)
                mechanisms.Add(CryptoConfig.EncodeOID("1.3.6.1.4.1.311.2.2.10"));
            else
                throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.GssapiNoAlgorithm);
            // The count of mechanisms goes in front as a uint, so one mechanism gives the fields 1
            // and its encoded OID.
            mechanisms.Insert(0, (uint)mechanisms.Count);
            Send(new UserAuthRequestMessage(user, "gssapi-with-mic", mechanisms.ToArray()), false);
            byte[] reply = ReceiveAuthReply();
            // Any answer other than GSSAPI_RESPONSE is judged as an ordinary reply, so the next
            // method can follow.
            if (reply[0] != (byte)SshMessageType.UserAuthGssapiResponse)
            {
                Trace(TraceEventType.Information, TraceCategory.Ssh, SshErrorMessages.GssapiRefused);
                return AuthReply(user, reply, out allowed, out partial);
            }
            // The response is parsed only to name the chosen mechanism in the error.
            GssapiResponseMessage response = new GssapiResponseMessage(reply, 0, reply.Length, encoding);
            throw new SecureShellException(c_TQC.AuthCancelledByUser, SshErrorMessages.GssapiUnsupportedMechanism + " " + response.Mechanism);
        }

        #endregion

        #region Connection protocol

        /// <summary>
        /// Reads packets until a message that is not a transport one comes; the packet pump of the
        /// authentication.
        /// </summary>
        private byte[] ReceiveMessage()
        {
            // The lock is held until a message that is neither transport nor global arrives, so
            // another thread's WaitFor waits meanwhile.
            lock (receiveLock)
            {
                while (true)
                {
                    byte[] message = ReadMessage();
                    if (message != null)
                        return message;
                }
            }
        }

        /// <summary>
        /// Reads one packet; null when it was a transport or global message, handled here.
        /// </summary>
        private byte[] ReadMessage()
        {
            byte[] payload;
            // Only the first count bytes of payload are the message; they are copied into an array
            // of exactly that size before being handled.
            int count = ReadPacket(out payload);
            byte[] message = new byte[count];
            Array.Copy(payload, message, count);
            // Transport handling is tried first, and global handling only when transport handling
            // declines; either one taking the message gives null.
            if (HandleTransportMessage(message) || HandleGlobalMessage(message))
                return null;
            return message;
        }

        /// <summary>
        /// Global requests of the server are refused (RFC 4254 section 4); the server's replies
        /// complete the oldest pending request of this side.
        /// </summary>
        private bool HandleGlobalMessage(byte[] message)
        {
            switch ((SshMessageType)message[0])
            {
                case SshMessageType.GlobalRequest:
                    SshGlobalRequest request = new SshGlobalRequest(message, 0, message.Length, encoding);
                    Trace(TraceEventType.Verbose, TraceCategory.Ssh, "Global request '{0}' received.", request.Name);
                    // A server request is refused only when it wants a reply; otherwise it is only
                    // traced.
                    if (request.WantReply)
                        Send(new SshRequestFailureMessage(), false);
                    return true;
                case SshMessageType.RequestSuccess:
                case SshMessageType.RequestFailure:
                    PendingRequest pending;
                    lock (pendingRequests)
                    {
                        // A reply with nothing pending is a protocol error, because it cannot be
                        // matched to a request.
                        if (pendingRequests.Count == 0)
                            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, SshErrorMessages.UnexpectedPacket, message[0]));
                        // The request is taken off the queue under the lock but completed outside
                        // it.
                        pending = pendingRequests.Dequeue();
                    }
                    // Success completes the request with the reply parsed by its Kind; failure
                    // completes it with no data.
                    if (message[0] == (byte)SshMessageType.RequestSuccess)
                        pending.Complete(new SshRequestReply(message, 0, message.Length, encoding, pending.Kind));
                    else
                        pending.Complete();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one packet and hands it on: channel messages to their channel, an open request of
        /// the server is refused, as no remote forwarding was asked for.
        /// </summary>
        private void ProcessPacket()
        {
            try
            {
                byte[] message = ReadMessage();
                if (message == null)
                    return;
                switch ((SshMessageType)message[0])
                {
                    // The server's open request is refused through c_EED, not accepted through
                    // c_DED.
                    case SshMessageType.ChannelOpen:
                        c_EED(new c_N8C(message, 0, message.Length, encoding));
                        return;
                    case SshMessageType.ChannelOpenConfirmation:
                    case SshMessageType.ChannelOpenFailure:
                    case SshMessageType.ChannelWindowAdjust:
                    case SshMessageType.ChannelData:
                    case SshMessageType.ChannelExtendedData:
                    case SshMessageType.ChannelEof:
                    case SshMessageType.ChannelClose:
                    case SshMessageType.ChannelRequest:
                    case SshMessageType.ChannelSuccess:
                    case SshMessageType.ChannelFailure:
                        // The reader starts after the type byte, and the number read there selects
                        // the channel; an unknown number is a protocol error.
                        c_RQC reader = new c_RQC(message, 1, message.Length - 1, encoding);
                        SecureShellChannel channel;
                        lock (channels)
                        {
                            if (!channels.TryGetValue(reader.c_O8C(), out channel))
                                throw new SecureShellException(c_TQC.c_UQC, SshErrorMessages.InvalidChannel);
                        }
                        // The channel gets the whole message, type byte included.
                        channel.ReceivePacket(message, 0, message.Length);
                        return;
                }
                // Any other type is answered with UNIMPLEMENTED carrying the decoder's sequence
                // number.
                Send(new UnimplementedMessage(decoder.SequenceNumber), false);
            }
            catch (Exception)
            {
                // Any failure while reading or dispatching closes the whole connection, and the
                // same exception is then rethrown.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Pumps packets until the predicate holds, the time is up or the connection ends; the
        /// options turn the timeout or any error into the given results.
        /// </summary>
        internal T WaitFor<T, U>(WaitForDelegate<T, U> predicate, int milliseconds, WaitOptions options, U arg, T timeoutResult, T errorResult)
        {
            int start = Environment.TickCount;
            try
            {
                while (true)
                {
                    // The lock is taken per slice, so waits on other threads interleave with this
                    // one, and each predicate runs under the lock.
                    lock (receiveLock)
                    {
                        T result;
                        if (predicate(out result, arg))
                            return result;
                        if (state == SecureShellState.Closed)
                            throw new SecureShellException(SecureShellExceptionStatus.ConnectionClosed, SshErrorMessages.ConnectionLost);
                        int elapsed = Environment.TickCount - start;
                        // The slice is the time left, kept between 0 and 100 ms: with milliseconds
                        // 250 and elapsed 180 it is 70; at elapsed 300 it is 0 and Poll returns at
                        // once.
                        int slice = Math.Min(Math.Max(milliseconds - elapsed, 0), 100);
                        // Poll takes microseconds, hence slice * 1000. A readable socket gives one
                        // packet to ProcessPacket, and time ends the wait only when nothing is
                        // readable.
                        if (socket.Poll(slice * 1000, SocketSelectMode.SelectRead))
                            ProcessPacket();
                        else if (elapsed >= milliseconds)
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if ((options & WaitOptions.SuppressErrors) == 0)
                    throw;
                Trace(TraceEventType.Verbose, TraceCategory.Ssh, "Error while waiting: {0}", e.Message);
                return errorResult;
            }
            // When both options are set, a timeout gives timeoutResult.
            if ((options & WaitOptions.SuppressTimeout) != 0)
                return timeoutResult;
            if ((options & WaitOptions.SuppressErrors) != 0)
                return errorResult;
            throw new SecureShellException(SecureShellExceptionStatus.Timeout, SshErrorMessages.OperationTimeout);
        }

        internal T InvokeAndWait<T, U>(WaitForDelegate<T, U> predicate, U arg)
        {
            // InvokeAndWait uses the connection timeout and no options, so errors and timeouts
            // throw and the two default results are not returned.
            return WaitFor(predicate, timeout, WaitOptions.None, arg, default(T), default(T));
        }

        internal void ReportError(Exception e)
        {
            Trace(TraceEventType.Error, TraceCategory.Ssh, "{0}", e.Message);
        }

        internal void CloseChannel(SecureShellChannel channel)
        {
            // Closing a channel drops it from the table; a later packet for its number is then a
            // protocol error in ProcessPacket.
            lock (channels)
                channels.Remove(channel.LocalChannel);
        }

        internal bool DoesAllowRequestAfterClose()
        {
            return (options & SshOptions.PostponeChannelClose) != 0;
        }

        private SecureShellChannel AddChannel(SecureShellChannelType type, int window)
        {
            // Channels need a logged-in connection that is not closed.
            if (!authenticated || state == SecureShellState.Closed)
                throw new InvalidOperationException(SshErrorMessages.InvalidSessionState);
            lock (channels)
            {
                // The number is taken and the channel added under the same lock, so two threads
                // never get the same number.
                SecureShellChannel channel = new SecureShellChannel(this, nextChannel++, type, window, encoding);
                channels.Add(channel.LocalChannel, channel);
                return channel;
            }
        }

        /// <summary>
        /// Sends CHANNEL_OPEN and waits for the confirmation; a refusal throws the error the
        /// channel made of it.
        /// </summary>
        private SecureShellChannel OpenChannel(string type, SecureShellChannelType channelType, int window, params object[] data)
        {
            SecureShellChannel channel = AddChannel(channelType, window);
            // The open request gives the local number, the window and
            // SecureShellChannel.MaximumPacketDataSize, then data as the type-specific fields.
            Send(new c_N8C(type, channel.LocalChannel, (uint)window, SecureShellChannel.MaximumPacketDataSize, data), false);
            // Waits until the channel's state leaves None, on confirmation or on failure; a
            // failure shows only through LastException.
            InvokeAndWait<object, SecureShellChannel>(ChannelOpened, channel);
            if (channel.LastException != null)
                throw channel.LastException;
            return channel;
        }

        private static bool ChannelOpened(out object result, SecureShellChannel channel)
        {
            result = null;
            return channel.State != SecureShellChannelState.None;
        }

        /// <summary>
        /// Opens a session channel with the given window.
        /// </summary>
        public SecureShellChannel OpenChannel(SecureShellChannelType type, int window)
        {
            if (type != SecureShellChannelType.Session)
                throw new ArgumentException(SshErrorMessages.OnlySessionChannels, "type");
            return OpenChannel("session", type, window);
        }

        public SecureShellChannel OpenSession()
        {
            return OpenChannel(SecureShellChannelType.Session, SecureShellChannel.DefaultWindow);
        }

        /// <summary>
        /// Opens a direct-tcpip channel: the server connects to the host and port.
        /// </summary>
        public SecureShellChannel OpenTcpIpTunnel(string host, int port)
        {
            if (host == null)
                throw new ArgumentNullException("host");
            return OpenChannel("direct-tcpip", SecureShellChannelType.DirectTcpIp, SecureShellChannel.DefaultWindow, host, (uint)port, "127.0.0.1", 0u);
        }

        /// <summary>
        /// Gives a factory of sockets that tunnel through this connection.
        /// </summary>
        public ISocketFactory ToSocketFactory()
        {
            // Every socket the factory makes tunnels through this same connection.
            return new TunnelSocketFactory(this);
        }

        private sealed class TunnelSocketFactory : ISocketFactory
        {
            private readonly SecureShellConnection connection;

            public TunnelSocketFactory(SecureShellConnection connection)
            {
                this.connection = connection;
            }

            public ISocket CreateSocket()
            {
                return new SecureShellTunnelSocket(connection);
            }
        }

        /// <summary>
        /// Accepts an open request of the server: the channel confirms it.
        /// </summary>
        internal SecureShellChannel c_DED(c_N8C request)
        {
            // The channel is added with the default window before the open is answered, so packets
            // for it find it in the table.
            SecureShellChannel channel = AddChannel(SecureShellChannelType.ForwardedTcpIp, SecureShellChannel.DefaultWindow);
            SendPacket(channel.Open(request));
            return channel;
        }

        /// <summary>
        /// Refuses an open request of the server (administratively prohibited).
        /// </summary>
        internal void c_EED(c_N8C request)
        {
            // Reason code 1 goes with its text, addressed to the sender channel the server gave.
            SendPacket(new c_N9C(request.SenderChannel, 1, "administratively prohibited"));
        }

        /// <summary>
        /// Sends keepalive@openssh.com with want-reply and waits for the answer; success or
        /// failure both show the connection is alive.
        /// </summary>
        public void KeepAlive()
        {
            // Enqueueing and sending happen under one lock, so queue order matches send order,
            // which is how HandleGlobalMessage pairs replies with requests.
            PendingRequest request = new PendingRequest(SshRequestTarget.Connection, c_NDD.c_ODD);
            lock (pendingRequests)
            {
                pendingRequests.Enqueue(request);
                Send(new SshGlobalRequest("keepalive@openssh.com", true), false);
            }
            // Waits with the connection timeout; success and failure both complete the request,
            // and no answer in time throws.
            InvokeAndWait<object, PendingRequest>(RequestCompleted, request);
        }

        private static bool RequestCompleted(out object result, PendingRequest request)
        {
            // result is set from Results even while the request is incomplete; WaitFor returns it
            // only once IsCompleted holds.
            result = request.Results;
            return request.IsCompleted;
        }

        #endregion
    }
}
