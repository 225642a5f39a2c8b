/// <summary>
/// Facts about the runtime the library runs on.
/// </summary>
internal static class RuntimeInfo
{
	public static readonly bool IsMono = System.Type.GetType("Mono.Runtime") != null;
}

/// <summary>
/// Encodings for text read as bytes.
/// </summary>
internal static class EncodingHelper
{
	/// <summary>
	/// ISO-8859-1: every byte maps to the character of the same code and back.
	/// </summary>
	public static readonly System.Text.Encoding Default = System.Text.Encoding.GetEncoding(28591);
}

/// <summary>
/// Where the runtime keeps CSP keys.
/// </summary>
internal static class KeyStoreInfo
{
	/// <summary>
	/// True when the runtime was told to keep RSA or DSA keys in the machine store.
	/// </summary>
	public static bool RequiresMachineKeyStore
	{
		get
		{
			return System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore
				|| System.Security.Cryptography.DSACryptoServiceProvider.UseMachineKeyStore;
		}
	}
}
