/// <summary>
/// Internal enums that tag protocol and session state for the networking code: proxy kinds, TLS and
/// SFTP wire codes, session and transfer stages, listing formats, digest algorithms, compression
/// levels and item attributes. Most are plain int values whose zero member, where there is one, is
/// the default state; the six marked [Flags] (ChannelFlags, CopyFlags, ExtendedFlags, WriteFlags,
/// SftpAttributes, ItemFlags) are meant to be OR-ed together. RecordType, AlertLevel,
/// TlsContentType and SftpPacketType are backed by byte, so each value converts to a single byte
/// without loss.
/// </summary>
internal enum ProxyTypeEx : int {
    Socks4 = 1,
    Socks4a = 2,
    Socks5 = 3,
    HttpConnect = 4,
    FtpSite = 5,
    FtpUser = 6,
}

internal enum SecurityMode : int {
    None = 0,
    Implicit = 1,
    Explicit = 2,
}

internal enum PathStyle : int {
    Unix = 0,
    Windows = 1,
}

internal enum CipherSuite : int {
    NullWithNullNull = 0,
    RsaWithNullMd5 = 1,
    RsaWithRc4128Md5 = 4,
    RsaWithRc4128Sha = 5,
    RsaExportWithRc2Cbc40Md5 = 6,
    RsaExportWithDes40CbcSha = 8,
    RsaWithDesCbcSha = 9,
    RsaWith3DesEdeCbcSha = 10,
    RsaWithAes128CbcSha = 47,
    RsaWithAes256CbcSha = 53,
    RsaExport1024WithDesCbcSha = 98,
    RsaExport1024WithRc456Sha = 100,
    RsaWithAes128CbcSha256 = 60,
    RsaWithAes256CbcSha256 = 61,
    DheRsaExportWithDes40CbcSha = 20,
    DheRsaWithDesCbcSha = 21,
    DheRsaWith3DesEdeCbcSha = 22,
    DheRsaWithAes128CbcSha = 51,
    DheRsaWithAes256CbcSha = 57,
    DheRsaWithAes128CbcSha256 = 103,
    DheRsaWithAes256CbcSha256 = 107,
    DheDssExportWithDes40CbcSha = 17,
    DheDssWithDesCbcSha = 18,
    DheDssWith3DesEdeCbcSha = 19,
    DheDssWithAes128CbcSha = 50,
    DheDssWithAes256CbcSha = 56,
    DheDssExport1024WithDesCbcSha = 99,
    DheDssExport1024WithRc456Sha = 101,
    DheDssWithRc4128Sha = 102,
    DheDssWithAes128CbcSha256 = 64,
    DheDssWithAes256CbcSha256 = 106,
    DhAnonExportWithRc440Md5 = 23,
    DhAnonWithRc4128Md5 = 24,
    DhAnonExportWithDes40CbcSha = 25,
    DhAnonWithDesCbcSha = 26,
    DhAnonWith3DesEdeCbcSha = 27,
    DhAnonWithAes128CbcSha = 52,
    DhAnonWithAes256CbcSha = 58,
    DhAnonWithAes128CbcSha256 = 108,
    DhAnonWithAes256CbcSha256 = 109,
    Custom = 62322,
}

internal enum HandshakeStage : int {
    Initial = 0,
    InProgress = 1,
    Completed = 2,
}

internal enum KeyAlgorithmEx : int {
    Rsa = 1,
    Dsa = 2,
    EcDsa = 6,
}

/// <summary>
/// Bits can be combined, e.g. Read | Timeout = 1 + 4096 = 4097 carries both bits in one value.
/// </summary>
[System.Flags]
internal enum ChannelFlags : int {
    Read = 1,
    Write = 2,
    Error = 32,
    Timeout = 4096,
    Closed = 32768,
}

internal enum TransferStateEx : int {
    Idle = 0,
    Running = 1,
    Canceled = 2,
    Completed = 3,
}

internal enum RecordType : byte {
    None = 0,
    Start = 1,
    End = 2,
    Compressed = 67,
    Data = 68,
    Eof = 69,
    Text = 84,
}

internal enum SessionState : int {
    None = 0,
    Connecting = 1,
    Connected = 2,
    Authenticating = 3,
    Authenticated = 4,
    Disconnecting = 5,
    Disconnected = 6,
}

internal enum SecureChannelEvent : int {
    None = 0,
    Connected = 1,
    Alert = 2,
    Renegotiate = 3,
    Closed = 4,
}

internal enum TransferFlags : int {
    None = 0,
    Resume = 1,
}

internal enum AlertLevel : byte {
    Warning = 1,
    Fatal = 2,
}

/// <summary>
/// Unknown is -1, so default(ListingFormat), which is 0, is Unix rather than Unknown.
/// </summary>
internal enum ListingFormat : int {
    Unknown = -1,
    Unix = 0,
    Dos = 1,
    Vms = 2,
    Netware = 3,
    As400 = 4,
    Mvs = 5,
    VxWorks = 6,
    Tandem = 7,
    Os2 = 8,
    MacOs = 9,
    Eplf = 10,
    Mlsd = 11,
    Stratus = 12,
    Tops20 = 13,
    Unisys = 14,
    Custom = 15,
}

