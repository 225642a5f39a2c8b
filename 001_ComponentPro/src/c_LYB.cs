/*
 * Extends the byte holder with a DistinguishedName. The name's bytes are stored when it is
 * constructed, the name is rebuilt from the collected bytes after reading, and this c_OMA hides
 * the base byte property.
 */
using ComponentPro;
using ComponentPro.IO;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;

internal class c_LYB : c_LDA
{
    private DistinguishedName name;

    public c_LYB()
    {
    }

    public c_LYB(DistinguishedName name)
        : base(name.ToArray())
    {
        this.name = name;
    }

    public override void c_T0()
    {
        base.c_T0();
        this.name = new DistinguishedName(base.c_OMA);
    }

    public DistinguishedName c_OMA
    {
        get
        {
            return this.name;
        }
    }
}
