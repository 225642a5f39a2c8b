using System;
using System.IO;
using System.Runtime.Serialization;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// What SerializationHelper serializes: the object writes and reads its own values.
	/// </summary>
	internal interface ISerializationTarget
	{
		void Serialize(SerializationHelper helper);

		void Deserialize(SerializationHelper helper);
	}

	/// <summary>
	/// Base of the serializable PKCS objects: their values travel through SerializationHelper
	/// (c_E8 writes them, c_D8 reads them back).
	/// </summary>
	[Serializable]
	internal abstract class PkcsCore : ISerializable, ISerializationTarget
	{
		protected PkcsCore()
		{
		}

		protected PkcsCore(SerializationInfo info, StreamingContext context)
		{
			new SerializationHelper(this).Deserialize(info);
		}

		internal abstract void c_D8(c_C8 info);

		internal abstract void c_E8(c_C8 info);

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			new SerializationHelper(this).Serialize(this, info);
		}

		void ISerializationTarget.Serialize(SerializationHelper helper)
		{
			c_E8(helper);
		}

		void ISerializationTarget.Deserialize(SerializationHelper helper)
		{
			c_D8(helper);
		}

		/// <summary>
		/// Copies input to output up to the end of input.
		/// </summary>
		internal static void c_E2B(Stream input, Stream output)
		{
			byte[] buffer = new byte[8192];
			int count;
			while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, count);
		}
	}
}
