using System;
using System.Collections;
using System.IO;
using Ralranor.Native;

namespace Ralranor.Io
{
	/// <summary>
	/// Kapselt ein Verzeichnis im Dateisystem und liefert Informationen zum Verzeichnis.
	/// </summary>
	public sealed class DirectoryInfoEx : FileSystemInfoEx
	{
		#region Constructor

		//
		// Konstruktoren
		//

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse <see cref="DirectoryInfoEx"/>.
		/// </summary>
		/// <param name="path">Ein Pfad auf ein Verzeichnis.</param>
		/// <remarks>
		/// Wenn der angegebene Pfad relativ ist, wird der aktuelle Arbeitsverzeichnis-Pfad eingebunden.
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="path"/> ist <see langword="null"/>.</para>
		/// </exception>
		///<exception cref="ArgumentException">
		/// <para><paramref name="path"/> ist eine leere Zeichenfolge ("") oder enthält nur Leerzeichen.</para>
		/// <para>- oder -</para>
		/// <para><paramref name="path"/> enthält einen oder mehrere ungültige Zeichen wie in
		/// <see cref="Path.InvalidPathChars"/> definiert.</para>
		///</exception>
		public DirectoryInfoEx (string path)
		{
			// The given text is kept for ToString while FullPath holds the absolute form used for
			// every operation.
			CheckPath (path);
			OriginalPath = path;
			FullPath = Path.GetFullPath (path);
		}
		#endregion Constructor

		#region public properties

		//
		// Öffentliche Eigenschaftsmethoden
		//

