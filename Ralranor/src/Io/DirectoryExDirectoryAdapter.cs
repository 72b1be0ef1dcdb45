/*
 * Wraps a directory path string so it can be used through the IDirectory interface, passing each
 * operation to the static DirectoryEx methods and, for recursive file deletion and merging, to
 * DirectoryHelper. The path given at construction is kept as is and is used both as the identity
 * for equality and hashing and as the argument for every file-system call. Most operations catch
 * every exception, log it and report failure through a bool result or a null or empty output
 * instead of throwing. Files and subdirectories built from this object receive the same logger, so
 * a whole tree of adapters logs to one place.
 */
using Ralranor.Log;
using System;
using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Adapter-Klasse für die Klasse DirectoryEx. Adaptiert das Interface IDirectory.
	/// </summary>
	public sealed class DirectoryExDirectoryAdapter : IDirectory, IComparable
	{
		#region Fields

		/// <summary>
		/// Path exactly as passed in, never null or empty after construction; it is not normalized,
		/// so a trailing separator or relative form is kept.
		/// </summary>
		private string m_Name;
		/// <summary>
		/// May stay null until the Logger property is first read.
		/// </summary>
		private ILogger m_Logger;

		#endregion Fields

		#region Constructor

		//
		// Konstruktoren
		//

		public DirectoryExDirectoryAdapter (ILogger logger, string name)
		{
			// Only null and zero length are rejected; a whitespace-only name passes here and is
			// refused later by the DirectoryEx path checks, whose exceptions the operations below
			// catch and log.
			if (name == null)
			{
				throw new ArgumentNullException ("name", "Ungültiger Verzeichnisname");
			}
			if (name.Length <= 0)
			{
				throw new ArgumentException ("Ungültiger Verzeichnisname");
			}
			m_Logger = logger;
			m_Name = name;
		}

		public DirectoryExDirectoryAdapter (string name)
			: this (null, name)
		{
		}

		#endregion Constructor

		#region Helper

		//
		// Hilfsmethoden
		//

		private ILogger Logger
		{
			get
			{
				// The LogNull instance is stored, so later calls and every child adapter built
				// from this one share it.
				if (m_Logger == null)
				{
					m_Logger = new LogNull();
				}
				return m_Logger;
			}
		}

		private static string FormatException(Exception ex)
		{
			return ex.ToString();
		}

		#endregion Helper

		#region Object Overrides

		/// <summary>
		/// Equality compares the names without regard to case.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ((obj == null) || !(obj is DirectoryExDirectoryAdapter))
			{
				return false;
			}

			// Ignores case but not form: "\Temp" equals "\TEMP", while "\Temp\" does not equal
			// "\Temp".
			return (String.Compare(m_Name, ((DirectoryExDirectoryAdapter)obj).m_Name, true) == 0);
		}

		public override int GetHashCode()
		{
			if (m_Name == null)
			{
				return 0;
			}
			// Upper-casing keeps the hash consistent with the case-insensitive Equals.
			return m_Name.ToUpper().GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion Object Overrides

		#region IDirectory

		public IDirectory EffectiveImplementation
		{
			get
			{
				return this;
			}
		}

		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		public string NameWithoutPath
		{
			get
			{
				// For "\Temp\Logs" this gives "Logs"; a name ending in a separator gives an empty
				// string.
				return Path.GetFileName (m_Name);
			}
		}

		#endregion IDirectory

		#region members from IDirectory

		public IFile ConstructFile(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException("filename", "Ungültiger Dateiname");
			}
			if (filename.Trim().Length <= 0)
			{
				throw new ArgumentException("Leerer Dateiname", "filename");
			}
			// If filename is rooted, Path.Combine returns it unchanged, so the file can lie
			// outside this directory.
			return new FileExFileAdapter(Logger, Path.Combine(Name, filename));
		}

		public IDirectory ConstructDirectory(string directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory", "Ungültiger Verzeichnisname");
			}
			if (directory.Trim().Length <= 0)
			{
				throw new ArgumentException("Leerer Verzeichnisname", "directory");
			}
			return new DirectoryExDirectoryAdapter(Logger, Path.Combine(Name, directory));
		}

		public IDirectory GetParentDirectory()
		{
			IDirectory result = null;
			try
			{
				string directory = Path.GetDirectoryName (Name);
				// A null or empty result marks the root, for example "\Temp" yields "\" while "\"
				// yields null.
				if ((directory != null) && (directory.Length > 0))
				{
					result = new DirectoryExDirectoryAdapter (Logger, directory);
				}
			}
			catch (Exception ex)
			{
				// Failures such as invalid path characters are logged and answered with null, the
				// same as for a root.
				result = null;
				Logger.AddFormat(
					LogLevel.Error,
					FormatException(ex),
					"DirectoryExDirectoryAdapter.GetParentDirectory");
			}
			return result;
		}

		public bool Find(out IFile[] files)
		{
			// The pattern "*.*" is handed unchanged to the native search.
			return Find("*.*", out files);
		}

		public bool Find(string mask, out IFile[] files)
		{
			bool success = true;
			try
			{
				// Only entries without the Directory attribute are returned, each combined with
				// this directory into a full path.
				string[] fileNames = DirectoryEx.GetFiles (Name, mask);
				files = new IFile[fileNames.Length];
				for (int i = 0; i < fileNames.Length; i++)
				{
					files[i] = new FileExFileAdapter (Logger, fileNames[i]);
				}
			}
			catch (Exception ex)
			{
				// Callers always get a non-null array, even on failure.
				files = new IFile[0];
				success = false;
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.Find");
			}
			return success;
		}

		public bool Find(out IDirectory[] directories)
		{
			return Find("*.*", out directories);
		}

		public bool Find(string mask, out IDirectory[] directories)
		{
			bool success = true;
			try
			{
				// Only entries carrying the Directory attribute are returned.
				string[] directoryNames = DirectoryEx.GetDirectories (Name, mask);
				directories = new IDirectory[directoryNames.Length];
				for (int i = 0; i < directoryNames.Length; i++)
				{
					directories[i] = new DirectoryExDirectoryAdapter (Logger, directoryNames[i]);
				}
			}
			catch (Exception ex)
			{
				directories = new IDirectory[0];
				success = false;
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.Find");
			}
			return success;
		}

		public bool Exists()
		{
			try
			{
				// DirectoryEx.Exists answers false for a missing path but throws on other errors;
				// those are logged here and also reported as false.
				return DirectoryEx.Exists (Name);
			}
			catch (Exception ex)
			{
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.Exists");
			}
			return false;
		}

		public bool Create()
		{
			bool success = true;
			try
			{
				// Missing parent directories are created first, and an already existing directory
				// counts as success.
				DirectoryEx.CreateDirectory (Name);
			}
			catch (Exception ex)
			{
				success = false;
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.Create");
			}
			return success;
		}

		public bool Delete(bool recursive)
		{
			bool success = true;
			try
			{
				// With recursive false a non-empty directory fails; the exception is logged and
				// false returned.
				DirectoryEx.Delete (Name, recursive);
			}
			catch (Exception ex)
			{
				success = false;
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.Delete");
			}
			return success;
		}

		public bool DeleteFiles()
		{
			// Only files found directly in this directory are deleted; subdirectories and their
			// contents stay.
			return DirectoryHelper.DeleteFiles(this);
		}

		public bool GetFreeSize(out long size)
		{
			// Stays -1 whenever the native call fails or throws.
			size = -1;
			bool success = true;
			try
			{
				ulong FreeBytesAvailableToCaller = 0;
				ulong TotalNumberOfBytes = 0;
				ulong TotalNumberOfFreeBytes = 0;
				success = success && FileIo.GetFreeDiskSpaceEx (Name,
					out FreeBytesAvailableToCaller,
					out TotalNumberOfBytes,
					out TotalNumberOfFreeBytes);
				if (success)
				{
					size = (long)FreeBytesAvailableToCaller;
				}
			}
			catch (Exception ex)
			{
				success = false;
				Logger.Add (LogLevel.Error, FormatException (ex), "DirectoryExDirectoryAdapter.GetFreeSize");
			}
			return success;
		}

		public bool GetVolumeSize(out long size)
		{
			size = -1;
			bool success = true;
			try
			{
				ulong FreeBytesAvailableToCaller = 0;
				ulong TotalNumberOfBytes = 0;
				ulong TotalNumberOfFreeBytes = 0;
				success = success && FileIo.GetFreeDiskSpaceEx(Name,
					out FreeBytesAvailableToCaller,
					out TotalNumberOfBytes,
					out TotalNumberOfFreeBytes);
				if (success)
				{
					size = (long)TotalNumberOfBytes;
				}
			}
			catch (Exception ex)
			{
				success = false;
				Logger.Add(LogLevel.Error, FormatException(ex), "DirectoryExDirectoryAdapter.GetVolumeSize");
			}
			return success;
		}

		public bool GetVolumeBlockSize(out long blockSize)
		{
			blockSize = -1;
			bool success = true;
			try
			{
				long freeSize = 0;
				long freePlusBlockSize = 0;
				//
				// Freien Speicherplatz ermitteln
				//
				success = success && GetFreeSize(out freeSize);
				//
				// Zeitweise angelegtes Objekt zur Ermittlung des freien Speicherplatzes anlegen
				//
				if (success)
				{
					// Writing one byte forces the volume to allocate one block, so the drop in
					// free space between the two measurements is the block size.
					IFile testFile = ConstructFile("gbs-test.ralranor");
					using (Stream strW = testFile.Create()) strW.WriteByte(0);
					//
					// Freien Speicherplatz ermitteln
					//
					success = success && GetFreeSize(out freePlusBlockSize);
					//
					// Zeitweise angelegtes Objekt löschen
					//
					testFile.Delete();
				}
				//
				// Prüfen der Größe
				//
				success = success && ((freeSize >= freePlusBlockSize + 512));
				//
				// Prüfen, ob die Differenz gerade ist
				//
				success = success && (((freeSize - freePlusBlockSize) % 2) == 0);
				//
				// Blockgröße ermitteln
				//
				if (success)
				{
					// Example: 1,048,576 bytes free before and 1,044,480 after gives 4096, which
					// passes the checks for at least 512 and an even difference; a difference of 0
					// (no new block) fails.
					blockSize = freeSize - freePlusBlockSize;
				}
			}
			catch (Exception ex)
			{
				success = false;
				Logger.Add(LogLevel.Error, FormatException(ex), "DirectoryExDirectoryAdapter.GetVolumeBlockSize");
			}
			return success;
		}

		public bool MergeFrom(IDirectory sourceDirectory1, IDirectory sourceDirectory2)
		{
			// This directory is always the destination of the merge.
			return DirectoryHelper.Merge(this, sourceDirectory1, sourceDirectory2);
		}

		public bool MergeFrom(IDirectory sourceDirectory1, IDirectory sourceDirectory2,
			IFileOperationProgressVisitor progressVisitor,
			out MergeResultDetails resultDetails)
		{
			// The caller's visitor is passed through
			// ProgressVisitorSecurityFacade.CreateIfRequiered before DirectoryHelper sees it.
			return DirectoryHelper.Merge (this,
				sourceDirectory1, sourceDirectory2,
				ProgressVisitorSecurityFacade.CreateIfRequiered (progressVisitor),
				out resultDetails);
		}
		#endregion members from IDirectory

		/// <summary>
		/// Implementierung des IComparable-Interface.
		/// Vergleicht das Objekt mit einem anderen Objekt.
		/// </summary>
		/// <param name="obj">Ein zu vergleichendes Objekt.</param>
		/// <returns>
		/// -1, falls sich der Verzeichnisname des zu vergleichenden Objektes von dem aktuellen Objekt unterscheidet.<br/>
		/// 0, falls sich der Verzeichnisname des zu vergleichenden Objektes nicht von dem aktuellen Objekt unterscheidet.
		/// </returns>
		public int CompareTo(object obj)
		{
			// Only -1 or 0 is returned, based on the case-insensitive Equals.
			if (!Equals(obj))
			{
				return -1;
			}
			return 0;
		}
	}
}
