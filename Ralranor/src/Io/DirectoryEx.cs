using System;
using System.Collections;
using System.IO;
using Ralranor.Native;

namespace Ralranor.Io
{
	/// <summary>
	/// Static folder operations over the native FileIo wrappers. Paths are passed through unchanged
	/// except where a method converts them; no instance state is kept.
	/// </summary>
	public sealed class DirectoryEx
	{
		#region public static members

		#region CreateDirectory

		/// <summary>
		/// Erzeugt ein neues Verzeichnis <b>path</b>.
		/// </summary>
		/// <param name="path">Verzeichnisname.</param>
		/// <returns>Instanz vom Typ DirectoryInfoEx auf das erzeugte Verzeichnis.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		public static DirectoryInfoEx CreateDirectory(string path)
		{
			// Validation runs first so null, blank, invalid-character and ":" paths fail with
			// argument exceptions before any native call.
			CheckPathExceptions (path);
			// Missing parent folders are created as well, and an already existing folder is not an
			// error, so calling this twice returns normally.
			return CreateDirectoriesInternal (path);
		}

		#endregion CreateDirectory

		#region Delete

		/// <summary>
		/// Löscht das leere Verzeichnis <b>path</b>.
		/// </summary>
		/// <param name="path">Zu löschendes Verzeichnis.</param>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Das Verzeichnis <b>path</b> existiert nicht.</exception>
		/// <exception cref="IOException">Das Verzeichnis <b>path</b> ist nicht leer.</exception>
		public static void Delete (string path)
		{
			CheckPathExceptions (path);
			int errorCode;
			// Removes only an empty folder; a non-empty one fails with an error code that becomes
			// an exception below.
			if (!FileIo.RemoveDirectory (path, out errorCode))
			{
				// Error 2 is mapped to DirectoryNotFoundException so callers see the same type as
				// for a missing folder elsewhere.
				if (errorCode == WinApi.ERROR_FILE_NOT_FOUND)
				{
					throw new DirectoryNotFoundException (string.Format ("Verzeichnis <{0}> existiert nicht", path));
				}
				throw FileIo.GetException (path, errorCode, "DirectoryEx.Delete");
			}
		}

		/// <summary>
		/// Löscht das leere oder gefüllte Verzeichnis <b>path</b>.
		/// </summary>
		/// <param name="path">Zu löschendes Verzeichnis.</param>
		/// <param name="recurse">
		/// false, wird das Verzeichnis <b>path</b> nur gelöscht, wenn es leer ist.<br/>
		/// true, wird das Verzeichnis <b>path</b> rekursiv gelöscht.
		/// </param>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Das Verzeichnis <b>path</b> existiert nicht.</exception>
		/// <exception cref="IOException">Das Verzeichnis <b>path</b> ist nicht leer und der Parameter <b>recurse</b> false.</exception>
		public static void Delete (string path, bool recurse)
		{
			CheckPathExceptions (path);
			if (recurse)
			{
				// Subfolders are removed depth first, then files, then the folder itself; a
				// failure midway leaves the already deleted entries gone.
				RecursiveDelete (path);
			}
			else
			{
				Delete (path);
			}
		}

		#endregion Delete

		#region Move

