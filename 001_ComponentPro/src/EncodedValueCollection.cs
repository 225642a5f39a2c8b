/// <summary>
/// Holds c_LDA items that c_ZGA creates and hands to c_DE, and the indexer reads back each stored
/// item's c_OMA byte array by position.
/// </summary>
internal class EncodedValueCollection : c_PQA, c_WGA
{
    internal EncodedValueCollection() : base(c_XGA.c_QQA)
    {
    }


    public void CopyValuesTo(byte[][] array, int index)
    {
        CopyTo(array, index);
    }

    c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
    {
        c_WGA item = new c_LDA();
        c_DE(item);
        return item;
    }

    public byte[] this[int index]
    {
        get
        {
            return ((c_LDA)(base[index])).c_OMA;
        }
    }
}
