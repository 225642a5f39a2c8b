global using c_JXA = DiffieHellmanCryptoServiceProvider;

using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;

/// <summary>
/// Diffie-Hellman whose group, for a key size given without parameters, is generated afresh as
/// the system provider does (a safe prime with its generator), rather than taken from a fixed
/// group. There is no native provider binding here: the work is managed (BouncyCastle's group
/// generator).
/// </summary>
internal class DiffieHellmanCryptoServiceProvider : DiffieHellmanManaged
{
	public DiffieHellmanCryptoServiceProvider()
	{
	}

	public DiffieHellmanCryptoServiceProvider(int keySize)
		: base(keySize)
	{
	}

	protected override void CreateGroup()
	{
		DHParametersGenerator generator = new DHParametersGenerator();
		generator.Init(KeySizeValue, 20, new SecureRandom());
		Org.BouncyCastle.Crypto.Parameters.DHParameters group = generator.GenerateParameters();
		SetGroup(group.P, group.G);
	}
}
