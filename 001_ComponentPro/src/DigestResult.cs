/// <summary>
/// Receives the value of a finished IDigest.
/// </summary>
internal class DigestResult
{
	public byte[] Value { get; set; }
}
