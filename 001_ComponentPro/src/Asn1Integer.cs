/*
 * Holds an element tagged c_TRB, built from an int or from a byte array, with static helpers that
 * treat byte arrays as most-significant-byte-first values: trimming, padding, sign-padding and
 * comparing them. Decode fills a new instance through c_MEA.c_LEA, and ToInt32 reads the stored
 * bytes back through c_XEA.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

internal class Asn1Integer : c_TSB
{
  public Asn1Integer()
  {
  }

  public Asn1Integer(int value)
    : base(c_XGA.c_TRB, ToBytes(value))
  {
  }

  public Asn1Integer(byte[] data)
    : base(c_XGA.c_TRB, ToBytes(data))
  {
  }

  /// <summary>
  /// The bytes pass through c_XEA and c_YEA(true), and the byte-array constructor then clones the
  /// result.
  /// </summary>
  public Asn1Integer(byte[] data, bool flag)
    : this(new c_XEA(data, flag).c_YEA(true))
  { }

  public override void c_YGA(c_XGA type, bool constructed, int id)
  {
    c_MEA.c_ARA(c_XGA.c_TRB, type, constructed);
    base.c_YGA(type, constructed, id);
  }

  public static bool AreEqual(byte[] first, byte[] second)
  {
    // Two null arrays count as not equal here.
    if (first == null || second == null)
      return false;
    if (first.Length != second.Length)
      return false;

    for (int i = 0; i < first.Length; i++)
    {
      if (first[i] != second[i])
        return false;
    }
    return true;
  }

  public static byte[] ToSigned(byte[] value)
  {
    if (value == null)
      throw new ArgumentNullException("value");
    if (value.Length == 0)
      return new byte[] { 0 };
    // A set top bit gains a zero byte in front, so {0x80} becomes {0x00, 0x80}; otherwise the same
    // array is returned without a copy.
    if (value[0] >= 0x80)
    {
      value = PadLeft(value, value.Length + 1);
    }
    return value;
  }

  public static byte[] PadLeft(byte[] value, int length)
  {
    // The input array itself comes back when it is already long enough.
    if (value.Length >= length)
      return value;
    byte[] result = new byte[length];
    value.CopyTo(result, length - value.Length);
    return result;
  }

  public static int GetSignificantLength(byte[] source)
  {
    if (source == null)
      return 0;

    for (int i = 0; i < source.Length; i++)
    {
      // Counts bytes from the first nonzero one, so {0,0,5,6} gives 2, while all-zero or empty
      // input gives 1.
      if (source[i] != 0)
        return Math.Max(1, source.Length - i);
    }
    return 1;
  }

  public static Asn1Integer Decode(byte[] buffer)
  {
    Asn1Integer result = new Asn1Integer();
    c_MEA.c_LEA(result, buffer, 0, buffer.Length);
    return result;
  }

  private static byte[] ToBytes(byte[] data)
  {
    if (data == null)
      throw new ArgumentNullException("data");
    // Cloned so that later changes to the caller's array do not reach this element.
    return (byte[])data.Clone();
  }

  static byte[] ToBytes(int value)
  {
    c_XEA number = new c_XEA(value);
    return number.c_YEA(true);
  }

  public int c_E2A()
  {
    return ToInt32();
  }

  public int ToInt32()
  {
    c_XEA number = new c_XEA(c_OMA, true);
    return number.c_E2A();
  }

  public static byte[] TrimLeadingZeros(byte[] source)
  {
    if (source == null)
      throw new ArgumentNullException("source");

    for (int i = 0; i < source.Length; i++)
    {
      if (source[i] != 0)
      {
        int length = Math.Max(1, source.Length - i);
        byte[] result = new byte[length];
        Array.Copy(source, i, result, 0, length);
        return result;
      }
    }
    // Empty or all-zero input yields a single zero byte.
    return new byte[1];
  }

  public static byte[] TrimLeadingZeros(byte[] source, int minLength, int maxLength)
  {
    if (source == null)
      throw new ArgumentNullException("source");

    for (int i = 0; i < source.Length; i++)
    {
      if (source[i] != 0)
      {
        int length = Math.Max(1, source.Length - i);
        if (length > minLength)
        {
          if (length > maxLength)
            throw new CryptographicException(string.Format("The integer does not fit into the specified number of bytes ({0}, {1}).", length, maxLength));
          minLength = length;
        }
        // Right-aligns the significant bytes, so {0,1,2} with minLength 4 gives {0,0,1,2}, and a
        // 9-byte value with maxLength 8 throws.
        byte[] result = new byte[minLength];
        Array.Copy(source, i, result, minLength - length, length);
        return result;
      }
    }
    // All-zero input gives minLength zero bytes.
    return new byte[minLength];
  }
}
