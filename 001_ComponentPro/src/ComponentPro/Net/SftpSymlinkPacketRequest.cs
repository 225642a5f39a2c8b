/*
 * Builds an SFTP symlink request and serializes it. It keeps a request id plus the link and target
 * paths, and writes them as the packet type, the id, the target, then the link.
 */
namespace ComponentPro.Net
{
  using System.Globalization;

  internal class SftpSymlinkPacketRequest : SftpPacketRequest
  {
      uint id;
      private string targetPath;
      private string linkPath;

      /// <summary>
      /// getPath1 picks which argument is the link: true makes path1 the link and path2 the target,
      /// and false swaps them.
      /// </summary>
      public SftpSymlinkPacketRequest(uint id, string path1, string path2, bool getPath1)
          : base((byte)PacketType.Symlink)
      {
          this.id = id;
          if (getPath1)
          {
              this.linkPath = path1;
              this.targetPath = path2;
          }
          else
          {
              this.linkPath = path2;
              this.targetPath = path1;
          }
      }

      public override string ToString()
      {
          return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_SYMLINK ({0}, '{1}', '{2}')",
              this.id, this.targetPath, this.linkPath);
      }

      public override void c_CHA(SftpPacketWriter writer)
      {
          // The target path goes before the link path on the wire, the same order ToString prints
          // them.
          SftpPacketRequest.c_CHA(writer, (byte)PacketType.Symlink);
          SftpPacketRequest.c_CHA(writer, this.id);
          SftpPacketRequest.c_CHA(writer, this.targetPath);
          SftpPacketRequest.c_CHA(writer, this.linkPath);
      }
  }
}
