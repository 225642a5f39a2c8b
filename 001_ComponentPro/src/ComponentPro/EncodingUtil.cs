// One class for the encodings under the names the code uses for it.
global using Encodings = EncodingUtil;
global using c_A7 = EncodingUtil;
using System.Text;

internal static class EncodingUtil
{
    public static readonly Encoding Utf8 = new UTF8Encoding(false);

    /// <summary>
    /// The text encoding a component starts with.
    /// </summary>
    public static readonly Encoding DefaultEncoding = Utf8;

    /// <summary>
    /// ASCII, for protocol labels and the ASN.1 printable and IA5 strings.
    /// </summary>
    public static readonly Encoding c_P7 = Encoding.ASCII;

    /// <summary>
    /// The encoding a proxy starts with for its credentials.
    /// </summary>
    public static readonly Encoding c_Q7 = DefaultEncoding;

    /// <summary>
    /// The encoding of the given name.
    /// </summary>
    public static Encoding c_J7(string name)
    {
        return Encoding.GetEncoding(name);
    }
}
