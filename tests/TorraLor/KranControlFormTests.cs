/*
 * Drives KranControlForm, built on the running App's controller and either the app's INI or a
 * temporary file, by setting its private sliders and pressing its buttons, then waits for the
 * station to report the resulting speed, direction and function values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// The crane dialog, built as MainForm's Kran button builds it: from host.ini and the connected
	/// layout (shown here without its modal loop).
	/// </summary>
	[Collection("Gui")]
	public class KranControlFormTests
	{
		private const int Br218 = 1000;
		private const int Br89 = 1001;

		/// <summary>
		/// A misspelt field name makes GetField return null, and the GetValue call then throws a
		/// NullReferenceException.
		/// </summary>
		private static T Get<T>(KranControlForm form, string field)
		{
			return (T)typeof(KranControlForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private static KranControlForm Show(App app, global::CalbeDor.INIFile ini)
		{
			// Shown without ShowDialog, so the test's own pumping keeps the message loop running.
			KranControlForm form = new KranControlForm(ini, app.Get<global::CGController.CGControl>("m_ECoSControl"));
			form.Show();
			app.Settle();
			return form;
		}

		[Fact]
		public void AxesDriveTheirLoksAndTheButtonsSwitchAndStop()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					using (KranControlForm form = Show(app, app.Get<global::CalbeDor.INIFile>("m_Ini")))
					{
						ComboBox kran = Get<ComboBox>(form, "m_ComboBox_Kran");
						Assert.Equal(new[] { "Drehkran", "KRAN 2", "KRAN 3", "KRAN 4", "KRAN 5" }, kran.Items.Cast<string>());
						Assert.Equal("Fahrwerk", Get<Label>(form, "m_Label1").Text);
						// The axes of host.ini show their labels as the dialog opens.
						Assert.All(new[] { "m_Label1", "m_Label2", "m_Label3", "m_Label4" }, label => Assert.True(Get<Label>(form, label).Visible, label));

						// AchseX1=B1: BR 218 forwards, function 1 alone of 1-4.
						Get<TrackBar>(form, "m_TrackBar1").Value = 5;
						// The expected speeds (5 gives 63, 3 gives 37, -4 gives 50) each equal the
						// slider's magnitude times 126/10 with the fraction dropped.
						app.PumpUntilStation(Br218, "speed", "63");
						app.PumpUntilStation(Br218, "func[1]", "1");
						// Read once, not waited for: by the time speed and func[1] have arrived,
						// dir must already be forward.
						Assert.Equal("0", app.Station.GetValue(Br218, "dir"));
						// AchseY1=B2-: reversed, function 2 takes over from 1.
						Get<TrackBar>(form, "m_TrackBar2").Value = 3;
						app.PumpUntilStation(Br218, "speed", "37");
						app.PumpUntilStation(Br218, "dir", "1");
						app.PumpUntilStation(Br218, "func[2]", "1");
						app.PumpUntilStation(Br218, "func[1]", "0");
						// AchseX2=H1: BR 89 backwards.
						Get<TrackBar>(form, "m_TrackBar3").Value = -4;
						app.PumpUntilStation(Br89, "speed", "50");
						app.PumpUntilStation(Br89, "dir", "1");

						// Funktion=H0: BR 89's function 0.
						Button funktion = Get<Button>(form, "m_Button_Funktion");
						// Each click toggles function 0; the button colour is awaited after the
						// station value, since the display follows the reply.
						funktion.PerformClick();
						app.PumpUntilStation(Br89, "func[0]", "1");
						app.PumpUntil(() => funktion.BackColor == Color.LightGreen, "function shown on");
						funktion.PerformClick();
						app.PumpUntilStation(Br89, "func[0]", "0");
						app.PumpUntil(() => funktion.BackColor == Color.LightGray, "function shown off");

						// One Stop must zero both locos; the closing Settle drains pending work
						// before the form and app are disposed.
						Get<Button>(form, "m_Button_Stop").PerformClick();
						app.PumpUntilStation(Br218, "speed", "0");
						app.PumpUntilStation(Br89, "speed", "0");
						app.Settle();
					}
				}
			});
		}

		[Fact]
		public void ACraneWithoutLoksOrAxesDrivesNoneOfThePreviousOnes()
		{
			string path = Path.GetTempFileName();
			// Two cranes: the first has a loco and an axis, the second an axis but no loco.
			File.WriteAllText(path, "[KRAN_1]\r\nNAME=Eins\r\nLokB=BR 218\r\nAchseX1=B1\r\n[KRAN_2]\r\nNAME=Zwei\r\nAchseX1=B1\r\n");
			try
			{
				UiThread.Run(() =>
				{
					using (App app = new App())
					{
						app.Init();
						using (KranControlForm form = Show(app, new global::CalbeDor.INIFile(path)))
						{
							// Moving the second crane's slider must leave BR 218, the first
							// crane's loco, at speed 0.
							Get<ComboBox>(form, "m_ComboBox_Kran").SelectedIndex = 1;
							Get<TrackBar>(form, "m_TrackBar1").Value = 5;
							app.Settle();
							Assert.Equal("0", app.Station.GetValue(Br218, "speed"));
							// KRAN 3 has no axes: Stop resets the hidden slider without a message.
							Get<ComboBox>(form, "m_ComboBox_Kran").SelectedIndex = 2;
							Get<Button>(form, "m_Button_Stop").PerformClick();
							app.Settle();
							// No message box may appear for the crane without axes.
							Assert.Empty(app.Boxes);
						}
					}
				});
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
