namespace Ralranor.Io
{
	/// <summary>
	/// Erzeugt IFile-Objekte.
	/// </summary>
	public interface IFileFactory
	{
		/// <summary>
		/// Liefert eine neue File-Instanz für <b>filename</b>.
		/// </summary>
		IFile Create(string filename);
	}
}
