/*
 * Packs the named values an ISerializationTarget writes into one byte array stored as "data" in a
 * SerializationInfo, and unpacks them for the target to read back. Each c_R8 call appends key then
 * value to a MemoryStream through BinaryFormatter. On Deserialize every pair is loaded into the
 * dictionary before the target reads values with c_U8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ComponentPro.Security.Certificates
{
    [Serializable]
    internal class SerializationHelper
    {
        /// <summary>
        /// All fields are NonSerialized and rebuilt per call, so only what Serialize adds to info
        /// persists.
        /// </summary>
        [NonSerialized]
        private MemoryStream stream;

        [NonSerialized]
        private BinaryFormatter formatter;

        [NonSerialized]
        private ISerializationTarget target;

        [NonSerialized]
        private Dictionary<string, object> values;

        public SerializationHelper(ISerializationTarget target)
        {
            this.target = target;
        }

        /// <summary>
        /// Works only during Serialize, which sets up values, formatter and stream; each key may be
        /// written once per call.
        /// </summary>
        public void c_R8(string key, object value)
        {
            if (values.ContainsKey(key))
                throw new InvalidOperationException("Key already exists.");

            // Null is written as a NullValue marker, which c_U8 turns back into null.
            if (value == null)
                value = new NullValue();

            // While writing, the dictionary only records keys for the duplicate check; the value
            // itself goes to the stream, in call order.
            values.Add(key, null);
            formatter.Serialize(stream, key);
            formatter.Serialize(stream, value);
        }

        private void Clear()
        {
            values.Clear();
        }

        public void Serialize(ISerializationTarget owner, SerializationInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            target = owner;
            // Must run before the target writes, because c_R8 uses the dictionary and
            // formatter created here.
            Initialize();
            stream = new MemoryStream();
            Clear();
            target.Serialize(this);
            byte[] data = stream.ToArray();
            stream.SetLength(0L);
            stream = null;
            info.AddValue("data", data);
        }

        public void Deserialize(SerializationInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            Initialize();
            byte[] data = (byte[])info.GetValue("data", typeof(byte[]));
            ReadValues(new MemoryStream(data, false));
            // Uses the target given to the constructor or to the last Serialize call.
            target.Deserialize(this);
            Clear();
        }

        /// <summary>
        /// A missing key throws from the dictionary. Null passes for any requested type; otherwise
        /// the stored value must be assignable to type.
        /// </summary>
        public object c_U8(string key, Type type)
        {
            object value = values[key];
            if (value is NullValue)
                value = null;

            if (value != null && !type.IsAssignableFrom(value.GetType()))
                throw new InvalidOperationException("Unexpected type.");

            return value;
        }

        private void Initialize()
        {
            values = new Dictionary<string, object>();
            formatter = new BinaryFormatter();
        }

        private void ReadValues(Stream input)
        {
            // Pairs are read until the stream is exhausted, so a key repeated in the data makes
            // Dictionary.Add throw.
            while (input.Position < input.Length)
            {
                string key = (string)formatter.Deserialize(input);
                object value = formatter.Deserialize(input);
                values.Add(key, value);
            }
        }

        [Serializable]
        private class NullValue
        {
        }
    }
}
