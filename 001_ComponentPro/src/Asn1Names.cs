// Other names the callers use for the ASN.1 engine's classes.
global using c_JTB = ContextTaggedValue;
global using c_AEA = Asn1Integer;
