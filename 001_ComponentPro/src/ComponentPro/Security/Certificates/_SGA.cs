/*
 * Holds the certificate-related types used by the certificate and cryptography code. The
 * DistributionPointCollection stores c_FUA entries and, through c_WGA, appends a new empty entry
 * each time c_ZGA is called. DistributionPointName holds exactly one of two alternatives, chosen
 * by tag in c_YGA, and forwards later c_WGA calls to it. ValidationResult accumulates a verdict
 * across checks, CertificateHelper reads fields from an X509Certificate2, and ArcfourAlgorithm
 * builds one key-only transform used for both directions.
 */
using System;
using System.Security.Cryptography;

using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;

    internal class DistributionPointCollection : c_PQA, c_WGA
    {
        public DistributionPointCollection()
            : base(c_XGA.c_ZQA)
        {
        }

        // -- Public wrappers of parent class.
        public new void Add(c_FUA distributionPoint)
        {
            if (distributionPoint == null)
            {
                throw new ArgumentNullException("distributionPoint");
            }
            base.c_DE(distributionPoint);
        }
        public void Clear()
        {
            base.c_RQA();
        }
        public void CopyItemsTo(c_FUA[] array, int index)
        {
            this.CopyTo(array, index);
        }
        /// <summary>
        /// The new c_FUA is added before it is returned, so the caller fills in an entry that is
        /// already in the collection; type, isExplicit and tag are ignored.
        /// </summary>
        c_WGA c_WGA.c_ZGA(c_XGA type, bool isExplicit, int tag)
        {
            c_WGA temp_result = new c_FUA();
            base.c_DE(temp_result);
            return temp_result;
        }
        void c_WGA.c_T0()
        {
        }

        public new void Remove(c_FUA distributionPoint)
        {
            if (distributionPoint == null)
            {
                throw new ArgumentNullException("distributionPoint");
            }
            base.c_UE(distributionPoint);
        }
        /// <summary>
        /// Casts each stored item back to c_FUA, which holds because Add and c_ZGA only insert
        /// c_FUA instances.
        /// </summary>
        public new c_FUA this[int index]
        {
            get
            {
                return (c_FUA)base[index];
            }
        }
    }

internal class DistributionPointName : c_WGA
{
    // Attributes

    private c_BGA fullName;
    private c_WGA selected;
    private c_LDA relativeName;

    // implments c_WGA
    void c_WGA.c_YGA(c_XGA type, bool isExplicit, int tag)
    {
        c_MEA.c_ARA(c_XGA.c_EVA, type, isExplicit);
        // Tag 65536 creates fullName and tag 65537 creates relativeName, each with its own c_XGA
        // type passed on below; any other tag throws, leaving selected unchanged.
        switch (tag)
        {
            case 65536:
                selected = fullName = new c_BGA();
                type = c_XGA.c_ZQA;
                break;
            case 65537:
                selected = relativeName = new c_LDA();
                type = c_XGA.c_QQA;
                break;
            default:
                throw new Exception();
        }

        selected.c_YGA(type, isExplicit, tag);
    }

    // implments c_WGA
    c_WGA c_WGA.c_ZGA(c_XGA type, bool isExplicit, int tag)
    {
        return selected.c_ZGA(type, isExplicit, tag);
    }

    // implments c_WGA
    void c_WGA.c_T0()
    {
        selected.c_T0();
    }

    // implments c_WGA
    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
        selected.c_AHA(buffer, offset, count);
    }

    //implements c_WGA
    void c_WGA.c_FHA(c_BHA writer)
    {
        // Writes fullName under index 0 when it exists, otherwise relativeName under index 1.
        if (this.fullName != null)
        {
            writer.c_FVA(0, this.fullName);
        }
        else
        {
            writer.c_FVA(1, this.relativeName);
        }
    }

    // PUBLIC METHODS
    public string FullName
    {
        get
        {
            if (this.fullName == null)
            {
                return null;
            }
            else
            {
                // Returns the first name of kind c_OEA.c_GVA, or null when there is no fullName or
                // it has no such name.
                string[] names = this.fullName.GetNames(c_OEA.c_GVA);
                if (names.Length == 0)
                {
                    return null;
                }
                else
                {
                    return names[0];
                }
            }
        }
        set
        {
            this.relativeName = null;  //only one is selected
            // A new c_BGA replaces any earlier names rather than adding to them.
            this.fullName = new c_BGA();
            this.fullName.AddName(value, c_OEA.c_GVA);
        }
    }

}

namespace ComponentPro.Security.Certificates
{
    [Serializable]
    public class ValidationResult
    {
        private int errorCode;
        private long status;

        private bool valid;

        internal ValidationResult(bool valid, long status, int errorCode)
        {
            this.valid = valid;
            this.status = status;
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Valid is ANDed and status ORed, so one failure stays failed and status bits only add up:
        /// true with status 1 merged with false and 4 gives false with 5. The error code is kept
        /// from construction.
        /// </summary>
        internal void Merge(bool valid, long status)
        {
            this.valid &= valid;
            this.status |= status;
        }

        public int ErrorCode
        {
            get { return this.errorCode; }
        }
        public CertificateVerificationStatus Status
        {
            get { return (CertificateVerificationStatus)this.status; }
        }
        public bool Valid
        {
            get { return this.valid; }
        }
    }
}

internal static class CertificateHelper
{

    public static SignatureHashAlgorithm GetSignatureHashAlgorithm(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
        ObjectIdentifier algorithmIdentifier = new ObjectIdentifier(certificate.SignatureAlgorithm.Value);
        AlgorithmIdentifier identifier2 = new AlgorithmIdentifier(algorithmIdentifier);
        return identifier2.c_PVA();
    }


    public static DistinguishedName GetIssuer(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
            return new DistinguishedName(certificate.IssuerName.RawData);
    }

    public static byte[] GetIssuerRawData(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
            return certificate.IssuerName.RawData;
    }
    public static byte[] GetSerialNumber(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
            // X509Certificate2.GetSerialNumber returns the bytes in little-endian order; reversing
            // puts them back in the order in which the certificate stores them.
            byte[] result= certificate.GetSerialNumber();
            System.Array.Reverse(result,0,result.Length);
            return result;
    }
    public static DistinguishedName GetSubject(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
            return new DistinguishedName(certificate.SubjectName.RawData);
    }
}
internal class ArcfourAlgorithm : c_RVA
{
        public ArcfourAlgorithm()
        :this(false){}
    internal ArcfourAlgorithm(bool ignoreFipsPolicy)
    {
#pragma warning disable 618
        // Unless told to ignore the policy, construction fails when FIPS-only mode is set.
        if (!ignoreFipsPolicy && ComponentPro.Security.Cryptography.SecuritySettings.FipsAlgorithmsOnly)
            throw new CryptographicException("Algorithm not supported in FIPS-compliant mode.");
#pragma warning restore 618
    }


    /// <summary>
    /// The IV is ignored; only the key builds the transform.
    /// </summary>
    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
    {
        return new c_UVA(rgbKey);
    }

    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
    {
        // The same transform serves both directions, so encrypting and decrypting with the same
        // key give the same kind of object.
        return CreateDecryptor(rgbKey,rgbIV);
    }
}
