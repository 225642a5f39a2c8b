namespace ComponentPro.Security.Cryptography
{
    /// <summary>
    /// Hash algorithm named by an algorithm identifier.
    /// </summary>
    internal enum HashAlgorithmId
    {
        Unsupported = -1,
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }
}
