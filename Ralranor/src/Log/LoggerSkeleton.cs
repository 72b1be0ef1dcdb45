using System;

namespace Ralranor.Log
{
	/// <summary>
	/// Diese Klasse dient als Skeleton zur Implementierung von Loggern.
	/// </summary>
	public abstract class LoggerSkeleton : ILogger
	{
		/// <summary>
		/// Das minimale Level.
		/// </summary>
		private LogLevel m_MinimumLevel;

		/// <summary>
		/// InstanceLock.
		/// </summary>
		private object m_InstanceLock = new object();

		/// <summary>
		/// Löst bei einem Schreibzugriff auf den Logger einen Schreibzugriff im Ableiternden aus.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="forced">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt.</param>
		protected abstract void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time);

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LoggerSkeleton.
		/// </summary>
		public LoggerSkeleton()
			: this(LogLevel.Debug)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LoggerSkeleton.
		/// </summary>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LoggerSkeleton(LogLevel minimumLevel)
		{
			// Subclasses implement OnWrite. Add and AddFormat do the level filtering and run every
			// OnWrite and OnClose under InstanceLock, so an implementation sees one call at a time
			// per instance.
			m_MinimumLevel = minimumLevel;
		}

		/// <summary>
		/// Gibt den InstanceLock zurück.
		/// </summary>
		protected object InstanceLock
		{
			get
			{
				return m_InstanceLock;
			}
		}

		/// <summary>
		/// Gibt den Wert zurück, der angibt, dass der Logger alle Aufrufe unabhängig vom MinimumLevel an OnWrite(LogLevel, bool, string, string, DateTime) weitergibt.
		/// </summary>
		protected virtual bool PassThrough
		{
			get
			{
				// When true, the level check in Add and AddFormat is skipped. OnWrite then
				// receives every message, including those below MinimumLevel, and must filter
				// itself.
				return false;
			}
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		protected virtual void OnClose()
		{
		}

		/// <summary>
		/// Rendert die Meldung und ruft <see cref="OnWrite(LogLevel, bool, string, string, DateTime)"/> auf.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="forced">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt.</param>
		/// <param name="parameters">Zusätzliche Parameter.</param>
		void Write(LogLevel level, bool forced, string message, string source, DateTime time, params object[] parameters)
		{
			try
			{
				// Formatting happens only with parameters, so a message containing braces but no
				// parameters is written verbatim.
				if (parameters != null && parameters.Length > 0)
				{
					message = String.Format(message, parameters);
				}
				// Any exception from formatting or from OnWrite is swallowed, so logging never
				// throws into the caller. The message is then lost.
				OnWrite(level, forced, message, source, time);
			}
			catch
			{
			}
		}

		#region ILogger Member

		/// <summary>
		/// Gibt das minimale LogLevel zurück.
		/// </summary>
		public LogLevel MinimumLevel
		{
			get
			{
				return m_MinimumLevel;
			}
			set
			{
				m_MinimumLevel = value;
			}
		}

		/// <summary>
		/// Tracet eine Meldung.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		public void Add(LogLevel level, string message, string source)
		{
			lock (m_InstanceLock)
			{
				// Levels are ordered by severity, and a message passes when its level is at least
				// MinimumLevel.
				if (PassThrough || MinimumLevel <= level)
				{
					Write(level, false, message, source, DateTime.Now);
				}
			}
		}

		/// <summary>
		/// Tracet eine Meldung.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="force">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		public void Add(LogLevel level, string message, string source, bool force)
		{
			lock (m_InstanceLock)
			{
				// force bypasses MinimumLevel and is passed on so OnWrite can tell forced messages
				// apart.
				if (PassThrough || force || MinimumLevel <= level)
				{
					Write(level, force, message, source, DateTime.Now);
				}
			}
		}

		/// <summary>
		/// Tracet eine Meldung.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="parameters">Zusätzliche Parameter.</param>
		public void AddFormat(LogLevel level, string message, string source, params object[] parameters)
		{
			lock (m_InstanceLock)
			{
				if (PassThrough || MinimumLevel <= level)
				{
					Write(level, false, message, source, DateTime.Now, parameters);
				}
			}
		}

		/// <summary>
		/// Tracet eine Meldung.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="force">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="parameters">Zusätzliche Parameter.</param>
		public void AddFormat(LogLevel level, bool force, string message, string source, params object[] parameters)
		{
			lock (m_InstanceLock)
			{
				if (PassThrough || force || MinimumLevel <= level)
				{
					Write(level, force, message, source, DateTime.Now, parameters);
				}
			}
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		public void Close()
		{
			lock (m_InstanceLock)
			{
				// Runs under the same lock as the writes, so closing cannot interleave with a
				// message being written.
				OnClose();
			}
		}

		#endregion
	}
}
