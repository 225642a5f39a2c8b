/*
 * Joins two hash objects into one HashAlgorithm with a 36-byte (288-bit) result: every input block
 * goes to both, and the result is 16 bytes from md5Hash followed by 20 bytes from sha1Hash.
 */
using System;

using System.Security.Cryptography;

internal class c_YNB : HashAlgorithm
{
    private HashAlgorithm md5Hash;
    private HashAlgorithm sha1Hash;

    public HashAlgorithm c_RMB
    {
        get
        {
            return this.md5Hash;
        }
    }

    public HashAlgorithm c_LMB
    {
        get
        {
            return this.sha1Hash;
        }
    }
    public c_YNB()
    {
        this.HashSizeValue = 288;
        this.md5Hash = c_HMB.c_YMB(c_MMB.c_RMB, true);
        this.sha1Hash = c_HMB.c_YMB(c_MMB.c_LMB, false);
    }

    public static c_YNB Create()
    {
        return new c_YNB();
    }

    protected override void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }
        this.md5Hash.Clear();
        this.sha1Hash.Clear();
    }
    
    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        // The input array is also the output argument at the same offset, so the data stays as it
        // was.
        this.md5Hash.TransformBlock(array, ibStart, cbSize, array, ibStart);
        this.sha1Hash.TransformBlock(array, ibStart, cbSize, array, ibStart);
    }

    protected override byte[] HashFinal()
    {
        byte[] result = new byte[36];
        // Zero-length final blocks finish both hashes; result is only a placeholder input here,
        // and the copies below overwrite it.
        this.md5Hash.TransformFinalBlock(result, 0, 0);
        this.sha1Hash.TransformFinalBlock(result, 0, 0);
        Array.Copy(this.md5Hash.Hash, 0, result, 0, 16);
        Array.Copy(this.sha1Hash.Hash, 0, result, 16, 20);
        return result;
    }

    public override void Initialize()
    {
        this.md5Hash.Initialize();
        this.sha1Hash.Initialize();
    }
}
