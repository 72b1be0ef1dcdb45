// Stand-in for OpenNETCF.Win32.Registry / RegistryKey (OpenNETCF Smart Device Framework, outside
// code): the members Ralranor's RegistryExporter and RegistryImporter call, handing on to
// Microsoft.Win32 (Mono keeps the registry in files, HKEY_LOCAL_MACHINE under /etc/mono/registry,
// and hands key names back in lower case). Key paths joined with the host's Path.Combine carry
// '/', which is taken as '\', the separator on the device.

namespace OpenNETCF.Win32
{
	/// <summary>
	/// Root keys of the registry.
	/// </summary>
	public sealed class Registry
	{
		/// <summary>
		/// HKEY_LOCAL_MACHINE
		/// </summary>
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);

		private Registry()
		{
		}
	}

	/// <summary>
	/// An open registry key.
	/// </summary>
	public sealed class RegistryKey
	{
		private Microsoft.Win32.RegistryKey m_Key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			m_Key = key;
		}

		private static string KeyPath(string subkey)
		{
			return subkey.Replace('/', '\\');
		}

		/// <summary>
		/// Opens the sub key writable, creating it (and the keys on its path) when missing.
		/// </summary>
		public RegistryKey CreateSubKey(string subkey)
		{
			Microsoft.Win32.RegistryKey key = m_Key.CreateSubKey(KeyPath(subkey));
			return key == null ? null : new RegistryKey(key);
		}

		/// <summary>
		/// Opens an existing sub key; null when it does not exist.
		/// </summary>
		public RegistryKey OpenSubKey(string name, bool writable)
		{
			Microsoft.Win32.RegistryKey key = m_Key.OpenSubKey(KeyPath(name), writable);
			return key == null ? null : new RegistryKey(key);
		}

		public void SetValue(string name, object value)
		{
			m_Key.SetValue(name, value);
		}

		/// <summary>
		/// The value, or null when it does not exist.
		/// </summary>
		public object GetValue(string name)
		{
			return m_Key.GetValue(name);
		}

		public string[] GetValueNames()
		{
			return m_Key.GetValueNames();
		}

		public string[] GetSubKeyNames()
		{
			return m_Key.GetSubKeyNames();
		}

		/// <summary>
		/// Writes pending changes and releases the key.
		/// </summary>
		public void Close()
		{
			m_Key.Close();
		}
	}
}
