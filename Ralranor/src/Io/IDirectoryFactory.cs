namespace Ralranor.Io
{
	/// <summary>
	/// Erzeugt IDirectory-Objekte.
	/// </summary>
	public interface IDirectoryFactory
	{
		/// <summary>
		/// Liefert eine neue Verzeichnis-Instanz für <b>directory</b>.
		/// </summary>
		IDirectory Create(string directory);
	}
}
