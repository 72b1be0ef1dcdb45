using Ralranor.Native;
using System;
using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Abstract base class for file- and directory informations. 
	/// </summary>
	public abstract class FileSystemInfoEx : MarshalByRefObject
	{
		#region Fields

		//
		// Felder
		//

		/// <summary>
		/// Fully qualified Path.
		/// </summary>
		private string m_FullPath;

		/// <summary>
		/// Original Path.
		/// </summary>
		private string m_OriginalPath;

		/// <summary>
		/// Attribute-Data.
		/// </summary>
		private WinApi.Win32FileAttributeData m_AttributeData;

		/// <summary>
		/// Gültigkeit des Attribute-Data-Structs.
		/// </summary>
		private bool m_AttributeDataValid;

		/// <summary>
		/// Gültigkeit von AttributeDataValid.
		/// </summary>
		private bool m_Valid;

		#endregion Fields

		#region Constructors

		//
		// Konstruktoren
		//

		// Geschützter Konstruktor für abgeleitete Klassen
		protected FileSystemInfoEx()
		{
			m_FullPath = null;
		}

		#endregion Constructors

		#region public properties

		//
		// Öffentliche Eigenschaftsmethoden
		//

		public abstract bool Exists { get; }
		public abstract string Name { get; }

		/// <summary>
		/// Endung.
		/// </summary>
		public string Extension
		{
			get
			{
				return Path.GetExtension(Name);
			}
		}

		/// <summary>
		/// Kompletter Pfad.
		/// </summary>
		public virtual string FullName
		{
			get
			{
				return m_FullPath;
			}
		}

		/// <summary>
		/// Dateiattribute.
		/// </summary>
		public FileAttributes Attributes
		{
			get
			{
				// Attributes are read lazily once and cached; Refresh() or the setter is needed to
				// see external changes.
				Refresh(false);
				// Konnten die Attribute nicht gelesen werden, liefern wir FileAttributes mit allen Bits gesetzt.
				return (AttributeDataValid) ? AttributeData.Attributes : (FileAttributes)(~0);
			}
			set
			{
				int errorCode;
				// After writing, the cache is re-read so the getter reflects the new value.
				if (!FileIo.SetFileAttributes(FullName, value, out errorCode))
				{
					throw FileIo.GetException(FullName, errorCode, "FileSystemInfoEx.set_Attributes");
				}
				Refresh(true);
			}
		}

		/// <summary>
		/// Erstellzeitpunkt der Datei.
		/// </summary>
		public DateTime CreationTime
		{
			get
			{
				Refresh(false);
				// Konnte das Datum nicht gelesen werden, wird DateTime.FromFileTime(0) (01.01.1601) geliefert.
				return AttributeDataValid ? AttributeData.CreationTime : DateTime.FromFileTime(0);
			}
		}

		/// <summary>
		/// Letztes Zugriffdatum.
		/// </summary>
		public DateTime LastAccessTime
		{
			get
			{
				Refresh(false);
				// Konnte das Datum nicht gelesen werden, wird DateTime.FromFileTime(0) (01.01.1601) geliefert.
				return AttributeDataValid ? AttributeData.LastAccessTime : DateTime.FromFileTime(0);
			}
		}

		/// <summary>
		/// Letztes Schreibdatum.
		/// </summary>
		public DateTime LastWriteTime
		{
			get
			{
				Refresh(false);
				// Konnte das Datum nicht gelesen werden, wird DateTime.FromFileTime(0) (01.01.1601) geliefert.
				return AttributeDataValid ? AttributeData.LastWriteTime : DateTime.FromFileTime(0);
			}
		}

		#endregion public properties

		#region protected properties

		protected string FullPath
		{
			get
			{
				return m_FullPath;
			}
			set
			{
				m_FullPath = value;
			}
		}

		protected string OriginalPath
		{
			get
			{
				return m_OriginalPath;
			}
			set
			{
				m_OriginalPath = value;
			}
		}

		protected WinApi.Win32FileAttributeData AttributeData
		{
			get
			{
				return m_AttributeData;
			}
		}

		protected bool AttributeDataValid
		{
			get
			{
				return m_AttributeDataValid;
			}
		}
		#endregion protected properties

		#region public methods

		//
		// Öffentliche Methoden
		//

		/// <summary>
		/// Löscht das Objekt im Dateisystem.
		/// </summary>
		public abstract void Delete();

		/// <summary>
		/// Frischt das Datei-Objekt auf, die Attribute werden erneut vom Dateisystem gelesen.
		/// </summary>
		public void Refresh()
		{
			Refresh (true);
		}

		/// <summary>
		/// Datei-Objekt auffrischen.
		/// </summary>
		/// <param name="force">
		/// false, um erneutes Auslesen der Attribute zu vermeiden, wenn bereits die Attribute gelesen wurden.
		/// true, um erneutes Auslesen der Attribute zu erzwingen.
		/// </param>
		internal void Refresh (bool force)
		{
			// m_Valid means an attempt was made, not that it succeeded; a failed read is also
			// cached until forced.
			if (!m_Valid || force)
			{
				int errorCode;
				// A false result leaves AttributeDataValid false, which getters turn into all-bits
				// attributes or the FILETIME 0 date.
				m_AttributeDataValid = FileIo.GetFileAttributeData (FullName, out m_AttributeData, out errorCode);
				m_Valid = true;
			}
		}

		#endregion public methods

		#region protected methods

		//
		// Interne Methoden
		//

		internal virtual void OnRefresh()
		{
		}

		/// <summary>
		/// Only null and invalid characters are rejected; blank strings pass here, unlike in
		/// DirectoryEx.
		/// </summary>
		internal void CheckPath(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException ("path");
			}
			if (path.IndexOfAny (Path.InvalidPathChars) != -1)
			{
				throw new ArgumentException ("Ungültiger Pfad", "path");
			}
		}
		#endregion protected methods
	}
}
