/*
 * Checks that German keys are translated through the embedded resource table, that missing or
 * empty entries are logged to a file, and that raw embedded resources can be read. xUnit makes a
 * new instance for each test, so each test gets its own TempFolder.
 */
using System;
using System.IO;
using Ralranor.Io;
using Ralranor.Localization;
using Ralranor.Resources;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// Resource.GetString and ResourceHelper read this test assembly's embedded
	/// "Ralranor.Language.resources" (Ralranor/Language.resx).
	/// </summary>
	public class ResourceTests : IDisposable
	{
		private readonly TempFolder m_Temp = new TempFolder();

		public void Dispose()
		{
			// Resource's switches are static and shared by every test in the process, so they are
			// turned off again here; otherwise a later test would translate and log.
			Resource.Enabled = false;
			Resource.LogMissingResourceStrings = false;
			Resource.LogFilename = null;
			m_Temp.Dispose();
		}

		[Fact]
		public void ResourceTranslatesWhenEnabledAndLogsMissingStrings()
		{
			// While Enabled is false, GetString hands back the key unchanged.
			Assert.Equal("Systemeinstellungen", Resource.GetString("Systemeinstellungen"));

			Resource.Enabled = true;
			Resource.LogMissingResourceStrings = true;
			Resource.LogFilename = m_Temp["missing.txt"];
			Assert.Equal("System settings", Resource.GetString("Systemeinstellungen"));
			// An entry that is present but empty gives "" and is logged as "was Empty". A key with
			// no entry falls back to the key itself and is logged bare. These make the two lines
			// read below.
			Assert.Equal("", Resource.GetString("Schalter {0}"));
			Assert.Equal("Weiche", Resource.GetString("Weiche"));

			string[] lines = File.ReadAllLines(m_Temp["missing.txt"]);
			Assert.Equal(2, lines.Length);
			Assert.StartsWith("TorraLor.Tests#", lines[0]);
			Assert.EndsWith("#\"Schalter {0} was Empty\"", lines[0]);
			Assert.EndsWith("#\"Weiche\"", lines[1]);
		}

		[Fact]
		public void ResourceHelperReadsAndSavesEmbeddedResources()
		{
			Assert.True(ResourceHelper.ExistsResource("Language.resources"));
			Assert.False(ResourceHelper.ExistsResource("Language.resources", "Andere"));
			Assert.Null(ResourceHelper.GetStream("missing.bin"));

			byte[] data = ResourceHelper.GetData("Language.resources");
			Assert.NotEmpty(data);
			ResourceHelper.SaveAsFile(m_Temp["saved.bin"], "Language.resources");
			Assert.Equal(data, File.ReadAllBytes(m_Temp["saved.bin"]));
		}
	}
}
