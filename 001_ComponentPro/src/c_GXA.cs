using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

/// <summary>
/// Diffie-Hellman key agreement as an AsymmetricAlgorithm: c_KXA imports P, G (and X, Y), c_SXA
/// exports them, c_ZEA gives the public value and c_QXA the secret shared with another party.
/// </summary>
internal abstract class c_GXA : AsymmetricAlgorithm
{
	public abstract void c_KXA(DiffieHellmanParameters parameters);

	public abstract DiffieHellmanParameters c_SXA(bool includePrivateParameters);

	public abstract byte[] c_ZEA();

	/// <summary>
	/// The shared secret for the other party's public value; with keepLeadingZeros it is as wide
	/// as P, otherwise leading zero bytes are dropped.
	/// </summary>
	public abstract byte[] c_QXA(byte[] otherPublicValue, bool keepLeadingZeros);

	/// <summary>
	/// The 1024-bit MODP prime of RFC 2409 (Oakley group 2).
	/// </summary>
	public static byte[] c_TXA()
	{
		return Hex(
			"FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
			"EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF");
	}

	/// <summary>
	/// The 2048-bit MODP prime of RFC 3526 (group 14).
	/// </summary>
	public static byte[] c_UXA()
	{
		return Hex(
			"FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
			"EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F" +
			"83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3B" +
			"E39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA0510" +
			"15728E5A8AACAA68FFFFFFFFFFFFFFFF");
	}

	private static byte[] Hex(string hex)
	{
		byte[] result = new byte[hex.Length / 2];
		for (int i = 0; i < result.Length; i++)
			result[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);
		return result;
	}
}
