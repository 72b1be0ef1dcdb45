using Xunit;

namespace TorraLor.Tests
{
	public class ControlGuiConstTests
	{
		[Fact]
		public void AboutTextIsOrderedLinesWithBlankLinesAsEmptyStrings()
		{
			// There is one entry per line, and blank lines are kept as empty strings rather than
			// dropped.
			string[] lines = ControlGuiConst.Const.AboutText;

			Assert.Equal("Sie benutzen eine Vorab-Version.", lines[0]);
			Assert.Equal("", lines[2]);
			Assert.Equal("", lines[3]);
			Assert.StartsWith("Copyright", lines[lines.Length - 1]);
			Assert.Equal(17, lines.Length);
		}
	}
}
