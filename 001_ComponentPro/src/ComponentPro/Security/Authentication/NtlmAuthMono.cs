/*
 * Runs the NTLM exchange against the older Mono message API, where a Type 3 message is filled
 * property by property. One field holds the last message built. Its Type property picks the next
 * step: the first call builds a Type 1 negotiate message. The call after that parses the server
 * challenge into a Type 3 with credentials and completes. Every branch ends by serialising the
 * current message with GetBytes.
 */
using System;
using System.Reflection;

namespace ComponentPro.Security.Authentication
{
internal class NtlmAuthMono : NtlmAuth
{
  private const int NegotiateUnicode = 0x1;
  private const int NegotiateOem = 0x2;
  private const int RequestTarget = 0x4;
  private const int NegotiateNtlm = 0x200;
  private const int NegotiateDomainSupplied = 0x1000;
  private const int NegotiateAlwaysSign = 0x8000;
  private const int NegotiateNtlm2Key = 0x80000;
  /// <summary>
  /// Combined value is 0x1|0x2|0x200|0x1000|0x8000 = 0x9203.
  /// </summary>
  private const int DefaultFlags = NegotiateUnicode | NegotiateOem | NegotiateNtlm
    | NegotiateDomainSupplied | NegotiateAlwaysSign;

  private object _message3;

  public NtlmAuthMono(string userName, string password, string domain,
    Type type1Flags, Type type1MessageType, Type type2MessageType, Type type3MessageType)
    : base(userName, password, domain, type1Flags, type1MessageType, type2MessageType, type3MessageType)
  {
  }

  protected override byte[] AuthenticateCore(byte[] token, out bool completed)
  {
    if (_message3 == null)
    {
      _message3 = CreateObject(Type1MessageType);
      SetProperty(_message3, "Domain", Domain);
      SetProperty(_message3, "Host", Environment.MachineName);

      int flags = DefaultFlags;

      // The base constructor never leaves Domain null, so only an empty domain clears the bit,
      // giving 0x8203.
      if (Domain != null && Domain != "")
      {
        flags |= NegotiateDomainSupplied;
      }
      else
      {
        flags &= ~NegotiateDomainSupplied;
      }

      // The library's Flags property expects its own enum type, so the integer is converted to it.
      object newFlags = Enum.ToObject(Type1Flags, flags);
      SetProperty(_message3, "Flags", newFlags);

      completed = false;
    }
    else if ((int)GetProperty(_message3, "Type") == 1) // Type 1 message
    {
      if (token == null)
      {
        throw new InvalidOperationException("Missing challenge.");
      }

      object message2 = CreateObject(Type2MessageType, token);
      byte[] challenge = (byte[])GetProperty(message2, "Nonce");

      _message3 = CreateObject(Type3MessageType);

      // Starts from 0x8200 and copies the server's choices; server flags 0x80001 give
      // 0x8200|0x1|0x80000 = 0x88201, while flags without the Unicode bit fall back to OEM.
      int flags = NegotiateNtlm | NegotiateAlwaysSign;
      int fBits = (int)GetProperty(message2, "Flags");
      if ((fBits & NegotiateUnicode) != 0)
        flags |= NegotiateUnicode;
      else
        flags |= NegotiateOem;
      if ((fBits & NegotiateNtlm2Key) != 0)
        flags |= NegotiateNtlm2Key;

      object newFlags = Enum.ToObject(Type1Flags, flags);
      SetProperty(_message3, "Flags", newFlags);
      SetProperty(_message3, "Challenge", challenge);

      SetProperty(_message3, "Username", UserName);
      SetProperty(_message3, "Password", Password);
      SetProperty(_message3, "Domain", Domain);

      completed = true;
    }
    else if (token != null && token.Length > 0)
    {
      // After Type 3, a non-empty token ends the exchange, and the same Type 3 bytes are returned
      // again.
      completed = true;
    }
    else
    {
      // An empty token after Type 3 starts over with a Type 1 that also requests the target and
      // sends an empty host name.
      _message3 = CreateObject(Type1MessageType);
      SetProperty(_message3, "Domain", Domain);
      SetProperty(_message3, "Host", "");

      int flags = DefaultFlags | RequestTarget;

      if (Domain != null && Domain != "")
      {
        flags |= NegotiateDomainSupplied;
      }
      else
      {
        flags &= ~NegotiateDomainSupplied;
      }

      object newFlags = Enum.ToObject(Type1Flags, flags);
      SetProperty(_message3, "Flags", newFlags);

      completed = false;
    }

    MethodInfo method = _message3.GetType().GetMethod("GetBytes");
    return (byte[])method.Invoke(_message3, null);
  }
}
}
