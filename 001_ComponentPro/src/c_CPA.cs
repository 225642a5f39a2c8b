/*
 * Builds, encodes, decodes, signs and verifies a PKCS #7 / CMS signedData message. Decoding resets
 * state through c_HD and streams bytes into a c_MEA decoder bound to outerContentInfo. The decoder
 * pulls child objects from c_ZGA and calls c_T0 when done, which fills content and digests and
 * links the signers. Encoding checks every signer is signed, rebuilds the certificate set and
 * prunes unused digest algorithms, then writes outerContentInfo; c_FHA(c_BHA) supplies the
 * SignedData fields. digestAlgorithms and digests are parallel lists kept index-aligned, and all
 * fields are NonSerialized, so c_E8 and c_D8 carry the state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;

[Serializable()]
internal class c_CPA : PkcsCore, c_WGA
{

    public c_CPA() : this(null, false)
    {
        return;
    }

    public c_CPA(c_PYB content) : this(content, false)
    {
        return;
    }

    /// <summary>
    /// c_HD runs first so the collections and outer ContentInfo exist. It does not touch content,
    /// which is assigned right after and wrapped into encapsulatedContent with the same detached
    /// flag.
    /// </summary>
    public c_CPA(c_PYB content, bool detached)
    {
        includeOption = CertIncludeOption.WholeChain;
        certificateFinder = c_PUB.c_Q7;
        c_HD(null);
        this.content = content;
        encapsulatedContent = new c_ZZB(this.content, detached);
        this.detached = detached;
        return;
    }

    /// <summary>
    /// Certificates, signer infos, algorithms and digests are re-added into the clone's own lists.
    /// Each signer is cloned against the new instance so it refers to the clone. certificateFinder
    /// is shared, not copied.
    /// </summary>
    public c_CPA c_JQB()
    {
        c_CPA clone;
        clone = new c_CPA();

        foreach (c_G6 certificate in certificates)
        {
            clone.certificates.c_DE(certificate);
        }

        clone.includeOption = includeOption;
        clone.crls = crls.c_JQB();
        clone.encapsulatedContent = encapsulatedContent.c_JQB();
        if (content != null)
        {
            // When the encapsulated content holds bytes, the clone's content reuses its own cloned
            // encapsulated bytes; otherwise the content bytes are cloned directly.
            if (encapsulatedContent.c_VYB != null)
            {
                clone.content = new c_PYB(content.c_WYB, clone.encapsulatedContent.c_VYB);
            }
            else
            {
                clone.content = new c_PYB(content.c_WYB, (byte[])content.c_VYB.Clone());
            }
        }

        foreach (c_YBC signer in signerInfos)
        {
            clone.signerInfos.c_DJB.Add(signer.c_JQB(clone));
        }
        clone.detached = detached;
        clone.certificateFinder = certificateFinder;
        clone.silent = silent;

        foreach (AlgorithmIdentifier algorithm in digestAlgorithms)
        {
            clone.digestAlgorithms.c_DE(algorithm);
        }

        foreach (byte[] digest in digests)
        {
            clone.digests.Add(digest);
        }

        return clone;
    }

    /// <summary>
    /// Clears all decoded state before returning the decoder, so any earlier certificates, signers
    /// and digests are dropped.
    /// </summary>
    private System.IO.Stream CreateDecodingStream()
    {
        c_HD(null);
        return new c_MEA(outerContentInfo);
    }

    /// <summary>
    /// The whole array is written in one call. The decoded fields are complete only after the
    /// stream is closed.
    /// </summary>
    public void c_LEA(byte[] encodedMessage)
    {
        if (encodedMessage == null)
        {
            throw new ArgumentNullException("encodedMessage");
        }

        System.IO.Stream output;
        output = CreateDecodingStream();
        output.Write(encodedMessage, 0, encodedMessage.Length);

        output.Close();
        return;
    }

    private c_CPA(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        return;
    }

    /// <summary>
    /// Restores state written by c_E8. certificateFinder is not serialized, so it is reset to the
    /// default. For detached messages the content is rebuilt before decoding, because c_HD leaves
    /// content alone and c_T0 then hashes it.
    /// </summary>
    internal override void c_D8(c_C8 info)
    {
        certificateFinder = c_PUB.c_Q7;
        silent = (bool)info.c_U8("silent", typeof(bool));
        includeOption = (CertIncludeOption)info.c_U8("includeOption", typeof(CertIncludeOption));
        detached = (bool)info.c_U8("detached", typeof(bool));
        if (detached)
        {
            string oid;
            oid = (string)info.c_U8("oid", typeof(string));
            byte[] data;
            data = (byte[])info.c_U8("content", typeof(byte[]));
            content = new c_PYB(new ObjectIdentifier(oid), data);
            encapsulatedContent = new c_ZZB(content, detached);
        }
        byte[] encoded;
        encoded = (byte[])info.c_U8("data", typeof(byte[]));
        c_LEA(encoded);
        return;
    }

    public byte[] c_WQA()
    {
        c_Z1B output;
        output = new c_Z1B();
        c_FHA(output);
        return output.c_A2B();
    }

    /// <summary>
    /// Returns the cached digest for the algorithm's OID, or hashes content and caches the result.
    /// For example, a second call with the same OID returns digests[i] without hashing again. A new
    /// entry gets fresh parameters from c_ZPB. If the algorithm yields no hash object, null is
    /// cached and returned.
    /// </summary>
    internal byte[] c_HCC(AlgorithmIdentifier algorithm)
    {
        int i;
        for (i = 0; i < digestAlgorithms.Count; i++)
        {
            if (algorithm.Oid.Value == digestAlgorithms[i].Oid.Value)
            {
                return (byte[])digests[i];
            }
        }

        algorithm = new AlgorithmIdentifier(algorithm.Oid, new c_ZPB().c_YQA());
        c_HMB hashAlgorithm;
        hashAlgorithm = algorithm.c_QQB();
        byte[] digest;
        if (hashAlgorithm != null)
        {
            byte[] data;
            data = content.c_VYB;
            digest = hashAlgorithm.c_TMB(data, 0, data.Length);
        }
        else
        {
            digest = null;
        }
        digestAlgorithms.c_DE(algorithm);
        digests.Add(digest);

        return digest;
    }

    /// <summary>
    /// A null argument means a new outer ContentInfo of type signedData (1.2.840.113549.1.7.2)
    /// bound to this object. Existing signers are unlinked with c_D2B(null) before their collection
    /// is replaced.
    /// </summary>
    internal void c_HD(c_R1B contentInfo)
    {
        if (contentInfo == null)
        {
            contentInfo = new c_R1B(this, new ObjectIdentifier("1.2.840.113549.1.7.2"));
        }

        if (signerInfos != null)
        {
            for (int i = 0; i < signerInfos.Count; i++)
            {
                signerInfos[i].c_D2B(null);
            }
        }

        version = new c_AEA(0);
        signerInfos = new c_XBC(this);
        digestAlgorithms = new c_WQB();
        digests = new ArrayList();
        crls = new c_LXB();
        certificates = new c_OQA();
        outerContentInfo = contentInfo;
        return;
    }

    /// <summary>
    /// Returns false when c_MEA.c_OSB rejects the range. Otherwise it decodes only the outer
    /// ContentInfo and tests whether its content type is signedData.
    /// </summary>
    public static bool c_JCC(byte[] data, int offset, int count)
    {
        if (!c_MEA.c_OSB(data, offset, count))
        {
            return false;
        }

        c_R1B contentInfo;
        contentInfo = new c_R1B(true);
        c_MEA.c_LEA(contentInfo, data, offset, count);
        return (contentInfo.c_WYB.Value == "1.2.840.113549.1.7.2") ? true : false;
    }

    /// <summary>
    /// Copies the input into the decoder and then closes both streams, so the caller's stream is
    /// not usable afterwards.
    /// </summary>
    public void c_LGA(System.IO.Stream input)
    {
        if (input == null)
        {
            throw new ArgumentNullException("input");
        }

        System.IO.Stream output;
        output = CreateDecodingStream();
        c_E2B(input, output);
        output.Close();
        input.Close();
        return;
    }

    void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
        return;
    }

    /// <summary>
    /// Sequence positions 0 to 3 map to version, digest algorithms, encapsulated content and signer
    /// infos. A fresh encapsulatedContent is made so decoding never reuses the old one.
    /// </summary>
    c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
    {
        int index;
        index = tag;
        switch (index)
        {
            case 0:
                return version;

            case 1:
                return digestAlgorithms;

            case 2:
                encapsulatedContent = new c_ZZB();
                return encapsulatedContent;

            case 3:
                return signerInfos;

            default:
                int contextTag;
                contextTag = tag;
                switch (contextTag)
                {
                    // These two tags give the optional certificates and CRLs sets, wrapped with
                    // tag numbers 0 and 1 as c_FHA writes them. The CRL list is recreated.
                    case 0x10000:
                        return new c_JTB(certificates, 0, c_XGA.c_QQA);

                    case 0x10001:
                        crls = new c_LXB();
                        return new c_JTB(crls, 1, c_XGA.c_QQA);

                    default:
                        return null;
                }
        }
    }

    /// <summary>
    /// Runs after decoding. No encapsulated bytes means detached, so content must already be set,
    /// or it becomes empty, and its type must match the encapsulated type. Otherwise content is
    /// taken from the encapsulated bytes.
    /// </summary>
    void c_WGA.c_T0()
    {
        if (encapsulatedContent.c_VYB == null)
        {
            if (content == null)
            {
                content = new c_PYB(new byte[0]);
            }

            if (content.c_WYB.Value != encapsulatedContent.c_WYB.c_RRA.Value)
            {
                throw new CryptographicException("Detached content type does not correspond to encapsulated content type.");
            }
            detached = true;
        }
        else
        {
            detached = false;
            content = new c_PYB(encapsulatedContent.c_WYB.c_RRA, encapsulatedContent.c_VYB);
        }

        // One digest is appended per decoded algorithm, which keeps digests[i] aligned with
        // digestAlgorithms[i]; null where no hash object exists.
        for (int i = 0; i < digestAlgorithms.Count; i++)
        {
            // generate hash of content
            c_HMB hashAlgorithm;
            hashAlgorithm = digestAlgorithms[i].c_QQB();
            byte[] digest;
            if (hashAlgorithm != null)
            {
                byte[] data;
                data = content.c_VYB;
                digest = hashAlgorithm.c_TMB(data, 0, data.Length);
            }
            else
            {
                digest = null;
            }
            digests.Add(digest);
        }

        // The store is built from the message's own certificates, so signers resolve their
        // certificates from the embedded set through certificateFinder.
        using (c_D6 certificateStore = new c_D6(certificates))
        {
            foreach (c_YBC signer in signerInfos)
            {
                // make sure the signer has a reference to who is signed
                signer.c_D2B(this);

                signer.c_F2B(certificateStore, certificateFinder);
            }
        }
        return;
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
        return;
    }

    /// <summary>
    /// The version is 3 if the content type is not plain data (1.2.840.113549.1.7.1) or if any
    /// signer reports c_AB of 3, and 1 otherwise.
    /// </summary>
    void c_WGA.c_FHA(c_BHA writer)
    {
        int versionNumber;
        if (encapsulatedContent.c_WYB.c_RRA.Value != "1.2.840.113549.1.7.1")
        {
            versionNumber = 3;
        }
        else
        {
            versionNumber = 1;

            foreach (c_YBC signer in signerInfos)
            {
                if (signer.c_AB == 3)
                {
                    versionNumber = 3;
                    break;
                }
            }
        }

        version = new c_AEA(versionNumber);

        // Content bytes are embedded only when not detached; a detached message encodes the
        // encapsulated content without them.
        if (!detached && content != null)
        {
            encapsulatedContent.c_VYB = content.c_VYB;
        }
        else
        {
            encapsulatedContent.c_VYB = null;
        }

        ArrayList items;
        items = new ArrayList();
        items.Add(version);
        items.Add(digestAlgorithms);
        items.Add(encapsulatedContent);
        // Certificates and CRLs are written only when non-empty, and in this fixed order between
        // encapsulated content and signer infos, matching the tags c_ZGA expects.
        if ((certificates != null) && (certificates.Count > 0))
        {
            items.Add(new c_JTB(certificates, 0, c_XGA.c_QQA));
        }

        if ((crls != null) && (crls.Count > 0))
        {
            items.Add(new c_JTB(crls, 1, c_XGA.c_QQA));
        }

        items.Add(signerInfos);

        writer.c_AJB(c_XGA.c_ZQA, items);
        return;
    }

    /// <summary>
    /// Throws if any signer is still unsigned, so c_TTB must run first.
    /// </summary>
    public void c_FHA(System.IO.Stream output)
    {
        if (output == null)
        {
            throw new ArgumentNullException("output");
        }

        // Check if all signers have contained a signature in them.
        int i;
        for (i = 0; i < signerInfos.Count; i++)
        {
            if (!signerInfos[i].c_KCC)
            {
                throw new System.Security.Cryptography.CryptographicException("Some of the signers don't have a signature. Please call the Sign method prior to encoding the data.");
            }
        }

        // Unless the option is LeaveExisting, and only when there are signers, the certificate set
        // is rebuilt. With None and two signers it ends up empty; other options let each signer
        // add certificates for that option.
        if ((includeOption != CertIncludeOption.LeaveExisting) && (signerInfos.Count > 0))
        {
            // clear existing list since we have to recompute all of the content.
            certificates.c_NE();

            if (includeOption != CertIncludeOption.None)
            {
                for (i = 0; i < signerInfos.Count; i++)
                {
                    signerInfos[i].c_ZBC(certificates, includeOption);
                }
            }
        }

        // Removes algorithms no signer uses, with their digests, to keep the lists aligned. i--
        // re-checks the entry that shifted into the removed slot.
        for (i = 0; i < digestAlgorithms.Count; i++)
        {
            AlgorithmIdentifier algorithm;
            algorithm = digestAlgorithms[i];
            bool used;
            used = false;
            for (int j = 0; j < signerInfos.Count; j++)
            {
                if (signerInfos[j].c_ACC(algorithm))
                {
                    used = true;
                    break;
                }
            }

            if (!used)
            {
                digestAlgorithms.c_XQB(i);
                digests.RemoveAt(i);
                i--;
            }
        }

        c_BHA writer;
        writer = new c_BHA(output);
        writer.c_CHA(outerContentInfo);
        writer.c_WHB();
        return;
    }

    /// <summary>
    /// Encodes outerContentInfo directly, without c_FHA's signer check or certificate rebuild.
    /// Detached content is stored separately because the encoding omits it.
    /// </summary>
    internal override void c_E8(c_C8 info)
    {
        info.c_R8("silent", silent);
        info.c_R8("includeOption", includeOption);
        System.IO.MemoryStream stream;
        stream = new System.IO.MemoryStream();
        c_BHA writer;
        writer = new c_BHA(stream);
        writer.c_CHA(outerContentInfo);
        writer.c_WHB();
        byte[] encoded;
        encoded = stream.ToArray();
        info.c_R8("data", encoded);
        info.c_R8("detached", detached);
        if (detached)
        {
            info.c_R8("oid", content.c_WYB.Value);
            info.c_R8("content", content.c_VYB);
        }
        return;
    }

    public void c_TTB()
    {
        c_TTB(SigningFlags.None);
        return;
    }

    /// <summary>
    /// Signs only signers where c_KCC is false, so signers already signed keep their signatures.
    /// </summary>
    public void c_TTB(SigningFlags flags)
    {
        for (int i = 0; i < signerInfos.Count; i++)
        {
            if (!signerInfos[i].c_KCC)
            {
                signerInfos[i].c_TTB(flags);
            }
        }
        return;
    }

    public SignatureValidationResult c_SHA()
    {
        return c_SHA(false, VerificationFlags.None, c_RHA.c_QOA);
    }

    public SignatureValidationResult c_SHA(bool signatureOnly, VerificationFlags flags)
    {
        return c_SHA(signatureOnly, flags, c_RHA.c_QOA);
    }

    /// <summary>
    /// Throws when there are no signers. Each signer's result is merged into one result with c_VBC
    /// in signer order.
    /// </summary>
    public SignatureValidationResult c_SHA(bool signatureOnly, VerificationFlags flags, CertificateChainEngine engine)
    {
        if (signerInfos.Count == 0)
        {
            throw new CryptographicException("The message is not signed by any signers.");
        }

        SignatureValidationResult result = new SignatureValidationResult();
        foreach (c_YBC signer in signerInfos)
        {
            SignatureValidationResult signerResult;
            signerResult = signer.c_SHA(signatureOnly, flags, engine);
            result.c_VBC(signerResult);
        }

        return result;
    }

    public c_RUB c_J3B
    {
        get
        {
            return certificateFinder;
        }
        // Assigning the same reference does nothing; any other value makes every signer resolve
        // its certificates again from the embedded certificates.
        set
        {
            if (object.ReferenceEquals(certificateFinder, value))
            {
                return;
            }

            certificateFinder = value;
            using (c_D6 certificateStore = new c_D6(certificates))
            {
                foreach (c_YBC signer in signerInfos)
                {
                    signer.c_F2B(certificateStore, certificateFinder);
                }
            }
        }
    }

    public c_LXB c_K2B
    {
        get
        {
            return crls;
        }
    }

    public c_OQA c_UPA
    {
        get
        {
            return certificates;
        }
    }

    public c_PYB c_T2B
    {
        get
        {
            return content;
        }
        // Rejected once any signer is signed. Clearing the algorithms and digests drops stale
        // hashes so c_HCC recomputes them for the new content.
        set
        {
            for (int i = 0; i < signerInfos.Count; i++)
            {
                if (signerInfos[i].c_KCC)
                {
                    throw new CryptographicException("Cannot change content of a message that was already signed.");
                }
            }

            encapsulatedContent = new c_ZZB(value, detached);
            content = value;
            digestAlgorithms.c_DJB.Clear();
            digests.Clear();
        }
    }

    internal ObjectIdentifier c_WYB
    {
        get
        {
            return encapsulatedContent.c_WYB.c_RRA;
        }
    }

    public bool c_QCC
    {
        get
        {
            return detached;
        }
        // Only the flag changes; c_FHA reads it when encoding to decide whether to embed the
        // content bytes.
        set
        {
            detached = value;
        }
    }

    public CertIncludeOption c_RCC
    {
        get
        {
            return includeOption;
        }
        set
        {
            includeOption = value;
        }
    }

    public c_XBC c_SCC
    {
        get
        {
            return signerInfos;
        }
    }

    public bool c_L3B
    {
        get
        {
            return silent;
        }
        set
        {
            silent = value;
        }
    }

    [NonSerialized]
    private c_OQA certificates;
    [NonSerialized]
    private c_PYB content;
    [NonSerialized]
    private c_LXB crls;
    [NonSerialized]
    private bool detached;
    [NonSerialized]
    private c_WQB digestAlgorithms;
    /// <summary>
    /// Parallel to digestAlgorithms, with one entry per algorithm at the same index; entries may be
    /// null.
    /// </summary>
    [NonSerialized]
    private ArrayList digests;
    [NonSerialized]
    private c_ZZB encapsulatedContent;
    [NonSerialized]
    private c_RUB certificateFinder;
    [NonSerialized]
    private CertIncludeOption includeOption;
    [NonSerialized]
    private c_R1B outerContentInfo;
    [NonSerialized]
    private c_XBC signerInfos;
    [NonSerialized]
    private bool silent;
    [NonSerialized]
    private c_AEA version;
}
