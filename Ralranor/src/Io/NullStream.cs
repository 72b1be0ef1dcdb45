/*
 * Acts as an empty sink and source: each write is discarded, each read returns 0 bytes, which a
 * caller sees as end of stream, and length and position stay 0 whatever is seeked, set or
 * truncated.
 */
using System;
using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Stream ohne Inhalt: Geschriebene Daten werden verworfen, Lesen liefert keine Daten.
	/// </summary>
	public class NullStream : Stream
	{
		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return 0; }
		}

		public override long Position
		{
			get { return 0; }
			// The setter ignores the value, so Position, Seek and Length all report 0 and a reader
			// never sees a position past the end.
			set { }
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return 0;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return 0;
		}

		public override void SetLength(long value)
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
		}
	}
}
