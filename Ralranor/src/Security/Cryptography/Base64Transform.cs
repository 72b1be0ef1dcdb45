/*
 * Base64 encoding and decoding as an ICryptoTransform that can be chained in CryptoStream. Bytes
 * collect in a pending buffer until a whole group is there (3 bytes when encoding, 4 characters
 * when decoding), and System.Convert then converts that group and writes it out.
 * TransformFinalBlock pads a partial encoding group with '=' and rejects a partial decoding group.
 */
using System;
using System.Text;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Base64-Kodierung (Encryptor) und -Dekodierung (Decryptor) als Transformation.
	/// </summary>
	/// <remarks>
	/// Der Encryptor liefert je 3 Datenbytes 4 ASCII-Zeichen, der Rest wird mit '=' aufgefüllt
	/// in TransformFinalBlock geliefert. Der Decryptor erwartet Gruppen zu 4 Zeichen.
	/// </remarks>
	public sealed class Base64Transform : ICryptoTransform
	{
		#region Attributes
		private bool m_Encrypt;
		private byte[] m_Pending;
		private int m_PendingCount;
		#endregion
		#region Construction
		private Base64Transform(bool encrypt)
		{
			m_Encrypt = encrypt;
			// m_Encrypt is set first because InputBlockSize, which sizes this buffer, reads it.
			m_Pending = new byte[InputBlockSize];
		}

		public static Base64Transform CreateEncryptor()
		{
			return new Base64Transform(true);
		}

		public static Base64Transform CreateDecryptor()
		{
			return new Base64Transform(false);
		}
		#endregion
		#region ICryptoTransform Members
		public int InputBlockSize
		{
			get { return m_Encrypt ? 3 : 4; }
		}

		public int OutputBlockSize
		{
			get { return m_Encrypt ? 4 : 3; }
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int result = 0;
			// Example: encoding 5 bytes with nothing pending turns the first 3 into 4 characters,
			// returns 4 and keeps 2 bytes pending for the next call or TransformFinalBlock.
			for (int n = 0; n < inputCount; n++)
			{
				m_Pending[m_PendingCount++] = inputBuffer[inputOffset + n];
				if (m_PendingCount == m_Pending.Length)
				{
					result += TransformPending(outputBuffer, outputOffset + result);
				}
			}
			return result;
		}

		public byte[] TransformFinalBlock()
		{
			byte[] result = new byte[OutputBlockSize];
			int length = 0;
			if (m_PendingCount > 0)
			{
				if (!m_Encrypt)
				{
					// The count is cleared before throwing, so the decryptor starts empty on its
					// next use.
					m_PendingCount = 0;
					throw new CryptoException("Unvollständige Base64-Daten", "Base64Transform.TransformFinalBlock");
				}
				length = TransformPending(result, 0);
			}
			return ArrayEx.CopyRegion(result, 0, length);
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Kodiert bzw. dekodiert die gepufferten Bytes.
		/// </summary>
		/// <returns>Anzahl der geschriebenen Bytes.</returns>
		private int TransformPending(byte[] outputBuffer, int outputOffset)
		{
			int count = m_PendingCount;
			// The count is cleared before converting, so a group that fails to decode is dropped
			// rather than kept.
			m_PendingCount = 0;
			if (m_Encrypt)
			{
				string text = System.Convert.ToBase64String(m_Pending, 0, count);
				return Encoding.ASCII.GetBytes(text, 0, text.Length, outputBuffer, outputOffset);
			}

			byte[] data;
			try
			{
				// A group ending in '=' padding decodes to fewer than 3 bytes, so the returned
				// count, not OutputBlockSize, is the number of bytes written.
				data = System.Convert.FromBase64String(Encoding.ASCII.GetString(m_Pending, 0, count));
			}
			catch (FormatException exc)
			{
				throw new CryptoException("Ungültige Base64-Daten", "Base64Transform.TransformBlock", exc);
			}
			Buffer.BlockCopy(data, 0, outputBuffer, outputOffset, data.Length);
			return data.Length;
		}
		#endregion
	}
}
