namespace Ralranor.Reflection
{
	/// <summary>
	/// Benachrichtigung eines Objekts über Beginn und Ende von Import und Export durch ObjectIo.
	/// </summary>
	public interface IObjectIoNotification
	{
		/// <summary>
		/// Import beginnt (Objekt ist erzeugt, noch keine Eigenschaft gesetzt)
		/// </summary>
		void OnImportStart();

		/// <summary>
		/// Import beendet (alle Eigenschaften gesetzt)
		/// </summary>
		void OnImportEnd();

		/// <summary>
		/// Export beginnt
		/// </summary>
		void OnExportStart();

		/// <summary>
		/// Export beendet
		/// </summary>
		void OnExportEnd();
	}
}
