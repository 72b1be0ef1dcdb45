using System;

namespace Ralranor.Log
{
	/// <summary>
	/// Repräsentiert eine Log-Meldung.
	/// </summary>
	public struct LogMessage : ILogMessage
	{
		/// <summary>
		/// Der Zeitpunkt.
		/// </summary>
		private DateTime m_Time;

		/// <summary>
		/// Das Log-Level.
		/// </summary>
		private LogLevel m_Level;

		/// <summary>
		/// Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.
		/// </summary>
		private bool m_Force;

		/// <summary>
		/// Die Quelle.
		/// </summary>
		private string m_Source;

		/// <summary>
		/// Der Text.
		/// </summary>
		private string m_Text;

		/// <summary>
		/// Initialisiert eine neue Instanz der Struktur LogMessage.
		/// </summary>
		/// <param name="time">Der Zeitpunkt.</param>
		/// <param name="level">Das Log-Level.</param>
		/// <param name="force">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="text">Der Text.</param>
		public LogMessage(DateTime time, LogLevel level, bool force, string source, string text)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source", "Ungültige Quelle");
			}
			if (text == null)
			{
				throw new ArgumentNullException("text", "Ungültiger Text");
			}
			// Only Debug through Error are accepted. LogMessageStore catches this exception and
			// drops the message.
			if (level < LogLevel.Debug || level > LogLevel.Error)
			{
				throw new ArgumentOutOfRangeException("Ungültiges Log-Level");
			}

			// Only the constructor validates. The property setters accept null and any level, and
			// a default-initialised struct has null Source and Text.
			m_Time = time;
			m_Level = level;
			m_Force = force;
			m_Source = source;
			m_Text = text;
		}

		/// <summary>
		/// Gibt den Zeitpunkt zurück oder legt diesen fest.
		/// </summary>
		public DateTime Time
		{
			get
			{
				return m_Time;
			}
			set
			{
				m_Time = value;
			}
		}

		/// <summary>
		/// Gibt das Log-Level zurück oder legt dieses fest.
		/// </summary>
		public LogLevel Level
		{
			get
			{
				return m_Level;
			}
			set
			{
				m_Level = value;
			}
		}

		/// <summary>
		/// Gibt den Wert zurück, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist oder legt diesen fest.
		/// </summary>
		public bool Force
		{
			get
			{
				return m_Force;
			}
			set
			{
				m_Force = value;
			}
		}

		/// <summary>
		/// Gibt die Quelle zurück oder legt diese fest.
		/// </summary>
		public string Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}

		/// <summary>
		/// Gibt den Text zurück oder legt diesen fest.
		/// </summary>
		public string Text
		{
			get
			{
				return m_Text;
			}
			set
			{
				m_Text = value;
			}
		}
	}
}
