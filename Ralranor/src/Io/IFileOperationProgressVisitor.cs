namespace Ralranor.Io
{
	/// <summary>
	/// Fortschrittsbesucher von Dateioperationen.
	/// </summary>
	public interface IFileOperationProgressVisitor
	{
		/// <summary>
		/// Informiert über den Fortschritt einer Dateioperation.
		/// </summary>
		/// <param name="volume">Das bisher erreichte Volumen der Operation.</param>
		/// <param name="totalVolume">Das Volumen nach vollständiger Durchführung, -1 wenn unbekannt.</param>
		void Progress(long volume, long totalVolume);
	}
}