		/// <summary>
		/// Bewegt ein Verzeichnis an einen neuen Ort. Unterverzeichnisse werden mit einbezogen.
		/// In <b>sourcePath</b> ist der Pfad des Verzeichnisses, das bewegt werden soll, <b>destinationPath</b>
		/// enthält den neuen Pfad.
		/// </summary>
		/// <param name="sourcePath">Der Pfad des Verzeichnisses, das bewegt werden soll.</param>
		/// <param name="destinationPath">Der Zielpfad.</param>
		/// <exception cref="ArgumentNullException">Quell- oder Zielpfad zeigen auf null.</exception>
		/// <exception cref="ArgumentException"><b>sourcePath</b> oder <b>destinationPath</b> sind leere Strings oder enthalten nicht erlaubte Zeichen.</exception>
		/// <exception cref="DirectoryNotFoundException">Das Quellverzeichnis existiert nicht.</exception>
		/// <exception cref="IOException"><b>destinationPath</b> = <b>sourcePath</b> oder das Zielverzeichnis existiert bereits.</exception>
		public static void Move (string sourcePath, string destinationPath)
		{
			if (sourcePath == null)
			{
				throw new ArgumentNullException ("sourcePath", "Ungültiger Quellpfad");
			}
			if (destinationPath == null)
			{
				throw new ArgumentNullException ("destinationPath", "Ungültiger Zielpfad");
			}
			// Whitespace-only paths count as empty. Unlike CheckPathExceptions, ":" is not
			// rejected here.
			if ((sourcePath.Trim().Length <= 0) || (sourcePath.IndexOfAny(Path.InvalidPathChars) != -1))
			{
				throw new ArgumentException ("Ungültiger Quellpfad");
			}
			if ((destinationPath.Trim().Length <= 0) || (destinationPath.IndexOfAny(Path.InvalidPathChars) != -1))
			{
				throw new ArgumentException ("Ungültiger Zielpfad");
			}

			// Plain ordinal string comparison: paths differing only in case or trailing separator
			// pass this check.
			if (sourcePath == destinationPath)
			{
				throw new IOException ("Quell- und Zielpfad dürfen nicht auf das selbe Verzeichnis verweisen!");
			}
			// Existence of both ends is checked before moving; another process can still change
			// either between these checks and the move.
			if (!Exists (sourcePath))
			{
				throw new DirectoryNotFoundException (string.Format ("Quellpfad <{0}> existiert nicht", sourcePath));
			}
			if (Exists (destinationPath))
			{
				throw new IOException (string.Format ("Zielpfad <{0}> existiert bereits", destinationPath));
			}

			int errorCode;
			// The native file move is used for folders too; its subtree handling is whatever that
			// call provides.
			if (!FileIo.MoveFile (sourcePath, destinationPath, out errorCode))
			{
				// This overload gets no path, unlike the other GetException calls.
				throw FileIo.GetException (errorCode, "DirectoryEx.Move");
			}
		}

		#endregion Move

		#region Exists

		/// <summary>
		/// Prüft, ob ein Verzeichnis existiert.
		/// </summary>
		/// <param name="path">Zu prüfender Pfad.</param>
		/// <returns>
		/// true, wenn der Pfad <b>path</b> exisitiert und ein Verzeichnis ist, sonst false.
		/// </returns>
		public static bool Exists (string path)
		{
			// Null yields false instead of throwing, so Exists can be used on unvalidated input.
			if (path == null)
			{
				return false;
			}
			int errorCode;
			bool exists = FileIo.ExistsDirectory (path, out errorCode);
			// Codes 0 and 3 are normal answers; any other code, such as access failure, is thrown
			// rather than reported as false.
			switch (errorCode)
			{
				case 0: // Ok
				case WinApi.ERROR_PATH_NOT_FOUND:
					return exists;
			}
			throw FileIo.GetException (path, errorCode, "DirectoryEx.Exists");
		}

		#endregion Exists

		#region GetCreationTime

		/// <summary>
		/// Gibt das letzte Erstelldatum des Verzeichnisses <b>path</b> zurück.
		/// </summary>
		/// <param name="path">Verzeichnis, dessen Erstelldatum ermittelt werden soll.</param>
		/// <returns>
		/// Das Erstelldatum des Verzeichnisses <b>path</b>.<br/>
		/// Ein leeres Datum wird zurückgeliefert, wenn das Verzeichnis <b>path</b> nicht existiert.
		/// </returns>
		public static DateTime GetCreationTime (string path)
		{
			int errorCode;
			return FileIo.GetCreationTime (path, out errorCode);
		}

		#endregion GetCreationTime

		#region GetLastAccessTime

