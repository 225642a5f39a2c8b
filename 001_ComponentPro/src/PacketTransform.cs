/// <summary>
/// Abstract per-packet transform with a Process step that returns a byte count, an optional
/// underlying ICryptoTransform and an identity flag.
/// </summary>
internal abstract class PacketTransform
{
    public static readonly PacketTransform None = new NoneTransform();
    public abstract int Process(byte[] data, int count);
    public abstract System.Security.Cryptography.ICryptoTransform Transform
    {
        get;
    }

    public abstract bool IsIdentity
    {
        get;
    }

    public virtual void Dispose()
    {
    }

    private class NoneTransform : PacketTransform
    {
        /// <summary>
        /// The shared None instance changes nothing, so the incoming count is returned unchanged,
        /// Transform is null and IsIdentity is true.
        /// </summary>
        public override int Process(byte[] data, int count)
        {
            return count;
        }

        public override System.Security.Cryptography.ICryptoTransform Transform
        {
            get
            {
                return null;
            }
        }

        public override bool IsIdentity
        {
            get
            {
                return true;
            }
        }
    }
}
