/*
 * Pairs a content-type object identifier with the byte payload it labels, and both must be
 * non-null when constructed. The type is fixed once set, while SetContent can replace the payload
 * later.
 */
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;

internal class SignedContent
{
    private byte[] content;

    private readonly ObjectIdentifier contentType;


    /// <summary>
    /// Defaults the type to the PKCS #7 data content type.
    /// </summary>
    public SignedContent(byte[] data)
        : this(new ObjectIdentifier("1.2.840.113549.1.7.1"), data)
    {
    }

    public SignedContent(ObjectIdentifier type, byte[] data)
    {
        if (type == null)
        {
            throw new System.ArgumentNullException("contentType");
        }
        if (data == null)
        {
            throw new System.ArgumentNullException("content");
        }
        contentType = type;
        content = data;
    }

    internal void SetContent(byte[] data)
    {
        content = data;
    }


    public byte[] c_VYB
    {
        get
        {
            return content;
        }
    }

    public ObjectIdentifier c_WYB
    {
        get
        {
            return contentType;
        }
    }
}
