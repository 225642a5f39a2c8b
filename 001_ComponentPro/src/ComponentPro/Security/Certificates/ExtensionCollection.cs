using System;
using System.Collections;
using ComponentPro.Security.Cryptography;

namespace ComponentPro.Security.Certificates {
	/// <summary>
	/// A collection of Extension objects utilized by class Certificate
	/// </summary>
	internal class ExtensionCollection : CollectionBase, IDerObject {
		/// <summary>
		/// Default constructor for this class
		/// </summary>
		internal ExtensionCollection() : base(DerTag.c_ZQA) {}
		
		/// <summary>
		/// Creates the collection from its encoded form.
		/// </summary>
		/// <param name="data">Encoded extensions</param>
		public ExtensionCollection(byte[] data) : this() {
			// The decoder calls IDerObject.Get once per encoded element, so after this call the
			// collection holds the extensions in encoded order.
			DerDecoder.c_LEA(this, data);
		}
		
		/// <summary>
		/// Adds an existing CertificateExtension object to the collection
		/// </summary>
		/// <param name="extension">Extension object to add</param>
		/// <exception cref="System.ArgumentNullException">extension is null</exception>
		public void Add(Extension extension) {
			if (extension == null) {
				throw new ArgumentNullException("extension");
			}
			base.Add(extension);
		}
		
		/// <summary>
		/// Copies the entire extension collection to a compatible one-dimensional Array,
		/// starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">The one-dimensional System.Array that is the destination of
		/// the CetificateExtension objects copied from ExtensionCollection. The System.Array
		/// must have zero-based indexing</param>
		/// <param name="index">The zero-based index in array at which copying begins</param>
		/// <exception cref="System.ArgumentNullException">array is a null reference</exception>
		///	<exception cref="System.ArgumentOutOfRangeException">index is less than zero</exception>
		///	<exception cref="System.ArgumentException">The number of elements in the source ArrayList
		///	is greater than the available space from index to the end of the destination
		///	array</exception>
		public void CopyTo(Extension [] array, int index) {
			base.CopyTo(array, index);
		}
		
		/// <summary>
		/// A blank Extension is appended to the collection before the decoder fills it.
		/// </summary>
		IDerObject IDerObject.c_ZGA(DerTag tag, bool constructed, int contentLength) {
			IDerObject obj = new Extension();
			Add((Extension)obj);
			return obj;
		}
		
		/// <summary>
		/// Removes an extension from the collection.
		/// </summary>
		/// <param name="extension">The element to remove from the collection.</param>
		/// <exception cref="System.ArgumentNullException">extension is null</exception>
		public void Remove(Extension extension) {
			if (extension == null) {
				throw new ArgumentNullException("extension");
			}
			base.Remove(extension);
		}
		
		/// <summary>
		/// Indexer property to access the CertificateExtension object in the collection
		/// </summary>
		public new Extension this [int index] {
			get {
				return (Extension)base[index];
			}
			set {
				// Null is rejected so that every slot can be cast back to Extension.
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				base[index] = value;
			}
		}

		/// <summary>
		/// Indexer property to get the extension for the OID.
		/// </summary>
		public Extension this [string OID] {
			get {
				if (OID == null) {
					throw new ArgumentNullException("oid");
				}
				// The OID text is parsed and its Value compared, so the lookup matches ExtnID in
				// the form ObjectIdentifier produces, not the raw argument string. When an OID
				// appears more than once, the first match wins, and null means none was found.
				ObjectIdentifier obj = new ObjectIdentifier(OID);
				foreach (Extension extension in this) {
					if (extension.ExtnID == obj.Value) {
						return extension;
					}
				}
				return null;
			}
		}
	}
}
