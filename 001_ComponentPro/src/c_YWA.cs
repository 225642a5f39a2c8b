/// <summary>
/// Key algorithm of a c_KDA key: c_OXA RSA, c_NXA DSA, c_LXA Diffie-Hellman.
/// </summary>
internal enum c_YWA
{
	c_OXA,
	c_NXA,
	c_LXA
}
