using System;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Implementation des Hash-Algorithmus MD5 (RFC 1321).
	/// </summary>
	/// <remarks>
	/// Die Berechnung übernimmt System.Security.Cryptography.MD5.
	/// </remarks>
	public sealed class MD5Algorithm : HashAlgorithm
	{
		#region Attributes
		private System.Security.Cryptography.MD5 m_MD5;
		#endregion
		#region HashAlgorithm Members
		public override int HashSize
		{
			get { return 128; }
		}
		protected override void OnInit()
		{
			// Called from the base constructor, so the instance is created here on first use.
			if(m_MD5 == null)
			{
				m_MD5 = System.Security.Cryptography.MD5.Create();
			}
			m_MD5.Initialize();
		}
		protected override void OnProcess(byte[] data, int offset, int count)
		{
			try
			{
				m_MD5.TransformBlock(data, offset, count, null, 0);
			}
			catch(Exception exc)
			{
				throw new CryptoException("Unerwartete Ausnahme", "MD5Algorithm.OnProcess", exc);
			}
		}
		protected override byte[] OnFinish()
		{
			try
			{
				m_MD5.TransformFinalBlock(new byte[0], 0, 0);
				return m_MD5.Hash;
			}
			catch(Exception exc)
			{
				throw new CryptoException("Unerwartete Ausnahme", "MD5Algorithm.OnFinish", exc);
			}
		}
		#endregion
	}
}
