// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms.MessageWindow (not
// Microsoft's code), written from its caller MsgWnd.MessageWindow (TorraLor): a hidden window
// whose messages reach the protected virtual WndProc.
//
// On the device the system sends WM_HOTKEY to the window a key was registered for with
// RegisterHotKey (coredll). Here the coredll stand-in (stubs/coredll) keeps the registrations, and
// a message filter of the program's message loop (Application.AddMessageFilter; Application.Run,
// ShowDialog and DoEvents run it) watches the key messages of the program's windows: for a key
// registered for this window (StubFindHotKey) WndProc gets WM_HOTKEY instead, with wParam the id,
// lParam the modifiers in the low word (MOD_KEYUP 0x1000 on release, sent only for keys registered
// with it) and the virtual key in the high word; the focused control does not get that key.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// A hidden window for receiving window messages; derived classes override WndProc.
	/// </summary>
	public class MessageWindow
	{
		#region Konstanten

		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int WM_SYSKEYDOWN = 0x0104;
		private const int WM_SYSKEYUP = 0x0105;
		private const int WM_HOTKEY = 0x0312;

		private const uint MOD_ALT = 0x0001;
		private const uint MOD_CONTROL = 0x0002;
		private const uint MOD_SHIFT = 0x0004;
		private const uint MOD_KEYUP = 0x1000;

		#endregion

		private Window m_Window;

		public MessageWindow()
		{
			m_Window = new Window(this);
			m_Window.Create();
			Application.AddMessageFilter(new HotKeyFilter(this));
		}

		/// <summary>
		/// The handle of the hidden window (the one hot keys are registered for).
		/// </summary>
		public IntPtr Hwnd
		{
			get { return m_Window.Handle; }
		}

		/// <summary>
		/// Gets every message of the window; this one hands it to the default handling.
		/// </summary>
		protected virtual void WndProc(ref Message m)
		{
			m_Window.DefaultWndProc(m);
		}

		/// <summary>
		/// Asks the coredll stand-in whether the key (with the modifiers held) is registered as a
		/// hot key for the window; see stubs/coredll/coredll.c.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern int StubFindHotKey(IntPtr hwnd, uint vk, uint modifiers, out int id, out uint registered);

		#region Window

		/// <summary>
		/// The real (never shown) window; its messages go to the owner's WndProc.
		/// </summary>
		private class Window : NativeWindow
		{
			private MessageWindow m_Owner;
			/// The message being handled: default handling goes to its window with its result.
			private System.Windows.Forms.Message m_Current;

			public Window(MessageWindow owner)
			{
				m_Owner = owner;
			}

			public void Create()
			{
				CreateParams cp = new CreateParams();
				// Mono's X11 driver sets the caption as the window's name: it must not be null.
				cp.Caption = "";
				CreateHandle(cp);
			}

			public void Send(int msg, IntPtr wParam, IntPtr lParam)
			{
				System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(Handle, msg, wParam, lParam);
				WndProc(ref m);
			}

			public void DefaultWndProc(Message m)
			{
				System.Windows.Forms.Message def = System.Windows.Forms.Message.Create(m_Current.HWnd, m.Msg, m.WParam, m.LParam);
				DefWndProc(ref def);
				m_Current.Result = def.Result;
			}

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				System.Windows.Forms.Message outer = m_Current;
				m_Current = m;
				try
				{
					Message msg = new Message(m.Msg, m.WParam, m.LParam);
					m_Owner.WndProc(ref msg);
					m.Result = m_Current.Result;
				}
				finally
				{
					m_Current = outer;
				}
			}
		}

		#endregion

		#region HotKeyFilter

		/// <summary>
		/// Turns key messages of registered hot keys into WM_HOTKEY for the owner's window.
		/// </summary>
		private class HotKeyFilter : IMessageFilter
		{
			private MessageWindow m_Owner;

			public HotKeyFilter(MessageWindow owner)
			{
				m_Owner = owner;
			}

			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				bool down = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
				bool up = m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP;
				if (!down && !up)
					return false;

				uint vk = (uint)(m.WParam.ToInt64() & 0xFFFF);
				uint modifiers = 0;
				Keys held = Control.ModifierKeys;
				if ((held & Keys.Alt) == Keys.Alt)
					modifiers |= MOD_ALT;
				if ((held & Keys.Control) == Keys.Control)
					modifiers |= MOD_CONTROL;
				if ((held & Keys.Shift) == Keys.Shift)
					modifiers |= MOD_SHIFT;

				int id;
				uint registered;
				if (StubFindHotKey(m_Owner.Hwnd, vk, modifiers, out id, out registered) == 0)
					return false;
				// A release is sent only for keys registered with MOD_KEYUP; otherwise the key-up
				// goes on as usual.
				if (up && (registered & MOD_KEYUP) == 0)
					return false;

				uint lParam = (vk << 16) | modifiers | (up ? MOD_KEYUP : 0);
				m_Owner.m_Window.Send(WM_HOTKEY, new IntPtr(id), new IntPtr((int)lParam));
				return true;
			}
		}

		#endregion
	}
}
