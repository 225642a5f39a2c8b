/*
 * Pairs an issuer name with a serial number. During parsing, c_ZGA creates the child for id 0 or
 * 1, then c_T0 requires both to be present, and c_FHA writes them back in that order inside a
 * c_ZQA element.
 */
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;

internal class IssuerSerialNumber : c_WGA
{
  private c_LYB _issuer;
  private Asn1Integer _serialNumber;

  public IssuerSerialNumber() { }

  public IssuerSerialNumber(DistinguishedName issuer, byte[] serialNumber)
  {
    _issuer = new c_LYB(issuer);
    _serialNumber = new Asn1Integer(serialNumber);
  }

  void c_WGA.c_YGA(c_XGA type, bool constructed, int id)
  {
    c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
  }

  c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int id)
  {
    switch (id)
    {
      case 0:
        _issuer = new c_LYB();
        return _issuer;
      case 1:
        _serialNumber = new Asn1Integer();
        return _serialNumber;
    }
    return null;
  }

  void c_WGA.c_T0()
  {
    // Throws when either child never arrived, for example on input that holds only the issuer.
    if (_issuer == null)
      throw new CryptographicException("Subject identifier does not contain an issuer.");
    if (_serialNumber == null)
      throw new CryptographicException("Subject identifier does not contain a serial number.");
  }

  void c_WGA.c_AHA(byte[] buffer, int offset, int count)
  {
  }

  void c_WGA.c_FHA(c_BHA writer)
  {
    writer.c_AJB(c_XGA.c_ZQA, new c_WGA[] { _issuer, _serialNumber });
  }

  /// <summary>
  /// Null after the parameterless constructor until parsing fills it.
  /// </summary>
  public DistinguishedName Issuer
  {
    get { return _issuer.c_OMA; }
  }

  public byte[] SerialNumber
  {
    get { return _serialNumber.c_OMA; }
  }
}
