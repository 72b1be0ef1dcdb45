using System;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für die Console.
	/// </summary>
	public class LogConsole : LoggerSkeleton
	{
		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogConsole.
		/// </summary>
		public LogConsole()
			: base(LogLevel.Debug)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogConsole.
		/// </summary>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogConsole(LogLevel minimumLevel)
			: base(minimumLevel)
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
			// Runs under the base class lock, so lines from concurrent callers of this instance
			// are not interleaved. Console errors are swallowed by the base class.
			Console.WriteLine(LogUtilities.FormatMessage(level, message, source, time));
		}
	}
}
