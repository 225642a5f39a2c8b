using System;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.X509Certificates;

namespace ComponentPro.Security.Certificates {
	/// <summary>
	/// Certificate extension used to represent extension for a certificate or a certificate
	/// revocation list (CRL).
	/// </summary>
	internal class Extension : IDerObject {
		private DerBoolean mCritical;
		private DerObjectIdentifier mExtnId;
		private DerOctetString mExtnValue;
		private byte[] mContent;
	
		internal Extension() {}
		
		/// <summary>
		/// Initializes a new extension with the given ID, critical flag and content.
		/// </summary>
		public Extension(string extnID, bool critical, byte[] extnValue) :
			this(new ObjectIdentifier(extnID), critical, extnValue) {
		}
		
		internal Extension(ObjectIdentifier extnID, bool critical, byte[] extnValue) {
			mExtnId = new DerObjectIdentifier(extnID);
			// The flag is stored only when true. A false flag leaves mCritical null, so the
			// encoded form omits the field, as DER requires for a value equal to its default.
			if (critical) {
				mCritical = new DerBoolean(critical);
			}
			mExtnValue = new DerOctetString(extnValue);
		}
		
		/// <summary>
		/// Create an extended key extension for a certificate. 
		/// </summary>
		/// <param name="critical">Presens a boolan flag that indecates whether interpreting
		/// the extension is crucial for the interpretation of the containing certificate
		/// or certificate revocation list.</param>
		/// <param name="usage">An array of string type OID usage.</param>
		/// <returns>A new extension that uses key usages, the OID of the extension is 2.5.29.37.</returns>
		public static Extension CreateExtendedKeyUsageExtension(bool critical, params string[] usage) {
			DerSequence keyUsageSeq = new DerSequence();
			for (int i = 0; i < usage.Length; i ++) {
				string ku = (string)usage[i];
				ObjectIdentifier el = new ObjectIdentifier(ku);
				keyUsageSeq.c_DE(el);
			}
			return new Extension(new ObjectIdentifier("2.5.29.37"), critical, DerEncoder.c_WQA(keyUsageSeq));
		}
		
		/// <summary>
		/// Packs the flags into a key-usage bit string. n comes from the last check that matches,
		/// so a later flag overrides an earlier one. For one byte, n is then raised while a set bit
		/// would fall among the unused bits, so KeyCertSign alone starts at n = 3 and is raised as
		/// needed. DecipherOnly gives n = 9, two bytes with the low byte first, and 7. No
		/// flag gives n = 0, one byte and 8.
		/// </summary>
		private static DerKeyUsage ToKeyUsage(KeyUsages k) {
			int usage = (int)k & 0xFFFF;
			int n = 0;
			if ((k & KeyUsages.EncipherOnly) != 0) {
				n = 1;
			}
			if ((k & KeyUsages.CrlSigning) != 0) {
				n = 2;
			}
			if ((k & KeyUsages.KeyCertSign) != 0) {
				n = 3;
			}
			if ((k & KeyUsages.KeyAgreement) != 0) {
				n = 4;
			}
			if ((k & KeyUsages.KeyEncipherment) != 0) {
				n = 5;
			}
			if ((k & KeyUsages.DataEncipherment) != 0) {
				n = 6;
			}
			if ((k & KeyUsages.NonRepudiation) != 0) {
				n = 7;
			}
			if ((k & KeyUsages.DigitalSignature) != 0) {
				n = 8;
			}
			if ((k & KeyUsages.DecipherOnly) != 0) {
				n = 9;
			}
			while (n < 8 && (usage & (0xFF >> n)) != 0) {
				n++;
			}
			if (n > 8) {
				return new DerKeyUsage(new byte [] {(byte)(usage & 0xFF), (byte)(usage >> 8 & 0xFF)}, 16 - n);
			} else {
				return new DerKeyUsage(new byte [] {(byte)usage}, 8 - n);
			}
		}

		internal static Extension CreateKeyUsageExtension(KeyUsages keyUsage) {
			DerKeyUsage keyUsageOctet = ToKeyUsage(keyUsage);
			return new Extension(new ObjectIdentifier("2.5.29.15"), true, DerEncoder.c_WQA(keyUsageOctet));
		}

        void IDerObject.c_YGA(DerTag tag, bool constructed, int n) {
			DerDecoder.c_ARA(DerTag.c_ZQA, tag, constructed);
		}
		
		IDerObject IDerObject.c_ZGA(DerTag tag, bool constructed, int n) {
			// n is the position of the element within the SEQUENCE. The critical BOOLEAN is
			// optional, so element 1 is either the flag or, when the flag was omitted, the value.
			// Element 2 is taken only if the value is still unset.
			switch (n) {
				case 0:
					mExtnId = new DerObjectIdentifier();
					return mExtnId;
				case 1:
					if (tag == DerTag.c_BRA) {
						mCritical = new DerBoolean();
						return mCritical;
					}
                    mExtnValue = new DerOctetString();
					return mExtnValue;
				case 2:
					if (mExtnValue != null) {
						return null;
					}
					mExtnValue = new DerOctetString();
					return mExtnValue;
				default:
					return null;
			}
		}
		
		void IDerObject.c_T0() {
		}
		
		void IDerObject.c_AHA(byte [] source, int beginIndex, int count) {
		}
		
		void IDerObject.c_FHA(DerEncoder encoder) {
			if (mCritical != null) {
				encoder.c_CRA(new IDerObject[] {mExtnId, mCritical, mExtnValue});
				return;
			}
			encoder.c_CRA(new IDerObject[] {mExtnId, mExtnValue});
		}
		
		/// <summary>
		/// Indicates whether this extension is marked critical.
		/// </summary>
		public bool IsCACertificate {
			get {
				if (mCritical == null) {
					return false;
				} else {
					return mCritical.GetValue();
				}
			}
		}
		
		/// <summary>
		/// Gets the extension ID.
		/// </summary>
		public string ExtnID {
			get {
				return mExtnId.c_RRA.Value;
			}
		}
		
		/// <summary>
		/// Gets the content of the extension.
		/// </summary>
		public byte [] ExtnValue {
			get {
				// The copy is made on first access only, and every later call returns that same
				// array.
				if (mContent == null) {
					mContent = (byte [])mExtnValue.c_OMA.Clone();
				}
				return mContent;
			}
		}
	}
}
