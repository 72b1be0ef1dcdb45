namespace Ralranor.Log
{
	/// <summary>
	/// Repräsentiert Null-Logger.
	/// </summary>
	public class LogNull : ILogger
	{
		#region ILogger Member

		/// <summary>
		/// Gibt das minimale Level zurück.
		/// </summary>
		public LogLevel MinimumLevel
		{
			get
			{
				// Always Debug, and the setter is ignored. Every member does nothing, so this can
				// stand in wherever an ILogger is required without producing output or exceptions.
				return LogLevel.Debug;
			}
			set
			{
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
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		public void Close()
		{
		}

		#endregion
	}
}