[System.Flags]
internal enum CopyFlags : int {
    KeepAttributes = 1,
}

/// <summary>
/// Values follow the TLS record content-type codes, 20 to 23.
/// </summary>
internal enum TlsContentType : byte {
    ChangeCipherSpec = 20,
    Alert = 21,
    Handshake = 22,
    ApplicationData = 23,
}

/// <summary>
/// Its first three members share names and values with SecurityMode, so a cast between the two
/// keeps None, Implicit and Explicit.
/// </summary>
internal enum SecurityModeEx : int {
    None = 0,
    Implicit = 1,
    Explicit = 2,
    ImplicitData = 4,
    ExplicitData = 5,
    DataOnly = 6,
}

internal enum ChecksumState : int {
    NotCalculated = 0,
    Calculating = 1,
    Calculated = 2,
}

internal enum ExistsResult : int {
    NotExists = 0,
    File = 1,
    Directory = 2,
}

[System.Flags]
internal enum ExtendedFlags : long {
    None = 0L,
}

internal enum LogCategory : int {
    Info = 0,
    Command = 1,
    Response = 2,
    Proxy = 3,
    Ssh = 4,
    TlsSsl = 5,
}

/// <summary>
/// Each composite member keeps the Send bit: SendAndFlush is 3 = 1 | 2 and SendAndClose is 5 = 1 |
/// 4, so (flags &amp; Send) != 0 holds for all three non-None members.
/// </summary>
[System.Flags]
internal enum WriteFlags : int {
    None = 0,
    Send = 1,
    SendAndFlush = 3,
    SendAndClose = 5,
}

[System.Flags]
internal enum SftpAttributes : int {
    None = 0,
    Size = 1,
    UidGid = 2,
    Permissions = 4,
    AccessTime = 8,
    CreateTime = 16,
    ModifyTime = 32,
    Acl = 64,
}

/// <summary>
/// None is -1 and the SHA-2 members are negative, so 0 is not a named member and
/// default(DigestAlgorithm) matches none of them.
/// </summary>
internal enum DigestAlgorithm : int {
    Sha512 = -4,
    Sha384 = -3,
    Sha256 = -2,
    None = -1,
    Md5 = 1,
    Sha1 = 2,
    Md4 = 3,
    Md2 = 4,
    Ripemd160 = 5,
    Crc32 = 6,
    HmacMd5 = 10,
    HmacSha1 = 16,
    HmacSha256 = 17,
    HmacSha384 = 19,
    HmacSha512 = 20,
    Umac64 = 22,
    Umac128 = 23,
    Tiger = 24,
    Whirlpool = 25,
    Gost = 26,
    Sha224 = 27,
    HmacSha224 = 28,
    HmacRipemd160 = 30,
    Adler32 = 12,
}

[System.Flags]
internal enum ItemFlags : long {
    None = 0L,
    Hidden = 1L,
    System = 2L,
    ReadOnly = 4L,
    Archive = 8L,
    Link = 16L,
}

/// <summary>
/// Each level is its number times 65536, e.g. Level6 = 6 × 65536 = 393216, so the level sits above
/// the low 16 bits and None is 0.
/// </summary>
internal enum CompressionLevel : int {
    None = 0,
    Level1 = 65536,
    Level2 = 131072,
    Level4 = 262144,
    Level5 = 327680,
    Level6 = 393216,
    Level7 = 458752,
    Level8 = 524288,
    Level9 = 589824,
}

/// <summary>
/// Values follow the SFTP packet type numbers carried in the packet's type byte; Status through
/// Attrs (101 to 105) are server replies, and 200 and 201 are the extended request and reply.
/// </summary>
internal enum SftpPacketType : byte {
    Init = 1,
    Version = 2,
    Open = 3,
    Close = 4,
    Read = 5,
    Write = 6,
    Lstat = 7,
    Fstat = 8,
    Setstat = 9,
    Fsetstat = 10,
    Opendir = 11,
    Readdir = 12,
    Remove = 13,
    Mkdir = 14,
    Rmdir = 15,
    Realpath = 16,
    Stat = 17,
    Rename = 18,
    Readlink = 19,
    Symlink = 20,
    Link = 21,
    Block = 22,
    Unblock = 23,
    Status = 101,
    Handle = 102,
    Data = 103,
    Name = 104,
    Attrs = 105,
    Extended = 200,
    ExtendedReply = 201,
}

internal enum ShutdownMode : int {
    None = 0,
    Send = 1,
    Both = 3,
}

internal enum SignatureFormat : int {
    Raw = 0,
    Der = 1,
}

internal enum DataDirection : int {
    Inbound = 0,
    Outbound = 1,
}
