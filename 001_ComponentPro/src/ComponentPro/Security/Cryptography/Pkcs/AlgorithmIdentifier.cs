using System.Security.Cryptography;
using ComponentPro.Security.Certificates;

namespace ComponentPro.Security.Cryptography.Pkcs
{
    /// <summary>
    /// AlgorithmIdentifier ::= SEQUENCE { algorithm OBJECT IDENTIFIER, parameters ANY OPTIONAL }.
    /// The parameters are kept as their complete encoding.
    /// </summary>
    internal class AlgorithmIdentifier : c_WGA
    {
        /// <summary>
        /// Null until set by a constructor or decoding; c_T0 rejects an identifier that never
        /// received one.
        /// </summary>
        private c_UQA oid;
        /// <summary>
        /// Null means the parameters field is absent, which is not the same as a present NULL:
        /// c_FHA then writes a one-element sequence.
        /// </summary>
        private AnyValue parameters;

        /// <summary>
        /// Leaves both fields null. Decoding and c_JQB fill the instance afterwards.
        /// </summary>
        public AlgorithmIdentifier()
        {
        }

        public AlgorithmIdentifier(ObjectIdentifier oid)
            : this(oid, null)
        {
        }

        public AlgorithmIdentifier(ObjectIdentifier oid, byte[] parameters)
        {
            this.oid = new c_UQA(oid);
            // Only a null array leaves the field absent. An empty array is still passed to
            // c_MEA.c_LEA.
            if (parameters != null)
            {
                this.parameters = new AnyValue();
                c_MEA.c_LEA(this.parameters, parameters);
            }
        }

        /// <summary>
        /// The identifier of a content-encryption cipher with its parameters.
        /// </summary>
        public AlgorithmIdentifier(c_QPB cipher)
            : this(new ObjectIdentifier(cipher.Oid), cipher.Parameters)
        {
        }

        /// <summary>
        /// The content-encryption cipher this identifier names, with its IV.
        /// </summary>
        public c_QPB c_RQB()
        {
            // Needs an algorithm: with none, Oid is null and reading Value throws
            // NullReferenceException.
            return new c_QPB(Oid.Value, Parameters);
        }

        public AlgorithmIdentifier c_JQB()
        {
            AlgorithmIdentifier copy = new AlgorithmIdentifier();
            c_MEA.c_LEA(copy, c_BHA.c_WQA(this));
            return copy;
        }

        public ObjectIdentifier Oid
        {
            // Null for an instance built with the parameterless constructor before anything has
            // been decoded into it.
            get { return oid == null ? null : oid.c_RRA; }
        }

        /// <summary>
        /// The hash named by a hash OID or by a signature OID (RSA or DSA with a hash).
        /// </summary>
        public HashAlgorithmId GetHashAlgorithm()
        {
            // A missing OID gives Unsupported rather than throwing. Each hash is matched by its
            // hash OID and by the signature OIDs c_LQB produces, so both kinds of identifier map
            // back to the same hash; keep the three switches in step.
            switch (Oid == null ? null : Oid.Value)
            {
                case c_UQA.c_RMB:
                case c_UQA.c_V5B:
                    return HashAlgorithmId.MD5;
                case c_UQA.c_LMB:
                case c_UQA.c_E6B:
                // c_S5B is the identifier c_LQB builds for DSA, so DSA signatures report SHA-1.
                case c_UQA.c_S5B:
                    return HashAlgorithmId.SHA1;
                case c_UQA.c_NMB:
                case c_UQA.c_F6B:
                    return HashAlgorithmId.SHA256;
                case c_UQA.c_OMB:
                case c_UQA.c_G6B:
                    return HashAlgorithmId.SHA384;
                case c_UQA.c_PMB:
                case c_UQA.c_H6B:
                    return HashAlgorithmId.SHA512;
                default:
                    return HashAlgorithmId.Unsupported;
            }
        }

        /// <summary>
        /// The identifier of a hash (with NULL parameters).
        /// </summary>
        public static AlgorithmIdentifier c_KQB(SignatureHashAlgorithm hashAlgorithm)
        {
            // HashOid throws CryptographicException for Unsupported or any value outside the five
            // hashes.
            return new AlgorithmIdentifier(new ObjectIdentifier(HashOid(hashAlgorithm)), c_BHA.c_WQA(new c_ZPB()));
        }

