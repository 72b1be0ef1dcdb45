using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// The jobs of MainForm against the stand-in, through the controls' own events.
	/// </summary>
	[Collection("Gui")]
	public class MainFormTests
	{
		[Fact]
		public void InitFillsBothListsAndEnablesKran()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					Assert.Equal("127.0.0.1", app.Get<Label>("m_Label_IP").Text);
					Assert.False(app.Get<Button>("m_Button_Kran").Enabled);
					app.Init();
					ComboBox loks = app.Get<ComboBox>("m_ComboBox_Lok");
					ComboBox schalt = app.Get<ComboBox>("m_ComboBox_Schalt");
					Assert.Equal(new[] { "BR 218 (18)", "BR 89 (24)", "Köf II (3)" }, new[] { loks.GetItemText(loks.Items[0]), loks.GetItemText(loks.Items[1]), loks.GetItemText(loks.Items[2]) });
					Assert.Equal(5, schalt.Items.Count);
					Assert.True(app.Get<Button>("m_Button_Kran").Enabled);
					Assert.Empty(app.Boxes);
				}
			});
		}
	}
}
