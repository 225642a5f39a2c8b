/*
 * A single shared handler that discards whatever it is given. It accepts any start, returns itself
 * for every child, ignores content bytes and writes nothing.
 */
using ComponentPro;
using ComponentPro.IO;

internal sealed class c_XRB : c_WGA
{
    public static readonly c_XRB c_OMA;

    static c_XRB()
    {
        c_OMA = new c_XRB();
    }

    private c_XRB()
    {
    }

    public void c_YGA(c_XGA tag, bool constructed, int index)
    {
    }

    public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
    {
        return this;
    }

    public void c_T0()
    {
    }

    public void c_AHA(byte[] buffer, int offset, int count)
    {
    }

    void c_WGA.c_FHA(c_BHA writer)
    {
    }
}