        /// <summary>
        /// The identifier of a signature made with keyAlgorithm over a hashAlgorithm hash: RSA
        /// (with NULL parameters) with MD5 or a SHA, DSA (without parameters) with SHA-1.
        /// </summary>
        public static AlgorithmIdentifier c_LQB(SignatureHashAlgorithm hashAlgorithm, KeyAlgorithm keyAlgorithm)
        {
            // DSA is accepted only with SHA-1, and this test must run before the RSA check. DSA
            // with any other hash fails that check and throws. The DSA identifier has no
            // parameters, so Parameters is null for it.
            if (keyAlgorithm == KeyAlgorithm.DSA && hashAlgorithm == SignatureHashAlgorithm.SHA1)
                return new AlgorithmIdentifier(new ObjectIdentifier(c_UQA.c_S5B));
            if (keyAlgorithm != KeyAlgorithm.RSA)
                throw new CryptographicException("Unsupported signature algorithm.");
            string oid;
            switch (hashAlgorithm)
            {
                // Each OID here must also appear in GetHashAlgorithm and c_WXA, or a decoded
                // identifier no longer maps back to its hash and key.
                case SignatureHashAlgorithm.MD5: oid = c_UQA.c_V5B; break;
                case SignatureHashAlgorithm.SHA1: oid = c_UQA.c_E6B; break;
                case SignatureHashAlgorithm.SHA256: oid = c_UQA.c_F6B; break;
                case SignatureHashAlgorithm.SHA384: oid = c_UQA.c_G6B; break;
                case SignatureHashAlgorithm.SHA512: oid = c_UQA.c_H6B; break;
                default: throw new CryptographicException("Unsupported signature algorithm.");
            }
            return new AlgorithmIdentifier(new ObjectIdentifier(oid), c_BHA.c_WQA(new c_ZPB()));
        }

        private static string HashOid(SignatureHashAlgorithm hashAlgorithm)
        {
            switch (hashAlgorithm)
            {
                case SignatureHashAlgorithm.MD5: return c_UQA.c_RMB;
                case SignatureHashAlgorithm.SHA1: return c_UQA.c_LMB;
                case SignatureHashAlgorithm.SHA256: return c_UQA.c_NMB;
                case SignatureHashAlgorithm.SHA384: return c_UQA.c_OMB;
                case SignatureHashAlgorithm.SHA512: return c_UQA.c_PMB;
                default: throw new CryptographicException("Unsupported hash algorithm.");
            }
        }

        /// <summary>
        /// The OID of the hash this identifier names (itself a hash or a signature with a hash).
        /// </summary>
        public string c_AQB()
        {
            // Throws for an identifier with no supported hash, because c_PVA then returns
            // Unsupported and HashOid rejects that value.
            return HashOid(c_PVA());
        }

        /// <summary>
        /// A hash function for the hash this identifier names, or null for an unsupported one.
        /// </summary>
        public c_HMB c_QQB()
        {
            // Unlike c_AQB, an unsupported or missing hash gives null here instead of an
            // exception.
            switch (GetHashAlgorithm())
            {
                case HashAlgorithmId.MD5: return new c_HMB(c_MMB.c_RMB);
                case HashAlgorithmId.SHA1: return new c_HMB(c_MMB.c_LMB);
                case HashAlgorithmId.SHA256: return new c_HMB(c_MMB.c_NMB);
                case HashAlgorithmId.SHA384: return new c_HMB(c_MMB.c_OMB);
                case HashAlgorithmId.SHA512: return new c_HMB(c_MMB.c_PMB);
                default: return null;
            }
        }

        /// <summary>
        /// The hash of GetHashAlgorithm as a SignatureHashAlgorithm.
        /// </summary>
        public SignatureHashAlgorithm c_PVA()
        {
            switch (GetHashAlgorithm())
            {
                case HashAlgorithmId.MD5:
                    return SignatureHashAlgorithm.MD5;
                case HashAlgorithmId.SHA1:
                    return SignatureHashAlgorithm.SHA1;
                case HashAlgorithmId.SHA256:
                    return SignatureHashAlgorithm.SHA256;
                case HashAlgorithmId.SHA384:
                    return SignatureHashAlgorithm.SHA384;
                case HashAlgorithmId.SHA512:
                    return SignatureHashAlgorithm.SHA512;
                default:
                    return SignatureHashAlgorithm.Unsupported;
            }
        }

