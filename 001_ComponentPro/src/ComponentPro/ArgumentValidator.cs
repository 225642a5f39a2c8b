// The offset-and-length check under the names the code uses for it.
global using MathUtil = ArgumentValidator;
global using PublicConvert = ArgumentValidator;
global using c_DY = ArgumentValidator;
using System;

/// <summary>
/// Checks an offset and a length given together: the offset must be 0 or more, the length 0 or
/// more or -1 (up to the end), and offset plus length must stay within Int64.
/// </summary>
internal static class ArgumentValidator
{
    public static void CheckOffsetAndLength(long offset, string offsetName, long length, string lengthName)
    {
        if (offset < 0)
            throw new ArgumentOutOfRangeException(offsetName, offset, ErrorMessages.ArgumentOutOfRange);
        if (length < -1 || length > 0 && offset > long.MaxValue - length)
            throw new ArgumentOutOfRangeException(lengthName, length, ErrorMessages.ArgumentOutOfRange);
    }

    public static void ValidateOffsetAndLength(long offset, string offsetName, long length, string lengthName) { CheckOffsetAndLength(offset, offsetName, length, lengthName); }
    public static void ValidateIntegerRange(long offset, string offsetName, long length, string lengthName) { CheckOffsetAndLength(offset, offsetName, length, lengthName); }
    public static void ValidateIOArguments(long offset, string offsetName, long length, string lengthName) { CheckOffsetAndLength(offset, offsetName, length, lengthName); }
    public static void c_JY(long offset, string offsetName, long length, string lengthName) { CheckOffsetAndLength(offset, offsetName, length, lengthName); }
}
