/*
 * Holds a raw byte string that can be gathered piece by piece while reading and written back as
 * one block. c_YGA opens a MemoryStream, and c_ZGA hands out a forwarder so nested children also
 * feed this object's c_AHA. c_T0 then freezes the collected bytes into data. Instances also order
 * themselves by comparing their bytes one by one.
 */
using ComponentPro;
using ComponentPro.IO;
using System;

internal class c_LDA : IComparable<c_LDA>, c_JDA, c_WGA
{
    private System.IO.MemoryStream stream;
    private c_JDA contentReader;
    private byte[] data;

    internal c_LDA()
    {
    }

    public c_LDA(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        this.data = data;
    }

    public void c_YGA(c_XGA tag, bool constructed, int index)
    {
        this.stream = new System.IO.MemoryStream();
    }

    /// <summary>
    /// Copies only the finished bytes; bytes still being collected in the stream are not carried
    /// into the copy.
    /// </summary>
    public c_LDA c_JQB()
    {
        c_LDA a = new c_LDA();
        if (this.data != null)
        {
            a.data = (byte[])this.data.Clone();
        }
        return a;
    }

    public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
    {
        if (this.contentReader == null)
        {
            this.contentReader = new ContentForwarder(this);
        }
        return this.contentReader;
    }

    /// <summary>
    /// Reads the stream that c_YGA opened, so c_YGA must run first.
    /// </summary>
    public virtual void c_T0()
    {
        this.data = this.stream.ToArray();
        this.stream = null;
        this.contentReader = null;
    }

    public void c_AHA(byte[] buffer, int offset, int count)
    {
        this.stream.Write(buffer, offset, count);
    }

    void c_WGA.c_FHA(c_BHA writer)
    {
        writer.c_GTB(this.data);
    }

    /// <summary>
    /// Null sorts first. Otherwise bytes compare left to right as unsigned values, and a prefix
    /// sorts before the longer array: {1,2} comes before {1,2,0}, and {2} comes after {1,9}.
    /// </summary>
    int IComparable<c_LDA>.CompareTo(c_LDA other)
    {
        byte[] a = this.c_OMA;
        byte[] b = (other == null) ? null : other.c_OMA;
        if (a == null)
        {
            if (b != null)
            {
                return -1;
            }
            return 0;
        }
        if (b == null)
        {
            return 1;
        }
        for (int i = Math.Min(a.Length, b.Length), j = 0; j < i; j++)
        {
            int num3 = a[j].CompareTo(b[j]);
            if (num3 != 0)
            {
                return num3;
            }
        }
        return a.Length.CompareTo(b.Length);
    }

    /// <summary>
    /// While bytes are still being collected, returns a fresh array of the bytes so far instead of
    /// the stored data.
    /// </summary>
    public byte[] c_OMA
    {
        get
        {
            if (this.stream != null)
            {
                return this.stream.ToArray();
            }
            return this.data;
        }
    }

    /// <summary>
    /// Returns itself for every nested child and passes all their bytes to the owner. Content split
    /// across nested pieces therefore ends up joined in one buffer.
    /// </summary>
    private class ContentForwarder : c_JDA, c_WGA
    {
        private readonly c_LDA owner;

        public ContentForwarder(c_LDA owner)
        {
            this.owner = owner;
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
            this.owner.c_AHA(buffer, offset, count);
        }

        void c_WGA.c_FHA(c_BHA writer)
        {
        }
    }
}
