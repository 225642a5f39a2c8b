/*
 * Static byte-array helpers: content comparison, counting the bytes after leading zeros, reading a
 * big-endian 32-bit value, and filling a range with random bytes. Random bytes come from a
 * generator created on first use. They are handed out from a shared 1024-byte pool that is
 * refilled only once fully used, so successive calls draw from one continuous stream.
 */
using System;
using System.Text;
using ComponentPro.Security.Cryptography;
using System.Security.Cryptography;

namespace FenvaTra.Security.Cryptography
{
		abstract class BlockUtils
		{
			private const int RANDBLOCK_BUFFER_SIZE = 1024;

			private static byte[] randomBlockBuffer;
			private static int randomBlockBufferFreeCount;

			private static RandomNumberGenerator gen;

			private BlockUtils()
			{
			}

			/// <summary>
			/// Null on either side gives false, even when both are null. Otherwise the arrays are
			/// equal only with the same length and the same bytes in order, and the check stops at
			/// the first difference.
			/// </summary>
			public static bool AreEqual(byte[] first, byte[] second)
			{
				if (first == null || second == null)
					return false;

				if (first.Length != second.Length)
					return false;

				for (int i = 0; i < first.Length; i++)
				{
					if (first[i] != second[i])
						return false;
				}

				return true;
			}

			/// <summary>
			/// Возвращает "фактическую" длину блока, игнорируя все ведущие нули.
			/// </summary>
			public static int GetEffectiveLength(byte[] block)
			{
				if (block == null)
					return 0;

				// Subtracts one for each leading zero, so {0,0,5,0} gives 2 and an all-zero block
				// gives 0.
				int effectiveLength = block.Length;

				for (int i = 0; i < block.Length && block[i] == 0; i++)
					effectiveLength--;

				return effectiveLength;
			}

			/// <summary>
			/// Заполняет блок случайными байтами.
			/// </summary>
			/// <param name="block">Блок, который нужно заполнить случайными байтами.</param>
			/// <param name="offset">Смещение отсчитывается от 0.</param>
			/// <param name="count">Количество байтов для заполнения.</param>
			public static void NextBytes(byte[] block, int offset, int count)
			{
				// Инициализируем при первом обращении.
				if (gen == null)
				{
					lock (typeof(BlockUtils))
					{
						// The second null test inside the lock stops two threads that both saw
						// null from each creating a pool and a generator.
						if (gen == null)
						{
							randomBlockBuffer = new byte[RANDBLOCK_BUFFER_SIZE];
							gen = SecuritySettings.CreateRandomNumberGenerator();
						}
					}
				}


				// Locking the generator also guards the shared pool and its free count.
				lock (gen)
				{
					while (count > 0)
					{
						if (randomBlockBufferFreeCount == 0)
						{
							// Заполняем буфер данными
							gen.GetBytes(randomBlockBuffer);
							randomBlockBufferFreeCount = RANDBLOCK_BUFFER_SIZE;
						}

						int length = count;

						if (length > randomBlockBufferFreeCount)
							length = randomBlockBufferFreeCount;

						// Unused bytes sit at the end of the pool, so reading starts at size minus
						// free. For example, free 1000 and count 30 copy pool[24..53] and leave
						// 970.
						Array.Copy(randomBlockBuffer, RANDBLOCK_BUFFER_SIZE - randomBlockBufferFreeCount, block, offset, length);

						count -= length;
						offset += length;
						randomBlockBufferFreeCount -= length;
					}
				}
			}

			public static uint GetUInt(byte[] block, int offset)
			{
				// Big-endian order: bytes 01 02 03 04 give 0x01020304. Four bytes must exist from
				// offset.
				return ((uint) block[offset] << 24) + ((uint) block[offset + 1] << 16) + ((uint) block[offset + 2] << 8) +
				       block[offset + 3];
			}
		}
}
