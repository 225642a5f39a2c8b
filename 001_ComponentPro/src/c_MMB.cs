/// <summary>
/// Hash algorithms of c_HMB. The default value stands for none (the TLS 1.0 PRF's MD5 and SHA-1
/// pair); c_XMB is the MD5 of that PRF.
/// </summary>
internal enum c_MMB
{
	None,
	c_RMB,
	c_XMB,
	c_LMB,
	c_NMB,
	c_OMB,
	c_PMB
}

/// <summary>
/// Mode of c_HMB: a plain hash, or c_WMB, an HMAC keyed with c_SLB.
/// </summary>
internal enum c_SMB
{
	Hash,
	c_WMB
}