		/// <summary>
		/// Gibt das letzte Zugriffsdatum des Verzeichnisses <b>path</b> zurück.
		/// </summary>
		/// <param name="path">Verzeichnis, dessen Zugriffsdatum ermittelt werden soll.</param>
		/// <returns>
		/// Das letzte Zugriffsdatum des Verzeichnisses <b>path</b>.<br/>
		/// Ein leeres Datum wird zurückgeliefert, wenn das Verzeichnis <b>path</b> nicht existiert.
		/// </returns>
		public static DateTime GetLastAccessTime (string path)
		{
			int errorCode;
			return FileIo.GetLastAccessTime (path, out errorCode);
		}

		#endregion GetLastAccessTime

		#region GetLastWriteTime

		/// <summary>
		/// Gibt das letzte Schreibdatum des Verzeichnisses <b>path</b> zurück.
		/// </summary>
		/// <param name="path">Verzeichnis, dessen Schreibdatum ermittelt werden soll.</param>
		/// <returns>
		/// Das letzte Schreibdatum des Verzeichnisses <b>path</b>.<br/>
		/// Ein leeres Datum wird zurückgeliefert, wenn das Verzeichnis <b>path</b> nicht existiert.
		/// </returns>
		public static DateTime GetLastWriteTime (string path)
		{
			int errorCode;
			return FileIo.GetLastWriteTime (path, out errorCode);
		}

		#endregion GetLastWriteTime

		#region Copy

		/// <summary>
		/// Kopiert das Verzeichnis <b>sourcePath</b> nach <b>destinationPath</b>.
		/// </summary>
		/// <param name="sourcePath">Verzeichnis, das kopiert werden soll.</param>
		/// <param name="destinationPath">Zielverzeichnis, das kopiert werden soll.</param>
		/// <exception cref="ArgumentNullException"><b>sourcePath</b> oder <b>destinationPath</b> == null</exception>
		/// <exception cref="ArgumentException"><b>sourcePath</b> oder <b>destinationPath</b> == string.Empty</exception>
		/// <exception cref="FileNotFoundException">Quelldatei nicht gefunden.</exception>
		/// <exception cref="UnauthorizedAccessException">Zugriff verweigert.</exception>
		/// <exception cref="DiskFullException">Das Device der Zieldatei ist voll.</exception>
		/// <exception cref="WriteFaultException">Auf das Device der Zieldatei konnte nicht geschrieben werden.</exception>
		public static void Copy (string sourcePath, string destinationPath)
		{
			// Default copy block size is 8192 bytes.
			Copy (sourcePath, destinationPath, FileEx.DefaultBufferSize);
		}

		/// <summary>
		/// Kopiert das Verzeichnis <b>sourcePath</b> nach <b>destinationPath</b>.
		/// </summary>
		/// <param name="sourcePath">Verzeichnis, das kopiert werden soll.</param>
		/// <param name="destinationPath">Zielverzeichnis, das kopiert werden soll.</param>
		/// <param name="blockSize">Blockgröße in Bytes.</param>
		/// <exception cref="ArgumentNullException"><b>sourcePath</b> oder <b>destinationPath</b> == null</exception>
		/// <exception cref="ArgumentException"><b>sourcePath</b> oder <b>destinationPath</b> == string.Empty</exception>
		/// <exception cref="FileNotFoundException">Quelldatei nicht gefunden.</exception>
		/// <exception cref="UnauthorizedAccessException">Zugriff verweigert.</exception>
		/// <exception cref="DiskFullException">Das Device der Zieldatei ist voll.</exception>
		/// <exception cref="WriteFaultException">Auf das Device der Zieldatei konnte nicht geschrieben werden.</exception>
		public static void Copy (string sourcePath, string destinationPath, int blockSize)
		{
			// Subfolder names are read before the target is created, so a missing source throws
			// before anything is written.
			string[] directoryEntries = GetDirectories (sourcePath);
			// An existing target is reused and merged into, not replaced.
			if (!Exists (destinationPath))
			{
				CreateDirectory (destinationPath);
			}
			foreach (string directoryEntry in directoryEntries)
			{
				string destDir = Path.Combine (destinationPath, Path.GetFileName (directoryEntry));
				// Recurses per subfolder with the same block size; a target placed inside the
				// source would be copied into itself repeatedly.
				Copy (directoryEntry, destDir, blockSize);
			}

			string[] files = GetFiles (sourcePath);
			foreach (string file in files)
			{
				string destFile = Path.Combine (destinationPath, Path.GetFileName (file));
				// true overwrites files of the same name already in the target.
				FileEx.Copy (file, destFile, true, blockSize);
			}
		}

