/*
 * Reads AssemblyInfo for the Ralranor assembly by file path and by Assembly object and compares
 * revision, build flags and ToString text, which puts an R after the revision. The test assembly
 * and a file that is no assembly then show the fallbacks.
 */
using System.IO;
using Ralranor.Reflection;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class AssemblyInfoTests
	{
		[Fact]
		public void VersionsOfAssembliesAndFiles()
		{
			string path = typeof(AssemblyInfo).Assembly.Location;
			AssemblyInfo info = AssemblyInfo.GetAssemblyInfo(path);
			Assert.Equal(9888, info.Revision);
			Assert.False(info.IsDebug);
			Assert.False(info.IsNative);
			Assert.NotNull(info.FileNativeVersionInfo);
			Assert.Equal("9888R", AssemblyInfo.GetAssemblyInfo(typeof(AssemblyInfo).Assembly).ToString());
			Assert.NotNull(AssemblyInfo.GetAssemblyInfo(typeof(AssemblyInfo).Assembly).FileNativeVersionInfo);

			// An assembly without Ralranor.AssemblyVersionInfo has no revision; a file that is no
			// assembly is native.
			Assert.Equal("?R", AssemblyInfo.GetAssemblyInfo(typeof(AssemblyInfoTests).Assembly).ToString());
			info = AssemblyInfo.GetAssemblyInfo(Path.Combine(Path.GetDirectoryName(path), "libcoredll.so"));
			Assert.True(info.IsNative);
			// Revision gives -1 for the native file, while ToString printed "?" for the assembly
			// whose revision is unknown.
			Assert.Equal(-1, info.Revision);
		}
	}
}
