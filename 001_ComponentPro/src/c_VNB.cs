/*
 * Supplies the MD5 block step for MDHashBase: ProcessBlock loads one 64-byte block as sixteen
 * words and mixes them into the four chaining words in 64 steps. The steps run in four groups of
 * sixteen, using RoundF, RoundG, RoundH and RoundI in turn. Each step updates one working
 * register, and the roles rotate a, d, c, b, so each register changes every fourth step. The
 * chaining words change only once, at the end, when the working results are added to them.
 */
using System.Security.Cryptography;

/// <summary>
/// MD5 block transform over the chaining words stateA..stateD, using the shared word buffer words.
/// All sums rely on uint addition wrapping modulo 2^32.
/// </summary>
internal class c_VNB : MDHashBase
{
    /// <summary>
    /// b selects bitwise between c and d: where b has a 1 bit the bit of c is taken, elsewhere the
    /// bit of d, so for b = 0xFFFFFFFF the result is c. That value, a, the message word and the
    /// constant are summed, rotated left by shift and added to b.
    /// </summary>
    private static uint RoundF(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        return b + MDHashBase.RotateLeft(a + ((b & c) | ~b & d) + x + constant, shift);
    }

    /// <summary>
    /// Same shape as RoundF, but d is the selector: the bit of b where d is 1, the bit of c where d
    /// is 0.
    /// </summary>
    private static uint RoundG(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        return b + MDHashBase.RotateLeft(a + (b & d | c & ~d) + x + constant, shift);
    }

    /// <summary>
    /// Mixes with the bitwise parity of b, c and d.
    /// </summary>
    private static uint RoundH(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        return b + MDHashBase.RotateLeft(a + (b ^ c ^ d) + x + constant, shift);
    }

