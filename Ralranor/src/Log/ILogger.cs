namespace Ralranor.Log
{
	/// <summary>
	/// Schnittstelle eines Loggers.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Gibt das minimale LogLevel zurück oder legt dieses fest.
		/// </summary>
		LogLevel MinimumLevel { get; set; }

		/// <summary>
		/// Tracet eine Meldung.
		/// </summary>
		void Add(LogLevel level, string message, string source);

		/// <summary>
		/// Tracet eine Meldung, mit force unabhängig vom MinimumLevel.
		/// </summary>
		void Add(LogLevel level, string message, string source, bool force);

		/// <summary>
		/// Tracet eine formatierte Meldung.
		/// </summary>
		void AddFormat(LogLevel level, string message, string source, params object[] parameters);

		/// <summary>
		/// Tracet eine formatierte Meldung, mit force unabhängig vom MinimumLevel.
		/// </summary>
		void AddFormat(LogLevel level, bool force, string message, string source, params object[] parameters);

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		void Close();
	}
}
