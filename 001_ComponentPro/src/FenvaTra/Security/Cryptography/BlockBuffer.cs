/*
 * A fixed-size circular byte queue: Write appends after the stored bytes, and Read removes bytes
 * from the head. Both wrap around to index zero at the end of the array. Both take the same lock,
 * so the head index and the stored length always change together.
 */
using System;

namespace FenvaTra.Security.Cryptography
{
		/// <summary>
		/// Определяет буфер, работающий по принципу FIFO.
		/// </summary>
		internal class BlockBuffer
		{
			private readonly byte[] buffer;
			private int head;
			private int length;
			private readonly object sync = new object();

			/// <summary>
			/// Создает экземпляр класса.
			/// </summary>
			/// <param name="capacity">Размер внутреннего буфера в байтах.</param>
			public BlockBuffer(int capacity)
			{
				this.buffer = new byte[capacity];
			}

			public int Read(byte[] array, int offset, int count)
			{
				lock (this.sync)
				{
					// Reads at most what is stored. With nothing stored it returns 0 and leaves
					// head unchanged.
					count = Math.Min(count, this.length);
					if (count == 0)
						return 0;

					// Bytes from head to the array end. For example, capacity 8, head 6 and count
					// 5 give fragment 2: two bytes come from the end, three from index 0, and head
					// ends at 3.
					int fragment = buffer.Length - head;

					if (count <= fragment)
					{
						Array.Copy(buffer, head, array, offset, count);
						// The modulo moves head back to 0 when a read ends exactly at the array
						// end.
						head = (head + count) % buffer.Length;
					}
					else
					{
						// Reading fragment
						Array.Copy(buffer, head, array, offset, fragment);

						// Reset to the start
						head = count - fragment;

						// Reading tail
						Array.Copy(buffer, 0, array, offset + fragment, head);
					}

					length -= count;

					return count;
				}
			}

			public void Write(byte[] array, int offset, int count)
			{
				lock (this.sync)
				{
					// A write either fits completely or throws, so stored bytes that have not been
					// read are never overwritten.
					if (count > FreeSpace)
						throw new InvalidOperationException("Not enough space in the buffer.");

					// Write index
					int writePosition = (head + length) % buffer.Length;

					length += count;

					// Room before the array end. A longer write continues at index 0, which is
					// unused because the stored length stays within capacity.
					int fragment = buffer.Length - writePosition;

					if (count <= fragment)
					{
						Array.Copy(array, offset, buffer, writePosition, count);
					}
					else
					{
						// Write fragment
						Array.Copy(array, offset, buffer, writePosition, fragment);

						// Write tail
						Array.Copy(array, offset + fragment, buffer, 0, count - fragment);
					}
				}
			}

			public int LengthData
			{
				get { return length; }
			}

			public int CapacityData
			{
				get { return buffer.Length; }
			}

			public int FreeSpace
			{
				get { return buffer.Length - length; }
			}
		}
}
