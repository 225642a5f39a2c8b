// Other names the callers use for the certificate and crypto classes.
global using ArcFourManaged = ArcfourAlgorithm;
global using c_G6 = ComponentPro.Security.Certificates.Certificate;
global using CertificateData = ComponentPro.Security.Certificates.Certificate;
global using c_EFA = ComponentPro.Security.Certificates.KeyUsages;
global using Asn1Collection = ComponentPro.Security.Certificates.CollectionBase;
global using CertificateExtension = ComponentPro.Security.Certificates.Extension;
global using NameElement = c_LYB;
global using c_PYB = SignedContent;
global using c_R1B = Org.ValsaNor.CryptoLib.Pkcs.ContentInfo;
global using c_E4B = IssuerSerialNumber;
global using c_C8 = ComponentPro.Security.Certificates.SerializationHelper;
global using PkcsDataStore = ComponentPro.Security.Certificates.SerializationHelper;
global using TbsCertList = c_YWB;
global using c_AXB = RevokedCertificateCollection;
global using c_MDA = ComponentPro.Security.Certificates.ExtensionCollection;
global using c_SEA = ComponentPro.Security.Certificates.ExtensionCollection;
global using c_U1B = RecipientInfoBase;
global using c_D0B = EncryptedContentInfo;
global using c_WXB = Org.ValsaNor.CryptoLib.Pkcs.CertificationRequestAttributes;
global using c_TXB = Org.ValsaNor.CryptoLib.Pkcs.TypeAndValue;
global using c_GWB = c_LDA;
global using EnvelopeState = ComponentPro.Security.Certificates.SerializationHelper;
global using CertificateSigner = MessageSigner;

// Namespaces the files import that hold no types of their own.
namespace Org.ValsaNor.CryptoLib.Asn1 { }
namespace Org.ValsaNor.CryptoLib.Certificates { }
namespace ComponentPro.Security.Cryptography.X509Certificates { }
