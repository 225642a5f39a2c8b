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
