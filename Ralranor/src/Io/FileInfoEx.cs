using System;
using System.IO;

namespace Ralranor.Io
{
	#region Class FileInfoEx
	/// <summary>
	/// Stellt Methoden zum Erstellen, Kopieren, Löschen, Verschieben und Öffnen von Dateien bereit.
	/// </summary>
	public sealed class FileInfoEx : FileSystemInfoEx
	{
		#region Konstruktion

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="FileInfoEx" />-Klasse für die angegebenen Datei.
		/// </summary>
		/// <param name="path">Der vollqualifizierte Name der neuen Datei oder die zu umschließende Datei.</param>
		/// <exception cref="ArgumentException"><paramref name="path"/> ist eine leere Zeichenfolge ("") oder enthält nur Leerzeichen, ist null oder enthält ungültige Zeichen.</exception>
		public FileInfoEx(string path)
		{
			// Pfad prüfen
			CheckPath(path);

			// Pfade merken
			OriginalPath = path;
			// OriginalPath keeps the path as given for messages and ToString; FullPath is the
			// resolved path used for all file operations.
			FullPath = Path.GetFullPath(path);
		}

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Ruft einen Wert ab, der angibt, ob eine Datei vorhanden ist.
		/// </summary>
		public override bool Exists
		{
			// Each access refreshes the attributes, so the answer reflects the file system at the
			// time of the call.
			get
			{
				// Zustand aktualisieren
				Refresh(true);

				// Daten gültig?
				if (!AttributeDataValid)
				{
					return false;
				}

				// Verzeichnis vorhanden?
				return (AttributeData.Attributes & FileAttributes.Directory)
						!= FileAttributes.Directory;
			}
		}

		/// <summary>
		/// Ruft den Namen der Datei ab.
		/// </summary>
		public override String Name
		{
			get
			{
				return Path.GetFileName(FullPath);
			}
		}

		/// <summary>
		/// Ruft die Größe der aktuellen Datei in Bytes ab.
		/// </summary>
		public Int64 Length
		{
			get
			{
				// Ungültiger Pfad?
				if (!Exists)
				{
					// Exists already refreshed the data; the second refresh can still leave it
					// invalid, in which case -1 is returned instead of throwing.
					throw new FileNotFoundException(String.Format("Die Datei <{0}> ist nicht vorhanden!", OriginalPath));
				}

				// Daten aktualisieren
				Refresh(false);

				// Daten gültig?
				if (!AttributeDataValid)
				{
					return -1;
				}

				// rückgabe
				return AttributeData.Size;
			}
		}

		/// <summary>
		/// Ruft eine Zeichenfolge ab, die das Verzeichnis kapselt, das der angegebene Pfad darstellt, oder null.
		/// </summary>
		public String DirectoryName
		{
			get
			{
				return Path.GetDirectoryName(FullPath);
			}
		}

		/// <summary>
		/// Ruft eine Instanz des übergeordneten Verzeichnisses ab.
		/// </summary>
		public DirectoryInfoEx Directory
		{
			get
			{
				return new DirectoryInfoEx(DirectoryName);
			}
		}

		#endregion

		#region Öffentliche Methoden

		/// <summary>
		/// Erstellt einen <see cref="StreamReader" />, um aus einer vorhandenen Textdatei zu lesen.
		/// </summary>
		/// <returns>Ein neuer <see cref="StreamReader" />.</returns>
		public StreamReader OpenText()
		{
			return new StreamReader(Open(FileMode.Open, FileAccess.Read, FileShare.Read));
		}

		/// <summary>
		/// Erstellt oder öffnet eine Datei zum Schreiben von UTF-8-codiertem Text.
		/// </summary>
		/// <returns>Ein <see cref="StreamWriter" />, der UTF-8-codierten Text in die Datei schreibt.</returns>
		public StreamWriter CreateText()
		{
			return new StreamWriter(Open(FileMode.Create, FileAccess.Write));
		}

		/// <summary>
		/// Erstellt eine Schreibdatei für eine vorhandene Datei mit UTF-8-Codierung.
		/// </summary>
		/// <returns>Ein <see cref="StreamWriter" />, in den mit UTF-8-Codierung geschrieben werden kann.</returns>
		public StreamWriter AppendText()
		{
			return new StreamWriter(Open(FileMode.Append, FileAccess.Write));
		}

