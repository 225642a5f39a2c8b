/*
 * Runs the NTLM exchange against the newer Mono message API, where a Type 3 message is built
 * straight from a Type 2 message. The library then takes the challenge and flags itself. One field
 * tracks the current message, and its Type selects the step, as in the older variant.
 */
using System;
using System.Reflection;

namespace ComponentPro.Security.Authentication
{
internal class NtlmAuthMono2 : NtlmAuth
{
  private object _message3;

  public NtlmAuthMono2(string userName, string password, string domain,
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

      // Keeps the library's default Type 1 flags and adds NegotiateNtlm2Key, read by name from the
      // static field of the enum type.
      int flags = (int)GetProperty(_message3, "Flags");
      FieldInfo field = Type1Flags.GetField("NegotiateNtlm2Key");
      flags |= (int)field.GetValue(Type1Flags);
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

      // The parsed Type 2 is passed straight into the Type 3 constructor, so the field ends up
      // holding the Type 3 message.
      _message3 = CreateObject(Type2MessageType, token);
      _message3 = CreateObject(Type3MessageType, _message3);

      SetProperty(_message3, "Username", UserName);
      SetProperty(_message3, "Password", Password);
      SetProperty(_message3, "Domain", Domain);

      completed = true;
    }
    else if (token != null && token.Length > 0)
    {
      completed = true;
    }
    else
    {
      // An empty token after Type 3 restarts with a fresh Type 1 that keeps the library's default
      // flags.
      _message3 = CreateObject(Type1MessageType);
      SetProperty(_message3, "Domain", Domain);

      completed = false;
    }

    MethodInfo method = _message3.GetType().GetMethod("GetBytes");
    return (byte[])method.Invoke(_message3, null);
  }
}
}
