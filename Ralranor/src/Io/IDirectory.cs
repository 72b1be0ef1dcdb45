namespace Ralranor.Io
{
	/// <summary>
	/// Ein Verzeichnis, unabhängig von der Implementierung des Dateisystems (siehe
	/// DirectoryExDirectoryAdapter).
	/// </summary>
	public interface IDirectory
	{
		/// <summary>
		/// Liefert den vollständigen Verzeichnisnamen.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Liefert den Verzeichnisnamen ohne übergeordneten Pfad.
		/// </summary>
		string NameWithoutPath { get; }

		/// <summary>
		/// Erzeugt die Datei <b>filename</b> in diesem Verzeichnis (nur das Objekt).
		/// </summary>
		IFile ConstructFile(string filename);

		/// <summary>
		/// Liefert das übergeordnete Verzeichnis oder null.
		/// </summary>
		IDirectory GetParentDirectory();

		/// <summary>
		/// Liefert alle Dateien des Verzeichnisses; im Fehlerfall false und ein leeres Array.
		/// </summary>
		bool Find(out IFile[] files);

		/// <summary>
		/// Liefert alle Unterverzeichnisse; im Fehlerfall false und ein leeres Array.
		/// </summary>
		bool Find(out IDirectory[] directories);

		/// <summary>
		/// Löscht das Verzeichnis (recursive: mit Inhalt).
		/// </summary>
		bool Delete(bool recursive);
	}
}
