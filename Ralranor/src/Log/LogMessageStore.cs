using System;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Logger, der Log-Messages speichert.
	/// </summary>
	public class LogMessageStore : LoggerSkeleton
	{
		/// <summary>
		/// Das Maximum der in der Liste zu haltenden Log-Meldungen.
		/// </summary>
		private int m_MaximumMessageCount;

		/// <summary>
		/// Die LogmMssages.
		/// </summary>
		private LogMessageCollection m_LogMessages = new LogMessageCollection();

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMessageStore.
		/// </summary>
		public LogMessageStore()
			: this(Int32.MaxValue, LogLevel.Debug)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMessageStore.
		/// </summary>
		/// <param name="minimumLevel">
		/// Die minimale LogLevel.
		/// </param>
		public LogMessageStore(LogLevel minimumLevel)
			: this(Int32.MaxValue, minimumLevel)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMessageStore.
		/// </summary>
		/// <param name="maximumMessageCount">
		/// Das Maximum der in der Liste zu haltenden Log-Meldungen.
		/// </param>
		public LogMessageStore(int maximumMessageCount)
			: this(maximumMessageCount, LogLevel.Debug)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMessageStore.
		/// </summary>
		/// <param name="maximumMessageCount">
		/// Das Maximum der in der Liste zu haltenden Log-Meldungen.
		/// </param>
		/// <param name="minimumLevel">
		/// Die minimale LogLevel.
		/// </param>
		public LogMessageStore(int maximumMessageCount, LogLevel minimumLevel)
			: base(minimumLevel)
		{
			// Zero or negative limits are rejected. The default, Int32.MaxValue, keeps every
			// message.
			if (maximumMessageCount <= 0)
			{
				throw new ArgumentOutOfRangeException("Ungültige maximale Anzahl Log-Meldungen");
			}

			m_MaximumMessageCount = maximumMessageCount;
		}

		/// <summary>
		/// Gibt die Ausgabeliste zurück.
		/// </summary>
		public ILogMessageCollection LogMessages
		{
			get
			{
				// Returns the live collection, not a copy, so it changes as messages are written.
				return m_LogMessages;
			}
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
			try
			{
				// Stores the time passed in, not the time of storing. An invalid level or a null
				// source or text throws in LogMessage, and the catch below drops the message.
				m_LogMessages.Add(new LogMessage(time, level, forced, source, message));
				// Trims from the front so the newest entries remain. Example: maximum 3 with four
				// entries removes one at index 0.
				if (m_LogMessages.Count > m_MaximumMessageCount)
				{
					m_LogMessages.RemoveRange(0, m_LogMessages.Count - m_MaximumMessageCount);
				}
			}
			catch
			{
			}
		}
	}
}
