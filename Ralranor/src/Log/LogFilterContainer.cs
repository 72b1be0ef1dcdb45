using System;
using Ralranor.Infrastructure;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für Messagefilter.
	/// </summary>
	public class LogFilterContainer : LoggerSkeleton
	{
		/// <summary>
		/// Der Logger.
		/// </summary>
		private ILogger m_Logger;

		/// <summary>
		/// Der Messagefilter.
		/// </summary>
		private ILogMessageFilter[] m_Filter;

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFilterContainer.
		/// </summary>
		/// <param name="logger">Der Logger.</param>
		/// <param name="filter">Die Messagefilter.</param>
		public LogFilterContainer(ILogger logger, ILogMessageFilter[] filter)
			: base(LogLevel.Debug)
		{
			// Rejects a null logger, a null filter array and null entries, so FilterMessage can
			// call every filter without checks. The container keeps level Debug and leaves level
			// filtering to the wrapped logger.
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(filter, "filter");
			Ensure.ListContainsNotNull(filter, "filter");

			m_Logger = logger;
			m_Filter = filter;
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
			// No parameters are passed, so the filtered text is not formatted again and braces in
			// it are harmless.
			m_Logger.AddFormat(level, forced, FilterMessage(message), source);
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		protected override void OnClose()
		{
			// Closing the container closes the wrapped logger too.
			m_Logger.Close();
		}

		/// <summary>
		/// Gibt eine gefilterte Nachricht zurück.
		/// </summary>
		/// <param name="message">Die nicht gefilterte Nachricht.</param>
		/// <returns>Die gefilterte Nachricht.</returns>
		private string FilterMessage(string message)
		{
			if (m_Filter != null && m_Filter.Length > 0)
			{
				string filteredMessage = message;
				// Filters run in array order, each receiving the previous filter's output.
				foreach (ILogMessageFilter messageFilter in m_Filter)
				{
					filteredMessage = messageFilter.Filter(filteredMessage);
				}
				return filteredMessage;
			}
			return message;
		}
	}
}
