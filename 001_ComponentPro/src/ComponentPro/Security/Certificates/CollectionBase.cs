namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// Base of the certificate and PKCS collections (Asn1Collection): the engine's SEQUENCE OF /
	/// SET OF base under the names these classes call.
	/// </summary>
	internal abstract class CollectionBase : c_PQA
	{
		protected CollectionBase(c_XGA tag)
			: base(tag)
		{
		}

		protected void Add(object item)
		{
			c_DE(item);
		}

		protected void Remove(object item)
		{
			c_UE(item);
		}

		protected void RemoveAt(int index)
		{
			c_UE(this[index]);
		}

		protected void ClearInternal()
		{
			c_RQA();
		}
	}
}
