/*
 * Typed, serializable collection of SftpFileInfo items, built on FileInfoCollection.
 */
using System;

namespace ComponentPro.Net
{
    [Serializable]
    public class SftpFileInfoCollection : ComponentPro.IO.FileInfoCollection<SftpFileInfo>
    {
        public SftpFileInfoCollection()
        {
        }
    }
}
