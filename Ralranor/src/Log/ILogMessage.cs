using System;

namespace Ralranor.Log
{
	/// <summary>
	/// Schnittstelle einer Log-Meldung.
	/// </summary>
	public interface ILogMessage
	{
		/// <summary>
		/// Gibt den Zeitpunkt zurück.
		/// </summary>
		DateTime Time { get; }

		/// <summary>
		/// Gibt das Log-Level zurück.
		/// </summary>
		LogLevel Level { get; }

		/// <summary>
		/// Gibt den Wert zurück, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.
		/// </summary>
		bool Force { get; }

		/// <summary>
		/// Gibt die Quelle zurück.
		/// </summary>
		string Source { get; }

		/// <summary>
		/// Gibt den Text zurück.
		/// </summary>
		string Text { get; }
	}
}
