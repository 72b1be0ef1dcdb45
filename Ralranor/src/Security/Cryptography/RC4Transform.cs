using System;
using System.Text;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Stromverschlüsselung RC4 als Transformation.
	/// </summary>
	/// <remarks>
	/// Ver- und Entschlüsselung sind dieselbe Operation. Der Schlüssel ist der Text in UTF-8.
	/// TransformFinalBlock startet den Schlüsselstrom neu, so wird jeder Text (z.B. jeder
	/// Wert in CryptoHelper.EncryptString) für sich ver- und entschlüsselt.
	/// </remarks>
	public sealed class RC4Transform : ICryptoTransform
	{
		#region Attributes
		private byte[] m_Key;
		private byte[] m_State = new byte[256];
		private int m_I;
		private int m_J;
		#endregion
		#region Construction
		private RC4Transform(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key", "Ungültiger Schlüssel");

			m_Key = Encoding.UTF8.GetBytes(key);
			if (m_Key.Length == 0)
				throw new ArgumentException("Ungültiger Schlüssel", "key");

			Reset();
		}

		public static RC4Transform CreateEncryptor(string key)
		{
			return new RC4Transform(key);
		}

		public static RC4Transform CreateDecryptor(string key)
		{
			return new RC4Transform(key);
		}
		#endregion
		#region ICryptoTransform Members
		public int InputBlockSize
		{
			get { return 1; }
		}

		public int OutputBlockSize
		{
			get { return 1; }
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			for (int n = 0; n < inputCount; n++)
			{
				m_I = (m_I + 1) & 0xFF;
				m_J = (m_J + m_State[m_I]) & 0xFF;
				byte tmp = m_State[m_I]; m_State[m_I] = m_State[m_J]; m_State[m_J] = tmp;
				outputBuffer[outputOffset + n] = (byte)(inputBuffer[inputOffset + n] ^ m_State[(m_State[m_I] + m_State[m_J]) & 0xFF]);
			}
			return inputCount;
		}

		public byte[] TransformFinalBlock()
		{
			Reset();
			return new byte[0];
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Schlüsselaufbereitung (Key Scheduling).
		/// </summary>
		private void Reset()
		{
			for (int n = 0; n < m_State.Length; n++)
				m_State[n] = (byte)n;

			for (int n = 0, j = 0; n < m_State.Length; n++)
			{
				j = (j + m_State[n] + m_Key[n % m_Key.Length]) & 0xFF;
				byte tmp = m_State[n]; m_State[n] = m_State[j]; m_State[j] = tmp;
			}
			m_I = 0;
			m_J = 0;
		}
		#endregion
	}
}
