/*
 * Checks the Ralranor byte helpers: BitConverterEx conversions with an explicit byte order, BCD
 * packing and unpacking, and hex text. It also checks ArrayEx hashing and comparison of arrays,
 * the comparison using digests from MD5Algorithm.
 */
using System;
using Ralranor;
using Ralranor.Security.Cryptography;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class BinaryHelperTests
	{
		[Fact]
		public void BitConverterExEndianness()
		{
			Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, BitConverterEx.GetBytes(0x12345678, BitConverterEndiness.Big));
			Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, BitConverterEx.GetBytes(0x12345678, BitConverterEndiness.Little));
			// Negative values convert as two's complement, so -2 as a big-endian short gives FF
			// FE.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, BitConverterEx.GetBytes((short)-2, BitConverterEndiness.Big));
			byte[] data = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
			// Offset 1 skips the leading zero. Bytes 01 02 03 04 read little-endian give
			// 0x04030201, and eight bytes from the same offset read big-endian give
			// 0x0102030405060708.
			Assert.Equal(0x04030201u, BitConverterEx.ToUInt32(data, 1, BitConverterEndiness.Little));
			Assert.Equal(0x0102030405060708UL, BitConverterEx.ToUInt64(data, 1, BitConverterEndiness.Big));
			// Three FF bytes come back as -1, so ToInt24 sign-extends the 24-bit value.
			Assert.Equal(-1, BitConverterEx.ToInt24(new byte[] { 0xFF, 0xFF, 0xFF }, 0, BitConverterEndiness.Big));
			// Offset 8 leaves one byte for a two-byte value, so the read is refused.
			Assert.Throws<ArgumentOutOfRangeException>(() => BitConverterEx.ToUInt16(data, 8, BitConverterEndiness.Little));
		}

		[Fact]
		public void BitConverterExBcd()
		{
			// The length counts digits, not bytes: three digits from 12 34 give "123" and the
			// fourth nibble is ignored. Packing "123" fills the odd last nibble with zero.
			Assert.Equal("123", BitConverterEx.ToStringFromBCD(new byte[] { 0x12, 0x34 }, 0, 3));
			Assert.Equal(new byte[] { 0x12, 0x30 }, BitConverterEx.ToBCDFromString("123", true));
			Assert.Throws<ArgumentException>(() => BitConverterEx.ToStringFromBCD(new byte[] { 0x1A }, 0, 2));
			// With the check turned off, a nibble above 9 comes out as a hex digit instead of
			// failing.
			Assert.Equal("1A", BitConverterEx.ToStringFromBCD(new byte[] { 0x1A }, 0, 2, false));
			Assert.Throws<ArgumentException>(() => BitConverterEx.ToBCDFromString("1a", true));
			Assert.Equal(new byte[] { 0x1A }, BitConverterEx.ToBCDFromString("1a", false));
		}

		[Fact]
		public void BitConverterExHexThroughBase16Maps()
		{
			Assert.Equal("00FF7E", BitConverterEx.ToString(new byte[] { 0x00, 0xFF, 0x7E }));
			Assert.Equal(new byte[] { 0x00, 0xFF, 0x7E, 0xAB }, BitConverterEx.GetBytesFromHexString("00ff7EaB"));
			// Start index 2 and count 1 take one byte out of the middle of the text, skipping the
			// non-hex characters around it. Non-hex digits and odd-length text throw.
			Assert.Equal(new byte[] { 0x7E }, BitConverterEx.GetBytesFromHexString("xx7Exx", 2, 1));
			Assert.Throws<ArgumentException>(() => BitConverterEx.GetBytesFromHexString("0G"));
			Assert.Throws<ArgumentException>(() => BitConverterEx.GetBytesFromHexString("123"));
		}

		[Fact]
		public void ArrayExComparesByHash()
		{
			// Byte arrays hash their MD5 directly; other arrays hash their elements' hash codes
			// through a CryptoStream into a NullStream.
			Assert.Equal(1944029522, ArrayEx.GetHashCode(new byte[] { 1, 2, 3 }));
			Assert.Equal(-506389206, ArrayEx.GetHashCode(new int[] { 1, 2, 3 }));
			Assert.NotEqual(ArrayEx.GetHashCode(new int[] { 1, 2, 3 }), ArrayEx.GetHashCode(new int[] { 1, 2, 4 }));
			Assert.Equal(ArrayEx.GetHashCode(new object[] { "x", null }), ArrayEx.GetHashCode(new object[] { "x", null }));

			MD5Algorithm hash1 = new MD5Algorithm(), hash2 = new MD5Algorithm();
			hash1.ComputeHash(new byte[] { 1, 2, 3 });
			hash2.ComputeHash(new byte[] { 1, 2, 3 });
			Assert.True(ArrayEx.Compare(hash1.Hash, hash2.Hash));
			hash2.ComputeHash(new byte[] { 1, 2 });
			Assert.False(ArrayEx.Compare(hash1.Hash, hash2.Hash));
		}
	}
}
