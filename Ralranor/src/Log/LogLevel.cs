namespace Ralranor.Log
{
	/// <summary>
	/// Die Log-Level, nach Dringlichkeit geordnet (Debug &lt; Info &lt; Warning &lt; Error).
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Feiner als Debug; liegt außerhalb der Level, die LogMessage annimmt.
		/// </summary>
		Trace,

		/// <summary>
		/// Debug-Meldung.
		/// </summary>
		Debug,

		/// <summary>
		/// Information.
		/// </summary>
		Info,

		/// <summary>
		/// Warnung.
		/// </summary>
		Warning,

		/// <summary>
		/// Fehler.
		/// </summary>
		Error,

		/// <summary>
		/// Normale Meldung; dasselbe Level wie Info.
		/// </summary>
		Normal = Info
	}
}
