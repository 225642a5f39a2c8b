/*
 * Holds the settings of a certificate request and checks values as they are set. The usage and
 * serial-number arrays are copied on the way in and on the way out, so callers cannot change the
 * stored state through them. Alternative names are stored and returned as the same array. A new
 * request starts at the current local minute and runs for one year, and the subject stays null
 * until it is assigned.
 */
using System.Globalization;

internal class CertificateRequest
{
	private System.DateTime _effectiveDate;

	private System.DateTime _expirationDate;

	private string[] _alternativeNames;

	private string _comment;

	private byte[] _serialNumber;

	private ComponentPro.Security.Certificates.DistinguishedName _subject;

	private c_SEA _extensions = new c_SEA();

	private string[] _usages = new string[0];

	private c_MDA _attributes = new c_MDA();

	private c_EFA _keyUsage = c_EFA.c_GFA | c_EFA.c_JFA;

	public CertificateRequest()
	{
		System.DateTime now = System.DateTime.Now;
		// Seconds and smaller units are dropped, so a request created at 10:15:42 starts at
		// 10:15:00 and expires at 10:15:00 on the same date one year later.
		_effectiveDate = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
		_expirationDate = _effectiveDate.AddYears(1);
	}

	public string[] GetAlternativeNames()
	{
		return _alternativeNames;
	}

	public string[] GetUsages()
	{
		return (string[])_usages.Clone();
	}

	public byte[] GetSerialNumber()
	{
		if (_serialNumber != null)
		{
			return (byte[])_serialNumber.Clone();
		}
		return null;
	}

	public void SetAlternativeNames(string[] names)
	{
		// An empty array is stored as null, so GetAlternativeNames returns null whether it was
		// given null or an empty array.
		if (names != null && names.Length == 0)
		{
			names = null;
		}
		_alternativeNames = names;
	}

	public void SetUsages(string[] usages)
	{
		// Null is replaced with an empty array so that GetUsages can clone without a null check.
		if (usages == null)
		{
			_usages = new string[0];
		}
		else
		{
			_usages = (string[])usages.Clone();
		}
	}

	public void SetSerialNumber(byte[] serialNumber)
	{
		if (serialNumber == null)
		{
			throw new System.ArgumentNullException("serialNumber");
		}
		if (serialNumber.Length == 0)
		{
			throw new System.ArgumentException("Empty serial number.", "serialNumber");
		}
		_serialNumber = (byte[])serialNumber.Clone();
	}

	public void SetSerialNumber(int serialNumber)
	{
		// The integer is converted through c_AEA, and its c_OMA bytes then go through the byte
		// overload's empty check and copy.
		SetSerialNumber(new c_AEA(serialNumber).c_OMA);
	}

	public c_SEA Extensions => _extensions;

	public System.DateTime EffectiveDate
	{
		get
		{
			return _effectiveDate;
		}
		set
		{
			// The year is checked in UTC, so 1970-01-01 01:00 local time at UTC+2 becomes
			// 1969-12-31 23:00 UTC and is rejected. Nothing checks that expiration comes after the
			// effective date.
			if (value.ToUniversalTime().Year < 1970)
			{
				throw new System.ArgumentException("Invalid date.", "value");
			}
			_effectiveDate = value;
		}
	}

	public System.DateTime ExpirationDate
	{
		get
		{
			return _expirationDate;
		}
		set
		{
			if (value.ToUniversalTime().Year < 1970)
			{
				throw new System.ArgumentException("Invalid date.", "value");
			}
			_expirationDate = value;
		}
	}

	public c_MDA Attributes => _attributes;

	public string Comment
	{
		get
		{
			return _comment;
		}
		set
		{
			// Only characters from space (0x20) through 0x7F are accepted, so a tab or 'é' throws
			// with its position in the message.
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c < ' ' || c >= '\u0080')
				{
					throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid character at position {0}.", i), "value");
				}
			}
			_comment = value;
		}
	}

	public ComponentPro.Security.Certificates.DistinguishedName Subject
	{
		get
		{
			return _subject;
		}
		set
		{
			// Null is rejected here, but the field is null until the subject is first assigned.
			if (value == null)
			{
				throw new System.ArgumentNullException("value");
			}
			_subject = value;
		}
	}

	public c_EFA KeyUsage
	{
		get
		{
			return _keyUsage;
		}
		set
		{
			_keyUsage = value;
		}
	}
}
