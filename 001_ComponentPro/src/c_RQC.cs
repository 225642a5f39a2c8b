using System;
using System.Text;
using ComponentPro;

/// <summary>
/// SSH data reader class.
/// </summary>
internal class c_RQC
{
    public const string c_EHD = "Data too long.";
    public const string c_FHD = "Invalid data.";
    public const string c_GHD = "Not enough data.";
    private readonly byte[] _data;
    private int _remaining;
    private readonly Encoding _encoding;
    private int _position;

    /// <summary>
    /// Creates new instance.
    /// </summary>
    public c_RQC(byte[] data, int offset, int length, Encoding encoding)
    {
        _data = data;
        // _remaining counts the bytes left within the given length from the current position, not
        // to the end of the array.
        _position = offset;
        _remaining = length;
        _encoding = encoding;
    }
    public byte[] c_Y9()
    {
        // Returns the whole underlying array, not just the unread part.
        return _data;
    }

    /// <summary>
    /// Reads rest of the data.
    /// </summary>
    public byte[] c_A2B()
    {
        return c_DHD(_remaining);
    }

    /// <summary>
    /// Reads boolean data.
    /// </summary>
    public bool c_VQC()
    {
        byte b = c_SQC();

        return b != 0;
    }

    /// <summary>
    /// Reads single byte.
    /// </summary>
    public byte c_SQC()
    {
        if (_remaining == 0)
            throw new InvalidOperationException(c_GHD);
        byte result = _data[_position];
        ++_position;
        --_remaining;
        return result;
    }

    /// <summary>
    /// Reads byte array.
    /// </summary>
    public byte[] c_DHD()
    {
        uint num1 = c_O8C();
        // Lengths above 65536 are rejected before anything is allocated, and the full body must
        // already be present.
        if (num1 > 65536U)
            throw new InvalidOperationException(c_EHD);
        if (_remaining < (long)num1)
            throw new InvalidOperationException(c_GHD);
        return c_DHD((int)num1);
    }

    /// <summary>
    /// Reads byte array.
    /// </summary>
    /// <param name="length">Length of array.</param>
    public byte[] c_DHD(int length)
    {
        if (_remaining < length)
            throw new InvalidOperationException(c_GHD);
        var numArray = new byte[length];
        Array.Copy(_data, _position, numArray, 0, length);
        _position += length;
        _remaining -= length;
        return numArray;
    }

    /// <summary>
    /// Reads long value.
    /// </summary>
    public long c_PSC()
    {
        uint num1 = c_O8C();
        uint num2 = c_O8C();
        // High word first: 00 00 00 01 00 00 00 02 gives 4294967298.
        return (long)((ulong)num1 << 32) + num2;
    }

    /// <summary>
    /// Reads string array.
    /// </summary>
    public string[] c_HHD()
    {
        string s = c_WQC();
        // An empty string gives an empty array rather than one empty name.
        if (s.Length == 0)
            return new string[0];
        return s.Split(',');
    }

    /// <summary>
    /// Reads byte array that represents multiple precision integer.
    /// </summary>
    /// <param name="checkSign">true to reject negative values and strip a leading zero byte.</param>
    public byte[] c_JHD(bool checkSign)
    {
        uint num1 = c_O8C();
        // This limit is 65535, one less than for plain byte arrays.
        if (num1 > 65535U)
            throw new InvalidOperationException(c_EHD);
        if (_remaining < (long)num1)
            throw new InvalidOperationException(c_GHD);
        if (num1 == 0U)
            return new byte[0];
        if (!checkSign)
            return c_DHD((int)num1);
        // A set top bit marks a negative value in two's complement.
        if (_data[_position] >= 128)
            throw new InvalidOperationException(c_FHD);
        // The leading zero that only keeps the value positive is dropped: 00 80 01 yields 80 01.
        if (_data[_position] == 0)
        {
            --num1;
            ++_position;
            --_remaining;
        }
        return c_DHD((int)num1);
    }
    public string c_WQC()
    {
        byte[] bytes = c_DHD();
        string str = _encoding.GetString(bytes, 0, bytes.Length);
        var stringBuilder = new StringBuilder();
        for (int index = 0; index < str.Length; ++index)
        {
            char ch = str[index];
            // Control characters are dropped except tab, line feed and carriage return.
            if (ch >= ' ' || ch == '\t' || ch == '\n' || ch == '\r')
                stringBuilder.Append(ch);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reads uint value.
    /// </summary>
    public uint c_O8C()
    {
        if (_remaining < 4)
            throw new InvalidOperationException(c_GHD);
        // Big-endian: 00 00 01 00 gives 256.
        uint num = _data[_position] * 16777216U + _data[_position + 1] * 65536U + _data[_position + 2] * 256U + _data[_position + 3];
        _position += 4;
        _remaining -= 4;
        return num;
    }
    public byte ReadByte()
    {
        return c_SQC();
    }

    /// <summary>
    /// Reads a string as UTF-8, whatever the reader's encoding.
    /// </summary>
    public string ReadUTF8String()
    {
        byte[] bytes = c_DHD();
        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }

    public int c_ASB 
    {
        get
        {
            return _position;
        }
    }
    public int c_KTC 
    {
        get
        {
            return _remaining;
        }
    }
}
