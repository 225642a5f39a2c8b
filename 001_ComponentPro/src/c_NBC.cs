/*
 * Holds an S/MIME capability: an identifier and optional parameters. The public constructors take
 * the identifier and may decode parameter bytes. c_ZGA and c_T0 are decoding callbacks, and c_FHA
 * writes the value as a sequence of one or two items.
 */
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

internal class c_NBC : c_WGA
{
    internal c_NBC()
    {
        return;
    }

    public c_NBC(ObjectIdentifier oid) : this(oid, null)
    {
        return;
    }

    /// <summary>
    /// Non-null parameter bytes are decoded into a c_LDA at once; null leaves parameters absent.
    /// </summary>
    public c_NBC(ObjectIdentifier oid, byte[] encodedParameters)
    {
        capabilityId = new c_UQA(oid);
        if (encodedParameters != null)
        {
            c_LDA decoded;
            decoded = new c_LDA();
            c_MEA.c_LEA(decoded, encodedParameters);
            parameters = decoded;
        }
        return;
    }

    /// <summary>
    /// The identifier object is shared with the clone; only the parameters are copied through their
    /// own c_JQB.
    /// </summary>
    internal c_NBC c_JQB()
    {
        c_NBC clone;
        clone = new c_NBC();
        clone.capabilityId = capabilityId;
        if (parameters != null)
        {
            clone.parameters = parameters.c_JQB();
        }
        return clone;
    }

    void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
        return;
    }

    /// <summary>
    /// Position 0 creates the identifier and position 1 the parameters; any further element returns
    /// null.
    /// </summary>
    c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
    {
        int index;
        index = tag;
        switch (index)
        {
            case 0:
                capabilityId = new c_UQA();
                return capabilityId;

            case 1:
                parameters = new c_LDA();
                return parameters;

            default:
                return null;
        }
    }

    /// <summary>
    /// Decoding fails unless the identifier element was present.
    /// </summary>
    void c_WGA.c_T0()
    {
        if (capabilityId == null)
        {
            throw new CryptographicException("S/MIME capability does not contain an identifier.");
        }
        return;
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
        return;
    }

    /// <summary>
    /// Absent parameters are omitted from the sequence, not encoded as an empty element.
    /// </summary>
    void c_WGA.c_FHA(c_BHA writer)
    {
        if (parameters == null)
        {
            writer.c_CRA(new c_WGA[] { capabilityId });
        }
        else
        {
            writer.c_CRA(new c_WGA[] { capabilityId, parameters });
        }
    }

    public ObjectIdentifier c_RRA
    {
        get
        {
            return capabilityId.c_RRA;
        }
    }

    /// <summary>
    /// Returns null when the capability has no parameters.
    /// </summary>
    public byte[] c_WGB
    {
        get
        {
            if (parameters == null)
            {
                return null;
            }
            return parameters.c_OMA;
        }
    }

    private c_UQA capabilityId;
    private c_LDA parameters;
}
