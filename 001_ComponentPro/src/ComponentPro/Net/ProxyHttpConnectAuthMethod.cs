/*
 * Authentication schemes for an HTTP CONNECT proxy: Basic, NTLM or Digest.
 */
namespace ComponentPro.Net
{
    public enum ProxyHttpConnectAuthMethod
    {
        Basic,
        Ntlm,
        Digest
    }
}
