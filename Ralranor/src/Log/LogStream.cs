using System;
using System.IO;
using System.Text;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für einen Stream.
	/// </summary>
	public class LogStream : LoggerSkeleton
	{
		/// <summary>
		/// StreamWriter.
		/// </summary>
		private StreamWriter m_StreamWriter;

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogStream.
		/// </summary>
		/// <param name="stream">Der Stream.</param>
		public LogStream(Stream stream)
			: this(stream, LogLevel.Debug)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogStream.
		/// </summary>
		/// <param name="stream">Der Stream.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogStream(Stream stream, LogLevel minimumLevel)
			: base(minimumLevel)
		{
			// This logger never closes the writer or the stream. Close leaves the stream open, and
			// it stays with the caller.
			m_StreamWriter = new StreamWriter(stream, Encoding.GetEncoding(1252));
		}

		/// <summary>
		/// Löst bei einem Schreibzugriff auf den Logger einen Schreibzugriff im Ableiternden aus.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="forced">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt.</param>
		protected override void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time)
		{
			m_StreamWriter.WriteLine(LogUtilities.FormatMessage(level, message, source, time));
			// Flushed after every line, so nothing waits in the writer's buffer between messages.
			m_StreamWriter.Flush();
		}
	}
}
