namespace Ralranor.Log
{
	/// <summary>
	/// Schnittstelle einer Liste von Log-Meldungen.
	/// </summary>
	public interface ILogMessageCollection
	{
		/// <summary>
		/// Gibt die Anzahl der Log-Meldungen zurück.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Gibt die Log-Meldung am angegebenen Index zurück.
		/// </summary>
		ILogMessage this[int index] { get; }
	}
}
