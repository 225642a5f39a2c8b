using System;
using System.IO;

namespace ComponentPro.IO
{
    /// <summary>
    /// Creates its value on first use and keeps it.
    /// </summary>
    internal sealed class CachedObject<T> where T : class
    {
        internal delegate T Factory();

        private readonly Factory factory;
        private T value;

        internal CachedObject(Factory factory)
        {
            this.factory = factory;
        }

        internal T Value
        {
            get
            {
                if (value == null)
                    value = factory();
                return value;
            }
        }

        internal bool IsValueCreated
        {
            get { return value != null; }
        }
    }

    /// <summary>
    /// Writes and reads through a cached stream, opened only when first used; disposing it
    /// closes that stream if it was opened; ReleaseStream, which ends the copy, always closes it.
    /// </summary>
    internal sealed class PlaceHolderStream : Stream
    {
        private CachedObject<Stream> cache;

        internal PlaceHolderStream(CachedObject<Stream> cache)
        {
            this.cache = cache;
        }

        private Stream Inner
        {
            get
            {
                if (cache == null)
                    throw new ObjectDisposedException("PlaceHolderStream");
                return cache.Value;
            }
        }

        // The copy is done: the stream is closed, so its data reaches the file; one never opened
        // (nothing was written) is opened first, so an empty file is created.
        internal void ReleaseStream()
        {
            if (cache != null)
                cache.Value.Dispose();
            cache = null;
        }

        public override bool CanRead { get { return cache != null && Inner.CanRead; } }
        public override bool CanSeek { get { return cache != null && Inner.CanSeek; } }
        public override bool CanWrite { get { return cache != null && Inner.CanWrite; } }
        public override long Length { get { return Inner.Length; } }
        public override long Position { get { return Inner.Position; } set { Inner.Position = value; } }
        public override void Flush() { Inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return Inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return Inner.Seek(offset, origin); }
        public override void SetLength(long value) { Inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { Inner.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && cache != null)
            {
                // A stream never opened is not opened now just to be closed.
                if (cache.IsValueCreated)
                    cache.Value.Dispose();
                cache = null;
            }
            base.Dispose(disposing);
        }
    }
}
