/*
 * Loads the NTLM message types of the Mono.Security assembly at run time by reflection, and hides
 * them behind one Authenticate call that turns the server's last token into the next client token.
 * Create returns null when the assembly or any of the four types cannot be loaded. Otherwise it
 * picks one of two subclasses by probing the Type 3 message constructors. The constructor stores
 * the credentials in a normalised form. Subclasses build messages with CreateObject, SetProperty
 * and GetProperty, which throw NotSupportedException when a member is missing, and Authenticate
 * turns reflection invocation failures into the same exception.
 */
using System;
using System.Reflection;

namespace ComponentPro.Security.Authentication
{
internal abstract class NtlmAuth : IDisposable
{
	#region members
  private Type _type1Flags;
  private string _password;
  private Type _type1MessageType;
  private Type _type2MessageType;
  private Type _type3MessageType;
  private string _domain;
  private string _userName;

  #region Properties
  protected Type Type1Flags
  {
    get
    {
      return _type1Flags;
    }
    private set
    {
      _type1Flags = value;
    }
  }

  protected string Password
  {
    get
    {
      return _password;
    }
    private set
    {
      _password = value;
    }
  }

  protected Type Type1MessageType
  {
    get
    {
      return _type1MessageType;
    }
    private set
    {
      _type1MessageType = value;
    }
  }

  protected Type Type2MessageType
  {
    get
    {
      return _type2MessageType;
    }
    private set
    {
      _type2MessageType = value;
    }
  }

  protected Type Type3MessageType
  {
    get
    {
      return _type3MessageType;
    }
    private set
    {
      _type3MessageType = value;
    }
  }

  protected string Domain
  {
    get
    {
      return _domain;
    }
    private set
    {
      _domain = value;
    }
  }

  protected string UserName
  {
    get
    {
      return _userName;
    }
    private set
    {
      _userName = value;
    }
  }
  #endregion
  #endregion


  /// <summary>
  /// The four types are stored without checks, which is fine when called from Create because it
  /// rejects nulls first; userName must not be null because IndexOf is called on it.
  /// </summary>
  public NtlmAuth(string userName, string password, string domain,
    Type type1Flags, Type type1MessageType, Type type2MessageType, Type type3MessageType)
  {
    _type1Flags = type1Flags;
    _type1MessageType = type1MessageType;
    _type2MessageType = type2MessageType;
    _type3MessageType = type3MessageType;

    // A backslash wins over a slash, so "a/b\c" splits at index 3 into domain "a/b" and user "c".
    int idx = userName.IndexOf('\\');
    if (idx < 0)
    {
      idx = userName.IndexOf('/');
    }
    if (idx >= 0)
    {
      // A domain prefix in the user name replaces any domain argument.
      domain = userName.Substring(0, idx);
      userName = userName.Substring(idx + 1);
    }
    // After these steps neither the password nor the domain is null, so subclasses can pass them
    // straight to the message properties.
    if (password == null || password.Length == 0)
    {
      password = "";
    }
    if (domain == null)
    {
      domain = "";
    }
    _userName = userName;
    _domain = domain;
    _password = password;
  }

  #region methods
  public static NtlmAuth Create(string userName, string password, string domain)
  {
    Type monoType1Flags = null;
    Type monoType1MessageType = null;
    Type monoType2MessageType = null;
    Type monoType3MessageType = null;
    #region Get Mono based types
    try
    {
      // Any failure to load the assembly or look up the types, of any exception type, yields null,
      // so callers must handle a null result.
      Assembly monoAssembly = Assembly.Load(new AssemblyName(
        "Mono.Security, Version=2.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756"));
      monoType1Flags = monoAssembly.GetType("Mono.Security.Protocol.Ntlm.NtlmFlags");
      monoType1MessageType = monoAssembly.GetType("Mono.Security.Protocol.Ntlm.Type1Message");
      monoType2MessageType = monoAssembly.GetType("Mono.Security.Protocol.Ntlm.Type2Message");
      monoType3MessageType = monoAssembly.GetType("Mono.Security.Protocol.Ntlm.Type3Message");
    }
    catch
    {
      return null;
    }
    #endregion

    if (monoType1Flags == null || monoType1MessageType == null || monoType2MessageType == null
      || monoType3MessageType == null)
    {
      return null;
    }

    // When Type 3 has no constructor taking a Type 2 message, NtlmAuthMono fills the challenge and
    // flags by hand; otherwise NtlmAuthMono2 lets the library derive them from the Type 2 message.
    if (monoType3MessageType.GetConstructor(new Type[] { monoType2MessageType }) == null)
    {
      return new NtlmAuthMono(userName, password, domain, monoType1Flags, monoType1MessageType,
          monoType2MessageType, monoType3MessageType);
    }
    else
    {
      return new NtlmAuthMono2(userName, password, domain, monoType1Flags, monoType1MessageType,
          monoType2MessageType, monoType3MessageType);
    }
  }

  protected object CreateObject(Type type, params object[] args)
  {
    // An empty argument array becomes null, so Activator.CreateInstance uses the parameterless
    // constructor.
    if (args.Length == 0)
    {
      args = null;
    }
    return Activator.CreateInstance(type, args);
  }

  /// <summary>
  /// Gets the server's last token, or null, and returns the bytes to send; completed is true once
  /// the final message has been produced.
  /// </summary>
  protected abstract byte[] AuthenticateCore(byte[] token, out bool completed);

  public byte[] Authenticate(byte[] token, out bool completed)
  {
    try
    {
      // Constructors and GetBytes are called by reflection, so their errors arrive wrapped in
      // TargetInvocationException. Other exceptions, such as a missing challenge, pass through
      // unchanged.
      return AuthenticateCore(token, out completed);
    }
    catch (TargetInvocationException e)
    {
      throw new NotSupportedException("Unable to perform NTLM authentication on this platform.", e);
    }
  }

  protected void SetProperty(object obj, string propertyName, object value)
  {
    // Unlike GetProperty, this lookup also finds non-public properties.
    PropertyInfo p = obj.GetType().GetProperty(propertyName, BindingFlags.Instance
      | BindingFlags.NonPublic | BindingFlags.Public);
    if (p == null)
    {
      throw new NotSupportedException("Unable to perform NTLM authentication on this platform.");
    }
    p.SetValue(obj, value, null);
  }

  protected object GetProperty(object obj, string propertyName)
  {
    PropertyInfo p = obj.GetType().GetProperty(propertyName);
    if (p == null)
    {
      throw new NotSupportedException("Unable to perform NTLM authentication on this platform.");
    }
    return p.GetValue(obj, null);
  }

	#region IDisposable Members
	/// <summary>
	/// Holds nothing to release, so disposing does nothing.
	/// </summary>
	public void Dispose()
	{
	}
	#endregion

  #endregion
}
}
