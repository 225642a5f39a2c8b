using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Time ::= CHOICE { utcTime UTCTime, generalTime GeneralizedTime }: UTCTime for the years 1950
/// to 2049 (RFC 5280), GeneralizedTime for the others.
/// </summary>
internal class c_GAC : c_TSB
{
	private DateTime time;

	public c_GAC()
	{
	}

	/// <summary>
	/// The tag and the format are chosen on the UTC value. For example, 2049-12-31 23:00Z becomes
	/// UTCTime "491231230000Z", and 2050-01-01 00:00Z becomes GeneralizedTime "20500101000000Z". A
	/// DateTime of Unspecified kind is taken as local time by ToUniversalTime.
	/// </summary>
	public c_GAC(DateTime time)
		: base(IsUtc(time.ToUniversalTime()) ? c_XGA.c_RRB : c_XGA.c_SRB, Encoding.ASCII.GetBytes(time.ToUniversalTime().ToString(IsUtc(time.ToUniversalTime()) ? "yyMMddHHmmss'Z'" : "yyyyMMddHHmmss'Z'", CultureInfo.InvariantCulture)))
	{
		this.time = time.ToUniversalTime();
	}

	private static bool IsUtc(DateTime time)
	{
		return time.Year >= 1950 && time.Year < 2050;
	}

	public override void c_YGA(c_XGA tag, bool constructed, int index)
	{
		// Only UTCTime and GeneralizedTime tags are accepted as a Time.
		if (tag != c_XGA.c_RRB && tag != c_XGA.c_SRB)
			throw new CryptographicException(string.Format("Unexpected ASN.1 tag {0}, expected a time.", (int)tag));
		base.c_YGA(tag, constructed, index);
	}

	public override void c_T0()
	{
		base.c_T0();
		string text = Encoding.ASCII.GetString(c_OMA);
		string[] formats = { "yyMMddHHmmss'Z'", "yyMMddHHmm'Z'", "yyyyMMddHHmmss'Z'", "yyyyMMddHHmmss.FFFFFFF'Z'" };
		// The formats also accept UTCTime without seconds and GeneralizedTime with fractions.
		// Every form is read as UTC.
		if (!DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
			throw new CryptographicException("Invalid time value.");
		// Two-digit years below 50 are 20xx (RFC 5280).
		if (text.Length <= 13 && time.Year < 1950)
			time = time.AddYears(100);
	}

	public DateTime c_SAC()
	{
		return time;
	}
}
