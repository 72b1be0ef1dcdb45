// Stand-in for OpenNETCF.Diagnostics.Process (OpenNETCF Smart Device Framework), written from its
// callers in Ralranor; hands on to System.Diagnostics.Process.
namespace OpenNETCF.Diagnostics
{
	public sealed class Process
	{
		private Process()
		{ }

		/// <summary>
		/// Id of the running process.
		/// </summary>
		public static int GetCurrentProcessID()
		{
			return System.Diagnostics.Process.GetCurrentProcess().Id;
		}
	}
}
