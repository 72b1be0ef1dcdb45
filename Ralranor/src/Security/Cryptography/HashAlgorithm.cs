/*
 * Base class for hashes. Each ComputeHash overload runs Init, Process and Finish, which call the
 * subclass's OnInit, OnProcess and OnFinish, and returns a copy of the result. For incremental use
 * through ICryptoTransform, callers feed TransformBlock and end with TransformFinalBlock; the
 * result is then read from Hash. m_Finished is false from Init until Finish, and Hash throws while
 * it is false.
 */
using System;
using System.IO;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Definition eines Hash-Algorithmus.
	/// </summary>
	public abstract class HashAlgorithm : ICryptoTransform
	{
		#region Attributes
		private bool m_Finished;
		private byte[] m_Hash;
		#endregion
		#region Construction
		/// <summary>
		/// The constructor calls the abstract OnInit through Init before any subclass constructor
		/// body has run, so OnInit must not depend on state set there.
		/// </summary>
		public HashAlgorithm()
		{
			Init();
		}
		#endregion
		#region Virtual functions
		public abstract int HashSize { get; }
		protected abstract void OnInit();
		protected abstract void OnProcess(byte[] data, int offset, int count);
		protected abstract byte[] OnFinish();
		#endregion
		#region Implementation
		public byte[] ComputeHash(byte[] data)
		{
			if(data == null)
			{
				throw new ArgumentNullException("data", "Ungültige Daten");
			}
			return ComputeHash(data, 0, data.Length);
		}
		public byte[] ComputeHash(byte[] data, int offset, int count)
		{
			Init();
			Process(data, offset, count);
			Finish();
			// A clone is returned so that changes by the caller do not reach m_Hash. The Hash
			// property, by contrast, returns the stored array itself.
			return (byte[])m_Hash.Clone(); 
		}
		public byte[] ComputeHash(Stream stream)
		{
			if(stream == null)
			{
				throw new ArgumentNullException("stream", "Ungültiger Stream");
			}
			if(! stream.CanRead)
			{
				throw new ArgumentException("Stream nicht lesbar", "stream");
			}
			// The stream is read in 4096-byte chunks until Read returns 0.
			byte[] data = new byte[4096];

			Init();
			for(int len; (len = stream.Read(data, 0, data.Length)) > 0;)
			{
				Process(data, 0, len);
			}
			Finish();
			return (byte[])m_Hash.Clone(); 
		}
		public byte[] Hash
		{
			get
			{
				if(! m_Finished)
				{
					throw new CryptoException("Hash-Berechnung noch nicht beendet", "HashAlgorithm.get_Hash"); 
				}
				return m_Hash;
			}
		}
		public string HashText
		{
			get
			{
				string strHashText = "";

				byte[] hash = Hash;
				for(int i=0; i < hash.Length; i++)
				{
					// Each byte becomes two lowercase hex digits. Example: {0x0A, 0xFF} gives
					// "0aff".
					strHashText += string.Format("{0:x2}", hash[i]);
				}
				return strHashText;
			}
		}
		#endregion 
		#region Calculation
		private void Init()
		{
			m_Finished = false;
			OnInit();
		}
		private void Process(byte[] data, int offset, int count)
		{
			OnProcess(data, offset, count);
		}
		private void Finish()
		{
			m_Hash = OnFinish();
			m_Finished = true;
			// The state starts afresh, so a following TransformBlock begins a new hash.
			OnInit();
		}
		#endregion
		#region implementation of ICryptorTransform
		public int InputBlockSize
		{
			get { return 1; }
		}

		public int OutputBlockSize
		{
			get { return 1; }
		}

		/// <summary>
		/// Hashes the block and copies it unchanged to the output, so the transform passes data
		/// through.
		/// </summary>
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			Process(inputBuffer, inputOffset, inputCount);
			Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
			return inputCount;
		}

		public byte[] TransformFinalBlock()
		{
			Finish();
			// Returns no output bytes; the finished hash is available only through Hash.
			return new byte[0];
		}
		#endregion
	}
}
