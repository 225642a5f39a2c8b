using System;
using System.Collections;

namespace ComponentPro.Security.Certificates {
	/// <summary>
	/// A collection of ComponentPro.Security.Certificates.Certificate objects
	/// </summary>
	internal class CertificateCollection : CollectionBase, IDerObject {
		/// <summary>
		/// Default constructor for this class
		/// </summary>
		public CertificateCollection () : base (DerTag.c_QQA) {
		}

		/// <summary>
		/// Creates the collection from its encoded form (a SET OF Certificate).
		/// </summary>
		public CertificateCollection(byte[] data) : this() {
			DerDecoder.c_LEA(this, data);
		}

		/// <summary>
		/// Adds an existing Certificate object to the collection
		/// </summary>
		/// <param name="certificate">Certificate object to add</param>
		/// <exception cref="System.ArgumentNullException">Certificate is null</exception>
		public void Add(Certificate certificate) {
			// Null is rejected here so that every stored item can be read back as a Certificate
			// and hashed by Contains.
			if (certificate == null) {
				throw new ArgumentNullException("certificate");
			}
			base.Add(certificate);
		}
		
		/// <summary>
		/// Clear the collection
		/// </summary>
		public void Clear() {
			ClearInternal();
		}

		/// <summary>
		/// Determines whether a specific Certificate object is in the collection.
		/// </summary>
		/// <param name="certificate">Certificate object to locate</param>
		/// <returns>True if certificate is found; else false</returns>
		/// <exception cref="System.ArgumentNullException">certificate is null</exception>
		internal bool Contains(Certificate certificate) {
			if (certificate == null) {
				throw new ArgumentNullException("certificate");
			}
			// Membership is decided by certificate hash, not by reference, so a separately loaded
			// copy of the same certificate counts as present. The hash of the argument is computed
			// once, outside the loop.
			byte[] hash = certificate.GetCertHash();
			for (int i = 0; i < Count; i ++) {
				if (ByteArray.Equals(hash, this[i].GetCertHash())) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies the entire collection to a compatible one-dimensional
		/// Array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">The one-dimensional System.Array that is the destination of
		/// the Certificate objects copied from the collection. The System.Array
		/// must have zero-based indexing</param>
		/// <param name="index">The zero-based index in array at which copying begins</param>
		/// <exception cref="System.ArgumentNullException">array is a null reference</exception>
		///	<exception cref="System.ArgumentOutOfRangeException">index is less than zero</exception>
		///	<exception cref="System.ArgumentException">The number of elements in the source collection
		///	is greater than the available space from index to the end of the destination
		///	array</exception>
		public void CopyTo(Certificate [] array, int index) {
			base.CopyTo(array, index);
		}
		
		/// <summary>
		/// The decoder calls this once for each element of the encoded SET. A blank Certificate is
		/// appended first and then returned for the decoder to fill, so the collection keeps the
		/// encoded order.
		/// </summary>
		IDerObject IDerObject.c_ZGA(DerTag tag, bool constructed, int contentLength)
		{			
			IDerObject obj = new Certificate();
			Add((Certificate)obj);
			return obj;
		}
		
		/// <summary>
		/// Removes a member from the collection.
		/// </summary>
		/// <param name="certificate">The element to remove from the collection.</param>
		/// <exception cref="System.ArgumentNullException">certificate is null</exception>
		public void Remove(Certificate certificate) {
			if (certificate == null) {
				throw new ArgumentNullException("certificate");
			}
			base.Remove(certificate);
		}

		/// <summary>
		/// Indexer property to access the Certificate object in the collection
		/// </summary>
		public new Certificate this[int index] {
			get {
				return (Certificate)base[index];
			}
		}
	}	
}
