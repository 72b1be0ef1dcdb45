/*
 * Holds the global system settings, which are a set of directory paths and an admin password list,
 * and keeps one cached instance that Current loads on first access and Invalidate drops. Every
 * directory exists as a production value and a test value. The public properties pick one of the
 * pair through TestEnvironment, which is true only while an indicator file exists at a fixed root
 * path, so creating or deleting that file switches every path and the configuration file name at
 * once. Load reads the configuration from the root first, then tries to read it again from the
 * ConfigDirectory that the first copy names.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using Ralranor.Configuration;
using Ralranor.Reflection;
using Ralranor.Localization;
using Ralranor.Io;

namespace Ralranor
{
	/// <summary>
	/// Globale Konfigurationsdaten
	/// </summary>
	public class ConfigGlobal : ConfigBase
	{
		/// <summary>
		/// Fixed configuration format version, reported through the Version property.
		/// </summary>
		private const int ConfigGlobalVersion = 0;
		/// <summary>
		/// Absolute path at the root of the file system; only the existence of this file counts,
		/// not its content.
		/// </summary>
		private const string TestEnvironmentIndicatorFullFilename = @"\testenvironment.ralranor";

		/// <summary>
		/// Each directory below is stored twice, as a production value and a test value; the
		/// private Prod/Test properties carry the ObjectIoInfo attributes, and the public
		/// properties choose one of the pair.
		/// </summary>
		private string		m_TempDirectory;
		private string		m_ConfigDirectoryProd;
		private string		m_ConfigDirectoryTest;
		private string		m_ApplicationDirectoryProd;
		private string		m_ApplicationDirectoryTest;
		private string		m_DataDirectoryProd;
		private string		m_DataDirectoryTest;
		private string		m_DataOutDirectoryProd;
		private string		m_DataOutDirectoryTest;
		private string		m_MirrorDirectoryProd;
		private string		m_MirrorDirectoryTest;
		private string		m_BackupDirectoryProd;
		private string		m_BackupDirectoryTest;
		/// <summary>
		/// Holds string elements and is marked for encryption by its ObjectIoInfo attribute.
		/// </summary>
		private ArrayList	m_AdminPasswordList;

		// 
		// Static-Felder
		// 
		private static ConfigGlobal m_CurrentInstance = null;


		public override ConfigBase Load()
		{
			// The first read uses the file name built for the root directory, because the
			// configured directory is only known once a copy has been loaded; an exception here is
			// not caught and leaves Load.
			ConfigGlobal tempConfig = (ConfigGlobal) Load(CreateFilename(@"\"));
			try
			{
				// The second read comes from the directory that the first copy names; if that
				// directory is unset, the file cannot be read, or anything else throws, the first
				// copy is returned instead.
				tempConfig = (ConfigGlobal) Load(CreateFilename(tempConfig.ConfigDirectory));
			}
			catch
			{
			}

			return tempConfig;
		}


		/// <summary>
		/// Konfigurationsdaten invalidieren
		/// </summary>
		public override void Invalidate()
		{
			// Only the static cache is cleared, so the next read of Current loads a fresh
			// instance, while references already handed out keep their old values.
			m_CurrentInstance = null;
		}


		protected override bool OnConfigurationFileNotExisting()
		{
			// Reports false to the base class for the case of a missing configuration file.
			return false;
		}

		/// <summary>
		/// Version
		/// </summary>
		public override int Version
		{
			get {return ConfigGlobalVersion;}
		}

		/// <summary>
		/// Konfigurationsname
		/// </summary>
		public override string Name
		{
			get {return "Global";}
		}

		/// <summary>
		/// Lesbarer Konfigurationsname
		/// </summary>
		public override string ReadableName
		{
			get {return Resource.GetString("Systemeinstellungen");}
		}

		/// <summary>
		/// Aktuelles Exemplar zurückholen bzw. setzen;
		/// </summary>
		public static ConfigGlobal Current
		{
			get
			{
				// Loads lazily on first access; if Load returns something that is not a
				// ConfigGlobal, the cast yields null and the next access tries again.
				if (m_CurrentInstance == null)
					m_CurrentInstance = new ConfigGlobal().Load() as ConfigGlobal;
				return m_CurrentInstance;
			}
			// Installs an instance directly into the cache without going through Load.
			set {m_CurrentInstance = value;}
		}

		/// <summary>
		/// Dateiname
		/// </summary>
		protected override string Filename 
		{
			get 
			{
				// Follows ConfigDirectory, so the file name changes with TestEnvironment and
				// throws while that directory is unset outside an import.
				return CreateFilename(ConfigDirectory);
			}
		}

		/// <summary>
		/// Temporäre Verzeichnis
		/// </summary>
		[ObjectIoInfo("TempDirectory")] 
		public string TempDirectory
		{
			get 
			{
				// An unset value throws unless an import is running, so the loader can touch the
				// property while the field is still null; other callers get either a value or a
				// ConfigException.
				if (m_TempDirectory == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_TempDirectory");
				return m_TempDirectory;
			}
			set 
			{
				// In ReadOnly mode the assignment is dropped without any exception; otherwise
				// Edited records the change.
				if (!ReadOnly)
				{
					m_TempDirectory = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Verzeichnis der Konfigurationsdateien
		/// </summary>
		public string ConfigDirectory
		{
			get
			{
				// TestEnvironment checks the file system on every call, so the same instance can
				// return the test value now and the production value after the indicator file
				// appears or disappears.
				if (!TestEnvironment)
					return ConfigDirectoryProd;
				return ConfigDirectoryTest;
			}
			set
			{
				// Writes go to the same variant the getter reads, so setting a value in test mode
				// leaves the production value untouched, and the reverse.
				if (TestEnvironment)
					ConfigDirectoryTest = value;
				else
					ConfigDirectoryProd = value;
			}
		}

		/// <summary>
		/// Verzeichnis der Konfigurationsdateien (produktiv)
		/// </summary>
		[ObjectIoInfo("ConfigDirectoryProd")] 
		private string ConfigDirectoryProd
		{
			get 
			{
				if (m_ConfigDirectoryProd == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_ConfigDirectoryProd");
				return m_ConfigDirectoryProd;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_ConfigDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Verzeichnis der Konfigurationsdateien (Testumgebung)
		/// </summary>
		[ObjectIoInfo("ConfigDirectoryTest")] 
		private string ConfigDirectoryTest
		{
			get 
			{
				if (m_ConfigDirectoryTest == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_ConfigDirectoryTest");
				return m_ConfigDirectoryTest;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_ConfigDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Applikation
		/// </summary>
		public string ApplicationDirectory
		{
			get
			{
				if (!TestEnvironment)
					return ApplicationDirectoryProd;
				return ApplicationDirectoryTest;
			}
			set
			{
				if (TestEnvironment)
					ApplicationDirectoryTest = value;
				else
					ApplicationDirectoryProd = value;
			}
		}

		/// <summary>
		/// Applikation (produktiv)
		/// </summary>
		[ObjectIoInfo("ApplicationDirectoryProd")] 
		private string ApplicationDirectoryProd
		{
			get 
			{
				if (m_ApplicationDirectoryProd == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_ApplicationDirectoryProd");
				return m_ApplicationDirectoryProd;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_ApplicationDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Applikation (Testumgebung)
		/// </summary>
		[ObjectIoInfo("ApplicationDirectoryTest")] 
		private string ApplicationDirectoryTest
		{
			get 
			{
				if (m_ApplicationDirectoryTest == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_ApplicationDirectoryTest");
				return m_ApplicationDirectoryTest;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_ApplicationDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Datenverzeichnis
		/// </summary>
		public string DataDirectory
		{
			get
			{
				if (!TestEnvironment)
					return DataDirectoryProd;
				return DataDirectoryTest;
			}
			set
			{
				if (TestEnvironment)
					DataDirectoryTest = value;
				else
					DataDirectoryProd = value;
			}
		}

		/// <summary>
		/// Datenverzeichnis (produktiv)
		/// </summary>
		[ObjectIoInfo("DataDirectoryProd")] 
		private string DataDirectoryProd
		{
			get 
			{
				if (m_DataDirectoryProd == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_DataDirectoryProd");
				return m_DataDirectoryProd;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_DataDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Datenverzeichnis (Testumgebung)
		/// </summary>
		[ObjectIoInfo("DataDirectoryTest")] 
		private string DataDirectoryTest
		{
			get 
			{
				if (m_DataDirectoryTest == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_DataDirectoryTest");
				return m_DataDirectoryTest;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_DataDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Datenausgabeverzeichnis
		/// </summary>
		public string DataOutDirectory
		{
			get
			{
				if (!TestEnvironment)
					return DataOutDirectoryProd;
				return DataOutDirectoryTest;
			}
			set
			{
				if (TestEnvironment)
					DataOutDirectoryTest = value;
				else
					DataOutDirectoryProd = value;
			}
		}

		/// <summary>
		/// Datenausgabeverzeichnis (produktiv)
		/// </summary>
		[ObjectIoInfo("DataOutDirectoryProd")] 
		private string DataOutDirectoryProd
		{
			get 
			{
				if (m_DataOutDirectoryProd == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_DataOutDirectoryProd");
				return m_DataOutDirectoryProd;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_DataOutDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Datenausgabeverzeichnis (Testumgebung)
		/// </summary>
		[ObjectIoInfo("DataOutDirectoryTest")] 
		private string DataOutDirectoryTest
		{
			get 
			{
				if (m_DataOutDirectoryTest == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_DataOutDirectoryTest");
				return m_DataOutDirectoryTest;
			}
			set 
			{
				if (!ReadOnly)
				{
					m_DataOutDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Mirrorverzeichnis
		/// </summary>
		public string MirrorDirectory
		{
			get
			{
				if (!TestEnvironment)
					return MirrorDirectoryProd;
				return MirrorDirectoryTest;
			}
			set
			{
				if (TestEnvironment)
					MirrorDirectoryTest = value;
				else
					MirrorDirectoryProd = value;
			}
		}

		/// <summary>
		/// Mirrorverzeichnis (produktiv)
		/// </summary>
		[ObjectIoInfo("MirrorDirectoryProd")] 
		private string MirrorDirectoryProd
		{
			// Unlike the other directories, the mirror and backup paths have no null check and may
			// be returned as null, so callers must handle an unset value.
			get {return m_MirrorDirectoryProd;}
			set 
			{
				if (!ReadOnly)
				{
					m_MirrorDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Mirrorverzeichnis (Testumgebung)
		/// </summary>
		[ObjectIoInfo("MirrorDirectoryTest")] 
		private string MirrorDirectoryTest
		{
			get {return m_MirrorDirectoryTest;}
			set 
			{
				if (!ReadOnly)
				{
					m_MirrorDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Backupverzeichnis
		/// </summary>
		public string BackupDirectory
		{
			get
			{
				if (!TestEnvironment)
					return BackupDirectoryProd;
				return BackupDirectoryTest;
			}
			set
			{
				if (TestEnvironment)
					BackupDirectoryTest = value;
				else
					BackupDirectoryProd = value;
			}
		}

		/// <summary>
		/// Backupverzeichnis (produktiv)
		/// </summary>
		[ObjectIoInfo("BackupDirectoryProd")] 
		private string BackupDirectoryProd
		{
			get {return m_BackupDirectoryProd;}
			set 
			{
				if (!ReadOnly)
				{
					m_BackupDirectoryProd = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Backupverzeichnis (Testumgebung)
		/// </summary>
		[ObjectIoInfo("BackupDirectoryTest")] 
		private string BackupDirectoryTest
		{
			get {return m_BackupDirectoryTest;}
			set 
			{
				if (!ReadOnly)
				{
					m_BackupDirectoryTest = value;
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Testumgebung ja/nein
		/// </summary>
		public bool TestEnvironment
		{
			get
			{
				// Each read is a fresh existence check on the indicator path; nothing is cached.
				return FileEx.Exists(TestEnvironmentIndicatorFullFilename);
			}
			set
			{
				if (!ReadOnly)
				{
					// Wert setzen
					try
					{
						// True creates the indicator file holding a single zero byte, and false
						// deletes it; afterwards the getter is read again, and a mismatch also
						// throws.
						if (value)
						{
							using(FileStreamEx fileStream = FileEx.Create(TestEnvironmentIndicatorFullFilename))
								fileStream.WriteByte(0);
						}
						else
							FileEx.Delete(TestEnvironmentIndicatorFullFilename);
					}
					catch (Exception ex)
					{
						// The underlying I/O exception is kept as the inner exception.
						throw new ConfigException("Fehler beim Setzen des Umgebungstyps", "ConfigGlobal.set_TestEnvironment", ex);
					}					

					// Wert überprüfen
					if (TestEnvironment != value)
						throw new ConfigException("Umgebungstyp fehlerhaft gesetzt", "ConfigGlobal.set_TestEnvironment");

					// Config ist nun gesetzt
					Edited = true;
				}
			}
		}

		/// <summary>
		/// Passwortliste
		/// </summary>
		[ObjectIoInfo("AdminPasswordList", typeof(string), ObjectIoInfoAttribute.EncryptObject.Yes)] 
		public ArrayList AdminPasswordList
		{
			get
			{
				// Same rule as the directories: null is returned only while an import is running.
				if (m_AdminPasswordList == null && !ImportRunning)
					throw new ConfigException("Wert nicht gesetzt", "ConfigGlobal.get_AdminPasswordList");
				return m_AdminPasswordList;
			}
			set
			{
				if (!ReadOnly)
				{
					m_AdminPasswordList = value;
					Edited = true;
				}
			}
		}
	}
}