		#endregion Copy

		#region GetCurrentDirectory

		/// <summary>
		/// Liefert das Root-Verzeichnis, da ein aktuelles Verzeichnis unter Windows CE nicht existiert.
		/// </summary>
		/// <returns>"\"</returns>
		public static string GetCurrentDirectory()
		{
			// Always the root, independent of SetCurrentDirectory.
			return "\\";
		}

		#endregion GetCurrentDirectory

		#region SetCurrentDirectory

		/// <summary>
		/// Setzt das aktuelle Verzeichnis. Es wird lediglich geprüft, ob das Verzeichnis existiert.
		/// </summary>
		/// <param name="path">Verzeichnis, das aktiviert werden soll.</param>
		public static void SetCurrentDirectory (string path)
		{
			// Only checks the folder exists; no state is stored, so GetCurrentDirectory still
			// returns the root.
			CheckPathExceptions (path);
			if (!Exists(path))
			{
				throw new DirectoryNotFoundException (string.Format ("Verzeichnis <{0}> existiert nicht!", path));
			}
		}

		#endregion SetCurrentDirectory

		#region GetParent

		/// <summary>
		/// Ermittelt das übergeordnete Verzeichnis von <b>path</b>.
		/// </summary>
		/// <param name="path">Verzeichnis, dessen übergeordnetes Verzeichnis ermittelt werden soll.</param>
		/// <returns>Übergeordnetes Verzeichnis von <b>path</b>.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>Path</b> = string.Empty</exception>
		public static DirectoryInfoEx GetParent (string path)
		{
			CheckPathExceptions (path);
			// Only exactly "\" or "/" counts as root; any other path goes to
			// Path.GetDirectoryName.
			if (IsRootDirectory (path))
			{
				return null;
			}
			return new DirectoryInfoEx (Path.GetDirectoryName (path));
		}

		#endregion GetParent

		#region GetDirectoryRoot

		/// <summary>
		/// Liefert das Root-Verzeichnis.
		/// </summary>
		/// <param name="path">Irrelevant</param>
		/// <returns>Das Root-Verzeichnis.</returns>
		public static string GetDirectoryRoot (string path)
		{
			// path is ignored; returns the one-character separator string, for example "\".
			return new string (Path.DirectorySeparatorChar, 1);
		}

		#endregion GetDirectoryRoot

		#region GetFiles

		/// <summary>
		/// Ermittelt alle Dateinamen im Verzeichnis <b>path</b>.<br/>
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Dateinamen ermittelt werden sollen.</param>
		/// <returns>String-Array mit den ermittelten Dateinamen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Verzeichnis nicht gefunden.</exception>
		public static string[] GetFiles (string path)
		{
			return GetFiles (path, "*");
		}

		/// <summary>
		/// Ermittelt alle Dateinamen im Verzeichnis <b>path</b>, die der Suchmaske <b>pattern</b> entsprechen.<br/>
		/// In <b>pattern</b> können die Joker * und ? benutzt werden (* = beliebig viele Zeichen, ? = genau 1 Zeichen).
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Dateinamen ermittelt werden sollen.</param>
		/// <param name="pattern">
		/// Suchmaske, nach der die Dateinamen gesucht werden sollen.
		/// </param>
		/// <returns>String-Array mit den ermittelten Dateinamen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> oder <b>pattern</b> = null</exception>
		/// <exception cref="ArgumentException"><b>Path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Verzeichnis nicht gefunden.</exception>
		public static string[] GetFiles (string path, string pattern)
		{
			// Mask Directory with expected value 0 keeps entries whose Directory bit is clear,
			// i.e. files only.
			return GetFileSystemEntries (path, pattern, FileAttributes.Directory, 0);
		}

