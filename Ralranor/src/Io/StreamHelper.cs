using System;
using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Implementiert nützliche Methoden zur Unterstützung von Operationen auf Streams.
	/// </summary>
	public sealed class StreamHelper
	{
		/// <summary>
		/// Liest Daten von einem Stream voll ein.
		/// </summary>
		/// <param name="stream">Der zu lesende Stream.</param>
		/// <param name="buffer">Der Puffer, in den geschrieben werden soll.</param>
		/// <param name="offset">Der Offset im Puffer.</param>
		/// <param name="count">Die im Puffer maximal zu schreibende Anzahl von Bytes.</param>
		/// <returns>Die tatsächlich in den Puffer geschriebene Anzahl von Bytes.</returns>
		/// <remarks><para>Im Gegensatz zu <see cref="Stream.Read(Byte[], int, int)"/> liest diese Funktion solange, bis der gewünschte Anteil des Puffers bzw das Ende des Streams erreicht sind.</para></remarks>
		public static int Read(Stream stream, byte[] buffer, int offset, int count)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream", "Ungültiger Stream");
			}
			int result = 0;
			int chunk;
			// Stream.Read may return fewer bytes than requested, so reading continues until count
			// bytes are in or a read returns 0 at end of stream. Example: count 100 with reads of
			// 60 and 40 returns 100.
			do
			{
				chunk = stream.Read(buffer, offset + result, count - result);
				result += chunk;
			}
			while (chunk > 0 && result < count);
			return result;
		}

		/// <summary>
		/// Liest einen Stream bis zu seinem Ende ein.
		/// </summary>
		/// <param name="stream">Der zu lesende Stream.</param>
		/// <returns>Ein Byte-Array mit den gelesenen Daten.</returns>
		public static byte[] ReadToEnd(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream", "Ungültiger Stream");
			}
			// An empty stream yields an empty array, never null. Each chunk is concatenated into a
			// new array, so the work grows with the stream length.
			byte[] chunk = new byte[512];
			byte[] result = new byte[0];
			int available;
			while ((available = Read(stream, chunk, 0, chunk.Length)) > 0)
			{
				// Only the first available bytes are copied, since the last chunk is usually
				// partial.
				result = ArrayEx.Concat(result, ArrayEx.CopyRegion(chunk, 0, available));
			}
			return result;
		}
	}
}
