/*
 * Writes an INI file into a temporary folder and reads it through INIFile, using section and key
 * names in other cases. It then changes keys with SetKey and reads the file again to check what
 * was saved.
 */
using System.IO;
using CalbeDor;
using TorraLor.Tests.Ralranor;
using Xunit;

namespace TorraLor.Tests.CalbeDor
{
	public class INIFileTests
	{
		[Fact]
		public void ReadsCaseInsensitivelyAndSetKeySaveRoundTrips()
		{
			using (TempFolder temp = new TempFolder())
			{
				string path = temp["host.ini"];
				// The IP value has spaces around it, and the first GetKey expects them trimmed.
				File.WriteAllText(path, "[ECOS]\r\nIP = 127.0.0.1 \r\n\r\n[Kran_1]\r\nLokB=BR 218\r\n");

				INIFile ini = new INIFile(path);
				Assert.Equal("127.0.0.1", ini.GetKey("ecos", "ip", "x"));
				Assert.Equal("x", ini.GetKey("ecos", "port", "x"));

				// Unbuffered: SetKey saves at once; an existing key is replaced, whatever its case.
				Assert.True(ini.SetKey("KRAN_1", "lokb", "BR 89"));
				Assert.True(ini.SetKey("Kran_1", "LokH", "Köf II"));

				INIFile reread = new INIFile(path);
				Assert.Equal(2, reread.Sections.Count);
				Assert.Equal("BR 89", reread.GetKey("Kran_1", "LokB", null));
				Assert.Equal("Köf II", reread.GetKey("kran_1", "lokh", null));
			}
		}
	}
}
