using System;
using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// File-Klasse für Dateioperationen.
	/// </summary>
	public sealed class FileEx
	{
		/// <summary>
		/// Buffer size used by every overload and stream helper here that is given no explicit
		/// size.
		/// </summary>
		internal const int DefaultBufferSize = 8192;

		/// <summary>
		/// Kopiert eine Datei
		/// </summary>
		/// <param name="sourceFilename">Quelldatei</param>
		/// <param name="destFilename">die neue Datei</param>
		public static void Copy( string sourceFilename, string destFilename )
		{
			// Defaults to no overwrite, so copying onto an existing file throws an IOException.
			Copy( sourceFilename, destFilename, false, DefaultBufferSize );
		}

		/// <summary>
		/// Kopiert eine Datei
		/// </summary>
		/// <param name="sourceFilename">Quelldatei</param>
		/// <param name="destFilename">die neue Datei</param>
		/// <param name="bufferSize">Größe des Puffers</param>
		public static void Copy( string sourceFilename, string destFilename, int bufferSize )
		{
			Copy( sourceFilename, destFilename, false, bufferSize );
		}

		/// <summary>
		/// Kopiert eine Datei
		/// </summary>
		/// <param name="sourceFilename">Quelldatei</param>
		/// <param name="destFilename">die neue Datei</param>
		/// <param name="overwrite">überschreiben?</param>
		public static void Copy( string sourceFilename, string destFilename, bool overwrite )
		{
			Copy( sourceFilename, destFilename, overwrite, DefaultBufferSize );
		}

		/// <summary>
		/// Kopiert eine Datei
		/// </summary>
		/// <param name="sourceFilename">Quelldatei</param>
		/// <param name="destFilename">die neue Datei</param>
		/// <param name="overwrite">überschreiben?</param>
		/// <param name="bufferSize">Größe des Puffers</param>
		public static void Copy( string sourceFilename, string destFilename, bool overwrite, int bufferSize )
		{
			// Null names throw ArgumentNullException before any trimming, since Trim on null would
			// throw a less useful exception.
			if ( sourceFilename == null )
				throw new ArgumentNullException( "sourceFilename", "Ungültiger Quelldateiname" );
			if ( destFilename == null )
				throw new ArgumentNullException( "destFilename", "Ungültiger Zieldateiname" );

			// A name of only blanks such as "   " trims to length 0 and is rejected like an empty
			// one.
			if ( sourceFilename.Trim().Length <= 0 || sourceFilename.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Quelldateiname" );
			if ( destFilename.Trim().Length <= 0 || destFilename.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Zieldateiname" );

			// get directory path
			string path = Path.GetDirectoryName( sourceFilename );
			// check if source directory exists
			if ( path.Length > 0 && !DirectoryEx.Exists(path) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Quellverzeichnis <{0}> existiert nicht!", path ) );

			// check if we have a file
			if ( !Exists(sourceFilename) )
				throw new FileNotFoundException( string.Format(
					"<{0}> existiert nicht!", sourceFilename ) );
			// Exists also reports directories, so this check keeps a directory from being copied
			// as a file.
			if ( (FileEx.GetAttributes(sourceFilename) & FileAttributes.Directory) == FileAttributes.Directory )
				throw new ArgumentException( string.Format(
					"<{0}> ist ein Verzeichnis!", sourceFilename ) );

			// get directory path
			path = Path.GetDirectoryName( destFilename );
			// check if target directory exists
			if ( path.Length > 0 && !DirectoryEx.Exists(path) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Zielverzeichnis <{0}> existiert nicht!", path ) );

			// check if file exists
			if ( FileEx.Exists(destFilename) )
			{
				// An existing directory at the target is rejected even when overwrite is true.
				if ( (FileEx.GetAttributes(destFilename) & FileAttributes.Directory) == FileAttributes.Directory )
					throw new ArgumentException( string.Format(
						"<{0}> ist ein Verzeichnis!", destFilename ) );
				// Overwrite only matters once the target is known to exist and to be a plain file.
				if ( !overwrite )
					throw new IOException( string.Format(
						"<{0}> existiert bereits!", destFilename ) );
			}

			// copy file
			int win32Error;
			// The buffer size is passed on unchecked; zero or negative values reach FileIo as they
			// are.
			if ( !FileIo.CopyFile(sourceFilename, destFilename, bufferSize, out win32Error) )
				throw FileIo.GetException( win32Error, "FileEx.Copy" );
		}

		/// <summary>
		/// Verschiebt eine Datei
		/// </summary>
		/// <param name="sourceFilename">Quelldatei</param>
		/// <param name="destFilename">die neue Datei</param>
		public static void Move( string sourceFilename, string destFilename )
		{
			// Move has no overwrite option; an existing target always fails below.
			if ( sourceFilename == null )
				throw new ArgumentNullException( "sourceFilename", "Ungültiger Quelldateiname" );
			if ( destFilename == null )
				throw new ArgumentNullException( "destFilename", "Ungültiger Zieldateiname" );

			if ( sourceFilename.Trim().Length <= 0 || sourceFilename.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Quelldateiname" );
			if ( destFilename.Trim().Length <= 0 || destFilename.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Zieldateiname" );

			// get directory path
			string path = Path.GetDirectoryName( sourceFilename );
			// check if source directory exists
			if ( path.Length > 0 && !DirectoryEx.Exists(path) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Quellverzeichnis <{0}> existiert nicht!", path ) );

			// check if we have a file
			if ( !Exists(sourceFilename) )
				throw new FileNotFoundException( string.Format(
					"<{0}> existiert nicht!", sourceFilename ) );

			// check if target file exists, but do not support overwriting
			int win32Error;
			// FileIo.Exists is used here, not FileEx.Exists, so an unexpected error code does not
			// throw at this point; only a true result stops the move.
			if ( FileIo.Exists(destFilename, out win32Error) )
				throw new IOException( string.Format(
					"Die Zieldatei <{0}> existiert bereits!", destFilename ) );

			// get directory path
			path = Path.GetDirectoryName( destFilename );
			// check if target directory exists
			if ( path.Length > 0 && !DirectoryEx.Exists(path) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Zielverzeichnis <{0}> existiert nicht!", path ) );

			// move file
			if ( !FileIo.MoveFile(sourceFilename, destFilename, out win32Error) )
			{
				// Code 183 is mapped with the target name so the exception names the file that is
				// in the way; other codes carry no path.
				if ( win32Error == 183 ) // already exists
					throw FileIo.GetException( destFilename, win32Error, "FileEx.Move" );
				else
					throw FileIo.GetException( win32Error, "FileEx.Move" );
			}
		}

		/// <summary>
		/// Löscht eine Datei
		/// </summary>
		/// <param name="path">Dateiname</param>
		public static void Delete( string path )
		{
			CheckFilename( path );

			// check if we have a file
			if ( DirectoryEx.Exists(path) )
				throw new ArgumentException( string.Format(
					"<{0}> ist ein Verzeichnis!", path ) );

			// get directory path
			string dir = Path.GetDirectoryName( path );
			// check if directory exists
			if ( dir.Length > 0 && !DirectoryEx.Exists(dir) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Zielverzeichnis <{0}> existiert nicht!", dir ) );

			// delete file if exists
			int win32Error;
			// A missing file counts as deleted, which makes a repeated Delete on the same path
			// succeed.
			if ( !FileIo.DeleteFile(path, out win32Error) )
			{
				// The path is passed so GetException can choose a file-specific exception type;
				// only FileNotFoundException is swallowed.
				Exception exception = FileIo.GetException( path, win32Error, "FileEx.Delete" );
				// FileNotFoundException wird hier unterdrückt
				if ( !(exception is FileNotFoundException) )
				{
					// ansonsten Exception weiterleiten
					throw exception;
				}
			}
		}

		/// <summary>
		/// Prüft, ob eine Datei bzw. ein Verzeichnis existieren.
		/// </summary>
		/// <param name="path">der Dateipfad</param>
		public static bool Exists( string path )
		{
			// make simple check
			if ( path == null || path.Trim().Length <= 0 || path.IndexOfAny(Path.InvalidPathChars) != -1 )
				return false;

			// Unlike the other members, Exists returns false instead of throwing for null, blank
			// or invalid names.
			int win32Error;
			bool ok = FileIo.Exists( path, out win32Error );
			// Fehler, die ignoriert werden
			switch ( win32Error )
			{
				// Not found and missing directory both mean false; any other error, such as access
				// denied, throws.
				case 0: break; // NoError
				case Native.WinApi.ERROR_FILE_NOT_FOUND: break;
				case Native.WinApi.ERROR_PATH_NOT_FOUND: break;
				default: throw FileIo.GetException( path, win32Error, "FileEx.Exists" );
			}
			// After a tolerated error code the result of Exists is returned unchanged.
			return ok;
		}
	
		/// <summary>
		/// Liest die Attribute einer Datei.
		/// </summary>
		/// <param name="path">Dateiname</param>
		/// <returns>Attribute der Datei</returns>
		public static FileAttributes GetAttributes( string path )
		{
			// Any non-zero error throws, so a missing file gives an exception here, never a
			// default attribute value.
			CheckFilename( path );

			int win32Error;
			// The returned value is only meaningful when win32Error is 0.
			FileAttributes attribs = FileIo.GetFileAttributes( path, out win32Error );
			if ( win32Error != 0 )
				throw FileIo.GetException( path, win32Error, "FileEx.GetAttributes" );
			return attribs;
		}

		/// <summary>
		/// Setzt die Attribute einer Datei.
		/// </summary>
		/// <param name="path">Dateiname</param>
		/// <param name="attributes">Attribute</param>
		public static void SetAttributes( string path, FileAttributes attributes )
		{
			// The attributes are passed through as given; values the file system cannot store
			// surface as the Win32 error.
			CheckFilename( path );

			int win32Error;
			if ( !FileIo.SetFileAttributes (path, attributes, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetAttributes" );
		}

		/// <summary>
		/// Liefert den Zeitpunkt der Erstellung einer Datei.
		/// </summary>
		public static DateTime GetCreationTime( string path )
		{
			// Failures here throw a plain IOException with the hex error code, for example
			// 0x00000002, not a mapped exception type.
			CheckFilename( path );

			int win32Error;
			Native.WinApi.Win32FileAttributeData data;
			// One attribute query gives all three times; each getter issues its own call.
			if ( !FileIo.GetFileAttributeData(path, out data, out win32Error) )
				throw new IOException( string.Format(
					"Fehler <0x{0:x8}> beim Abfragen des Zeitpunktes der Erstellung", win32Error ) );

			return data.CreationTime;
		}

		/// <summary>
		/// Liefert den Zeitpunkt der letzten Zugriffes auf eine Datei.
		/// </summary>
		public static DateTime GetLastAccessTime( string path )
		{
			// Same error handling as GetCreationTime: a hex code in a generic IOException.
			CheckFilename( path );

			int win32Error;
			Native.WinApi.Win32FileAttributeData data;
			if ( !FileIo.GetFileAttributeData(path, out data, out win32Error) )
				throw new IOException( string.Format(
					"Fehler <0x{0:x8}> beim Abfragen des Zeitpunktes des letzten Zugriffs", win32Error ) );

			return data.LastAccessTime;
		}

		/// <summary>
		/// Liefert den Zeitpunkt der letzten Veränderung einer Datei.
		/// </summary>
		public static DateTime GetLastWriteTime( string path )
		{
			// Same error handling as GetCreationTime: a hex code in a generic IOException.
			CheckFilename( path );

			int win32Error;
			Native.WinApi.Win32FileAttributeData data;
			if ( !FileIo.GetFileAttributeData(path, out data, out win32Error) )
				throw new IOException( string.Format(
					"Fehler <0x{0:x8}> beim Abfragen des Zeitpunktes des letzten schreibenden Zugriffs", win32Error ) );

			return data.LastWriteTime;
		}

		/// <summary>
		/// Setzt den Zeitpunkt der Erstellung einer Datei.
		/// </summary>
		public static void SetCreationTime( string path, DateTime creationTime )
		{
			// Existence is checked first so a missing file is reported through GetException with
			// its path.
			CheckFilename( path );

			int win32Error;
			if ( !FileIo.Exists(path, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetCreationTime" );
			// The time is passed on as given; any conversion to file time happens inside FileIo.
			if ( !FileIo.SetCreationTime(path, creationTime, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetCreationTime" );
		}

		/// <summary>
		/// Setzt den Zeitpunkt des letzten Zugriffes auf eine Datei.
		/// </summary>
		public static void SetLastAccessTime( string path, DateTime lastAccessTime )
		{
			// Same two-step order as SetCreationTime: existence first, then the set call.
			CheckFilename( path );

			int win32Error;
			if ( !FileIo.Exists(path, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetLastAccessTime" );
			if ( !FileIo.SetLastAccessTime(path, lastAccessTime, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetLastAccessTime" );
		}

		/// <summary>
		/// Setzt den Zeitpunkt der letzten Veränderung einer Datei.
		/// </summary>
		public static void SetLastWriteTime( string path, DateTime lastWriteTime )
		{
			// Same two-step order as SetCreationTime: existence first, then the set call.
			CheckFilename( path );

			int win32Error;
			if ( !FileIo.Exists(path, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetLastWriteTime" );
			if ( !FileIo.SetLastWriteTime(path, lastWriteTime, out win32Error) )
				throw FileIo.GetException( path, win32Error, "FileEx.SetLastWriteTime" );
		}

		/// <summary>
		/// Erstellt einen StreamWriter
		/// </summary>
		/// <param name="path">Dateiname</param>
		public static StreamWriter CreateText( string path )
		{
			// create streamwriter
			return new StreamWriter( new FileStreamEx(path, FileMode.Create, FileAccess.Write, FileShare.Read, DefaultBufferSize) );
		}

		/// <summary>
		/// Erstellt einen StreamReader zum lesen einer Datei
		/// </summary>
		/// <param name="path">Dateiname</param>
		public static StreamReader OpenText( string path )
		{
			// create streamreader
			return new StreamReader( new FileStreamEx(path, FileMode.Open, FileAccess.Read, FileShare.Read, DefaultBufferSize) );
		}

		/// <summary>
		/// Erstellt einen StreamWriter zum Schreiben am Ende einer Datei
		/// </summary>
		/// <param name="path">Dateiname</param>
		public static StreamWriter AppendText( string path )
		{
			// create streamwriter
			return new StreamWriter( new FileStreamEx(path, FileMode.Append, FileAccess.Write, FileShare.Read, DefaultBufferSize) );
		}

		/// <summary>
		/// Create a file
		/// </summary>
		/// <param name="path">filename (C# string)</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx Create( string path )
		{
			// Unlike CreateText, Create checks the read-only attribute before truncating.
			return Create( path, DefaultBufferSize );
		}

		/// <summary>
		/// Create a file
		/// </summary>
		/// <param name="path">filename (C# string)</param>
		/// <param name="buffersize">size of the buffer</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx Create( string path, int buffersize )
		{
			// The same checks as CheckFilename are repeated inline here.
			if ( path == null )
				throw new ArgumentNullException( "path", "Ungültiger Dateiname" );
			if ( path.Trim().Length <= 0 || path.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Dateiname" );

			// check if directory exists
			string dir = Path.GetDirectoryName(path);
			// A bare file name gives an empty directory and is resolved against the current
			// directory.
			if ( dir.Length > 0 && !DirectoryEx.Exists(dir) )
				throw new DirectoryNotFoundException( string.Format(
					"Das Zielverzeichnis <{0}> existiert nicht!", dir ) );

			// check if file exists and if it is readonly
			if ( Exists(path) && (GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly )
				throw new UnauthorizedAccessException( string.Format(
					"Die Datei <{0}> ist schreibgeschützt!", path ) );
			// otherwise just create / overwrite the file
			return new FileStreamEx( path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, buffersize );
		}

		/// <summary>
		/// Open a file
		/// </summary>
		/// <param name="path">filename (C# string)</param>
		/// <param name="mode">file open mode</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx Open( string path, FileMode mode )
		{
			// Exclusive ReadWrite open; a file already open elsewhere makes this fail.
			return new FileStreamEx( path, mode, FileAccess.ReadWrite, FileShare.None );
		}

		/// <summary>
		/// Open a file
		/// </summary>
		/// <param name="path">filename (C# string)</param>
		/// <param name="mode">file open mode</param>
		/// <param name="access">file access</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx Open( string path, FileMode mode, FileAccess access )
		{
			return new FileStreamEx( path, mode, access, FileShare.None );
		}

		/// <summary>
		/// Open a file
		/// </summary>
		/// <param name="path">filename (C# string)</param>
		/// <param name="mode">file open mode</param>
		/// <param name="access">file access</param>
		/// <param name="share">file share</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx Open( string path, FileMode mode, FileAccess access, FileShare share )
		{
			return new FileStreamEx( path, mode, access, share );
		}

		/// <summary>
		/// Open file for reading
		/// </summary>
		/// <param name="path">filename</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx OpenRead( string path )
		{
			// FileShare.Read lets other readers open the file but blocks writers.
			return new FileStreamEx( path, FileMode.Open, FileAccess.Read, FileShare.Read );
		}

		/// <summary>
		/// Open file for writing
		/// </summary>
		/// <param name="path">filename</param>
		/// <returns>a file stream</returns>
		public static FileStreamEx OpenWrite( string path )
		{
			// OpenOrCreate keeps existing content; writing shorter data leaves old bytes at the
			// end.
			return new FileStreamEx( path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None );
		}

		/// <summary>
		/// Rejects null with ArgumentNullException and blank or invalid-character names with
		/// ArgumentException.
		/// </summary>
		private static void CheckFilename( string path )
		{
			if ( path == null )
				throw new ArgumentNullException( "path", "Ungültiger Dateiname" );
			if ( path.Trim().Length <= 0 || path.IndexOfAny(Path.InvalidPathChars) != -1 )
				throw new ArgumentException( "Ungültiger Dateiname" );
		}
	}
}
