/// <summary>
/// Holds one of two identifier forms together with the element used to read or write it: a c_E4B
/// wrapped in c_JTB with 0 and c_XGA.c_ZQA, or a c_DGA wrapped in c_JTB with 2 and c_XGA.c_FRB. The
/// int constructor creates an empty instance of either kind for 65536 or 65538, and c_K4B turns
/// whichever field is set into a SubjectIdentifier.
/// </summary>
internal class c_ZCC {
    private c_WGA element;
    private c_E4B issuerAndSerial;
    private c_DGA keyIdentifier;
    public c_ZCC(c_E4B issuerAndSerial) {
        this.issuerAndSerial = issuerAndSerial;
        this.element = new c_JTB(this.issuerAndSerial, 0, c_XGA.c_ZQA);
    }

    public c_ZCC(c_DGA keyIdentifier) {
        this.keyIdentifier = keyIdentifier;
        this.element = new c_JTB(this.keyIdentifier, 2, c_XGA.c_FRB);
    }

    public c_ZCC(int tag) {
        switch (tag) {
            case 65536:
                this.issuerAndSerial = new c_E4B();
                this.element = new c_JTB(this.issuerAndSerial, 0, c_XGA.c_ZQA);
                break;
            case 65538:
                this.keyIdentifier = new c_DGA();
                this.element = new c_JTB(this.keyIdentifier, 2, c_XGA.c_FRB);
                break;
            default:
                // Any other value sets c_XRB.c_OMA as the element and leaves both fields null, so
                // c_K4B returns null.
                this.element = c_XRB.c_OMA;
                break;
        }
    }

    public c_WGA c_E5B() {
        return this.element;
    }

    public ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier c_K4B() {
        if (this.issuerAndSerial != null)
            return new ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier(this.issuerAndSerial);
        if (this.keyIdentifier != null)
            return new ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier(this.keyIdentifier);
        return null;
    }
}
