using System;
using System.Reflection;
using OpenNETCF.Diagnostics;
using Ralranor.WindowsCE;
using Ralranor.ExceptionBase;
using Ralranor;

namespace Ralranor.Reflection
{
	/// <summary>
	/// Ausnahmenotifizierung von AssemblyInfo
	/// </summary>
	public class AssemblyInfoException : RalranorException
	{
		public AssemblyInfoException(string message, string source, Exception innerException) : base(message, source, innerException)
		{
		}
		public AssemblyInfoException(string message, string source) : this(message, source, null)
		{
		}
	}

	/// <summary>
	/// AssemblyInfo
	/// </summary>
	public class AssemblyInfo
	{
		private bool							m_Debug;
		private bool							m_Native;
		private FileVersionInfo					m_FileVersionInfo;
		private int								m_Revision = -1;		
	
	
		private AssemblyInfo(string path, Assembly assembly)
		{
			Fill(path, assembly);		
		}

		public int Revision
		{
			get {return m_Revision;}
		}

		public bool IsDebug
		{
			get {return m_Debug;}
		}

		public bool IsNative
		{
			get {return m_Native;}
		}

		public FileVersionInfo FileNativeVersionInfo
		{
			get {return m_FileVersionInfo;}
		}
		

		/// <summary>
		/// AssemblyInfo holen
		/// </summary>
		/// <param name="path">Assembly-Pfad</param>
		/// <returns>AssemblyInfo</returns>
		public static AssemblyInfo GetAssemblyInfo(string path)
		{
			Assembly assembly = null;
			try
			{ 
				assembly = Assembly.LoadFrom(path); 
			}
			catch
			{
			}
				
			return new AssemblyInfo(path, assembly);
		}

        /// <summary>
        /// AssemblyInfo holen
        /// </summary>
        /// <param name="assembly">Assembly</param>
        /// <returns>AssemblyInfo</returns>
        public static AssemblyInfo GetAssemblyInfo(Assembly assembly)
        {
            return new AssemblyInfo(new Uri(assembly.GetName().CodeBase).LocalPath, assembly);
        }

		/// <summary>
		/// AssemblyInfo-String
		/// </summary>
		/// <returns>AssemblyInfo-String</returns>
        public override string ToString()
		{
			return string.Format("{0}{1}", Revision >= 0 ? Revision.ToString() : "?", IsDebug ? "D" : "R");
		}


		/// <summary>
		/// AssemblyInfo tätigen
		/// </summary>
		/// <param name="path">Assembly-Pfad</param>
		/// <param name="assembly">Assembly</param>
		private void Fill(string path, Assembly assembly)
		{
			try
			{
				// Klasse holen
				Type assemblyVersionInfoType = assembly.GetType("Ralranor.AssemblyVersionInfo");
				if (assemblyVersionInfoType != null)
				{
					// Revision
					try
					{
						object value = assemblyVersionInfoType.GetProperty("Revision", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty).GetValue(null, null);
						if (value is int)
						{
							if ((int) value >= 0)
								m_Revision = (int) value;
							else
								m_Revision = -1;
						}
					}
					catch
					{
					}

					// IsDebug
					try
					{
						object value = assemblyVersionInfoType.GetProperty("IsDebug", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty).GetValue(null, null);
						if (value is bool)
							m_Debug = (bool) value;
					}
					catch
					{
					}
				}
			}
			catch
			{
				// Native-Version
				m_Native = true;
			}

			// Dateiversion
			try
			{
				using(PowerOffLock poLock = new PowerOffLock("AssemblyInfo.Fill"))
						m_FileVersionInfo = FileVersionInfo.GetVersionInfo(path);
			}
			catch 
			{				
			}
		}

	}
}
