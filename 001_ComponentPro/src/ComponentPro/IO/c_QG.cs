using System;
using ICSharpCode.SharpZipLib.Checksum;

namespace ComponentPro.IO
{
    /// <summary>
    /// CRC-32 of the data fed to it (the checksum DiskFileSystem reports as FileChecksumType.Crc).
    /// </summary>
    internal sealed class c_QG
    {
        private readonly Crc32 crc = new Crc32();

        internal void c_SG(byte[] buffer, int offset, int count)
        {
            crc.Update(new ArraySegment<byte>(buffer, offset, count));
        }

        internal uint c_EH
        {
            get { return (uint)crc.Value; }
        }
    }
}

namespace DCS_LibInternal
{
    /// <summary>
    /// The synchronizer's CRC-32 chaining: the CRC of the previous value's four bytes followed by
    /// the data, through c_QG.
    /// </summary>
    internal static class ChecksumTable
    {
        internal static uint Crc32(uint crc, byte[] data, int offset, int count)
        {
            ComponentPro.IO.c_QG hasher = new ComponentPro.IO.c_QG();
            hasher.c_SG(BitConverter.GetBytes(crc), 0, 4);
            hasher.c_SG(data, offset, count);
            return hasher.c_EH;
        }
    }
}
