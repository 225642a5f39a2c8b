/*
 * Owns a block of unmanaged memory from Marshal.AllocHGlobal and offers offset-based reads, writes
 * and copies over it through Marshal. Dispose frees the block, or the finalizer does if Dispose is
 * never called. Derived classes override Dispose(bool) to release what the block refers to before
 * calling the base. Static helpers build blocks from bytes or strings, and static overloads read
 * or write at an offset from any pointer.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ComponentPro.Security.Authentication;

namespace ComponentPro.Security.Certificates
{
    internal class HandleBuffer_Fields : IDisposable
    {
        /// <summary>
        /// Set to true by the only constructor shown; Dispose frees the memory only when it is set.
        /// </summary>
        private bool ownsMemory;
        private int size;
        private IntPtr handle;

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public HandleBuffer_Fields(int size)
        {
            ownsMemory = true;
            this.size = size;
            // AllocHGlobal does not clear the memory, so callers must write every field they later
            // read.
            handle = Marshal.AllocHGlobal(size);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal void CopyFrom(byte[] buffer, int offset, int count, int targetOffset)
        {
            // Offsets count from the start of the block. Callers must keep targetOffset plus count
            // within Size, because the copy goes straight to handle plus offset.
            IntPtr target = new IntPtr(handle.ToInt64() + targetOffset);
            Marshal.Copy(buffer, offset, target, count);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal void CopyTo(int targetOffset, int count, byte[] buffer, int bufferOffset)
        {
            IntPtr target = new IntPtr(handle.ToInt64() + targetOffset);
            Marshal.Copy(target, buffer, bufferOffset, count);
        }

        /// <summary>
        /// Frees the memory now and suppresses the finalizer, so the block is released only once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        protected virtual void Dispose(bool disposing)
        {
            // Zeroing handle makes later Dispose calls, including the finalizer's, do nothing.
            // GetHandle then returns IntPtr.Zero, which derived classes test before releasing.
            if (handle != IntPtr.Zero)
            {
                if (ownsMemory)
                {
                    Marshal.FreeHGlobal(handle);
                }

                handle = IntPtr.Zero;
            }
        }

        ~HandleBuffer_Fields()
        {
            Dispose(false);
        }

        /// <summary>
        /// The new block is exactly data.Length bytes; a null array throws when its length is read.
        /// </summary>
        public static HandleBuffer_Fields FromBytes(byte[] data)
        {
            HandleBuffer_Fields result = new HandleBuffer_Fields(data.Length);
            result.CopyFrom(data, 0, data.Length, 0);
            return result;
        }

        /// <summary>
        /// Encodes as UTF-16 and appends a two-byte zero terminator. For example, "ab" gives 4
        /// bytes, a 6-byte block, and a zero Int16 written at offset 4.
        /// </summary>
        public static HandleBuffer_Fields FromString(string s)
        {
            byte[] buffer = Encoding.Unicode.GetBytes(s);
            HandleBuffer_Fields result = new HandleBuffer_Fields(buffer.Length + 2);
            result.CopyFrom(buffer, 0, buffer.Length, 0);
            result.WriteInt16(buffer.Length, 0);
            return result;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static string ReadAnsiString(IntPtr ptr)
        {
            return Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>
        /// Reads length bytes as ANSI text, whereas the one-argument form stops at the first zero
        /// byte.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static string ReadAnsiString(IntPtr ptr, int length)
        {
            return Marshal.PtrToStringAnsi(ptr, length);
        }

        /// <summary>
        /// Reads an Int32 byte count at offset and, when positive, a pointer just after it at
        /// offset plus IntPtr.Size (8 with 64-bit pointers), then copies that many bytes. A count
        /// of zero returns an empty array without reading the pointer.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal byte[] ReadBlob(int offset)
        {
            int cbToken = Marshal.ReadInt32(handle, offset);
            byte[] token = new byte[cbToken];

            if (cbToken > 0)
            {
                IntPtr pToken = ReadIntPtr(offset + IntPtr.Size);
                Marshal.Copy(pToken, token, 0, cbToken);
            }
            return token;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public byte ReadByte(int offset)
        {
            return Marshal.ReadByte(handle, offset);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public short ReadInt16(int offset)
        {
            return Marshal.ReadInt16(handle, offset);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public int ReadInt32(int offset)
        {
            return Marshal.ReadInt32(handle, offset);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public long ReadInt64(int offset)
        {
            return Marshal.ReadInt64(handle, offset);
        }

        /// <summary>
        /// The static overloads work on whatever pointer is given, not on this block, and leave
        /// ownership of that memory with the caller.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal static long ReadInt64(IntPtr ptr, int offset)
        {
            return Marshal.ReadInt64(ptr, offset);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public IntPtr ReadIntPtr(int offset)
        {
            return Marshal.ReadIntPtr(handle, offset);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal static IntPtr ReadIntPtr(IntPtr ptr, int offset)
        {
            return Marshal.ReadIntPtr(ptr, offset);
        }

        /// <summary>
        /// Copies all Size bytes of the block, whether or not they have been written.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public byte[] ToArray()
        {
            byte[] result = new byte[size];
            Marshal.Copy(handle, result, 0, size);
            return result;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public IntPtr GetHandle()
        {
            return handle;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public void WriteByte(int offset, byte value)
        {
            Marshal.WriteByte(handle, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public void WriteInt16(int offset, short value)
        {
            Marshal.WriteInt16(handle, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public void WriteInt32(int offset, int value)
        {
            Marshal.WriteInt32(handle, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public void WriteInt64(int offset, long value)
        {
            Marshal.WriteInt64(handle, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal static void WriteInt64(IntPtr ptr, int offset, long value)
        {
            Marshal.WriteInt64(ptr, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public void WriteIntPtr(int offset, IntPtr value)
        {
            Marshal.WriteIntPtr(handle, offset, value);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal static void WriteIntPtr(IntPtr ptr, int offset, IntPtr value)
        {
            Marshal.WriteIntPtr(ptr, offset, value);
        }

        public int Size
        {
            get
            {
                return size;
            }
        }
    }
}
