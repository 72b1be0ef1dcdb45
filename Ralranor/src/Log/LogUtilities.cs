using System;
using System.Threading;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert nützliche Funktionen für das Logging.
	/// </summary>
	public class LogUtilities
	{
		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogUtilities.
		/// </summary>
		private LogUtilities()
		{
		}

		/// <summary>
		/// Erzeugt den String eines Levels.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <returns>Der String eines Levels.</returns>
		public static string FormatLevel(LogLevel level)
		{
			switch (level)
			{
				case LogLevel.Debug:
					return "DEBUG";
				case LogLevel.Info:
					return "INFO";
				case LogLevel.Warning:
					return "WARNING";
				case LogLevel.Error:
					return "ERROR";
				default:
					// Values outside the four known levels render as "<???>" instead of throwing.
					return "<???>";
			}
		}

		/// <summary>
		/// Rendert eine Meldung.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt.</param>
		/// <returns>Die fertige Meldung.</returns>
		public static string FormatMessage(LogLevel level, string message, string source, DateTime time)
		{
			// Example: "[yyyy-MM-dd, HH:mm:ss, 0x0000002a] INFO - Src(): "text"", where a thread
			// hash code of 42 is shown as eight lowercase hex digits.
			return String.Format("[{0}, 0x{1:x8}] {2} - {3}(): \"{4}\"", time.ToString("yyyy-MM-dd, HH:mm:ss"), Thread.CurrentThread.GetHashCode(), FormatLevel(level), source, message);
		}

		/// <summary>
		/// Erzeuge Logdateinamen.
		/// </summary>
		/// <returns>Der fertige Logdateiname.</returns>
		public static string CreateLogFileName()
		{
			// Resolution is one second, so two calls in the same second return the same name.
			return DateTime.Now.ToString("yyyyMMddHHmmss") + ".log.txt";
		}
	}
}
