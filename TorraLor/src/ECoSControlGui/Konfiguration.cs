/*
 * Wraps one registry key that is opened writable, or created if it does not exist, under a base
 * key; a null base key means Registry.LocalMachine. Five child configurations for the fixed
 * subkeys Windows, Lok, Schaltartikel, S88 and Verbindung are built on first access and cached.
 * The typed getters accept either a native registry type or a string and fall back to a default.
 * SetValue writes straight through to the key.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ECoSControlGui
{
	#region public class Konfiguration

	/// <summary>
	/// Klasse, die das Lesen und Schreiben von Konfigurationsdaten aus / in die Registry ermöglicht
	/// </summary>
	public class Konfiguration
	{
		/// <summary>
		/// The key every getter and SetValue reads or writes; the constructor sets it and it is
		/// never reassigned.
		/// </summary>
		RegistryKey m_RootKey = null;
		/// <summary>
		/// Caches for the child configurations: each one is created on first access of its property
		/// and returned unchanged after that.
		/// </summary>
		Konfiguration m_KonfigWindows = null;
		Konfiguration m_KonfigLok = null;
		Konfiguration m_KonfigSchaltartikel = null;
		Konfiguration m_KonfigS88 = null;
		Konfiguration m_KonfigVerbindung = null;

		public RegistryKey RootKey
		{
			get	{return m_RootKey; }
		}

		public Konfiguration KonfigWindows
		{
			get
			{
				if (m_KonfigWindows == null)
					m_KonfigWindows = new Konfiguration(RootKey, "Windows");

				return m_KonfigWindows;
			}
		}

		public Konfiguration KonfigLok
		{
			get
			{
				if (m_KonfigLok == null)
					m_KonfigLok = new Konfiguration(RootKey, "Lok");

				return m_KonfigLok;
			}
		}

		public Konfiguration KonfigSchaltartikel
		{
			get
			{
				if (m_KonfigSchaltartikel == null)
					m_KonfigSchaltartikel = new Konfiguration(RootKey, "Schaltartikel");

				return m_KonfigSchaltartikel;
			}
		}


		public Konfiguration KonfigS88
		{
			get
			{
				if (m_KonfigS88 == null)
					m_KonfigS88 = new Konfiguration(RootKey, "S88");

				return m_KonfigS88;
			}
		}

		public Konfiguration KonfigVerbindung
		{
			get
			{
				if (m_KonfigVerbindung == null)
					m_KonfigVerbindung = new Konfiguration(RootKey, "Verbindung");

				return m_KonfigVerbindung;
			}
		}

		public object GetValue(string identifier, object def)
		{
			return RootKey.GetValue(identifier, def);
		}

		/// <summary>
		/// Only a stored bool, or a string equal to "TRUE" in any case, gives true. A missing value
		/// reads as false, and so does any other type, such as an int.
		/// </summary>
		public bool GetValueBoolean(string identifier)
		{
			object obj = RootKey.GetValue(identifier, false);

			if (obj is bool)
				return (bool)obj;
			else if (obj is string)
				if (((string)obj).ToUpper() == "TRUE")
					return true;

			return false;
		}

		/// <summary>
		/// def is returned only when the value is absent. A value that is present but of another
		/// type gives false, not def.
		/// </summary>
		public bool GetValueBoolean(string identifier, bool def)
		{
			object obj = RootKey.GetValue(identifier, def);

			if (obj is bool)
				return (bool)obj;
			else if (obj is string)
				if (((string)obj).ToUpper() == "TRUE")
					return true;

			return false;
		}

		/// <summary>
		/// A value that exists but is not a string, such as a DWORD, gives def.
		/// </summary>
		public string GetValueString(string identifier, string def)
		{
			object obj = RootKey.GetValue(identifier, def);

			if (obj is string)
				return obj.ToString();

			return def;
		}

		/// <summary>
		/// A string is parsed with DateTime.Parse. An unparsable string throws to the caller; any
		/// type other than string or DateTime gives def.
		/// </summary>
		public DateTime GetValueDateTime(string identifier, DateTime def)
		{
			object obj = RootKey.GetValue(identifier, def);

			if (obj is string)
				return DateTime.Parse(obj.ToString());
			else if (obj is DateTime)
				return (DateTime)obj;

			return def;
		}


		/// <summary>
		/// A DWORD comes back as int and is returned as is. A string is parsed, so "12" gives 12
		/// and "abc" gives def. Any other type gives def.
		/// </summary>
		public int GetValueInt(string identifier, int def)
		{
			object obj = RootKey.GetValue(identifier, def);

			if (obj is int)
				return (int)obj;

			if (obj is string)
			{
				int ir = 0;
				try
				{
					ir = int.Parse((string)obj);
				}
				catch
				{
					ir = def;
				}

				return ir;
			}

			return def;
		}

		public void SetValue(string identifier, object val)
		{
			RootKey.SetValue(identifier, val);
		}

		/// <summary>
		/// Tries to open the subkey writable and creates it only if that open returns null, so an
		/// existing subkey keeps its values.
		/// </summary>
		public Konfiguration(RegistryKey baseKey, string subKeyName)
		{
			if (baseKey == null)
				baseKey = Registry.LocalMachine;

			m_RootKey = baseKey.OpenSubKey(subKeyName, true);

			if (m_RootKey==null)
				m_RootKey = baseKey.CreateSubKey(subKeyName);
		}
	}

	#endregion
}
