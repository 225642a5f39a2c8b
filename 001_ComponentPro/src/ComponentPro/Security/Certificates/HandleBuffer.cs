/*
 * Builds one unmanaged block: a header followed by count fixed-size entries, each giving a length,
 * a type number and a data pointer, so GetHandle can go to native code. SetBuffer copies bytes
 * into their own block and points an entry at it; GetBuffer copies them back out.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ComponentPro.Security.Certificates
{
    internal class HandleBuffer
    {
        /// <summary>
        /// Keeps each entry's data block referenced while its pointer sits in memory; null where an
        /// entry has no data.
        /// </summary>
        private readonly HandleBuffer_Fields[] buffers;
        private readonly HandleBuffer_Fields memory;
        private Int32 itemSize;

        private HandleBuffer()
        {
            memory = null;
            buffers = new HandleBuffer_Fields[0];
        }

        public HandleBuffer(int count)
        {
            if (count < 1)
                throw new ArgumentOutOfRangeException("count");

            // Each entry is two Int32 values plus a pointer. With 8-byte pointers itemSize is 16,
            // so count 2 allocates 48 bytes and entry 1 starts at offset 32.
            itemSize = 8 + IntPtr.Size;
            memory = new HandleBuffer_Fields(itemSize + count * itemSize);

            // Header: 0 at offset 0, the entry count at 4, and at 8 a pointer to the first entry,
            // which lies itemSize bytes into the same block.
            memory.WriteInt32(0, 0);
            memory.WriteInt32(4, count);
            memory.WriteIntPtr(8, new IntPtr(memory.GetHandle().ToInt64() + itemSize));
            
            buffers = new HandleBuffer_Fields[count];
            for (int i = 0; i < count; i++)
            {
                int itemOffset = itemSize + itemSize * i;

                memory.WriteInt32(itemOffset, 0);
                memory.WriteInt32(itemOffset + 4, 0);
                memory.WriteIntPtr(itemOffset + 8, IntPtr.Zero);
            }
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public byte[] GetBuffer(int index)
        {
            if (index < 0 || index >= buffers.Length)
                throw new ArgumentOutOfRangeException("index");

            int itemOffset = itemSize + itemSize * index;
            
            // Length and pointer come from unmanaged memory, not from buffers, so values changed
            // there by a native call are what gets copied.
            int length = memory.ReadInt32(itemOffset);
            IntPtr valuePtr = memory.ReadIntPtr(itemOffset + 8);

            if (valuePtr == IntPtr.Zero)
                return null;

            byte[] result = new byte[length];
            Marshal.Copy(valuePtr, result, 0, length);
            return result;
        }

        public void SetBuffer(int index, int bufferType, byte[] buffer)
        {
            if (index >= 0 && index < buffers.Length)
            {
                int length;
                HandleBuffer_Fields bufferData;
                IntPtr ptr;
                if (buffer != null)
                {
                    length = buffer.Length;
                    bufferData = HandleBuffer_Fields.FromBytes(buffer);
                    buffers[index] = bufferData;
                    ptr = bufferData.GetHandle();
                }
                else
                {
                    // A null buffer clears the entry to length 0 and a null pointer, but its type
                    // number is still written.
                    length = 0;
                    buffers[index] = null;
                    ptr = IntPtr.Zero;
                }

                int itemOffset = itemSize + itemSize * index;
                memory.WriteInt32(itemOffset, length);
                memory.WriteInt32(itemOffset + 4, bufferType);
                memory.WriteIntPtr(itemOffset + 8, ptr);
            } else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        public IntPtr GetHandle()
        {
            return memory == null ? IntPtr.Zero : memory.GetHandle();
        }

        /// <summary>
        /// Each read returns a new instance with no memory: GetHandle gives IntPtr.Zero, and any
        /// index passed to GetBuffer or SetBuffer throws.
        /// </summary>
        public static HandleBuffer Empty
        {
            get
            {
                return new HandleBuffer();
            }
        }
    }
}
