global using EnumerationStatus = ComponentPro.IO.ControllingAsyncOpWrapper;
global using c_V1W = SftpSubsystem;
global using c_A2W = SftpHandle;
global using c_DZW = SftpTransferRequest;
global using c_WYW = SftpTransferState;
global using c_Q2W = ComponentPro.Net.SftpStream;
global using SftpPacketRequest = c_QQC;
global using SftpPacketWriter = ComponentPro.Net.SshDataStream;
global using SftpOpenModes = c_WWW;
global using PacketType = SftpPacketType;
global using c_NWW = SftpInitPacket;
global using c_GWW = SftpVersionPacket;
global using c_BYW = SftpStatusPacket;
global using c_MWW = SftpHandlePacket;
global using c_DWW = SftpDataPacket;
global using c_RWW = SftpNamePacket;
global using c_XVW = SftpAttrsPacket;
global using c_BWW = SftpClosePacket;
global using c_VWW = SftpOpenPacket;
global using c_AXW = SftpOpenDirPacket;
global using c_FXW = SftpReadPacket;
global using c_QYW = SftpWritePacket;
global using c_HXW = SftpReadDirPacket;
global using c_WXW = SftpStatPacket;
global using c_JWW = SftpFStatPacket;
global using c_UXW = SftpSetStatPacket;
global using c_FWW = SftpFSetStatPacket;
global using c_QXW = SftpRenamePacket;
global using c_CXW = SftpPosixRenamePacket;
global using c_SXW = SftpRmDirPacket;
global using c_DVW = ComponentPro.Net.SftpSymlinkPacketRequest;
global using c_LXW = SftpRealPathPacket;
global using c_KXW = SftpReadLinkPacket;
// MKDIR (14) and REMOVE (13) by their type codes.
global using c_OXW = SftpMkDirPacket;
global using c_PWW = SftpRemovePacket;

using System;

/// <summary>
/// SFTP attribute flags (SSH_FILEXFER_ATTR_*); c_WVW and c_B2 are the masks asked for by a full and
/// a basic stat.
/// </summary>
[Flags]
internal enum c_JVW : uint
{
	c_KVW = 0x1,
	c_MVW = 0x2,
	c_LVW = 0x4,
	c_NVW = 0x8,
	c_PVW = 0x10,
	c_QVW = 0x20,
	c_RVW = 0x40,
	c_SVW = 0x80,
	c_TVW = 0x100,
	c_UVW = 0x80000000,
	c_WVW = c_KVW | c_LVW | c_NVW | c_PVW | c_QVW | c_SVW,
	c_B2 = c_KVW | c_LVW | c_NVW | c_QVW,
}

/// <summary>
/// The file type byte of SFTP v4 attributes (SSH_FILEXFER_TYPE_*).
/// </summary>
internal enum c_EYW : byte
{
	c_FYW = 1,
	c_GYW = 2,
	c_HYW = 3,
	c_KYW = 5,
}

/// <summary>
/// SFTP open flags (SSH_FXF_*).
/// </summary>
[Flags]
internal enum c_WWW : uint
{
	None = 0,
	c_HTC = 0x1,
	c_CHA = 0x2,
	c_H2W = c_CHA,
	c_LAH = 0x4,
	c_AG = 0x8,
	c_P2W = 0x10,
	SSH_FXF_READ = c_HTC,
	SSH_FXF_WRITE = c_CHA,
	SSH_FXF_APPEND = c_LAH,
	SSH_FXF_CREAT = c_AG,
	SSH_FXF_TRUNC = c_P2W,
	SSH_FXF_EXCL = 0x20,
}
