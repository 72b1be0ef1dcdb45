using System;
using System.IO;
using System.Text;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Ver- und Entschlüsselung von Texten über Ketten von Transformationen.
	/// </summary>
	/// <remarks>
	/// Die Transformationen einer Kette werden der Reihe nach durchlaufen, z.B.
	/// { RC4, Base64-Encryptor } zum Verschlüsseln und { Base64-Decryptor, RC4 } zum
	/// Entschlüsseln. Texte werden als UTF-8 in Bytes gewandelt und zurück.
	/// </remarks>
	public class CryptoHelper
	{
		#region Attributes
		private ICryptoTransform[] m_EncryptTransformer;
		private ICryptoTransform[] m_DecryptTransformer;
		#endregion
		#region Properties
		/// <summary>
		/// Transformationen zum Verschlüsseln, in der Reihenfolge ihrer Anwendung.
		/// </summary>
		public ICryptoTransform[] EncryptTransformer
		{
			get { return m_EncryptTransformer; }
			set { m_EncryptTransformer = value; }
		}

		/// <summary>
		/// Transformationen zum Entschlüsseln, in der Reihenfolge ihrer Anwendung.
		/// </summary>
		public ICryptoTransform[] DecryptTransformer
		{
			get { return m_DecryptTransformer; }
			set { m_DecryptTransformer = value; }
		}
		#endregion
		#region Implementation
		public string EncryptString(string text)
		{
			return Transform(m_EncryptTransformer, text, "CryptoHelper.EncryptString");
		}

		public string DecryptString(string text)
		{
			return Transform(m_DecryptTransformer, text, "CryptoHelper.DecryptString");
		}

		private static string Transform(ICryptoTransform[] transformer, string text, string source)
		{
			if (text == null)
				throw new ArgumentNullException("text", "Ungültiger Text");
			if (transformer == null)
				throw new CryptoException("Keine Transformation angegeben", source);

			MemoryStream result = new MemoryStream();
			// The streams are nested from the last transform outwards, so the data runs through
			// the chain from its first entry; closing the outer stream closes the inner ones.
			Stream stream = result;
			for (int n = transformer.Length - 1; n >= 0; n--)
				stream = new CryptoStream(stream, transformer[n], CryptoStreamMode.Write);

			byte[] data = Encoding.UTF8.GetBytes(text);
			stream.Write(data, 0, data.Length);
			stream.Close();

			return Encoding.UTF8.GetString(result.ToArray());
		}
		#endregion
	}
}
