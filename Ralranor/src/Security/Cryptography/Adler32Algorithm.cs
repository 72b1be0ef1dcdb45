/*
 * Computes the Adler-32 checksum. Two running sums persist across OnProcess calls and are reduced
 * modulo 65521 after each chunk, and OnFinish packs them into four big-endian bytes.
 */
using System;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Implementation des Hash-Algorithmus Adler32
	/// </summary>
	/// <remarks>
	/// Definiert in RFC 1950 <ulink url="http://ietf.org/rfc/rfc1950.txt?number=1950"/>
	/// Quelle: http://www.ietf.org/rfc/rfc1950.txt?number=1950, Implementierung von VB nach C# portiert.
	/// </remarks>
	public sealed class Adler32Algorithm : HashAlgorithm
	{
		#region Constants
		private const int BASE=65521;
		/// <summary>
		/// 5552 is the longest run of bytes for which m_S2 cannot overflow 32 bits before the next
		/// reduction, which is why input is summed in chunks of this size.
		/// </summary>
		private const int NMAX = 5552;		// Gefährlicher Bereich - danach Overflow
		#endregion
		#region Attributes
		private uint m_S1;
		private uint m_S2;
		#endregion
		#region HashAlgorithm Members
		public override int HashSize
		{
			get { return 32; }
		}
		protected override void OnInit()
		{
			// m_S1 starts at 1, so an empty input hashes to 0x00000001.
			m_S1 = 1;
			m_S2 = 0;
		}
		protected override void OnProcess(byte[] data, int offset, int count)
		{
			try
			{ 
				while(count > 0)
				{
					int n;
					n = count < NMAX ? count : NMAX;
					count -= n;
					for(; n > 0; n--)
					{
						m_S1 += data[offset++];
						m_S2 += m_S1;
					}
					m_S1 %= BASE;
					m_S2 %= BASE;
				} 
			}
			catch(CryptoException)
			{
				throw;
			}
			catch(Exception exc)
			{
				throw new CryptoException("Unerwartete Ausnahme", "Adler32Algorithm.OnProcess", exc);
			}
		}

		protected override byte[] OnFinish()
		{
			try
			{
				// m_S2 fills the high 16 bits and m_S1 the low 16 bits. Example: empty input gives
				// S2=0 and S1=1, which becomes the bytes 00 00 00 01.
				return BitConverterEx.GetBytes(((m_S2 << 16) | m_S1), BitConverterEndiness.Big);
			}
			catch(CryptoException)
			{
				throw;
			}
			catch(Exception exc)
			{
				throw new CryptoException("Unerwartete Ausnahme", "Adler32Algorithm.Finish", exc);
			} 
		}
		#endregion
	}
}
