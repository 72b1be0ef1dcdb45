// Stand-in for OpenNETCF.Diagnostics.FileVersionInfo (OpenNETCF Smart Device Framework, outside
// code): the member Ralranor's AssemblyInfo calls, handing on to System.Diagnostics, which reads
// the file's version resource.
namespace OpenNETCF.Diagnostics
{
	/// <summary>
	/// Version information of a file.
	/// </summary>
	public sealed class FileVersionInfo
	{
		private System.Diagnostics.FileVersionInfo m_Info;

		private FileVersionInfo(System.Diagnostics.FileVersionInfo info)
		{
			m_Info = info;
		}

		/// <summary>
		/// Reads the version information of a file; throws FileNotFoundException when it is missing.
		/// </summary>
		public static FileVersionInfo GetVersionInfo(string fileName)
		{
			return new FileVersionInfo(System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName));
		}
	}
}