    /// <summary>
    /// Mixes with c XOR (b OR NOT d).
    /// </summary>
    private static uint RoundI(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
    {
        return b + MDHashBase.RotateLeft(a + (c ^ (b | ~d)) + x + constant, shift);
    }

    /// <summary>
    /// Reads 4 * words.Length bytes from offset; the steps below index words 0 to 15, so 16 words
    /// (64 bytes) must be available.
    /// </summary>
    protected override void ProcessBlock(byte[] block, int offset)
    {
        // Working copies, so the state fields still hold this block's starting values for the
        // final additions.
        uint a = this.stateA;
        uint b = this.stateB;
        uint c = this.stateC;
        uint d = this.stateD;
        for (int i = 0; i < this.words.Length; i++)
        {
            this.words[i] = MDHashBase.ReadUInt32LE(block, offset);
            offset += 4;
        }
        // Local alias of the same array, not a copy.
        uint[] words = this.words;
        // Group one takes words 0 to 15 in order, with rotations 7, 12, 17, 22 repeating.
        a = c_VNB.RoundF(a, b, c, d, words[0], 7, 3614090360u);
        d = c_VNB.RoundF(d, a, b, c, words[1], 12, 3905402710u);
        c = c_VNB.RoundF(c, d, a, b, words[2], 17, 606105819u);
        b = c_VNB.RoundF(b, c, d, a, words[3], 22, 3250441966u);
        a = c_VNB.RoundF(a, b, c, d, words[4], 7, 4118548399u);
        d = c_VNB.RoundF(d, a, b, c, words[5], 12, 1200080426u);
        c = c_VNB.RoundF(c, d, a, b, words[6], 17, 2821735955u);
        b = c_VNB.RoundF(b, c, d, a, words[7], 22, 4249261313u);
        a = c_VNB.RoundF(a, b, c, d, words[8], 7, 1770035416u);
        d = c_VNB.RoundF(d, a, b, c, words[9], 12, 2336552879u);
        c = c_VNB.RoundF(c, d, a, b, words[10], 17, 4294925233u);
        b = c_VNB.RoundF(b, c, d, a, words[11], 22, 2304563134u);
        a = c_VNB.RoundF(a, b, c, d, words[12], 7, 1804603682u);
        d = c_VNB.RoundF(d, a, b, c, words[13], 12, 4254626195u);
        c = c_VNB.RoundF(c, d, a, b, words[14], 17, 2792965006u);
        b = c_VNB.RoundF(b, c, d, a, words[15], 22, 1236535329u);
        // Group two takes word (1 + 5k) mod 16 at step k, giving 1, 6, 11, 0, ..., with rotations
        // 5, 9, 14, 20.
        a = c_VNB.RoundG(a, b, c, d, words[1], 5, 4129170786u);
        d = c_VNB.RoundG(d, a, b, c, words[6], 9, 3225465664u);
        c = c_VNB.RoundG(c, d, a, b, words[11], 14, 643717713u);
        b = c_VNB.RoundG(b, c, d, a, words[0], 20, 3921069994u);
        a = c_VNB.RoundG(a, b, c, d, words[5], 5, 3593408605u);
        d = c_VNB.RoundG(d, a, b, c, words[10], 9, 38016083u);
        c = c_VNB.RoundG(c, d, a, b, words[15], 14, 3634488961u);
        b = c_VNB.RoundG(b, c, d, a, words[4], 20, 3889429448u);
        a = c_VNB.RoundG(a, b, c, d, words[9], 5, 568446438u);
        d = c_VNB.RoundG(d, a, b, c, words[14], 9, 3275163606u);
        c = c_VNB.RoundG(c, d, a, b, words[3], 14, 4107603335u);
        b = c_VNB.RoundG(b, c, d, a, words[8], 20, 1163531501u);
        a = c_VNB.RoundG(a, b, c, d, words[13], 5, 2850285829u);
        d = c_VNB.RoundG(d, a, b, c, words[2], 9, 4243563512u);
        c = c_VNB.RoundG(c, d, a, b, words[7], 14, 1735328473u);
        b = c_VNB.RoundG(b, c, d, a, words[12], 20, 2368359562u);
        // Group three takes word (5 + 3k) mod 16, giving 5, 8, 11, 14, ..., with rotations 4, 11,
        // 16, 23.
        a = c_VNB.RoundH(a, b, c, d, words[5], 4, 4294588738u);
        d = c_VNB.RoundH(d, a, b, c, words[8], 11, 2272392833u);
        c = c_VNB.RoundH(c, d, a, b, words[11], 16, 1839030562u);
        b = c_VNB.RoundH(b, c, d, a, words[14], 23, 4259657740u);
        a = c_VNB.RoundH(a, b, c, d, words[1], 4, 2763975236u);
        d = c_VNB.RoundH(d, a, b, c, words[4], 11, 1272893353u);
        c = c_VNB.RoundH(c, d, a, b, words[7], 16, 4139469664u);
        b = c_VNB.RoundH(b, c, d, a, words[10], 23, 3200236656u);
        a = c_VNB.RoundH(a, b, c, d, words[13], 4, 681279174u);
        d = c_VNB.RoundH(d, a, b, c, words[0], 11, 3936430074u);
        c = c_VNB.RoundH(c, d, a, b, words[3], 16, 3572445317u);
        b = c_VNB.RoundH(b, c, d, a, words[6], 23, 76029189u);
        a = c_VNB.RoundH(a, b, c, d, words[9], 4, 3654602809u);
        d = c_VNB.RoundH(d, a, b, c, words[12], 11, 3873151461u);
        c = c_VNB.RoundH(c, d, a, b, words[15], 16, 530742520u);
        b = c_VNB.RoundH(b, c, d, a, words[2], 23, 3299628645u);
        // Group four takes word 7k mod 16, giving 0, 7, 14, 5, ..., with rotations 6, 10, 15, 21.
        a = c_VNB.RoundI(a, b, c, d, words[0], 6, 4096336452u);
        d = c_VNB.RoundI(d, a, b, c, words[7], 10, 1126891415u);
        c = c_VNB.RoundI(c, d, a, b, words[14], 15, 2878612391u);
        b = c_VNB.RoundI(b, c, d, a, words[5], 21, 4237533241u);
        a = c_VNB.RoundI(a, b, c, d, words[12], 6, 1700485571u);
        d = c_VNB.RoundI(d, a, b, c, words[3], 10, 2399980690u);
        c = c_VNB.RoundI(c, d, a, b, words[10], 15, 4293915773u);
        b = c_VNB.RoundI(b, c, d, a, words[1], 21, 2240044497u);
        a = c_VNB.RoundI(a, b, c, d, words[8], 6, 1873313359u);
        d = c_VNB.RoundI(d, a, b, c, words[15], 10, 4264355552u);
        c = c_VNB.RoundI(c, d, a, b, words[6], 15, 2734768916u);
        b = c_VNB.RoundI(b, c, d, a, words[13], 21, 1309151649u);
        a = c_VNB.RoundI(a, b, c, d, words[4], 6, 4149444226u);
        d = c_VNB.RoundI(d, a, b, c, words[11], 10, 3174756917u);
        c = c_VNB.RoundI(c, d, a, b, words[2], 15, 718787259u);
        b = c_VNB.RoundI(b, c, d, a, words[9], 21, 3951481745u);
        // Each chaining word gets its final working value added, so the next block starts from the
        // combined result.
        this.stateA += a;
        this.stateB += b;
        this.stateC += c;
        this.stateD += d;
    }
}
