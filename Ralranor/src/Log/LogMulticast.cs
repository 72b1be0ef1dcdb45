using System;
using System.Collections;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert eine Multicast-Log-Mechanismus.
	/// </summary>
	/// <remarks>Das Gerät ist Threadsafe.</remarks>
	public class LogMulticast : LoggerSkeleton
	{
		/// <summary>
		/// Die Liste der Logger.
		/// </summary>
		private ArrayList m_Logger;

		/// <summary>
		/// Der InstanceLock der Basisklasse, unter dem auch OnWrite und OnClose laufen.
		/// </summary>
		private object m_InstanceLock;

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMulticast.
		/// </summary>
		public LogMulticast()
		{
			// The parameterless base constructor sets MinimumLevel to Debug, so every message
			// reaches OnWrite and each target applies its own minimum.
			m_Logger = new ArrayList();
			m_InstanceLock = InstanceLock;
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogMulticast.
		/// </summary>
		/// <param name="logger">1..n ILogger.</param>
		public LogMulticast(params ILogger[] logger)
			: this()
		{
			Add(logger);
		}

		/// <summary>
		/// Fügt der internen Liste den oder die ILogger hinzu. Wird null übergeben, geschiet nichts.
		/// </summary>
		/// <param name="logger">1..n ILogger</param>
		public void Add(params ILogger[] logger)
		{
			lock (m_InstanceLock)
			{
				if (logger != null)
				{
					// A null array, null entries and loggers already contained are skipped, so
					// each logger receives a message at most once.
					foreach (ILogger l in logger)
					{
						// Contains takes the same lock again, which works because C# locks are
						// re-entrant on the owning thread. ArrayList.Contains compares with
						// Equals.
						if (l != null && !Contains(l))
						{
							m_Logger.Add(l);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gibt zurück ob der Logger mit Hilfe der Referenz in der Liste enthalten ist.
		/// </summary>
		/// <param name="logger">EIN ILogger.</param>
		/// <returns>True oder False.</returns>
		public bool Contains(ILogger logger)
		{
			lock (m_InstanceLock)
			{
				return m_Logger.Contains(logger);
			}
		}

		/// <summary>
		/// Entfernt mit Hilfe der übermittelten Referenz den ILogger aus der Liste.
		/// </summary>
		/// <param name="logger">EIN ILogger.</param>
		public void Remove(ILogger logger)
		{
			lock (m_InstanceLock)
			{
				m_Logger.Remove(logger);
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
			foreach (ILogger l in m_Logger)
			{
				// Forwarded without parameters, so the already formatted message is not formatted
				// again. forced is passed on.
				l.AddFormat(level, forced, message, source);
			}
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		protected override void OnClose()
		{
			// Closing the multicast closes every registered logger.
			foreach (ILogger l in m_Logger)
			{
				l.Close();
			}
		}
	}
}
