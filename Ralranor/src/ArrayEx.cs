/*
 * Static helpers that copy, compare, join, slice, pad and hash arrays. Methods that build a result
 * allocate a new array and fill it with Buffer.BlockCopy, except where the input is handed back
 * unchanged. The padding methods reuse Concat to join the padding and the data.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Ralranor.Io;
using Ralranor.Security.Cryptography;

namespace Ralranor
{
	/// <summary>
	/// Summary description for ArrayEx.
	/// </summary>
	public class ArrayEx
	{
		/// <summary>
		/// Returns an independent copy, so writes to either array don't affect the other.
		/// </summary>
		public static byte[] Clone(byte[] array)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");

			byte[] result = new byte[array.Length];
			Buffer.BlockCopy(array, 0, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Two nulls are equal and one null is not. Otherwise the bytes are compared up to the
		/// first difference, and each extra array is then compared to array1 by a recursive call.
		/// If arrays itself is passed as null, only two null arrays compare equal.
		/// </summary>
		public static bool Compare(byte[] array1, byte[] array2, params byte[][] arrays)
		{
			bool result = true;
			result = result && !(array1 == null ^ array2 == null);

			if (arrays == null)
				result = result && array1 == null;

			if (result && array1 != null)
			{
				result = result && array1.Length == array2.Length;
				for (int n = 0; result && n < array1.Length; n++)
					result = array1[n] == array2[n];
			}

			if (result && arrays != null)
			{
				foreach(byte[] array in arrays)
				{
					result = result && Compare(array1, array);
					if (!result)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Beyond total length, this also requires equal rank, element type and length in every
		/// dimension, so an int[2,3] and an int[3,2] differ. Elements are walked in step by
		/// enumerators, which cope with any rank, and compared with Equals, with two nulls counting
		/// as equal.
		/// </summary>
		public static bool Compare(Array array1, Array array2, params Array[] arrays)
		{
			bool result = true;
			result = result && !(array1 == null ^ array2 == null);

			if (arrays == null)
				result = result && array1 == null;

			if (result && array1 != null)
			{
				result = result && array1.Length == array2.Length;
				result = result && array1.Rank == array2.Rank;
				result = result && array1.GetType().GetElementType().Equals(array2.GetType().GetElementType());
				for (int d = 0; result && d < array1.Rank; d++)
					result = array1.GetLength(d) == array2.GetLength(d);

				System.Collections.IEnumerator e1 = array1.GetEnumerator();
				System.Collections.IEnumerator e2 = array2.GetEnumerator();
				for (int n = 0; result && n < array1.Length; n++)
				{
					e1.MoveNext();
					e2.MoveNext();
					object v1 = e1.Current;
					object v2 = e2.Current;

					result = !(v1 == null ^ v2 == null);
					result = result && (v1 == null || v1.Equals(v2));
				}
			}

			if (result && arrays != null)
			{
				foreach(Array array in arrays)
				{
					result = result && Compare(array1, array);
					if (!result)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Null entries are skipped and a null argument gives an empty array; {1,2}, null, {3}
		/// yields {1,2,3}, with i tracking the write position.
		/// </summary>
		public static byte[] Concat(params byte[][] arrays)
		{
			if (arrays == null)
				return new byte[0];

			int length = 0;
			int i = 0;

			for (int n = 0; n < arrays.Length; n++)
			{
				if (arrays[n] != null)
					length += arrays[n].Length;
			}

			byte[] result = new byte[length];
			for (int n = 0; n < arrays.Length; n++)
			{
				if (arrays[n] != null)
				{
					Buffer.BlockCopy(arrays[n], 0, result, i, arrays[n].Length);
					i += arrays[n].Length;
				}
			}

			return result;
		}

		/// <summary>
		/// Lengths running past the end are clamped rather than rejected: for a 10-byte array,
		/// offset 8 and length 5 copy the last 2 bytes, and an offset of 10 or more gives an empty
		/// array.
		/// </summary>
		public static byte[] CopyRegion(byte[] array, int offset, int length)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("Ungültiger Index");
			if (length < 0)
				throw new ArgumentOutOfRangeException("Ungültige Länge");

			if (offset >= array.Length)
				return new byte[0];

			if (offset + length > array.Length)
				length = array.Length - offset;

			byte[] result = new byte[length];

			Buffer.BlockCopy(array, offset, result, 0, length);
			return result;
		}

		/// <summary>
		/// Clamps like CopyRegion, but an offset at or past the end returns the input itself. For a
		/// 10-byte array, offset 3 and length 4 give 6 bytes: bytes 0 to 2 followed by bytes 7 to
		/// 9.
		/// </summary>
		public static byte[] RemoveRegion(byte[] array, int offset, int length)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("Ungültiger Index");
			if (length < 0)
				throw new ArgumentOutOfRangeException("Ungültige Länge");

			if (offset >= array.Length)
				return array;

			if (offset + length > array.Length)
				length = array.Length - offset;

			byte[] result = new byte[array.Length - length];
			Buffer.BlockCopy(array, 0, result, 0, offset);
			Buffer.BlockCopy(array, offset + length, result, offset, array.Length - offset - length);

			return result;
		}

		public static byte[] PadLeft(byte[] array, int length)
		{
			return PadLeft(array, length, 0x00);
		}

		/// <summary>
		/// Only ever lengthens: an array already length bytes or longer comes back as the same
		/// instance. {7} padded to length 3 with 0xFF gives {0xFF,0xFF,7}. Zero padding skips the
		/// fill loop because new arrays start zeroed.
		/// </summary>
		public static byte[] PadLeft(byte[] array, int length, byte paddingValue)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");
			if (length < 0)
				throw new ArgumentOutOfRangeException("Ungültige Länge");

			if (array.Length < length)
			{
				byte[] paddingArray = new byte[length - array.Length];
				if (paddingValue != 0x00)
				{
					for (int n = 0; n < paddingArray.Length; n++)
						paddingArray[n] = paddingValue;
				}

				array = Concat(new byte[][] { paddingArray, array });
			}

			return array;
		}

		public static byte[] PadRight(byte[] array, int length)
		{
			return PadRight(array, length, 0x00);
		}

		/// <summary>
		/// Same rules as PadLeft, with the padding placed after the data, so {7} becomes {7,0,0}.
		/// </summary>
		public static byte[] PadRight(byte[] array, int length, byte paddingValue)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");
			if (length < 0)
				throw new ArgumentOutOfRangeException("Ungültige Länge");

			if (array.Length < length)
			{
				byte[] paddingArray = new byte[length - array.Length];
				if (paddingValue != 0x00)
				{
					for (int n = 0; n < paddingArray.Length; n++)
						paddingArray[n] = paddingValue;
				}

				array = Concat(new byte[][] { array, paddingArray });
			}

			return array;
		}

		public static bool IsFilledWith(byte[] array, byte value)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültige Daten");

			bool result = true;
			for (int n = 0; result && n < array.Length; n++)
			{
				if (array[n] != value)
					result = false;
			}

			return result;
		}

		/// <summary>
		/// Byte arrays hash their contents with MD5 and take the first four digest bytes as an int
		/// in machine byte order. Other arrays feed each element's hash code through MD5, with four
		/// zero bytes standing in for a null element. Equal hash codes in equal order therefore
		/// give equal results.
		/// </summary>
		public static int GetHashCode(Array array)
		{
			if (array == null)
				throw new ArgumentNullException("array", "Ungültiges Array");

			int result;
			if (array is byte[])
			{
				result = BitConverter.ToInt32(new MD5Algorithm().ComputeHash((byte[])array), 0);
			}
			else
			{
				MD5Algorithm md5 = new MD5Algorithm();
				CryptoStream cs = new CryptoStream(new NullStream(), md5, CryptoStreamMode.Write);
				byte[] emptyBytes = new byte[Marshal.SizeOf(typeof(int))];

				foreach (object o in array)
				{
					cs.Write((o != null) ? BitConverter.GetBytes(o.GetHashCode()) : emptyBytes, 0, emptyBytes.Length);
				}
				cs.Close();

				result = BitConverter.ToInt32(md5.Hash, 0);
			}

			return result;
		}
	}
}
