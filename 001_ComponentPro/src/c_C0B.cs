/*
 * Wraps one c_DGA value for output only. c_FHA hands the writer a one-element array holding that
 * value. Every reading callback throws NotSupportedException, so an instance can never be filled
 * from input.
 */
using ComponentPro;
using ComponentPro.IO;
using System;

internal class c_C0B : c_WGA
{
    private readonly c_DGA content;

    public c_C0B(c_DGA content)
    {
        this.content = content;
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
    {
        throw new NotSupportedException();
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
    {
        throw new NotSupportedException();
    }

    void c_WGA.c_T0()
    {
        throw new NotSupportedException();
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }

    void c_WGA.c_FHA(c_BHA writer)
    {
        writer.c_CRA(new c_WGA[] { this.content });
    }
}
