/*
 * Checks the Ralranor hash and transform classes against known results. These are SHA-256,
 * Adler-32 and MD5 digests, RC4 with a fixed key, and CryptoHelper chains of RC4 and Base64. It
 * also checks how each object behaves after a final block.
 */
using System;
using System.Text;
using Ralranor;
using Ralranor.Security.Cryptography;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class CryptoTests
	{
		static byte[] Ascii(string text) { return Encoding.ASCII.GetBytes(text); }

		[Fact]
		public void HashesOfKnownInputs()
		{
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",
				BitConverterEx.ToString(new SHA256Algorithm().ComputeHash(Ascii("abc"))).ToLower());
			// 56 bytes: the length no longer fits the first block, padding spills into a second.
			SHA256Algorithm sha = new SHA256Algorithm();
			sha.ComputeHash(Ascii("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"));
			// HashText gives the digest as lowercase hex, while BitConverterEx.ToString gives
			// uppercase and needs ToLower.
			Assert.Equal("248d6a61d20638b8e5c026930c3e6039a33ce45964ff2167f6ecedd419db06c1", sha.HashText);
			// After a finished hash, blocks start a new one, twice in a row.
			for (int i = 0; i < 2; i++)
			{
				sha.TransformBlock(Ascii("abc"), 0, 3, new byte[3], 0);
				sha.TransformFinalBlock();
				Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", sha.HashText);
			}

			Assert.Equal(new byte[] { 0x11, 0xE6, 0x03, 0x98 }, new Adler32Algorithm().ComputeHash(Ascii("Wikipedia")));

			MD5Algorithm md5 = new MD5Algorithm();
			// Reading Hash before any hash has been computed throws.
			Assert.Throws<CryptoException>(() => md5.Hash);
			md5.ComputeHash(Ascii("abc"));
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.HashText);
			Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", BitConverterEx.ToString(md5.ComputeHash(new byte[0])).ToLower());
		}

		[Fact]
		public void RC4KnownVectorAndRoundTrip()
		{
			RC4Transform enc = RC4Transform.CreateEncryptor("Key");
			byte[] cipher = new byte[9];
			Assert.Equal(9, enc.TransformBlock(Ascii("Plaintext"), 0, 9, cipher, 0));
			Assert.Equal("BBF316E8D940AF0AD3", BitConverterEx.ToString(cipher));
			// RC4 holds no bytes back, so the final block has nothing left to return.
			Assert.Empty(enc.TransformFinalBlock());

			// After the final block the key stream starts again.
			byte[] again = new byte[9];
			enc.TransformBlock(Ascii("Plaintext"), 0, 9, again, 0);
			Assert.Equal(cipher, again);

			RC4Transform dec = RC4Transform.CreateDecryptor("Key");
			byte[] plain = new byte[9];
			// The decryptor carries its key stream across calls, so splitting the cipher into four
			// and five bytes gives the same text as one call.
			dec.TransformBlock(cipher, 0, 4, plain, 0);
			dec.TransformBlock(cipher, 4, 5, plain, 4);
			Assert.Equal("Plaintext", Encoding.ASCII.GetString(plain));
		}

		[Fact]
		public void CryptoHelperChainsRC4AndBase64AsObjectIoDoes()
		{
			CryptoHelper helper = new CryptoHelper();
			helper.EncryptTransformer = new ICryptoTransform[] { RC4Transform.CreateEncryptor("Key"), Base64Transform.CreateEncryptor() };
			helper.DecryptTransformer = new ICryptoTransform[] { Base64Transform.CreateDecryptor(), RC4Transform.CreateDecryptor("Key") };

			// The same text encrypts to the same result twice, so each EncryptString call starts
			// the RC4 key stream anew. Base64 turns the nine cipher bytes into twelve characters.
			Assert.Equal("u/MW6NlArwrT", helper.EncryptString("Plaintext"));
			Assert.Equal("u/MW6NlArwrT", helper.EncryptString("Plaintext"));
			Assert.Equal("Plaintext", helper.DecryptString("u/MW6NlArwrT"));
			Assert.Equal("Grüße 123", helper.DecryptString(helper.EncryptString("Grüße 123")));
		}

		[Fact]
		public void Base64PadsTheLastGroupAndRejectsBrokenInput()
		{
			CryptoHelper helper = new CryptoHelper();
			// With no transformers set, EncryptString throws.
			Assert.Throws<CryptoException>(() => helper.EncryptString("a"));
			helper.EncryptTransformer = new ICryptoTransform[] { Base64Transform.CreateEncryptor() };
			helper.DecryptTransformer = new ICryptoTransform[] { Base64Transform.CreateDecryptor() };

			Assert.Equal("YQ==", helper.EncryptString("a"));
			// Four bytes leave one byte over after a group of three, and that byte becomes a last
			// group padded with two "=" signs.
			Assert.Equal("YWJjZA==", helper.EncryptString("abcd"));
			Assert.Equal("abcd", helper.DecryptString("YWJjZA=="));
			// A group that is missing padding, or that holds a character outside the Base64
			// alphabet, throws. Empty text decodes to an empty string.
			Assert.Throws<CryptoException>(() => helper.DecryptString("YWJjZA="));
			Assert.Throws<CryptoException>(() => helper.DecryptString("YW*j"));
			Assert.Equal("", helper.DecryptString(""));
		}
	}
}
