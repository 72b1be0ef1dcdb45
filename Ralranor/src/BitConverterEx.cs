/*
 * Converts between integers and byte arrays in an explicitly chosen byte order, between bytes and
 * hex text, and between digit strings and packed BCD, and provides bit rotations. Any
 * BitConverterEndiness value other than Little is treated as big-endian. Signed overloads cast to
 * the matching unsigned type and reuse its code, keeping the bit pattern. Hex conversion indexes
 * the lookup tables of Base16Transform.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Ralranor.Security.Cryptography;

namespace Ralranor
{
	/// <summary>
	/// Summary description for BitConverterEx.
	/// </summary>
	public class BitConverterEx
	{
		/// <summary>
		/// Little puts the low byte first, so 0x1234 gives {0x34,0x12} and big-endian gives
		/// {0x12,0x34}. Marshal.SizeOf(short) is 2, which matches ushort.
		/// </summary>
		public static byte[] GetBytes(ushort value, BitConverterEndiness endiness)
		{
			byte[] result = new byte[Marshal.SizeOf(typeof(short))];

			if (endiness == BitConverterEndiness.Little)
			{
				result[0] = (byte)(value & 0xFF);
				result[1] = (byte)((value >> 8) & 0xFF);
			}
			else
			{
				result[1] = (byte)(value & 0xFF);
				result[0] = (byte)((value >> 8) & 0xFF);
			}

			return result;
		}

		public static byte[] GetBytes(short value, BitConverterEndiness endiness)
		{
			return GetBytes((ushort)value, endiness);
		}

		/// <summary>
		/// Same scheme over 4 bytes: 0x01020304 in little-endian gives {4,3,2,1}.
		/// </summary>
		public static byte[] GetBytes(uint value, BitConverterEndiness endiness)
		{
			byte[] result = new byte[Marshal.SizeOf(typeof(int))];

			if (endiness == BitConverterEndiness.Little)
			{
				result[0] = (byte)(value & 0xFF);
				result[1] = (byte)((value >> 8) & 0xFF);
				result[2] = (byte)((value >> 16) & 0xFF);
				result[3] = (byte)((value >> 24) & 0xFF);
			}
			else
			{
				result[3] = (byte)(value & 0xFF);
				result[2] = (byte)((value >> 8) & 0xFF);
				result[1] = (byte)((value >> 16) & 0xFF);
				result[0] = (byte)((value >> 24) & 0xFF);
			}

			return result;
		}

		public static byte[] GetBytes(int value, BitConverterEndiness endiness)
		{
			return GetBytes((uint)value, endiness);
		}

		/// <summary>
		/// Same scheme over 8 bytes; the shifts act on the ulong itself, so they reach all 64 bits.
		/// </summary>
		public static byte[] GetBytes(ulong value, BitConverterEndiness endiness)
		{
			byte[] result = new byte[Marshal.SizeOf(typeof(long))];

			if (endiness == BitConverterEndiness.Little)
			{
				result[0] = (byte)(value & 0xFF);
				result[1] = (byte)((value >> 8) & 0xFF);
				result[2] = (byte)((value >> 16) & 0xFF);
				result[3] = (byte)((value >> 24) & 0xFF);
				result[4] = (byte)((value >> 32) & 0xFF);
				result[5] = (byte)((value >> 40) & 0xFF);
				result[6] = (byte)((value >> 48) & 0xFF);
				result[7] = (byte)((value >> 56) & 0xFF);
			}
			else
			{
				result[7] = (byte)(value & 0xFF);
				result[6] = (byte)((value >> 8) & 0xFF);
				result[5] = (byte)((value >> 16) & 0xFF);
				result[4] = (byte)((value >> 24) & 0xFF);
				result[3] = (byte)((value >> 32) & 0xFF);
				result[2] = (byte)((value >> 40) & 0xFF);
				result[1] = (byte)((value >> 48) & 0xFF);
				result[0] = (byte)((value >> 56) & 0xFF);
			}

			return result;
		}

		public static byte[] GetBytes(long value, BitConverterEndiness endiness)
		{
			return GetBytes((ulong)value, endiness);
		}

		/// <summary>
		/// An odd number of characters is rejected because every byte takes two; otherwise the
		/// whole string is decoded.
		/// </summary>
		public static byte[] GetBytesFromHexString(string hexData)
		{
			if (hexData == null)
				throw new ArgumentNullException("hexData", "Ungültige Daten");
			if ((hexData.Length & 0x01) != 0)
				throw new ArgumentException("Ungültige Länge der Daten", "hexData");

			return GetBytesFromHexString(hexData, 0, hexData.Length / 2);
		}

		/// <summary>
		/// count counts bytes, so 2*count characters are read from index, high digit first. Each
		/// character code is cut to a byte to index MapFromHex, and entries above 0x0F mark non-hex
		/// characters and raise an exception. Digits 0x1 and 0xA combine to 0x1A.
		/// </summary>
		public static byte[] GetBytesFromHexString(string hexData, int index, int count)
		{
			if (hexData == null)
				throw new ArgumentNullException("hexData", "Ungültige Daten");
			if (index < 0)
				throw new ArgumentOutOfRangeException("Ungültiger Index");
			if (index + count * 2 > hexData.Length)
				throw new ArgumentOutOfRangeException("Ungültige Länge");

			byte[] result = new byte[count];
			int r = 0;

			while (count-- > 0)
			{
				byte hi = Base16Transform.MapFromHex[(byte)hexData[index++]];
				byte lo = Base16Transform.MapFromHex[(byte)hexData[index++]];
				if (hi > 0x0F || lo > 0x0F)
					throw new ArgumentException("Ungültige Daten", "hexData");

				result[r++] = (byte)((hi & 0x0F) << 4 | lo & 0x0F);
			}

			return result;
		}

		public static string ToString(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültige Daten");

			return ToString(data, 0, data.Length);
		}

		/// <summary>
		/// Writes two characters per byte, high nibble first, through MapToHex; an empty range
		/// gives an empty string.
		/// </summary>
		public static string ToString(byte[] data, int offset, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültige Daten");
			if (offset < 0 || data.Length < offset + length)
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			StringBuilder result = new StringBuilder();
			int i = offset;
			while (length-- > 0)
			{
				result.Append((char)Base16Transform.MapToHex[(data[i] >> 4) & 0x0F]);
				result.Append((char)Base16Transform.MapToHex[data[i] & 0x0F]);
				i++;
			}

			return result.ToString();
		}

		/// <summary>
		/// Little-endian reads data[offset] as the low byte, so {0x12,0x34} gives 0x3412, while
		/// big-endian gives 0x1234. At least 2 bytes must remain from offset.
		/// </summary>
		public static ushort ToUInt16(byte[] data, int offset, BitConverterEndiness endiness)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültiger Parameter");
			if (offset < 0 || data.Length < offset + 2)
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			if (endiness == BitConverterEndiness.Little)
				return (ushort)((data[offset + 0x00]) | (data[offset + 0x01] << 8));
			else
				return (ushort)((data[offset + 0x01]) | (data[offset + 0x00] << 8));
		}

		public static short ToInt16(byte[] data, int offset, BitConverterEndiness endiness)
		{
			return (short)ToUInt16(data, offset, endiness);
		}

		/// <summary>
		/// The three bytes form the low 24 bits, and the top byte stays zero.
		/// </summary>
		public static uint ToUInt24(byte[] data, int offset, BitConverterEndiness endiness)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültiger Parameter");
			if (offset < 0 || data.Length < offset + 3)
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			if (endiness == BitConverterEndiness.Little)
				return (uint)((data[offset + 0]) | (data[offset + 1] << 8) | (data[offset + 2] << 16));
			else
				return (uint)((data[offset + 2]) | (data[offset + 1] << 8) | (data[offset + 0] << 16));
		}

		/// <summary>
		/// Sign-extends from bit 23. 0xFFFFFE has that bit set, gets 0xFF in the top byte and
		/// becomes -2, while 0x7FFFFF stays 8388607.
		/// </summary>
		public static int ToInt24(byte[] data, int offset, BitConverterEndiness endiness)
		{
			uint value = ToUInt24(data, offset, endiness);

			if ((value & 0x00800000) != 0)
				value |= 0xFF000000;

			return (int)value;
		}

		public static uint ToUInt32(byte[] data, int offset, BitConverterEndiness endiness)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültiger Parameter");
			if (offset < 0 || data.Length < offset + 4)
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			if (endiness == BitConverterEndiness.Little)
				return (uint)((data[offset + 0x00]) | (data[offset + 0x01] << 8) | (data[offset + 0x02] << 16) | (data[offset + 0x03] << 24));
			else
				return (uint)((data[offset + 0x03]) | (data[offset + 0x02] << 8) | (data[offset + 0x01] << 16) | (data[offset + 0x00] << 24));
		}

		/// <summary>
		/// The cast reinterprets the bits, so in the default unchecked context 0xFFFFFFFF becomes
		/// -1.
		/// </summary>
		public static int ToInt32(byte[] data, int offset, BitConverterEndiness endiness)
		{
			return (int)ToUInt32(data, offset, endiness);
		}

		/// <summary>
		/// Each byte is widened to ulong before shifting. A shift on int uses only the low five
		/// bits of the count, so shifts of 32 or more would fold back into the low word.
		/// </summary>
		public static ulong ToUInt64(byte[] data, int offset, BitConverterEndiness endiness)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültiger Parameter");
			if (offset < 0 || data.Length < offset + 8)
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			if (endiness == BitConverterEndiness.Little)
				return (ulong)data[offset + 0x00] | ((ulong)data[offset + 0x01] << 8) | ((ulong)data[offset + 0x02] << 16) | ((ulong)data[offset + 0x03] << 24) |
					((ulong)data[offset + 0x04] << 32) | ((ulong)data[offset + 0x05] << 40) | ((ulong)data[offset + 0x06] << 48) | ((ulong)data[offset + 0x07] << 56);
			else
				return (ulong)data[offset + 0x07] | ((ulong)data[offset + 0x06] << 8) | ((ulong)data[offset + 0x05] << 16) | ((ulong)data[offset + 0x04] << 24) |
					((ulong)data[offset + 0x03] << 32) | ((ulong)data[offset + 0x02] << 40) | ((ulong)data[offset + 0x01] << 48) | ((ulong)data[offset + 0x00] << 56);
		}

		public static long ToInt64(byte[] data, int offset, BitConverterEndiness endiness)
		{
			return (long)ToUInt64(data, offset, endiness);
		}

		/// <summary>
		/// Strict by default, so nibbles above 9 throw.
		/// </summary>
		public static string ToStringFromBCD(byte[] data, int offset, int count)
		{
			return ToStringFromBCD(data, offset, count, true);
		}

		/// <summary>
		/// count is the number of digits, two per byte with the high nibble first. So 3 digits need
		/// 2 bytes and use only the high half of the second byte. A nibble above 9 throws when
		/// strict; otherwise it appears as a letter, so 0xC gives 'C'. Append(byte) writes the
		/// digit as decimal text.
		/// </summary>
		public static string ToStringFromBCD(byte[] data, int offset, int count, bool strict)
		{
			if (data == null)
				throw new ArgumentNullException("data", "Ungültiger Parameter");
			if (offset < 0 || data.Length < offset + count / 2 + (count & 0x01))
				throw new ArgumentOutOfRangeException("Ungültiger Offset");

			StringBuilder result = new StringBuilder();

			for (int n = 0; n < count; n++)
			{
				byte value;

				if ((n & 0x01) == 0)
					value = (byte)((data[(offset + n / 2)] >> 4) & 0x0F);
				else
					value = (byte)(data[(offset + n / 2)] & 0x0F);

				if (value > 9)
				{
					if (strict)
						throw new ArgumentException("Ungültige BCD-Daten");
					else
						result.Append((char)(value + 'A' - 10));
				}
				else
					result.Append(value);
			}

			return result.ToString();
		}

		/// <summary>
		/// Packs two digits per byte, with the first digit in the high nibble. Odd lengths leave
		/// the last low nibble zero, so "123" gives {0x12,0x30}. Letters a to f in either case are
		/// accepted only when strict is false, and any other character throws.
		/// </summary>
		public static byte[] ToBCDFromString(string text, bool strict)
		{
			if (text == null)
				throw new ArgumentNullException("text", "Ungültige Zeichenkette");

			byte[] result = new byte[(text.Length + 1) / 2];
			for (int n = 0; n < text.Length; n++)
			{
				char c = Char.ToLower(text[n]);
				byte value;

				if (c >= '0' && c <= '9')
					value = (byte)((byte)c - (byte)'0');
				else
					if (c >= 'a' && c <= 'f')
				{
					if (strict)
						throw new ArgumentException("Ungültige Daten");
					else
						value = (byte)((byte)c - (byte)'a' + 10);
				}
				else
					throw new ArgumentException("Ungültige Daten");

				// Even positions start a byte by assignment, and odd positions OR the low nibble
				// into it.
				if ((n & 0x01) == 0)
					result[n / 2] = (byte)(value << 4);
				else
					result[n / 2] |= (byte)(value & 0x0F);
			}

			return result;
		}

		/// <summary>
		/// The count is masked to the width, so 9 acts as 1 here, and 0x81 rotated left by 1 gives
		/// 0x03. With a masked count of 0, the right shift by the full width gives 0 for byte and
		/// ushort after int promotion. For uint and ulong, C# masks that shift to zero. In every
		/// case the value comes back unchanged.
		/// </summary>
		public static byte Rol(byte value, byte count)
		{
			return (byte)(((value << (count & 0x07)) | ((value & 0xFF) >> (0x08 - (count & 0x07)))) & 0xFF);
		}

		public static ushort Rol(ushort value, byte count)
		{
			return (ushort)(((value << (count & 0x0F)) | ((value & 0xFFFF) >> (0x10 - (count & 0x0F)))) & 0xFFFF);
		}

		public static uint Rol(uint value, byte count)
		{
			return (uint)(((value << (count & 0x1F)) | ((value & 0xFFFFFFFF) >> (0x20 - (count & 0x1F)))) & 0xFFFFFFFF);
		}

		public static ulong Rol(ulong value, byte count)
		{
			return (ulong)(((value << (count & 0x3F)) | ((value & 0xFFFFFFFFFFFFFFFF) >> (0x40 - (count & 0x3F)))) & 0xFFFFFFFFFFFFFFFF);
		}

		/// <summary>
		/// Mirror of Rol: 0x81 rotated right by 1 gives 0xC0.
		/// </summary>
		public static byte Ror(byte value, byte count)
		{
			return (byte)((((value & 0xFF) >> (count & 0x07)) | (value << (0x08 - (count & 0x07)))) & 0xFF);
		}

		public static ushort Ror(ushort value, byte count)
		{
			return (ushort)((((value & 0xFFFF) >> (count & 0x0F)) | (value << (0x10 - (count & 0x0F)))) & 0xFFFF);
		}

		public static uint Ror(uint value, byte count)
		{
			return (uint)((((value & 0xFFFFFFFF) >> (count & 0x1F)) | (value << (0x20 - (count & 0x1F)))) & 0xFFFFFFFF);
		}

		public static ulong Ror(ulong value, byte count)
		{
			return (ulong)((((value & 0xFFFFFFFFFFFFFFFF) >> (count & 0x3F)) | (value << (0x40 - (count & 0x3F)))) & 0xFFFFFFFFFFFFFFFF);
		}

		/// <summary>
		/// Unlike Rol, the count is used without masking, so it has to lie between 0 and the type's
		/// width to give a rotation. Byte and ushort values are promoted to int before shifting,
		/// and the cast drops the bits pushed past the width.
		/// </summary>
		public static byte FastRol(byte value, int count)
		{
			return (byte)((value << count) | (value >> (8 - count)));
		}

		public static ushort FastRol(ushort value, int count)
		{
			return (ushort)((value << count) | (value >> (16 - count)));
		}

		public static uint FastRol(uint value, int count)
		{
			return (uint)((value << count) | (value >> (32 - count)));
		}

		public static ulong FastRol(ulong value, int count)
		{
			return (ulong)((value << count) | (value >> (64 - count)));
		}

		/// <summary>
		/// Right-rotating counterparts of FastRol, taking the same unmasked count.
		/// </summary>
		public static byte FastRor(byte value, int count)
		{
			return (byte)((value >> count) | (value << (8 - count)));
		}

		public static ushort FastRor(ushort value, int count)
		{
			return (ushort)((value >> count) | (value << (16 - count)));
		}

		public static uint FastRor(uint value, int count)
		{
			return (uint)((value >> count) | (value << (32 - count)));
		}

		public static ulong FastRor(ulong value, int count)
		{
			return (ulong)((value >> count) | (value << (64 - count)));
		}
	}
}