		// Verzeichnis existiert
		public override bool Exists
		{
			get
			{
				// Uses cached data; a folder created or deleted after the first read is not
				// noticed until Refresh().
				Refresh(false);
				// Wurde das Attribute nicht gelesen, zeigt dies ja gerade darauf, dass das Verzeichnis nicht existiert
				if (!AttributeDataValid)
				{
					return false;
				}
				// Handelt es sich bei der Datei auch wirklich nur um ein Verzeichnis?
				return (AttributeData.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
			}
		}

		// Name des Verzeichnisses
		public override string Name
		{
			get
			{
				string name = Path.GetFileName (FullPath);
				// At a root, GetFileName returns empty, so the full path is the name instead.
				return (name == null) || (name.Length <= 0) ? FullPath : name;
			}
		}

		/// <summary>
		/// Root-Verzeichnis.
		/// </summary>
		public DirectoryInfoEx Root
		{
			get
			{
				string pathRoot = Path.GetPathRoot (FullPath);
				return pathRoot == null ? null : new DirectoryInfoEx (pathRoot);
			}
		}

		/// <summary>
		/// Übergeordnetes Verzeichnis.
		/// </summary>
		public DirectoryInfoEx Parent
		{
			get
			{
				string dirname = Path.GetDirectoryName (FullPath);
				// Null at the root ends the parent-creation chain in
				// DirectoryEx.CreateDirectoriesInternal.
				return dirname == null ? null : new DirectoryInfoEx (dirname);
			}
		}
		#endregion public properties

		#region public methods

		//
		// Öffentliche Methoden
		//

		/// <summary>
		/// Erzeugt das von der Instanz verwaltete Verzeichnis im Dateisystem.
		/// </summary>
		public void Create ()
		{
			DirectoryEx.CreateDirectory(FullPath);
		}

		/// <summary>
		/// Erzeugt das Unterverzeichnis <b>name</b>.
		/// </summary>
		/// <param name="name">Name des Unterverzeichnis.</param>
		/// <returns>DirectoryInfoEx-Instanz des Unterverzeichnis.</returns>
		public DirectoryInfoEx CreateSubdirectory (string name)
		{
			// name is joined to FullPath; an absolute name would make Path.Combine return name
			// alone.
			string path = Path.Combine (FullPath, name);
			DirectoryEx.CreateDirectory (path);
			return new DirectoryInfoEx (path);
		}

		/// <summary>
		/// Löscht das leere Verzeichnis im Dateisystem.
		/// </summary>
		public override void Delete()
		{
			Delete (false);
		}

		/// <summary>
		/// Löscht ein Verzeichnis.
		/// </summary>
		/// <param name="recurse">
		/// true, um auch alle enthaltenen Unterverzeichnisse und Dateien zu löschen.<br/>
		/// false, um nur ein leeres Verzeichnis zu löschen.
		/// </param>
		public void Delete(bool recurse)
		{
			DirectoryEx.Delete (FullPath, recurse);
		}

		public void MoveTo (string destinationPath)
		{
			// Both ends are made absolute before the move so Move's equality check compares full
			// paths.
			DirectoryEx.Move(FullPath, Path.GetFullPath(destinationPath));
			OriginalPath = destinationPath;
			FullPath = Path.GetFullPath(destinationPath);
		}

		//
		// Dateien
		//

		/// <summary>
		/// Liefert alle Dateien im Verzeichnis.
		/// </summary>
		/// <returns>Datei-Objekte aller in Verzeichnis enthaltenen Dateien.</returns>
		public FileInfoEx[] GetFiles ()
		{
			return GetFiles ("*");
		}

		/// <summary>
		/// Liefert alle Dateien im Verzeichnis <see cref="DirectoryInfoEx.FullName"/>,
		/// die der Maske <see paramref="pattern"/> entsprechen.
		/// </summary>
		/// <param name="pattern">Suchmaske (zusammengesetzt aus Wildcards ? und *).</param>
		/// <returns>Dateinamen.</returns>
		public FileInfoEx[] GetFiles (string pattern)
		{
			string[] fileNames = DirectoryEx.GetFiles (FullPath, pattern);
			ArrayList fileInfos = new ArrayList ();
			foreach (string fileName in fileNames)
			{
				fileInfos.Add (new FileInfoEx (fileName));
			}
			return (FileInfoEx[])fileInfos.ToArray (typeof (FileInfoEx));
		}

		//
		// Verzeichnisse
		//

		/// <summary>
		/// Liefert alle Unterverzeichnisse im Verzeichnis.
		/// </summary>
		/// <returns>Verzeichnis-Objekte aller im Verzeichnis enthaltenen Verzeichnisse.</returns>
		public DirectoryInfoEx[] GetDirectories ()
		{
			return GetDirectories ("*");
		}

		/// <summary>
		/// Liefert alle Unterverzeichnisse im Verzeichnis <see cref="DirectoryInfoEx.FullName"/>,
		/// die der Maske <see paramref="pattern"/> entsprechen.
		/// </summary>
		/// <param name="pattern">Suchmaske (zusammengesetzt aus Wildcards ? und *).</param>
		/// <returns>Verzeichnisnamen.</returns>
		public DirectoryInfoEx[] GetDirectories (string pattern)
		{
			string[] directoryNames = DirectoryEx.GetDirectories (FullPath, pattern);
			ArrayList directoryInfos = new ArrayList();
			foreach (string directoryName in directoryNames)
			{
				directoryInfos.Add (new DirectoryInfoEx (directoryName));
			}
			return (DirectoryInfoEx[])directoryInfos.ToArray (typeof (DirectoryInfoEx));
		}
		//
		// Dateien und Verzeichnisse
		//

		/// <summary>
		/// Liefert Verzeichnisse und Dateien im Verzeichnis.
		/// </summary>
		/// <returns>FileSystemInfoEx-Objekte aus allen im Verzeichnis enthaltenen Verzeichnisse und Dateien.</returns>
		public FileSystemInfoEx[] GetFileSystemInfos ()
		{
			return GetFileSystemInfos ("*");
		}

		/// <summary>
		/// Liefert alle Ressourcen FileSystemInfoEx im Verzeichnis <see cref="DirectoryInfoEx.FullName"/>,
		/// die der Maske <see paramref="pattern"/> entsprechen.
		/// </summary>
		/// <param name="pattern">Suchmaske (zusammengesetzt aus Wildcards ? und *).</param>
		/// <returns>FileSystemInfoEx-Objekte aus allen im Verzeichnis vorhandenen Verzeichnissen und Dateien.</returns>
		public FileSystemInfoEx[] GetFileSystemInfos(string pattern)
		{
			ArrayList fileSystemInfos = new ArrayList();
			// Folders come before files in the result, each in native search order.
			fileSystemInfos.AddRange (GetDirectories (pattern));
			fileSystemInfos.AddRange(GetFiles(pattern));
			return (FileSystemInfoEx[])fileSystemInfos.ToArray(typeof(FileSystemInfoEx));
		}

		public override string ToString ()
		{
			// Returns the path as given to the constructor, which may be relative.
			return OriginalPath;
		}
		#endregion public methods
	}
}
