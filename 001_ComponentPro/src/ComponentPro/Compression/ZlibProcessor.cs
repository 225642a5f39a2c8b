global using c_Z1 = ComponentPro.Compression.ZlibInflater;
global using c_L0 = ComponentPro.Compression.ZlibDeflater;
global using c_R0 = ComponentPro.Compression.ZlibState;
global using c_W0 = ComponentPro.Compression.ZlibFlush;

using System;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ComponentPro.Compression
{
    /// <summary>
    /// What a processor waits for: more input, the taking of its output, or nothing (the data ended).
    /// </summary>
    internal enum ZlibState
    {
        Input = 0,
        /// <summary>
        /// c_S0 is the same value as Input, and c_B2 and c_Q2 below equal NoFlush and PartialFlush,
        /// so either name compares equal.
        /// </summary>
        c_S0 = 0,
        Output = 1,
        End = 2
    }

    internal enum ZlibFlush
    {
        NoFlush = 0,
        c_B2 = 0,
        /// <summary>
        /// Ends the output on a byte boundary so the peer can inflate all input given so far.
        /// </summary>
        PartialFlush = 1,
        c_Q2 = 1,
        FullFlush = 2,
        Finish = 3
    }

    /// <summary>
    /// Raw deflate data (RFC 1951) in and out: Consume gives input, Produce takes output while the
    /// State is Output. The work is done by SharpZipLib.
    /// </summary>
    internal abstract class ZlibProcessor
    {
        /// <summary>
        /// Set after each Consume, so State reports Output until Produce has been called at least
        /// once. It stays true while Produce fills the whole buffer, since more output may be
        /// pending.
        /// </summary>
        protected bool outputFull;

        public abstract void Consume(byte[] buffer, int offset, int count, ZlibFlush flush);

        public abstract int Produce(byte[] buffer, int offset, int count);

        public abstract ZlibState State { get; }

        public void c_X0(byte[] buffer, int offset, int count, ZlibFlush flush)
        {
            Consume(buffer, offset, count, flush);
        }

        public int c_SG(byte[] buffer, int offset, int count)
        {
            return Produce(buffer, offset, count);
        }

        public ZlibState c_W1
        {
            get { return State; }
        }

        protected static byte[] Copy(byte[] buffer, int offset, int count)
        {
            // The processor hands the library its own copy, so the caller may reuse its buffer
            // once Consume returns. A count of 0 gives an empty array.
            byte[] input = new byte[count];
            Array.Copy(buffer, offset, input, 0, count);
            return input;
        }
    }

    internal class ZlibInflater : ZlibProcessor
    {
        /// <summary>
        /// True selects raw deflate with no zlib header or checksum.
        /// </summary>
        private readonly Inflater inflater = new Inflater(true);

        public override void Consume(byte[] buffer, int offset, int count, ZlibFlush flush)
        {
            inflater.SetInput(Copy(buffer, offset, count));
            outputFull = true;
        }

        public override int Produce(byte[] buffer, int offset, int count)
        {
            int produced = inflater.Inflate(buffer, offset, count);
            // For example, asking for 4096 bytes and getting all 4096 keeps the state at Output,
            // while getting 1000 lets it drop to Input.
            outputFull = produced == count;
            return produced;
        }

        public override ZlibState State
        {
            // End wins over everything else. Input is reported only when the library wants input
            // and the last Produce did not fill its buffer.
            get { return inflater.IsFinished ? ZlibState.End : inflater.IsNeedingInput && !outputFull ? ZlibState.Input : ZlibState.Output; }
        }
    }

    internal class ZlibDeflater : ZlibProcessor
    {
        private readonly Deflater deflater;

        public ZlibDeflater()
            : this(Deflater.DEFAULT_COMPRESSION)
        {
        }

        public ZlibDeflater(int compressionLevel)
        {
            // True selects raw deflate output with no zlib header or checksum.
            deflater = new Deflater(compressionLevel, true);
        }

        public override void Consume(byte[] buffer, int offset, int count, ZlibFlush flush)
        {
            deflater.SetInput(Copy(buffer, offset, count));
            // Finish ends the stream, while PartialFlush and FullFlush both go through the same
            // Flush call.
            if (flush == ZlibFlush.Finish)
                deflater.Finish();
            else if (flush != ZlibFlush.NoFlush)
                deflater.Flush();
            outputFull = true;
        }

        public override int Produce(byte[] buffer, int offset, int count)
        {
            int produced = deflater.Deflate(buffer, offset, count);
            outputFull = produced == count;
            return produced;
        }

        public override ZlibState State
        {
            get { return deflater.IsFinished ? ZlibState.End : deflater.IsNeedingInput && !outputFull ? ZlibState.Input : ZlibState.Output; }
        }
    }
}
