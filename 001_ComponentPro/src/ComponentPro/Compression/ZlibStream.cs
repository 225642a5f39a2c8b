using System;
using System.IO;

namespace ComponentPro.Compression
{
    /// <summary>
    /// Represents a stream of compressed data that uses zlib compression library.
    /// </summary>
    public sealed class ZlibStream : Stream {
        public ZlibStream(Stream inner, int compressionLevel) {
            mode = true;
            // The 49152-byte (48 × 1024) buffer is shared: reads stage compressed input in it, and
            // writes drain compressed output through it.
            buffer = new byte[49152];
            innerStream = inner;
            zlib = new ZlibDeflater(compressionLevel);
        }

        public ZlibStream(Stream inner) {
            mode = false;
            buffer = new byte[49152];
            innerStream = inner;
            zlib = new ZlibInflater();
        }

        private readonly Stream innerStream;
        private readonly byte[] buffer;
        private readonly ZlibProcessor zlib;
        private readonly bool mode;
        private bool closed;
        private long compressedRead;

        public long CompressedRead => compressedRead;

        public override bool CanRead => !mode;

        public override bool CanSeek => false;

        public override bool CanWrite => mode;

        public override long Length => throw new NotSupportedException();

        public override long Position {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns 0 once the inner stream runs out or the compressed data ends. A count of 0
        /// returns at once without reading either stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            if (mode)
                throw new NotSupportedException();
            if (count == 0)
                return 0;
            while (true) {
                switch (zlib.State) {
                    case ZlibState.Input: {
                        int c = innerStream.Read(this.buffer, 0, this.buffer.Length);
                        if (c == 0)
                            return 0;
                        compressedRead += c;
                        zlib.Consume(this.buffer, 0, c, ZlibFlush.NoFlush);
                        break;
                    }
                    // After the compressed data ends, up to two more buffers of trailing inner
                    // bytes are read and added to CompressedRead before end is reported.
                    case ZlibState.End: {
                        int c = innerStream.Read(this.buffer, 0, this.buffer.Length);
                        compressedRead += c;
                        if (c > 0) {
                            c = innerStream.Read(this.buffer, 0, this.buffer.Length);
                            compressedRead += c;
                        }
                        return 0;
                    }
                    case ZlibState.Output: {
                        // Output goes straight into the caller's buffer. Zero bytes keeps looping
                        // on whatever state the processor reports next.
                        int c = zlib.Produce(buffer, offset, count);
                        if (c > 0)
                            return c;
                        break;
                    }
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count) {
            if (!mode)
                throw new NotSupportedException();
            zlib.Consume(buffer, offset, count, ZlibFlush.NoFlush);
            FlushOutput();
        }

        public override void Flush() {
            if (!mode)
                return;
            // An empty FullFlush pushes out everything buffered so far without ending the
            // compressed stream.
            zlib.Consume(buffer, 0, 0, ZlibFlush.FullFlush);
            FlushOutput();
        }

        private void FlushOutput() {
            while (zlib.State == ZlibState.Output) {
                int c = zlib.Produce(buffer, 0, buffer.Length);
                if (c > 0)
                    innerStream.Write(buffer, 0, c);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Finish is sent only once, and it must come before the inner stream closes, or
                // the compressed tail is lost.
                if (!closed && mode) {
                    closed = true;
                    zlib.Consume(buffer, 0, 0, ZlibFlush.Finish);
                    FlushOutput();
                }
                // The inner stream is closed in both modes.
                innerStream.Close();
            }
            base.Dispose(disposing);
        }
    }
}
