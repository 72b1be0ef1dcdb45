/*
 * A non-seekable stream that runs data in one direction through an ICryptoTransform. In Write mode
 * each Write passes the transform's output straight to the inner stream, and Close adds the
 * remainder from TransformFinalBlock. In Read mode chunks of up to 4096 bytes are read,
 * transformed into a buffer and handed out from it, and the final block follows once the inner
 * stream is exhausted. Close is needed to finish writing, and it also closes the inner stream.
 */
using System;
using System.IO;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Stream, der die durchlaufenden Daten mit einem ICryptoTransform transformiert.
	/// </summary>
	/// <remarks>
	/// Im Modus Write werden geschriebene Daten transformiert an den Zielstream weitergegeben;
	/// Close schreibt den Rest aus TransformFinalBlock und schließt den Zielstream.
	/// Im Modus Read werden die aus dem Quellstream gelesenen Daten transformiert.
	/// </remarks>
	public class CryptoStream : Stream
	{
		#region Attributes
		private Stream m_Stream;
		private ICryptoTransform m_Transform;
		private CryptoStreamMode m_Mode;
		/// <summary>
		/// Close sets this, which makes CanRead and CanWrite false, so any later Read or Write
		/// throws.
		/// </summary>
		private bool m_Closed;
		// Read mode: transformed data not yet handed out
		private byte[] m_ReadBuffer = new byte[0];
		private int m_ReadOffset;
		/// <summary>
		/// Set once the output of TransformFinalBlock has been taken; after that, Read returns 0
		/// when the buffer is drained.
		/// </summary>
		private bool m_FinalBlockDone;
		#endregion
		#region Construction
		public CryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
		{
			if (stream == null)
				throw new ArgumentNullException("stream", "Ungültiger Stream");
			if (transform == null)
				throw new ArgumentNullException("transform", "Ungültige Transformation");
			if (mode == CryptoStreamMode.Read && !stream.CanRead)
				throw new ArgumentException("Stream nicht lesbar", "stream");
			if (mode == CryptoStreamMode.Write && !stream.CanWrite)
				throw new ArgumentException("Stream nicht beschreibbar", "stream");

			m_Stream = stream;
			m_Transform = transform;
			m_Mode = mode;
		}
		#endregion
		#region Stream Members
		public override bool CanRead
		{
			get { return !m_Closed && m_Mode == CryptoStreamMode.Read; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !m_Closed && m_Mode == CryptoStreamMode.Write; }
		}

		public override long Length
		{
			get { throw new NotSupportedException("CryptoStream.get_Length"); }
		}

		public override long Position
		{
			get { throw new NotSupportedException("CryptoStream.get_Position"); }
			set { throw new NotSupportedException("CryptoStream.set_Position"); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("CryptoStream.Seek");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("CryptoStream.SetLength");
		}

		public override void Flush()
		{
			if (m_Mode == CryptoStreamMode.Write)
				m_Stream.Flush();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!CanWrite)
				throw new NotSupportedException("CryptoStream.Write");

			// The buffer is sized by the rule in ICryptoTransform, so bytes the transform kept
			// from earlier calls still fit. For example, Base64 encoding with 2 bytes pending and
			// count 5 forms two groups and 8 characters, and the buffer holds (5/3+1)*4 = 8.
			byte[] output = new byte[(count / m_Transform.InputBlockSize + 1) * m_Transform.OutputBlockSize];
			int length = m_Transform.TransformBlock(buffer, offset, count, output, 0);
			if (length > 0)
				m_Stream.Write(output, 0, length);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!CanRead)
				throw new NotSupportedException("CryptoStream.Read");

			// This loops because a chunk may yield no output when it holds less than a whole
			// group; the initially empty buffer makes the first call fill it.
			while (m_ReadOffset >= m_ReadBuffer.Length && !m_FinalBlockDone)
			{
				byte[] input = new byte[4096];
				int length = m_Stream.Read(input, 0, input.Length);
				if (length > 0)
				{
					byte[] output = new byte[(length / m_Transform.InputBlockSize + 1) * m_Transform.OutputBlockSize];
					m_ReadBuffer = ArrayEx.CopyRegion(output, 0, m_Transform.TransformBlock(input, 0, length, output, 0));
				}
				else
				{
					// Zero bytes from the inner stream marks its end. The remainder may be empty,
					// and then Read returns 0.
					m_ReadBuffer = m_Transform.TransformFinalBlock();
					m_FinalBlockDone = true;
				}
				m_ReadOffset = 0;
			}

			// Only what is buffered is handed out, so a call can return fewer than count bytes.
			int result = Math.Min(count, m_ReadBuffer.Length - m_ReadOffset);
			Buffer.BlockCopy(m_ReadBuffer, m_ReadOffset, buffer, offset, result);
			m_ReadOffset += result;
			return result;
		}

		/// <summary>
		/// Schließt die Transformation mit TransformFinalBlock ab und schließt den Stream darunter.
		/// </summary>
		public override void Close()
		{
			if (!m_Closed)
			{
				// This is set first, so a second Close writes no second final block.
				m_Closed = true;
				if (m_Mode == CryptoStreamMode.Write)
				{
					byte[] final = m_Transform.TransformFinalBlock();
					if (final.Length > 0)
						m_Stream.Write(final, 0, final.Length);
				}
				// Closing the inner stream here lets CryptoHelper close a whole nested chain
				// through its outermost stream.
				m_Stream.Close();
			}
			base.Close();
		}
		#endregion
	}
}
