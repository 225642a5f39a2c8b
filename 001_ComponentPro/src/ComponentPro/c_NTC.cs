using System.Security.Cryptography;

/// <summary>
/// Fills buffers with cryptographically strong random bytes (padding, cookies, nonces).
/// </summary>
internal static class c_NTC
{
    private static readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

    public static void c_STC(byte[] buffer, int offset, int count)
    {
        generator.GetBytes(buffer, offset, count);
    }
}
