/*
 * Holds a content type and optional content bytes. Reading takes the type at child index 0 and the
 * content at index 0x10000 through a c_HUA wrapper built with 0, and c_T0 requires the type to be
 * present. Writing emits the type and, only when content exists, the same wrapper around it.
 */
using ComponentPro;
using ComponentPro.IO;
using ComponentPro.Security.Cryptography;
using System.Security.Cryptography;

internal class c_ZZB : c_WGA
{
    private c_DGA content;
    private c_UQA contentType;

    public c_ZZB()
    {
    }

    /// <summary>
    /// A null contentInfo gives a fixed default type and no content. With detached set, the type is
    /// kept but the content is left out.
    /// </summary>
    public c_ZZB(c_PYB contentInfo, bool detached)
    {
        if (contentInfo == null)
        {
            this.contentType = new c_UQA("1.2.840.113549.1.7.1");
        }
        else
        {
            this.contentType = new c_UQA(contentInfo.c_WYB);
            if (!detached)
            {
                this.content = new c_DGA(contentInfo.c_VYB, false);
            }
        }
    }

    /// <summary>
    /// The copy shares the contentType object but gets a new c_DGA over the content bytes.
    /// </summary>
    public c_ZZB c_JQB()
    {
        c_ZZB a = new c_ZZB();
        a.contentType = this.contentType;
        if (this.content != null)
        {
            a.content = new c_DGA(this.content.c_OMA, true);
        }
        return a;
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
    {
        if (index == 0)
        {
            this.contentType = new c_UQA();
            return this.contentType;
        }
        if (index != 0x10000)
        {
            return null;
        }
        this.content = new c_DGA();
        return new c_HUA(this.content, 0);
    }

    void c_WGA.c_T0()
    {
        if (this.contentType == null)
        {
            throw new CryptographicException("Content info does not contain a type.");
        }
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
    }

    void c_WGA.c_FHA(c_BHA writer)
    {
        if (this.content == null)
        {
            writer.c_CRA(new c_WGA[] { this.contentType });
        }
        else
        {
            writer.c_CRA(new c_WGA[] { this.contentType, new c_HUA(this.content, 0) });
        }
    }

    /// <summary>
    /// The getter returns null when there is no content. Setting null removes the content, so the
    /// next write omits it.
    /// </summary>
    public byte[] c_VYB
    {
        get
        {
            if (this.content == null)
            {
                return null;
            }
            return this.content.c_OMA;
        }
        set
        {
            if (value == null)
            {
                this.content = null;
            }
            else
            {
                this.content = new c_DGA(value, false);
            }
        }
    }

    public c_UQA c_WYB
    {
        get
        {
            return this.contentType;
        }
    }
}