		/// <summary>
		/// Erstellt oder überschreibt eine Datei im angegebenen Pfad.
		/// </summary>
		/// <returns>Ein neuer <see cref="FileStreamEx" /> für die erstellte Datei.</returns>
		public FileStreamEx Create()
		{
			return FileEx.Create(FullPath);
		}

		/// <summary>
		/// Öffnet eine Datei im gewünschten Modus (<see cref="FileMode.Open" />) zum Lesen und Schreiben.
		/// </summary>
		/// <param name="mode">Die zu verwendende <see cref="FileMode" />.</param>
		/// <returns>Eine <see cref="FileStreamEx" />, die die gewünschte Datei im gewünschten Modus öffnet.</returns>
		public FileStreamEx Open(FileMode mode)
		{
			return Open(mode, FileAccess.ReadWrite);
		}

		/// <summary>
		/// Öffnet eine Datei im gewünschten Modus (<see cref="FileMode.Open" />) mit Lese-, Schreib- oder
		/// Lese-/Schreibzugriff.
		/// </summary>
		/// <param name="mode">Die zu verwendende <see cref="FileMode" />.</param>
		/// <param name="access">Eine <see cref="FileAccess" />.</param>
		/// <returns>Eine <see cref="FileStreamEx" />, die die gewünschte Datei im gewünschten Modus öffnet.</returns>
		public FileStreamEx Open(FileMode mode, FileAccess access)
		{
			// Opening without a share mode means FileShare.None, giving exclusive access while the
			// stream is open.
			return Open(mode, access, FileShare.None);
		}

		/// <summary>
		/// Öffnet eine Datei in dem gewünschten Modus (<see cref="FileMode.Open" />) mit Lese-, Schreib- oder
		/// Lese-/Schreibzugriff und die angegebenen Freigabeoptionen.
		/// </summary>
		/// <param name="mode">Eine <see cref="FileMode" />, die den Modus angibt, in dem die Datei geöffnet werden soll.</param>
		/// <param name="access">Eine <see cref="FileAccess" />, die die Zugriffsmethoden für den Dateidatenstrom angibt.</param>
		/// <param name="share">Der Freigabemodus, für den <see cref="FileStreamEx" /> gilt.</param>
		/// <returns>Eine <see cref="FileStreamEx" />, die die gewünschte Datei mit dem gewünschten Modus und die angegebenen Zugriffs- und Freigabeoptionen öffnet.</returns>
		public FileStreamEx Open(FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStreamEx(FullPath, mode, access, share);
		}

