using System;
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;

internal abstract class RecipientInfoBase
{
  private c_Q1B _message;

  internal abstract RecipientInfoBase c_JQB();
  internal abstract bool c_V1B(bool flag);
  internal abstract void c_F2B(c_D6 key, c_RUB options);
  internal abstract byte[] c_CFA(bool flag);

  /// <summary>
  /// A null message is ignored. A recipient may be attached only once. A second attach throws, even
  /// with the same message.
  /// </summary>
  internal virtual void c_D2B(c_Q1B message)
  {
    if (message != null)
    {
      if (_message != null)
        throw new CryptographicException("The recipient was already associated with another message.");
      _message = message;
    }
  }

  public abstract c_G6 c_Y4B { get; }

  public abstract c_RHA c_L4B { get; }

  public abstract byte[] c_A5B { get; }

  internal abstract bool c_Z5 { get; }

  /// <summary>
  /// This stays null until c_D2B is given a non-null message.
  /// </summary>
  internal c_Q1B Message
  {
    get { return _message; }
  }

  /// <summary>
  /// Gets the encryption algorithm.
  /// </summary>
  public abstract AlgorithmIdentifier c_B5B { get; }

  /// <summary>
  /// Gets the subject identifier of the recipient.
  /// </summary>
  public abstract SubjectIdentifier c_X4B { get; }

  internal abstract int c_AB { get; }
}