        public KeyAlgorithm c_WXA()
        {
            // The RSA and DSA signature OIDs from c_LQB map back to their key algorithm. Bare hash
            // OIDs such as c_RMB give Unsupported.
            switch (Oid == null ? null : Oid.Value)
            {
                case c_UQA.c_D6B:
                case c_UQA.c_N6B:
                case c_UQA.c_O6B:
                case c_UQA.c_V5B:
                case c_UQA.c_E6B:
                case c_UQA.c_F6B:
                case c_UQA.c_G6B:
                case c_UQA.c_H6B:
                    return KeyAlgorithm.RSA;
                case c_UQA.c_NXA:
                case c_UQA.c_S5B:
                    return KeyAlgorithm.DSA;
                default:
                    return KeyAlgorithm.Unsupported;
            }
        }

        /// <summary>
        /// Complete encoding of the parameters, or null when there are none.
        /// </summary>
        public byte[] Parameters
        {
            // Null exactly when the field was absent. Each call builds a new array from the kept
            // element.
            get { return parameters == null ? null : c_BHA.c_WQA(parameters); }
        }

        void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
        {
            // Both fields are cleared so that a second decode into this instance does not keep the
            // parameters of the first when the new input has none.
            c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
            oid = null;
            parameters = null;
        }

        c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
        {
            // The first child is the algorithm and the second the parameters. Any element after
            // those two gets null.
            switch (index)
            {
                case 0:
                    return oid = new c_UQA();
                case 1:
                    return parameters = new AnyValue();
                default:
                    return null;
            }
        }

        void c_WGA.c_T0()
        {
            // Only the algorithm is required; parameters stay optional.
            if (oid == null)
                throw new CryptographicException("Algorithm identifier has no algorithm.");
        }

        /// <summary>
        /// Any content bytes passed directly to the sequence are ignored; its data arrives through
        /// the children.
        /// </summary>
        void c_WGA.c_AHA(byte[] buffer, int offset, int count)
        {
        }

        void c_WGA.c_FHA(c_BHA writer)
        {
            // Omitting the parameters when null preserves the difference between DSA (no field)
            // and hash or RSA identifiers (a NULL element).
            if (parameters == null)
                writer.c_CRA(new c_WGA[] { oid });
            else
                writer.c_CRA(new c_WGA[] { oid, parameters });
        }
    
        /// <summary>
        /// Any element, kept as a tree so that it encodes again as it was read.
        /// </summary>
        private class AnyValue : c_WGA
        {
            private c_XGA tag;
            private bool constructed;
            private int index;
            /// <summary>
            /// Filled by c_AHA; chunks are appended in the order received.
            /// </summary>
            private readonly System.IO.MemoryStream content = new System.IO.MemoryStream();
            private readonly System.Collections.Generic.List<AnyValue> children = new System.Collections.Generic.List<AnyValue>();

            /// <summary>
            /// Content and children are not cleared here. Every AnyValue is read only once, because
            /// c_ZGA always creates a new one.
            /// </summary>
            public void c_YGA(c_XGA tag, bool constructed, int index)
            {
                this.tag = tag;
                this.constructed = constructed;
                this.index = index;
            }

            public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
            {
                // Children are kept in arrival order, which is the order c_FHA writes them back.
                AnyValue child = new AnyValue();
                children.Add(child);
                return child;
            }

            public void c_T0()
            {
            }

            public void c_AHA(byte[] buffer, int offset, int count)
            {
                content.Write(buffer, offset, count);
            }

            public void c_FHA(c_BHA writer)
            {
                // Tag values of 0x40 and above go straight into the identifier byte as class bits,
                // with the number taken from index. Lower values are universal tags that serve as
                // their own number. For example, tag 0x80 with index 0x10003 gives class 0x80 and
                // number 3, written as 0xA0 when constructed.
                int tagClass = (int)tag >= 0x40 ? (int)tag : 0;
                int number = tagClass == 0 ? (int)tag : index - 0x10000;
                if (constructed)
                {
                    // A constructed element is rebuilt from its children, so bytes that reached
                    // c_AHA for it are not written.
                    System.IO.MemoryStream inner = new System.IO.MemoryStream();
                    foreach (AnyValue child in children)
                    {
                        byte[] encoded = c_BHA.c_WQA(child);
                        inner.Write(encoded, 0, encoded.Length);
                    }
                    // 0x20 is the constructed bit of the identifier byte.
                    writer.WriteElement(tagClass | 0x20, number, inner.ToArray());
                }
                else
                {
                    writer.WriteElement(tagClass, number, content.ToArray());
                }
            }
        }
    }
}
