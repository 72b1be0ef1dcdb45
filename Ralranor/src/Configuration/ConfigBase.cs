/*
 * Base for configuration objects persisted as XML files. Save writes the object through ObjectIo
 * and an XmlExporter under a Config root, using an RC4 encryptor. Load reads the file back through
 * an XmlImporter and the matching decryptor into an instance of the runtime type, and reports
 * version differences to it. The import callbacks lift ReadOnly and open FileVersion for writing
 * while values are being set.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Ralranor.Io;
using Ralranor.Reflection;
using Ralranor.Security.Cryptography;

namespace Ralranor.Configuration
{
	/// <summary>
	/// Zusammenfassung für ConfigBase.
	/// </summary>
	public abstract class ConfigBase : IObjectIoNotification
	{
		/// <summary>
		/// The same key builds both the encryptor in Save and the decryptor in Load, so a file is
		/// read back with the key that wrote it.
		/// </summary>
		private const string m_CryptKey = "CONFIG_CRYPT_KEY_PLACEHOLDER";	// Key für Schlüsselgenerierung

		private int m_FileVersion = -1;

		protected bool m_Edited = false;
		protected bool m_ImportRunning = false;
		protected bool m_ReadOnly = false;
		private  bool m_ReadOnlySave = false;

		public abstract int Version { get;  }
		public abstract string Name { get;  }
		public abstract string ReadableName { get; } 

		protected abstract string Filename { get;  }


		public bool Edited
		{
			get { return m_Edited; }
			set { m_Edited = value; }
		}

		public bool ReadOnly
		{
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}

		/// <summary>
		/// Exported under the name Version. Its setter throws outside an import, so otherwise the
		/// value changes through Save writing m_FileVersion.
		/// </summary>
		[ObjectIoInfo("Version")]
		private int FileVersion
		{
			get { return m_FileVersion; }
			set
			{
				if (!m_ImportRunning)
					throw new ConfigException("Wert ist schreibgeschützt", "ConfigBase.set_FileVersion");

				m_FileVersion = value;
			}
		}

		/// <summary>
		/// Trims and removes dots, so " My.App " gives "MyApp"; this is used as the export name and
		/// in file names.
		/// </summary>
		protected string ExportableName
		{
			get { return Name.Trim().Replace(".", ""); }
		}

		protected bool ImportRunning
		{
			get { return m_ImportRunning; }
			set { m_ImportRunning = value; }
		}

		public abstract void Invalidate();

		/// <summary>
		/// Wird gerufen, wenn Datei für die Konfiguration nicht vorhanden ist.
		/// </summary>
		/// <returns>
		/// Wenn true zurückgegeben wird, wird diese Instanz als Konfiguration verwendet.
		/// Sonst wird eine Exception geworfen.
		/// </returns>
		protected abstract bool OnConfigurationFileNotExisting();


		/// <summary>
		/// Die Konfiguration wird von vordefinierten Dateiname geladt
		/// </summary>
		public virtual ConfigBase Load()
		{
			return Load(Filename);
		}

		/// <summary>
		/// Die Konfiguration wird von angegebener Datei geladt
		/// </summary>
		/// <param name="source">Quelldatei</param>
		public ConfigBase Load(string source)
		{
			if (source == null || source.Length == 0)
				throw new ConfigException(
					String.Format("Ungültige Quelledatei für <{0}>", GetType().FullName),
					"ConfigBase.Load");

			try
			{
				ConfigBase config;

				// When the file exists, the returned object is the one ObjectIo creates, not this,
				// so callers must use the return value.
				if (FileEx.Exists(source))
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while parsing.
					doc.XmlResolver = null;

					using (FileStreamEx fs = new FileStreamEx(source, FileMode.Open, FileAccess.Read))
						doc.Load(fs);

					Ralranor.Security.Cryptography.RC4Transform d = Ralranor.Security.Cryptography.RC4Transform.CreateDecryptor(m_CryptKey);
					XmlImporter xi = new XmlImporter(doc.DocumentElement);
					ObjectIo io = new ObjectIo(xi, d);

					config = io.Import(GetType(), ExportableName) as ConfigBase;

					// FileVersion holds the value read from the file, and a mismatch lets the new
					// object adapt itself.
					if (config.FileVersion != config.Version)
						config.OnConfigurationVersionChanged(config.FileVersion);
				}
				else
				{
					// Otherwise the subclass decides whether this instance, as it stands, becomes
					// the configuration.
					if (!OnConfigurationFileNotExisting())
						throw new ConfigException("Konfiguration nicht vorhanden", "ConfigBase.Load");

					config = this;
				}

				return config;
			}
			catch (Exception ex)
			{
				// Every failure, including the missing-file exception thrown above, is wrapped in
				// a ConfigException naming the type and the path.
				throw new ConfigException(
					String.Format("Fehler beim Laden der Konfiguration <{0}> aus <{1}>", GetType().FullName, source),
					"ConfigBase.Load", ex);
			}
		}

		/// <summary>
		/// Speicher Konfiguration nach vordefinierter Datei ab.
		/// </summary>
		public virtual void Save()
		{
			Save(Filename);
		}

		/// <summary>
		/// Speicher Konfiguration nach angegebener Datei ab.
		/// </summary>
		/// <param name="target">Zieldatei</param>
		public void Save(string target)
		{
			if (target == null || target.Length == 0)
				throw new ConfigException(
					string.Format("Ungültige Zieldatei für <{0}>", GetType().FullName),
					"ConfigBase.Save");

			try
			{
				// Set before export so the stored Version matches the current code.
				m_FileVersion = Version;

				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.Default.WebName, null));

				XmlElement xmlElement = doc.CreateElement("Config");

				Ralranor.Security.Cryptography.RC4Transform e = Ralranor.Security.Cryptography.RC4Transform.CreateEncryptor(m_CryptKey);
				XmlExporter xe = new XmlExporter(doc, xmlElement);
				ObjectIo io = new ObjectIo(xe, e);
				io.Export(this, ExportableName);

				// The root is attached after export has filled it; FileMode.Create then replaces
				// any existing file.
				doc.AppendChild(xmlElement);

				using (FileStreamEx fs = new FileStreamEx(target, FileMode.Create, FileAccess.Write))
					doc.Save(fs);
			}
			catch (Exception ex)
			{
				throw new ConfigException(
					string.Format("Fehler beim Speichern der Konfiguration <{0}> in <{1}>", GetType().FullName, target),
					"ConfigBase.Save", ex);
			}
		}

		protected string CreateFilename(string directory)
		{
			return Path.Combine(directory, "config." + ExportableName + ".xml");
		}

		protected virtual void SetDefaults()
		{
		}

		protected virtual void OnConfigurationVersionChanged(int fileVersion)
		{
		}

		#region IObjectIoNotification Member

		/// <summary>
		/// ReadOnly is saved and cleared so imported values can be written. OnImportEnd restores it
		/// and also clears Edited, because loaded values are not edits.
		/// </summary>
		public virtual void OnImportStart()
		{
			ImportRunning = true;
			m_ReadOnlySave = ReadOnly;
			ReadOnly = false;
		}

		public virtual void OnImportEnd()
		{
			ReadOnly = m_ReadOnlySave;
			ImportRunning = false;
			Edited = false;
		}

		public virtual void OnExportStart()
		{
		}

		public virtual void OnExportEnd()
		{
		}

		#endregion
	}
}
