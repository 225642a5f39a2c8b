using System;
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;

internal abstract class RecipientInfoBase
{
  private c_Q1B _message;

  internal abstract RecipientInfoBase Clone();
  internal abstract bool Validate(bool flag);
  internal abstract void Prepare(c_D6 key, c_RUB options);
  internal abstract byte[] Encode(bool flag);

  /// <summary>
  /// A null message is ignored. A recipient may be attached only once. A second attach throws, even
  /// with the same message.
  /// </summary>
  internal virtual void Attach(c_Q1B message)
  {
    if (message != null)
    {
      if (_message != null)
        throw new CryptographicException("The recipient was already associated with another message.");
      _message = message;
    }
  }

  public abstract c_G6 EncryptedKey { get; }

  public abstract c_RHA KeyEncryptionOid { get; }

  public abstract byte[] KeyEncryptionParameters { get; }

  internal abstract bool IsReady { get; }

  /// <summary>
  /// This stays null until Attach is given a non-null message.
  /// </summary>
  internal c_Q1B Message
  {
    get { return _message; }
  }

  /// <summary>
  /// Gets the encryption algorithm.
  /// </summary>
  public abstract AlgorithmIdentifier KeyEncryptionAlgorithm { get; }

  /// <summary>
  /// Gets the subject identifier of the recipient.
  /// </summary>
  public abstract SubjectIdentifier RecipientIdentifier { get; }

  internal abstract int Version { get; }
}