		/// <summary>
		/// Öffnet eine vorhandene Datei für den gemeinsamen Lesezugriff.
		/// </summary>
		/// <returns>Ein schreibgeschützter <see cref="FileStreamEx" />.</returns>
		public FileStreamEx OpenRead()
		{
			return Open(FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Öffnet eine vorhandene Datei zur gemeinsamen Verwendung, die nur geschrieben werden kann.
		/// </summary>
		/// <returns>Ein ausschließlich schreibender nicht gepufferter <see cref="FileStreamEx" />-Objekt für die angegebene Datei.</returns>
		public FileStreamEx OpenWrite()
		{
			return Open(FileMode.OpenOrCreate, FileAccess.Write);
		}

		/// <summary>
		/// Löscht die Datei ohne Papierkorb.
		/// </summary>
		public override void Delete()
		{
			// Ungültiger Pfad
			int errorCode;
			// Deleting a file that is not there is a no-op, not an error.
			if (!FileIo.Exists(FullPath, out errorCode))
			{
				return;
			}

			// A directory path is rejected with an access error instead of being deleted as a
			// file.
			if (DirectoryEx.Exists(FullPath))
			{
				throw new UnauthorizedAccessException(String.Format("Der Zugriff auf <{0}> wurde verweigert!", FullPath));
			}

			// Datei löschen
			if (!FileIo.DeleteFile(FullPath, out errorCode))
			{
				throw FileIo.GetException(OriginalPath, errorCode, "FileInfoEx.Delete");
			}
		}

		/// <summary>
		/// Verschiebt eine angegebene Datei zu einem neuen Speicherort und benennt sie in einen Namen um.
		/// </summary>
		/// <param name="destination">Die neue Pfad- und Dateiname der Datei.</param>
		/// <exception cref="ArgumentNullException">Der <paramref name="destination" />ist <see langword="null" />.</exception>
		/// <exception cref="ArgumentException">
		///		<para>Der<paramref name="destination" /> ist ein leere Zeichenfolge ("") oder enthält ausschließlich Leerzeichen.</para>
		///		<para>- oder -</para>
		///		<para><paramref name="destination" />enthält ein ungültiges Zeichen.</para>
		/// </exception>
		/// <exception cref="FileNotFoundException">Die Datei ist nicht vorhanden.</exception>
		public void MoveTo(string destination)
		{
			// Parameterprüfungen
			if (destination == null)
			{
				throw new ArgumentNullException("destination", "Ungültiger Dateiname");
			}
			if (destination.Length <= 0)
			{
				throw new ArgumentException("Ungültiger Dateiname", "destination");
			}

			// Nichts zu tun?
			if (Path.GetFullPath(destination) == FullPath)
			{
				return;
			}

			// Ziel existiert?
			int errorCode;
			// Moves never overwrite; an existing file or directory at the target raises an
			// IOException.
			if (FileIo.Exists(destination, out errorCode)
					|| FileIo.ExistsDirectory(destination, out errorCode))
			{
				throw new IOException();
			}

			// Verschieben
			FileEx.Move(FullPath, destination);

			// Pfad aktualisieren
			OriginalPath = destination;
			FullPath = Path.GetFullPath(destination);
		}

		/// <summary>
		/// Kopiert an einen neuen Speicherort und verwendet einen neuen Dateinamen in den Zielspeicherort.
		/// </summary>
		/// <param name="destination">Der neue Pfad und Dateiname.</param>
		/// <returns>Die kopierte Datei.</returns>
		public FileInfoEx CopyTo(string destination)
		{
			return CopyTo(destination, false);
		}

		/// <summary>
		/// Kopiert den vorhandenen Dateien an einen neuen Speicherort und erlaubt das Überschreiben einer vorhandenen Datei.
		/// </summary>
		/// <param name="destination">Der neue Pfad und Dateiname.</param>
		/// <param name="overwrite">true, wenn die Zieldatei potentiell überschrieben werden kann, ansonsten false.</param>
		/// <returns>Die kopierte Datei.</returns>
		/// <exception cref="ArgumentException">
		///		<para><paramref name="destination" />ist eine leere Zeichenfolge ("") oder enthält ausschließlich Leerzeichen.</para>
		///		<para>- oder -</para>
		///		<para><paramref name="destination" />enthält ein ungültiges Zeichen.</para>
		/// </exception>
		/// <exception cref="IOException">
		///		<para>Die Datei ist bereits vorhanden.</para>
		///		<para>- oder -</para>
		///		<para>Ein Verzeichnis, ein Volume oder eine Netzwerkfreigabe mit dem <paramref name="destination" /> ist schreibgeschützt.</para>
		///		<para>- oder -</para>
		///		<para>Der durch <paramref name="destination" /> angegebene Datenträger ist schreibgeschützt.</para>
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///		<para>Der Pfad in <paramref name="destination" /> ist ungültig (z. B. in einem nicht zugeordneten Laufwerk).</para>
		///		<para>- oder -</para>
		///		<para>Die Datei ist nicht vorhanden.</para>
		/// </exception>
		public FileInfoEx CopyTo(string destination, bool overwrite)
		{
			string destinationFullPath = Path.GetFullPath(destination);

			// Without overwrite, an existing target is left for FileEx.Copy to handle; so is the
			// file itself, which is never deleted as its own target.
			if (overwrite && FileEx.Exists(destination) && String.Compare(destinationFullPath, FullPath, true) != 0)
			{
				FileEx.Delete(destination);
			}

			FileEx.Copy(FullPath, destinationFullPath);

			// The returned object uses the full target path as its original path.
			return new FileInfoEx(destinationFullPath);
		}

		/// <summary>
		/// Gibt den Namen zurück.
		/// </summary>
		/// <returns>Der ursprünglich angegebene Dateipfad.</returns>
		public override string ToString()
		{
			return OriginalPath;
		}

		#endregion
	}
	#endregion
}
