namespace ComponentPro.Security.Cryptography.Pkcs
{
  /// <summary>
  /// This class lists the commonly used extended key usage constants.
  /// </summary>
  public sealed class ExtendedKeyUsage
  {
    /// <summary>
    /// The private constructor keeps this class from being created; it only holds constants. Each
    /// value is an object identifier in dotted-decimal form. Since these are const, callers compile
    /// the string into their own assemblies, so changing a value also means rebuilding those
    /// callers.
    /// </summary>
    private ExtendedKeyUsage() {}

    /// <summary>
    ///   <para>Specifies that the certificate can be used for any purpose.</para>
    /// </summary>
    public const string AnyPurpose = "2.5.29.37.0";

    /// <summary>
    ///   <para>Specifies that the certificate can be used for SSL client authentication.</para>
    /// </summary>
    public const string ClientAuth = "1.3.6.1.5.5.7.3.2";

    /// <summary>
    ///   <para>Specifies that the certificate can be used for code signing.</para>
    /// </summary>
    public const string CodeSigning = "1.3.6.1.5.5.7.3.3";

    /// <summary>
    ///   <para>Specifies that the certificate can be used for email protection.</para>
    /// </summary>
    public const string EmailProtection = "1.3.6.1.5.5.7.3.4";

    /// <summary>
    ///   <para>Specifies that the certificate can be used to sign OCSP responses.</para>
    /// </summary>
    public const string OcspSigning = "1.3.6.1.5.5.7.3.9";

    /// <summary>
    ///   <para>Specifies that the certificate can be used for SSL server authentication.</para>
    /// </summary>
    public const string ServerAuth = "1.3.6.1.5.5.7.3.1";

    /// <summary>
    ///   <para>Specifies that the certificate be used for creating timestamps.</para>
    /// </summary>
    public const string TimeStamping = "1.3.6.1.5.5.7.3.8";
  }
}
