// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms.Message (not Microsoft's
// code): only the members MsgWnd.MessageWindow uses, written from that caller.
using System;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// A window message as MessageWindow.WndProc receives it.
	/// </summary>
	public struct Message
	{
		private int m_Msg;
		private IntPtr m_WParam;
		private IntPtr m_LParam;

		internal Message(int msg, IntPtr wParam, IntPtr lParam)
		{
			m_Msg = msg;
			m_WParam = wParam;
			m_LParam = lParam;
		}

		/// <summary>
		/// The message number, e.g. WM_HOTKEY (0x0312).
		/// </summary>
		public int Msg
		{
			get { return m_Msg; }
		}

		/// <summary>
		/// The first parameter; for WM_HOTKEY the id the key was registered with.
		/// </summary>
		public IntPtr WParam
		{
			get { return m_WParam; }
		}

		/// <summary>
		/// The second parameter; for WM_HOTKEY the modifiers in the low word (0x1000 on release),
		/// the virtual key in the high word.
		/// </summary>
		public IntPtr LParam
		{
			get { return m_LParam; }
		}
	}
}
