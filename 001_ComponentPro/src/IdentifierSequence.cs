/*
 * An ASN.1 sequence with up to three context-tagged fields. Decoding creates and fills the field
 * matching each child tag. Encoding writes only the string field under tag 0, which Value exposes.
 */
using System.Windows.Forms;

class IdentifierSequence : IAsnElement
{
    private AsnOctetStringElement third;
    private AsnStringElement first;
    private AsnOctetStringElement second;
    internal IdentifierSequence()
    {
    }

    public IdentifierSequence(string value)
    {
        this.first = new AsnStringElement();
        this.first.Value = value;
    }

    /// <summary>
    /// Passes the incoming tag class and constructed flag to AsnValidator along with c_ZQA before
    /// any child is read.
    /// </summary>
    void IAsnElement.c_YGA(AsnTagClass tagClass, bool constructed, int tagNumber)
    {
        AsnValidator.c_ARA(AsnTagClass.c_ZQA, tagClass, constructed);
    }

    /// <summary>
    /// Tags 65536 to 65538 map to fields 0 to 2 and return null otherwise. Each call builds a new
    /// field, so a repeated tag replaces the earlier value.
    /// </summary>
    IAsnElement IAsnElement.c_ZGA(AsnTagClass tagClass, bool constructed, int tagNumber)
    {
        switch (tagNumber)
        {
            case 65536:
                this.first = new AsnStringElement();
                return new ContextTaggedElement(this.first, 0);
            case 65537:
                this.second = new AsnOctetStringElement();
                return new ContextTaggedElement(this.second, 1);
            case 65538:
                this.third = new AsnOctetStringElement();
                return new ContextTaggedElement(this.third, 2);
            default:
                return null;
        }
    }

    void IAsnElement.c_T0()
    {
    }

    void IAsnElement.c_AHA(byte[] buffer, int offset, int length)
    {
    }

    void IAsnElement.c_FHA(AsnWriter writer)
    {
        // The two octet-string fields are decoded but never encoded.
        writer.c_CRA(new IAsnElement[] {
            new ContextTaggedElement(this.first, 0)
    });
    }

    public string Value
    {
        get
        {
            // Null unless the string constructor or a child with tag 65536 set the field.
            if (this.first == null)
            {
                return null;
            }
            return this.first.Value;
        }
    }
}
