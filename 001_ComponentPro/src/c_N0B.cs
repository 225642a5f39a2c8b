/// <summary>
/// Holds a salt (c_DGA) and an iteration count (c_AEA) as a two-item sequence. c_ZGA maps tag 0 to
/// the salt and tag 1 to the count, and c_T0 throws if no count arrived.
/// </summary>
internal class c_N0B : c_WGA
{
	// Public constructors

	public c_N0B() { }

	public c_N0B(byte[] salt, int iterationCount)
	{
		this.salt = new c_DGA(salt);
		this.iterationCount = new c_AEA(iterationCount);
	}

	// Private instance fields

	private bool hasIterationCount;
	private readonly c_AEA iterationCount = new c_AEA();
	private readonly c_DGA salt = new c_DGA();

	// Public instance methods

	public byte[] c_U0B()
	{
		// The array is cloned, so callers cannot change the stored salt.
		return (byte[]) salt.c_OMA.Clone();
	}

	// Explicit interface implementations

	void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
	{
		switch (tag)
		{
			case 0:
				return salt;

			case 1:
				// The flag records that tag 1 was seen, and c_T0 depends on it.
				hasIterationCount = true;
				return iterationCount;

			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		if (!hasIterationCount)
			throw new System.Security.Cryptography.CryptographicException("Invalid PBEParameter.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{ }

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { salt, iterationCount });
	}

	// Public instance properties

	public int c_UOB { get { return iterationCount.ToInt32(); } }
}