		#endregion GetFiles

		#region GetDirectories

		/// <summary>
		/// Ermittelt alle Verzeichnisnamen im Verzeichnis <b>path</b>.<br/>
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Verzeichnisnamen ermittelt werden sollen.</param>
		/// <returns>String-Array mit den ermittelten Verzeichnisnamen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Verzeichnis nicht gefunden.</exception>
		public static string[] GetDirectories (string path)
		{
			return GetDirectories (path, "*");
		}

		/// <summary>
		/// Ermittelt alle Directory-Namen im Directory <b>path</b>, die der Suchmaske <b>pattern</b> entsprechen.<br/>
		/// In <b>pattern</b> können die Joker * und ? benutzt werden (* = beliebig viele Zeichen, ? = genau 1 Zeichen).
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Verzeichnisnamen ermittelt werden sollen.</param>
		/// <param name="pattern">
		/// Suchmaske, nach der die Verzeichnisnamen gesucht werden sollen.
		/// </param>
		/// <returns>String-Array mit den ermittelten Verzeichnisnamen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> oder <b>pattern</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Directory nicht gefunden.</exception>
		public static string[] GetDirectories (string path, string pattern)
		{
			// Mask and expected value both Directory keep only entries with the Directory bit set.
			return GetFileSystemEntries (path, pattern, FileAttributes.Directory, FileAttributes.Directory);
		}

		#endregion GetDirectories

		#region GetFileSystemEntries

		/// <summary>
		/// Ermittelt alle Dateisystemeinträge (Verzeichnisse, Dateien, ...) im Verzeichnis <b>path</b>.<br/>
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Dateisystemeinträge ermittelt werden sollen.</param>
		/// <returns>String-Array mit den ermittelten Dateisystemeinträgen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Verzeichnis nicht gefunden.</exception>
		public static string[] GetFileSystemEntries(string path)
		{
			return GetFileSystemEntries (path, "*");
		}

		/// <summary>
		/// Ermittelt alle Dateisystemeinträge (Verzeichnisse, Dateien, ...) im Verzeichnis <b>path</b>, die der
		/// Suchmaske <b>pattern</b> entsprechen.<br/>
		/// In <b>pattern</b> können die Joker * und ? benutzt werden (* = beliebig viele Zeichen, ? = genau 1 Zeichen).
		/// </summary>
		/// <param name="path">Verzeichnis, aus dem die Dateisystemeinträge ermittelt werden sollen.</param>
		/// <param name="pattern">
		/// Suchmaske, nach der die Dateisystemeinträge gesucht werden sollen.
		/// </param>
		/// <returns>String-Array mit den ermittelten Dateisystemeinträgen.</returns>
		/// <exception cref="ArgumentNullException"><b>path</b> oder <b>pattern</b> = null</exception>
		/// <exception cref="ArgumentException"><b>path</b> = string.Empty</exception>
		/// <exception cref="DirectoryNotFoundException">Verzeichnis nicht gefunden.</exception>
		public static string[] GetFileSystemEntries(string path, string pattern)
		{
			// Mask 0 with value 0 matches every entry, so files and folders are both returned.
			return GetFileSystemEntries (path, pattern, 0, 0);
		}

		#endregion GetFileSystemEntries

		#endregion public static members

		#region private static methods

		/// <summary>
		/// Shared argument check. Throws ArgumentNullException for null, ArgumentException for
		/// blank, invalid characters or exactly ":".
		/// </summary>
		private static void CheckPathExceptions (string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(
					"path",
					"Ungültiger Pfad");
			}
			if ((path.Trim().Length <= 0) || (path.IndexOfAny(Path.InvalidPathChars) != -1))
			{
				throw new ArgumentException ("Ungültiger Pfad");
			}
			if (path == ":")
			{
				throw new ArgumentException ("Ungültiger Pfad");
			}
		}

