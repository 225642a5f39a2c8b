    /*
     * Derives a stream of pseudo-random bytes from a password and salt by repeated hashing. Each
     * block is the hash, applied iterations times, of the previous block followed by the password
     * and salt. GetBytes hands out whole blocks and keeps the rest of the last one in buffer for
     * the next call. Changing the salt or iteration count, or calling Reset, drops the chain and
     * the buffer, so output starts again from the first block.
     */
    using System;
using System.Security.Cryptography;
using System.Text;

internal class c_HOB : DeriveBytes
{
    private c_KMB hash;
    private byte[] buffer;
    private int bufferEnd;
    private byte[] state;
    private int iterations;
    private byte[] password;
    private byte[] salt;
    /// <summary>
    /// Must be positive; setting it restarts the output from the first block.
    /// </summary>
    public int c_UOB
    {
        get
        {
            return this.iterations;
        }
        set
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            this.iterations = value;
            this.ResetState();
        }
    }

    /// <summary>
    /// Returns a copy, and the setter stores a copy of at least 8 bytes, so later changes to the
    /// caller's array have no effect.
    /// </summary>
    public byte[] c_TOB
    {
        get
        {
            return (byte[])this.salt.Clone();
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (value.Length < 8)
            {
                throw new ArgumentException("Not enough data.", "value");
            }
            this.salt = (byte[])value.Clone();
            this.ResetState();
        }
    }
    /// <summary>
    /// Bytes taken from each computed block; also the size of buffer, which holds at most the tail
    /// of one block.
    /// </summary>
    private int blockSize;
    private int bufferStart;

    public c_HOB(c_MMB algorithm, string password, byte[] salt, int iterations)
        : this(algorithm, GetPasswordBytes(password), salt, iterations)
    {
    }

    public c_HOB(c_MMB algorithm, byte[] password, byte[] salt, int iterations)
    {
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        this.hash = new c_HMB(algorithm).c_UMB();
        // blockSize must be set before the salt and iteration setters run, because each calls
        // ResetState, which sizes buffer from it.
        this.blockSize = this.hash.c_GLB / 8;
        this.password = password;
        this.c_TOB = salt;
        this.c_UOB = iterations;
        this.ResetState();
    }

    private static byte[] GetPasswordBytes(string password)
    {
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        return Encoding.UTF8.GetBytes(password);
    }

    private byte[] ComputeBlock()
    {
        // Builds previous state || password || salt; on the first call state is empty, so only
        // password || salt is hashed.
        byte[] array = new byte[this.state.Length + this.password.Length + this.salt.Length];
        this.state.CopyTo(array, 0);
        this.password.CopyTo(array, this.state.Length);
        this.salt.CopyTo(array, this.state.Length + this.password.Length);
        this.state = array;
        // Each pass hashes the previous result, and the final value stays in state to seed the
        // next block.
        for (int i = 0; i < this.iterations; i++)
        {
            this.hash.c_SG(this.state, 0, this.state.Length);
            this.state = this.hash.c_VMB();
            this.hash.c_RG();
        }
        return this.state;
    }

    public override byte[] GetBytes(int cb)
    {
        if (cb <= 0)
        {
            throw new ArgumentOutOfRangeException("cb");
        }
        byte[] array = new byte[cb];
        // Leftover bytes are served first. With blockSize 20, GetBytes(30) takes one full block
        // and 10 bytes of a second, keeping 10; a following GetBytes(4) takes 4 of those and moves
        // bufferStart to 4.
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
            // With exactly blockSize bytes still needed the else branch runs and buffers nothing,
            // since blockSize - remaining is zero.
            if (remaining > this.blockSize)
            {
                Array.Copy(block, 0, array, written, this.blockSize);
                written += this.blockSize;
            }
            else
            {
                Array.Copy(block, 0, array, written, remaining);
                written += remaining;
                // bufferStart is zero here, because the loop is only reached with an empty buffer.
                Array.Copy(block, remaining, this.buffer, this.bufferStart, this.blockSize - remaining);
                this.bufferEnd = this.bufferEnd + this.blockSize - remaining;
                return array;
            }
        }
        return array;
    }

    private void ResetState()
    {
        if (this.buffer != null)
        {
            Array.Clear(this.buffer, 0, this.buffer.Length);
        }
        this.buffer = new byte[this.blockSize];
        if (this.state != null)
        {
            Array.Clear(this.state, 0, this.state.Length);
        }
        this.state = new byte[0];
        this.bufferStart = 0;
        this.bufferEnd = 0;
    }

    public override void Reset()
    {
        this.ResetState();
    }
}
