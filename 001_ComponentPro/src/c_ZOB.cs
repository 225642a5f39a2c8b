/*
 * Derives pseudo-random bytes from a password, salt and id byte. Setup encodes the password, and
 * ResetState builds a 64-byte diversifier filled with the id and an input of salt and password,
 * each repeated to whole 64-byte blocks. Each ComputeBlock hashes diversifier || input iterations
 * times, returns that hash as the next output block and adds it, plus one, into every block of
 * input so the next block differs. GetBytes serves blocks and buffers the rest of the last one.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class c_ZOB : DeriveBytes
{
    public const int c_CPB = 2;
    public const int c_DPB = 1;
    public const int c_EPB = 3;
    private byte[] buffer;
    private byte[] diversifier;
    private c_KMB hash;
    private int bufferEnd;
    private byte[] input;
    private byte id;
    private int iterations;
    private byte[] password;
    private byte[] salt;
    private int bufferStart;
    private int blockSize;
    public c_ZOB(Type alg, string password, byte[] salt, int iterations, int id)
    {
        if (alg == null)
        {
            throw new ArgumentNullException("alg");
        }
        // Activator.CreateInstance needs a public parameterless constructor on alg.
        if (!alg.IsSubclassOf(typeof(HashAlgorithm)))
        {
            throw new CryptographicException("The specified type is not a HashAlgorithm.");
        }
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        if (salt == null)
        {
            throw new ArgumentNullException("salt");
        }
        this.hash = c_HMB.c_ELB((HashAlgorithm)(Activator.CreateInstance(alg)));
        this.Setup(password, salt, iterations, id);
    }

    internal c_ZOB(c_MMB alg, string password, byte[] salt, int iterations, int id)
    {
        this.hash = new c_HMB(alg).c_UMB();
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        if (salt == null)
        {
            throw new ArgumentNullException("salt");
        }
        this.Setup(password, salt, iterations, id);
    }

    private void AddBlock(byte[] target, int offset, byte[] value)
    {
        // Adds value + 1 into target[offset..offset + value.Length) as big-endian numbers,
        // carrying toward lower indices and dropping a carry out of the first byte. Example: value
        // 00 FF into target 01 00 gives FF + 00 + 1 = 0x100, storing 00 and carrying 1, then 00 +
        // 01 + 1 = 02, so target becomes 02 00.
        int index = value.Length - 1;
        int sum = (int)value[index] + (int)target[offset + index] + 1;
        target[offset + index] = (byte)(sum & 255);
        while (index > 0)
        {
            index--;
            sum >>= 8;
            sum += (int)(value[index] + target[offset + index]);
            target[offset + index] = (byte)(sum & 255);
        }
    }

    private byte[] ComputeBlock()
    {
        byte[] array = new byte[this.diversifier.Length + this.input.Length];
        this.diversifier.CopyTo(array, 0);
        this.input.CopyTo(array, this.diversifier.Length);
        for (int i = 0; i < this.iterations; i++)
        {
            this.hash.c_SG(array, 0, array.Length);
            array = this.hash.c_VMB();
            this.hash.c_RG();
        }
        // The hash is repeated to fill whole blocks before being added into each 64-byte block of
        // input; the unexpanded hash is what is returned. With iterations 0 or less the loop does
        // not run and diversifier || input itself is used.
        byte[] expanded = this.ExpandToBlocks(array);
        for (int i = 0; i < this.input.Length; i += this.blockSize)
        {
            this.AddBlock(this.input, i, expanded);
        }
        return array;
    }
    private byte[] ExpandToBlocks(byte[] data)
    {
        if (data != null && data.Length != 0)
        {
            // Rounds up to whole blocks, at least one: 10 bytes give 64 + 64 * (9 / 64) = 64 bytes
            // of repeats, the last copy cut to 4 bytes; 70 bytes give 128.
            byte[] array = new byte[this.blockSize + this.blockSize * ((data.Length - 1) / this.blockSize)];
            for (int i = 0; i < array.Length; i += data.Length)
            {
                Array.Copy(data, 0, array, i, Math.Min(data.Length, array.Length - i));
            }
            return array;
        }
        // Empty data yields no blocks, so an empty salt adds nothing to input.
        return new byte[0];
    }

    public override byte[] GetBytes(int cb)
    {
        if (cb <= 0)
        {
            throw new ArgumentOutOfRangeException("cb");
        }
        byte[] array = new byte[cb];
        int remaining = this.bufferEnd - this.bufferStart;
        int written = 0;
        if (remaining > 0)
        {
            if (cb < remaining)
            {
                Array.Copy(this.buffer, this.bufferStart, array, 0, cb);
                this.bufferStart += cb;
                return array;
            }
            Array.Copy(this.buffer, this.bufferStart, array, 0, remaining);
            written += remaining;
            this.bufferStart = 0;
            this.bufferEnd = 0;
        }
        while (written < cb)
        {
            byte[] block = this.ComputeBlock();
            remaining = cb - written;
            // Each block contributes its full hash length, with the rest of a final partial block
            // buffered as in the other generator.
            if (remaining > block.Length)
            {
                Array.Copy(block, 0, array, written, block.Length);
                written += block.Length;
            }
            else
            {
                Array.Copy(block, 0, array, written, remaining);
                written += remaining;
                Array.Copy(block, remaining, this.buffer, this.bufferStart, block.Length - remaining);
                this.bufferEnd = this.bufferEnd + block.Length - remaining;
                return array;
            }
        }
        return array;
    }

    private void ResetState()
    {
        // Every byte is id; Setup sets blockSize first, since it sizes this array.
        this.diversifier = new byte[this.blockSize];
        for (int i = 0; i < this.diversifier.Length; i++)
        {
            this.diversifier[i] = this.id;
        }
        byte[] saltBlocks = this.ExpandToBlocks(this.salt);
        byte[] passwordBlocks = this.ExpandToBlocks(this.password);
        // Rebuilt from salt and password, undoing the additions of earlier ComputeBlock calls, so
        // output starts over.
        this.input = new byte[saltBlocks.Length + passwordBlocks.Length];
        saltBlocks.CopyTo(this.input, 0);
        passwordBlocks.CopyTo(this.input, saltBlocks.Length);
        if (this.buffer != null)
        {
            Array.Clear(this.buffer, 0, this.buffer.Length);
        }
        this.buffer = new byte[this.diversifier.Length + this.input.Length];
        this.bufferStart = 0;
        this.bufferEnd = 0;
    }
    private void Setup(string password, byte[] salt, int iterations, int id)
    {
        this.blockSize = 64;
        // Only the low byte is kept, so 257 becomes 1.
        this.id = (byte)id;
        // Two bytes per UTF-16 code unit, high byte first, plus the appended terminator, so "ab"
        // becomes 00 61 00 62 00 00 and the password is never empty.
        this.password = Encoding.BigEndianUnicode.GetBytes(password + "\0");
        this.salt = salt;
        this.iterations = iterations;
        this.ResetState();
    }

    public override void Reset()
    {
        this.ResetState();
    }
}
