/*
 * Translates text keys through one ResourceManager per assembly, each reading that assembly's
 * Ralranor.Language resources and kept in a static table. When Enabled is false, when no entry
 * exists, or when the lookup throws, the key itself is returned unchanged. Misses and empty
 * entries can be appended to a log file when LogMissingResourceStrings is on and LogFilename is
 * set.
 */
using System.IO;
using System.Reflection;
using System.Resources;
using System.Collections;
using System.Globalization;
using Ralranor.WindowsCE;
using Ralranor.Io;

namespace Ralranor.Localization
{
	/// <summary>
	/// Resource
	/// </summary>
	public class Resource
	{
		private const string LanguageResourceNamespace = "Ralranor.Language";
		/// <summary>
		/// Keyed by Assembly; entries are added on first use and never removed.
		/// </summary>
		private static Hashtable m_ResourceManagerList = new Hashtable();

		private static CultureInfo	m_CurrentCulture = null;
		private static bool			m_LogMissingResourceStrings = false;
		private static bool			m_Enabled = false;
		private static string		m_LogFilename;


		/// <summary>
		/// Aktuelle Kultur
		/// </summary>
		public static CultureInfo CurrentCulture
		{
			get {return m_CurrentCulture;}
			set {m_CurrentCulture = value;}
		}

		
		/// <summary>
		/// Resource holen
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="culture">Kulturinfos</param>
		/// <param name="assembly">Assembly</param>
		/// <returns>Übersetzter Text falls vorhanden, ansonsten Standardtext</returns>
		public static string GetString(string text, CultureInfo culture, Assembly assembly)
		{
			if (Enabled)
			{
				// Try-Block absichtlich um die Ressource-Manager-Objekt-Erzeugung herum
				// Manche Resourcen existieren nicht, was bei *.Resource.GetString(*) manchmal 
				// sehr schlecht geht...
				try
				{
					// A manager is created only on a cache miss, so each assembly's resources are
					// opened once.
					ResourceManager resManager = m_ResourceManagerList[assembly] as ResourceManager;
					if (resManager == null)
					{
						resManager = new ResourceManager(LanguageResourceNamespace, assembly);
						m_ResourceManagerList.Add(assembly, resManager);
					}

					string resource = null;
					if (resManager != null)
					{
						// Culture fallback order: the explicit argument, then the static
						// CurrentCulture, then the thread's CultureInfo.CurrentCulture.
						if (culture == null)
						{
							if (CurrentCulture != null)
								culture = CurrentCulture;
							else
								culture = CultureInfo.CurrentCulture;
						}
						resource = resManager.GetString(text, culture);
					}
					// An empty entry is returned as the empty string, not as the key, and is only
					// logged with the suffix " was Empty".
					if (resource != null)
					{
						if (resource == "" && LogMissingResourceStrings)
							WriteMissingResourceString(assembly.GetName().Name, culture.Name, text + " was Empty");						
						return resource;
					}
					else
					{
						if (LogMissingResourceStrings)
							WriteMissingResourceString(assembly.GetName().Name, culture.Name, text);
						return text;
					}
				}
				catch
				{
					if (LogMissingResourceStrings)
						WriteMissingResourceString(assembly.GetName().Name, culture.Name, text);
					return text;
				}
			}
			else
				return text;
		}
		public static string GetString(string text, CultureInfo culture)
		{
			// GetCallingAssembly names the assembly of the code that called this overload, so the
			// text is looked up in the caller's own resources.
			return GetString(text, culture, Assembly.GetCallingAssembly());
		}
		public static string GetString(string text)
		{
			return GetString(text, CurrentCulture, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Verwendung der Sprachdatenings
		/// </summary>
		public static bool Enabled
		{
			set {m_Enabled = value;}
			get {return m_Enabled;}
		}

		/// <summary>
		/// Filename für LogMissingResourceStrings
		/// </summary>
		public static string LogFilename
		{
			set {m_LogFilename = value;}
			get {return m_LogFilename;}
		}

		/// <summary>
		/// Nicht vorhandene Resource in Log-Datei schreiben
		/// </summary>
		public static bool LogMissingResourceStrings
		{
			get {return m_LogMissingResourceStrings;}
			set {m_LogMissingResourceStrings = value;}
		}

		/// <summary>
		/// Nicht vorhandene Resource in Log-Datei schreiben
		/// </summary>
		private static void WriteMissingResourceString(string assemblyName, string cultureName, string text)
		{
			try
			{
				// Without a LogFilename nothing is written, even when logging is switched on.
				if (LogFilename != null)
				{
					StreamWriter wr = null;
					try
					{
						//	Logfile nicht vorhanden?
						if (!FileEx.Exists(LogFilename))
							wr = FileEx.CreateText(LogFilename);
						else
							wr = FileEx.AppendText(LogFilename);
						// One line per miss, for example assembly Ralranor, culture de-DE and text
						// Systemeinstellungen give Ralranor#de-DE#"Systemeinstellungen".
						wr.WriteLine(assemblyName + "#" + cultureName + "#\"" + text + "\"");
					}
					catch
					{
					}
					finally
					{
						// The writer is closed even when WriteLine failed, and every error is
						// swallowed so that logging cannot break a lookup.
						if (wr != null)
							wr.Close();
					}
				}
			}
			catch
			{
			}
		}
	}
}