		/// <summary>
		/// Builds the chain top-down: Parent.Create re-enters CreateDirectory, so each missing
		/// ancestor is created before its child.
		/// </summary>
		private static DirectoryInfoEx CreateDirectoriesInternal (string path)
		{
			DirectoryInfoEx result = new DirectoryInfoEx (path);
			//
			// Übergeordnetes Verzeichnis erzeugen, falls es noch nicht existiert
			//
			if ((result.Parent != null) && !result.Parent.Exists)
			{
				result.Parent.Create();
			}
			//
			// Verzeichnis anlegen, ein bereits vorhandenes Verzeichnis (183) ist kein Fehler
			//
			int errorCode;
			// Error 183 means the folder already exists and is accepted; every other failure
			// throws with the path.
			if (!FileIo.CreateDirectory (path, out errorCode) && (errorCode != 183))
			{
				throw FileIo.GetException (path, errorCode, "DirectoryEx.CreateDirectoriesInternal");
			}
			return result;
		}

		/// <summary>
		/// Lists subfolders before files so each subfolder is empty by the time Delete(path) runs
		/// on it.
		/// </summary>
		private static void RecursiveDelete(string path)
		{
			string[] directories = GetDirectories (path);
			foreach (string directory in directories)
			{
				RecursiveDelete (directory);
			}
			string[] files = GetFiles (path);
			foreach (string file in files)
			{
				FileEx.Delete (file);
			}
			Delete (path);
		}

		/// <summary>
		/// Compares against the platform separator, so only the literal single-separator path is
		/// treated as root.
		/// </summary>
		private static bool IsRootDirectory(string path)
		{
			if ((Path.DirectorySeparatorChar == '\\') && (path == "\\"))
			{
				return true;
			}
			if ((Path.DirectorySeparatorChar == '/') && (path == "/"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Enumerates path\pattern and keeps entries where (Attributes &amp; mask) == attrs. Result
		/// paths are the pattern's directory joined with the entry name.
		/// </summary>
		private static string[] GetFileSystemEntries (string path,
			string pattern,
			FileAttributes mask,
			FileAttributes attrs)
		{
			CheckPathExceptions (path);
			if (pattern == null)
			{
				throw new ArgumentNullException ("pattern", "Ungültige Dateimaske");
			}
			// An empty pattern returns no entries rather than listing everything.
			if (pattern.Length == 0)
			{
				return new string[0];
			}

			// The pattern may contain a subpath; directory is taken from the combined string so
			// results are built against the folder actually searched.
			string searchPattern = Path.Combine (path, pattern);
			string directory = Path.GetDirectoryName (searchPattern);

			ArrayList entries = new ArrayList ();
			int errorCode;
			IntPtr hFile;
			Ralranor.Native.WinApi.Win32FindData fd = new Ralranor.Native.WinApi.Win32FindData();
			// Search failures are classified: 3 means the folder is missing; 2 and 18 just mean
			// nothing matched and give an empty array.
			if (!FileIo.FindFirstFile (searchPattern, out hFile, fd, out errorCode))
			{
				switch (errorCode)
				{
					case WinApi.ERROR_PATH_NOT_FOUND:
						throw new DirectoryNotFoundException (
							string.Format ("Das Verzeichnis <{0}> existiert nicht!", directory));
					case WinApi.ERROR_FILE_NOT_FOUND:
					case 18: // Keine weiteren Dateien
						return new string[0];
					default:
						throw FileIo.GetException (directory, errorCode, "DirectoryEx.GetFileSystemEntries");
				}
			}

			// The search handle is closed in finally so an exception while collecting cannot leak
			// it.
			try
			{
				do
				{
					// The first entry is already in fd from FindFirstFile, hence do-while; the
					// loop ends when FindNextFile returns false, whatever the reason.
					if ((fd.Attributes & mask) == attrs)
					{
						entries.Add (Path.Combine (directory, fd.Name));
					}
				}
				while (FileIo.FindNextFile (hFile, fd, out errorCode));
			}
			finally
			{
				// Search-Handle zerstören!
				FileIo.FindClose (hFile, out errorCode);
			}

			// Entries appear in the order the native search returns them; no sorting is applied.
			return (string[])entries.ToArray (typeof (string));
		}

		#endregion
	}
}
