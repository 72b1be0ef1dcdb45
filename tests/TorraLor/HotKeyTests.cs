using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// The arrow and Return keys as hot keys: real key presses on the X display (XTest) reach the
	/// program's message loop, the MessageWindow stand-in turns them into WM_HOTKEY.
	/// </summary>
	[Collection("Gui")]
	public class HotKeyTests
	{
		private const int Br218 = 1000;

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(string display);
		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")]
		private static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")]
		private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

		/// <summary>
		/// Presses and releases a key (X keysym) with the pointer on the form: without a window
		/// manager the X keyboard focus follows the pointer.
		/// </summary>
		private static void Press(App app, int keysym)
		{
			IntPtr display = XOpenDisplay(null);
			try
			{
				System.Drawing.Point onForm = app.Main.PointToScreen(new System.Drawing.Point(5, 5));
				XTestFakeMotionEvent(display, -1, onForm.X, onForm.Y, IntPtr.Zero);
				uint keycode = XKeysymToKeycode(display, new IntPtr(keysym));
				XTestFakeKeyEvent(display, keycode, true, IntPtr.Zero);
				XTestFakeKeyEvent(display, keycode, false, IntPtr.Zero);
				XFlush(display);
			}
			finally
			{
				XCloseDisplay(display);
			}
		}

		[Fact]
		public void ArrowsAndReturnDriveTheLok()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					app.Init();
					app.Get<ComboBox>("m_ComboBox_Lok").SelectedIndex = 0;
					app.Settle();

					Press(app, 0xFF52);	// Up
					app.PumpUntilStation(Br218, "speed", "8");
					app.PumpUntil(() => app.Lok.Speed == 8, "speed 8 known");
					Press(app, 0xFF52);
					app.PumpUntilStation(Br218, "speed", "16");
					app.PumpUntil(() => app.Lok.Speed == 16, "speed 16 known");
					Press(app, 0xFF54);	// Down
					app.PumpUntilStation(Br218, "speed", "8");
					Press(app, 0xFF51);	// Left
					app.PumpUntilStation(Br218, "dir", "1");
					// The loco sends a direction only when it differs from the one the station last
					// reported: Right before that report arrives would be lost.
					app.PumpUntil(() => app.Lok.DirectionBackwards, "backwards known");
					Press(app, 0xFF53);	// Right
					app.PumpUntilStation(Br218, "dir", "0");
					Press(app, 0xFF0D);	// Return
					app.PumpUntilStation(Br218, "speed", "0");
					// The keys went to the hot keys, not to the focused loco list.
					Assert.Equal(0, app.Get<ComboBox>("m_ComboBox_Lok").SelectedIndex);
				}
			});
		}

		[Fact]
		public void ADownHandlerOutlivesTheUpHandlerOfItsKey()
		{
			UiThread.Run(() =>
			{
				using (App app = new App())
				{
					global::MsgWnd.MessageWindow window = new global::MsgWnd.MessageWindow();
					int downs = 0;
					try
					{
						Assert.True(window.RegisterHotKeyUp(Keys.Up, (s, e) => { }));
						Assert.True(window.RegisterHotKeyDown(Keys.Up, (s, e) => downs++));
						Assert.True(window.UnregisterHotKeyUp(Keys.Up));
						Press(app, 0xFF52);	// Up
						app.PumpUntil(() => downs == 1, "down handler");
					}
					finally
					{
						window.UnregisterHotKey();
					}
				}
			});
		}
	}
}
