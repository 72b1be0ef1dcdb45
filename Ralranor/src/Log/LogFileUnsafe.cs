using System;
using System.IO;
using System.Text;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für die Datei, ohne eine exklusive Sperre auf die Logdatei zu setzen.
	/// </summary>
	public class LogFileUnsafe : LogFile
	{
		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileUnsafe.
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		public LogFileUnsafe(string fileName)
			: base(fileName)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileUnsafe.
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		public LogFileUnsafe(string fileName, bool append)
			: base(fileName, append)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileUnsafe.
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFileUnsafe(string fileName, LogLevel minimumLevel)
			: base(fileName, minimumLevel)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileUnsafe.
		/// </summary>
		/// <param name="fileName">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFileUnsafe(string fileName, bool append, LogLevel minimumLevel)
			: base(fileName, append, minimumLevel)
		{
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
			// Uses the standard FileStream, shared with other readers and writers, instead of
			// FileStreamEx, which is the only difference from LogFile. Like the base class, it opens and closes the file per message and
			// writes code page 1252. With append false, the LogFile constructors have already
			// deleted an existing file.
			using (StreamWriter stream = new StreamWriter(new FileStream(Filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.GetEncoding(1252)))
			{
				stream.WriteLine(LogUtilities.FormatMessage(level, message, source, time));
			}
		}
	}
}
