namespace Ralranor.Log
{
	/// <summary>
	/// Schnittstelle eines Filters, der den Text einer Log-Meldung verändert.
	/// </summary>
	public interface ILogMessageFilter
	{
		/// <summary>
		/// Gibt die gefilterte Nachricht zurück.
		/// </summary>
		/// <param name="message">Die nicht gefilterte Nachricht.</param>
		/// <returns>Die gefilterte Nachricht.</returns>
		string Filter(string message);
	}
}
