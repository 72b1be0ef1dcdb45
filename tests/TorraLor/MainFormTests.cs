/*
 * Exercises MainForm through its controls after Init has connected it to the test station: the
 * loco and accessory lists, speed dial, direction, stop and function buttons, accessory and S88
 * buttons, global stop, disconnect, exit and error replies. Most tests change a control, wait with
 * PumpUntilStation for the station to hold the expected value, then wait with PumpUntil for the
 * form to show it, because the display follows the station's report rather than the click. Private
 * controls are reached by name through App.Get, and message boxes are collected in app.Boxes,
 * which several tests expect to stay empty.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// The jobs of MainForm against the stand-in (stubs/ECoS/layout.txt), through the controls'
	/// own events.
	/// </summary>
	[Collection("Gui")]
	public class MainFormTests
	{
		/// <summary>
		/// Loco object ids; the global status object 1, accessories 20000 and 20001 and S88 module
		/// 101 are written inline.
		/// </summary>
		private const int Br218 = 1000;
		private const int Koef = 1002;

		/// <summary>The shown function controls of the current loco, in slot order.</summary>
		private static Control[] FuncButtons(App app)
		{
			// Null slots and hidden controls are dropped, so an index here counts shown controls
			// only.
			return app.Get<object[]>("m_FuncButtons").Cast<Control>().Where(c => c != null && c.Visible).ToArray();
		}

		private static void SelectLok(App app, int index, int functions)
		{
			app.Get<ComboBox>("m_ComboBox_Lok").SelectedIndex = index;
			// The null check comes first because FuncButtons would throw on a missing array; the
			// count then shows the new loco's functions have been loaded.
			app.PumpUntil(() => app.Get<object[]>("m_FuncButtons") != null && FuncButtons(app).Length == functions, "function buttons");
		}

		private static void SelectSchalt(App app, int index)
		{
			app.Get<ComboBox>("m_ComboBox_Schalt").SelectedIndex = index;
			app.Settle();
		}

		[Fact]
		public void InitFillsBothListsAndEnablesKran()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					// Before Init the IP label is already filled and Kran is disabled; Init must
					// enable it without any message box.
					Assert.Equal("127.0.0.1", app.Get<Label>("m_Label_IP").Text);
					Assert.False(app.Get<Button>("m_Button_Kran").Enabled);
					app.Init();
					ComboBox loks = app.Get<ComboBox>("m_ComboBox_Lok");
					ComboBox schalt = app.Get<ComboBox>("m_ComboBox_Schalt");
					// Each loco entry shows a name and a bracketed number; the last one combines
					// two locos.
					Assert.Equal(new[] { "BR 218 (18)", "BR 89 (24)", "Köf II (3)", "BR 218 + BR 89 (0)" }, loks.Items.Cast<object>().Select(loks.GetItemText));
					Assert.Equal(5, schalt.Items.Count);
					// Three of the five accessory entries are ECoSSchaltartikel; index 4 is used
					// later as an S88 module.
					Assert.Equal(3, schalt.Items.OfType<global::CGObjects.ECoSSchaltartikel>().Count());
					Assert.True(app.Get<Button>("m_Button_Kran").Enabled);
					Assert.Empty(app.Boxes);
				}
			});
		}

		[Fact]
		public void ChoosingALokShowsSpeedDirectionAndFunctions()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					// Index 2 is Köf II with four functions, which starts backwards: "<" on
					// yellow, and each function button shows its symbol number.
					SelectLok(app, 2, 4);
					Assert.Equal("<", app.Get<Button>("m_Button_Dir").Text);
					Assert.Equal(Color.Yellow, app.Get<Button>("m_Button_Dir").BackColor);
					Assert.Equal("0", app.Get<TextBox>("m_TextBox_Speed").Text);
					Assert.Equal(new[] { "3", "7", "10", "11" }, FuncButtons(app).Select(b => b.Text));
				}
			});
		}

		[Fact]
		public void TapOnTheDialSetsTheSpeedAndDrawsTheNeedle()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					SelectLok(app, 0, 5);
					PictureBox gauge = app.Get<PictureBox>("m_PictureBox_Gauge");
					// Pixel (107, 80) is white before the tap and black once the needle for speed
					// 63 is drawn through it.
					Assert.Equal(Color.White.ToArgb(), ((Bitmap)gauge.Image).GetPixel(107, 80).ToArgb());
					// The top of the dial is the middle of 0..126.
					App.Raise(gauge, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 107, 0, 0));
					app.PumpUntilStation(Br218, "speed", "63");
					app.PumpUntil(() => app.Get<TextBox>("m_TextBox_Speed").Text == "63", "speed shown");
					app.PumpUntil(() => ((Bitmap)gauge.Image).GetPixel(107, 80).ToArgb() == Color.Black.ToArgb(), "needle drawn");
				}
			});
		}

		[Fact]
		public void MinAndMaxSetTheSpeedRange()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					SelectLok(app, 0, 5);
					// Max gives 126 and Min 0, the ends of the same range the dial's top splits at
					// 63.
					app.Click("m_Button_Max");
					app.PumpUntilStation(Br218, "speed", "126");
					app.PumpUntil(() => app.Get<TextBox>("m_TextBox_Speed").Text == "126", "max shown");
					app.Click("m_Button_Min");
					app.PumpUntilStation(Br218, "speed", "0");
					app.PumpUntil(() => app.Get<TextBox>("m_TextBox_Speed").Text == "0", "min shown");
				}
			});
		}

		[Fact]
		public void DirectionButtonTurnsTheLok()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					SelectLok(app, 0, 5);
					Button dir = app.Get<Button>("m_Button_Dir");
					// Forwards shows ">" on blue, backwards "<" on yellow; each click waits for
					// the station before the next one.
					Assert.Equal(">", dir.Text);
					app.Click("m_Button_Dir");
					app.PumpUntilStation(Br218, "dir", "1");
					app.PumpUntil(() => dir.Text == "<" && dir.BackColor == Color.Yellow, "backwards shown");
					app.Click("m_Button_Dir");
					app.PumpUntilStation(Br218, "dir", "0");
					app.PumpUntil(() => dir.Text == ">" && dir.BackColor == Color.Blue, "forwards shown");
				}
			});
		}

		[Fact]
		public void StopButtonStopsTheLok()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					SelectLok(app, 0, 5);
					app.Click("m_Button_Max");
					// Stop is enabled only while the loco moves, so it is awaited after Max and
					// disabled again at speed 0.
					app.PumpUntil(() => app.Get<Button>("m_Button_Stop").Enabled, "stop enabled while moving");
					app.Click("m_Button_Stop");
					app.PumpUntilStation(Br218, "speed", "0");
					app.PumpUntil(() => !app.Get<Button>("m_Button_Stop").Enabled, "stop disabled at speed 0");
				}
			});
		}

		[Fact]
		public void FunctionButtonsToggle()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					SelectLok(app, 0, 5);
					// Function 3 (symbol 5) is off.
					Button button = (Button)FuncButtons(app)[3];
					Assert.Equal("5", button.Text);
					Assert.Equal(Color.LightGray, button.BackColor);
					// Each click toggles function 3; the colour changes only after the station
					// reports the new value.
					button.PerformClick();
					app.PumpUntilStation(Br218, "func[3]", "1");
					app.PumpUntil(() => button.BackColor == Color.LightGreen, "function on shown");
					button.PerformClick();
					app.PumpUntilStation(Br218, "func[3]", "0");
					app.PumpUntil(() => button.BackColor == Color.LightGray, "function off shown");
				}
			});
		}

		[Fact]
		public void IconsMakePictureButtonsAndMomentaryFunctionsClearOnRelease()
		{
			// BR 218: function 1 has symbol 4 (an On and an Off icon), function 2 symbol 7, a
			// momentary one (one icon).
			string dir = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
			// The icons are written beside the application assembly before the App starts, so they
			// exist when the loco is chosen; the finally deletes them even if the test fails.
			string[] icons = { Path.Combine(dir, "func_4_On.png"), Path.Combine(dir, "func_4_Off.png"), Path.Combine(dir, "func_7.png") };
			Color[] colours = { Color.Lime, Color.Maroon, Color.Navy };
			for (int i = 0; i < icons.Length; i++)
			{
				using (Bitmap icon = new Bitmap(4, 4))
				{
					using (Graphics g = Graphics.FromImage(icon))
						g.Clear(colours[i]);
					icon.Save(icons[i], ImageFormat.Png);
				}
			}
			try
			{
				UiThread.Run(() =>
				{
					using (App app = new App())
					{
						app.Init();
						SelectLok(app, 0, 5);
						// With icons present these functions use PictureBox rather than Button,
						// and the on/off function starts with its Off icon (maroon).
						PictureBox onOff = Assert.IsType<PictureBox>(FuncButtons(app)[1]);
						PictureBox moment = Assert.IsType<PictureBox>(FuncButtons(app)[2]);
						Assert.Equal(Color.Maroon.ToArgb(), ((Bitmap)onOff.Image).GetPixel(1, 1).ToArgb());

						// A full click switches the on/off function on and swaps in the On icon.
						App.Raise(onOff, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
						App.Raise(onOff, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
						app.PumpUntilStation(Br218, "func[1]", "1");
						app.PumpUntil(() => ((Bitmap)onOff.Image).GetPixel(1, 1).ToArgb() == Color.Lime.ToArgb(), "On icon shown");

						// The momentary function is on only between mouse down and mouse up, so
						// the release alone must clear it.
						App.Raise(moment, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
						app.PumpUntilStation(Br218, "func[2]", "1");
						app.PumpUntil(() => moment.BackColor == Color.LightGreen, "held function shown on");
						App.Raise(moment, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
						app.PumpUntilStation(Br218, "func[2]", "0");
						app.PumpUntil(() => moment.BackColor == Color.LightGray, "released function shown off");
					}
				});
			}
			finally
			{
				foreach (string icon in icons)
					File.Delete(icon);
			}
		}

		[Fact]
		public void AccessoryButtonsSetStateAndColour()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					// 20000: two states.
					SelectSchalt(app, 0);
					Button[] b = Enumerable.Range(0, 4).Select(i => app.Get<Button>("m_Button_SchaltFunc" + i)).ToArray();
					// 20000 has two states, so only the first two of four buttons show; state 0
					// lights button 0 green.
					Assert.Equal(new[] { true, true, false, false }, b.Select(x => x.Visible));
					Assert.Equal(Color.LightGreen, b[0].BackColor);
					b[1].PerformClick();
					app.PumpUntilStation(20000, "state", "1");
					// Each state has its own colour (state 1 red, state 3 white), and the
					// previously lit button returns to gray.
					app.PumpUntil(() => b[1].BackColor == Color.Red && b[0].BackColor == Color.LightGray, "state 1 shown");
					// 20001: four states.
					SelectSchalt(app, 1);
					Assert.Equal(new[] { true, true, true, true }, b.Select(x => x.Visible));
					b[3].PerformClick();
					app.PumpUntilStation(20001, "state", "3");
					app.PumpUntil(() => b[3].BackColor == Color.White && b[0].BackColor == Color.LightGray, "state 3 shown");
				}
			});
		}

		[Fact]
		public void S88ButtonsFollowThePortBits()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					// Module 101 starts with state 0x0005: ports 0 and 2 occupied.
					SelectSchalt(app, 4);
					// An S88 module shows all 16 port buttons.
					Button[] b = Enumerable.Range(0, 16).Select(i => app.Get<Button>("m_Button_SchaltFunc" + i)).ToArray();
					Assert.All(b, x => Assert.True(x.Visible));
					// 0x0005 has bits 0 and 2 set: those ports show green (occupied), ports 1 and
					// 3 red.
					Assert.Equal(new[] { Color.LightGreen, Color.Red, Color.LightGreen, Color.Red }, b.Take(4).Select(x => x.BackColor));
					// Changing a single port on the station must reach the matching button without
					// any click.
					Assert.True(app.Station.SetS88Port(101, 1, true));
					app.PumpUntil(() => b[1].BackColor == Color.LightGreen, "port 1 occupied shown");
					Assert.True(app.Station.SetS88Port(101, 0, false));
					app.PumpUntil(() => b[0].BackColor == Color.Red, "port 0 free shown");
				}
			});
		}

		[Fact]
		public void GlobalStopAndGoShowTextAndColour()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					Button global = app.Get<Button>("m_Button_GlobalStop");
					// The initial GO is awaited because the status is only shown once the station
					// reports it.
					app.PumpUntil(() => global.Text == "G O" && global.BackColor == Color.LightGreen, "GO shown");
					app.Click("m_Button_GlobalStop");
					// Object 1 holds the global status, toggled between STOP and GO by the same
					// button.
					app.PumpUntilStation(1, "status", "STOP");
					app.PumpUntil(() => global.Text == "S T O P" && global.BackColor == Color.Red, "STOP shown");
					app.Click("m_Button_GlobalStop");
					app.PumpUntilStation(1, "status", "GO");
					app.PumpUntil(() => global.Text == "G O" && global.BackColor == Color.LightGreen, "GO shown again");
				}
			});
		}

		[Fact]
		public void DeinitReleasesTheStation()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					app.Settle();
					app.Click("m_Button_Init");
					// Clicking Init while connected disconnects: the button reads Init again, Kran
					// is disabled and no box appears.
					Assert.Equal("Init", app.Get<Button>("m_Button_Init").Text);
					Assert.False(app.Get<Button>("m_Button_Kran").Enabled);
					Assert.False((bool)app.Call("ECOS_Connected"));
					Assert.Empty(app.Boxes);
				}
			});
		}

		[Fact]
		public void ExitAsksAndDeinits()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					app.Settle();
					// Answer sets the reply to the next recorded message box: No keeps the form
					// shown and connected.
					app.Answer = DialogResult.No;
					app.Click("m_Button_Exit");
					Assert.Equal(new[] { "Frage: Soll die Anwendung beendet werden?" }, app.Boxes);
					Assert.True(app.Main.Visible);
					Assert.True((bool)app.Call("ECOS_Connected"));

					app.Answer = DialogResult.Yes;
					app.Click("m_Button_Exit");
					// Yes adds a second box, disconnects and hides the form.
					Assert.Equal(2, app.Boxes.Count);
					Assert.False((bool)app.Call("ECOS_Connected"));
					Assert.False(app.Main.Visible);
				}
			});
		}

		[Fact]
		public void AnErrorReplyShowsTheErrorBox()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					// Object 999 is not in the layout: the station answers <END 15 (unknown object)>.
					app.Get<global::CGController.CGControl>("m_ECoSControl").CGCom.AddRequest(999, "get", "name");
					app.PumpUntil(() => app.Boxes.Count == 1, "error box");
					Assert.Contains("Error-Nr: 15", app.Boxes[0]);
					Assert.Contains("Command: get", app.Boxes[0]);
				}
			});
		}
	}
}
