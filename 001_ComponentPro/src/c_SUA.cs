/*
 * Decodes a string element whose character set depends on its tag. c_YGA picks a
 * System.Text.Encoding before calling the base step, and c_T0 turns the content bytes c_OMA into
 * text after the base c_T0 has run. c_AFA builds an instance from a whole byte array through
 * c_MEA.c_LEA, and the Value setter replaces the content with UTF-8 bytes under tag c_XGA.c_GRB.
 */
using System.Text;

internal class c_SUA : c_TSB {
    private System.Text.Encoding encoding;
    private string text;

    public c_SUA() {
    }

    public c_SUA(c_XGA tag, byte[] data) : base(tag, data) {
    }

    public override void c_YGA(c_XGA tag, bool constructed, int index) {
        c_MEA.c_ARA(c_XGA.c_DRB, tag, constructed);
        if (tag != c_XGA.c_GRB) {
            switch (tag) {
                case c_XGA.c_HRB:
                case c_XGA.c_KRB:
                    this.encoding = c_A7.c_P7;
                    break;
                case c_XGA.c_JRB:
                    this.encoding = c_A7.c_J7("iso-8859-1");
                    break;
                // Tags other than the five listed get no encoding, so c_T0 leaves text unchanged,
                // and c_BVA returns null on a fresh instance.
                default:
                    if (tag == c_XGA.c_PRB)
                        this.encoding = System.Text.Encoding.BigEndianUnicode;
                    else
                        this.encoding = null;
                    break;
            }
        } else
            this.encoding = System.Text.Encoding.UTF8;
        base.c_YGA(tag, constructed, index);
    }

    public override void c_T0() {
        base.c_T0();
        if (this.encoding != null)
            this.text = this.encoding.GetString(this.c_OMA, 0, this.c_OMA.Length);
    }

    public static c_SUA c_AFA(byte[] data) {
        c_SUA result = new c_SUA();
        c_MEA.c_LEA((c_WGA) result, data, 0, data.Length);
        return result;
    }

    public override string ToString() {
        // Null text from an unrecognised tag shows as an empty string here, while c_BVA and Value
        // return null.
        if (this.text == null)
            return "";
        return this.text;
    }

    public string c_BVA {
        get {
            return this.text;
        }
    }

    /// <summary>
    /// The text; a new value is written as a UTF8String.
    /// </summary>
    public string Value {
        get {
            return this.text;
        }
        set {
            this.encoding = System.Text.Encoding.UTF8;
            this.text = value;
            SetValue(c_XGA.c_GRB, this.encoding.GetBytes(value));
        }
    }
}
