/*
 * Holds a typed list of c_NBC items on top of c_PQA and takes part in the c_WGA decode callbacks,
 * where each nested element the decoder reports becomes a new c_NBC appended to the list; items
 * can be read by position or by the c_RRA value of each item.
 */
using System;

class c_PBC: c_PQA, c_WGA
{
    internal c_PBC()
        : base(c_XGA.c_ZQA)
    {

    }
    public void c_DE(c_NBC capability)
    {
        if (capability == null)
            throw new ArgumentNullException("capability");

        base.c_DE(capability);
    }
    public void c_FEA(c_NBC[] array, int index)
    {
        CopyTo(array, index);
    }
    /// <summary>
    /// The empty item is added before it is returned, so the decoder fills it in place and items
    /// keep the order in which elements arrive.
    /// </summary>
    c_WGA c_WGA.c_ZGA(c_XGA tag, bool isExplicit, int tagNo)
    {
        c_WGA capability = new c_NBC();
        base.c_DE(capability);
        return capability;
    }

    public void c_UE(c_NBC capability)
    {
        if (capability == null)
            throw new ArgumentNullException("capability");

        base.c_UE(capability);
    }

    public c_NBC this[int index]
    {
        get
        {
            return (c_NBC)base[index];
        }
        set
        {
            if (value == null)
                throw new ArgumentNullException("value");

            base[index] = value;
        }
    }

    /// <summary>
    /// Linear scan that returns the first item whose c_RRA.Value equals oid, or null when none
    /// does.
    /// </summary>
    public c_NBC this[string oid]
    {
        get
        {
            if (oid == null)
                throw new ArgumentNullException("oid");

            foreach (c_NBC value in this)
            {
                if (value.c_RRA.Value == oid)
                    return value;
            }
            return null;
        }
    }
}
