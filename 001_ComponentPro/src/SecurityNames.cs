// Other names the callers use for the certificate and crypto classes.
global using ArcFourManaged = ArcfourAlgorithm;
global using c_G6 = ComponentPro.Security.Certificates.Certificate;
global using CertificateData = ComponentPro.Security.Certificates.Certificate;
global using c_EFA = ComponentPro.Security.Certificates.KeyUsages;
