/*
 * Reports a fixed revision parsed from a literal, -1 if parsing fails, and IsDebug false.
 */
namespace Ralranor
{
	internal class AssemblyVersionInfo
	{
		internal static int Revision
		{
			get 
			{
				try
				{
					return int.Parse("9888");
				}
				catch
				{
					return -1;
				}
			}
		}
		
		internal static bool IsDebug
		{
			get
			{
				return false;
			}
		}
	}
}
