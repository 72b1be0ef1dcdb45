/*
 * Hides the Windows CE taskbar for full-screen use and restores it. Init takes a one-time snapshot
 * of the primary screen's working area and full bounds into two static RECT buffers.
 * DisableTaskBar then resizes the desktop window, hides or shows the window of class HHTaskBar,
 * and sets the system work area from those snapshots. Until Init has run, DisableTaskBar returns
 * false and changes nothing.
 */
using System;
using Ralranor.Native;


namespace Ralranor.WindowsCE
{
	/// <summary>
	/// TaskBarHelper
	/// </summary>
	public sealed class TaskBarHelper
	{
		// Ausblenden TaskBar kann auch erfolgen über die WindClass "HHTaskBar"ShowWindow mit den parameter SW_HIDE
		// Einblenden: ShowWindow mit den Parameter SW_SHOW

		#region private types

		private struct NativeRect
		{
			/// <summary>
			/// Four 32-bit values, 16 bytes, in the native RECT order left, top, right, bottom.
			/// </summary>
			private const int STRUCTURE_LENGTH = (1 + 1 + 1 + 1) * 4;	// 4 Werte * sizeof( LONG)

			private byte[] m_Buffer;
			/// <summary>
			/// Allocated on first access, so an unset NativeRect reads as zeros. The properties
			/// below write into this array, and the array itself is what SystemParametersInfo
			/// receives.
			/// </summary>
			public byte[] Buffer
			{
				get 
				{
					if ( m_Buffer == null)
					{
						m_Buffer = new byte[ STRUCTURE_LENGTH];
					}
					return m_Buffer;
				}
			}
			/// <summary>
			/// Each value sits at index * 4 and is converted with BitConverter's platform byte
			/// order.
			/// </summary>
			public int Left
			{
				get {return BitConverter.ToInt32( Buffer, 0 * 4);}
				set {Array.Copy( BitConverter.GetBytes( value), 0, Buffer, 0 * 4, 4);}
			}
			public int Top
			{
				get {return BitConverter.ToInt32( Buffer, 1 * 4);}
				set {Array.Copy( BitConverter.GetBytes( value), 0, Buffer, 1 * 4, 4);}
			}
			public int Right
			{
				get {return BitConverter.ToInt32( Buffer, 2 * 4);}
				set {Array.Copy( BitConverter.GetBytes( value), 0, Buffer, 2 * 4, 4);}
			}
			public int Bottom
			{
				get {return BitConverter.ToInt32( Buffer, 3 * 4);}
				set {Array.Copy( BitConverter.GetBytes( value), 0, Buffer, 3 * 4, 4);}
			}
		} // struct
		#endregion


		#region private fields

		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOACTIVATE = 0x0010;
		private const int SWP_SHOWWINDOW = 0x0040;
		private const int SWP_HIDEWINDOW = 0x0080;
		private const int SPI_SETWORKAREA = 47;

		private static NativeRect m_WorkingAreaRec;
		private static NativeRect m_FullScreenRec;
		private static bool m_IsInit;

		#endregion


		#region public methods

		/// <summary>
		/// init TaskBar
		/// </summary>
		public static void Init()
		{
			// Only the first call reads the screen. Calling Init again after the taskbar is hidden
			// therefore keeps the original working area for restoring.
			if ( !m_IsInit)
			{
				m_WorkingAreaRec = new NativeRect();
				m_WorkingAreaRec.Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
				m_WorkingAreaRec.Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
				m_WorkingAreaRec.Right = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right;
				m_WorkingAreaRec.Bottom = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom;
			
				m_FullScreenRec = new NativeRect();
				// The origin is fixed at 0,0 with the screen size as the far corner; for example,
				// a 240 x 320 screen gives {0, 0, 240, 320}.
				m_FullScreenRec.Left = 0;
				m_FullScreenRec.Top = 0;
				m_FullScreenRec.Right = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
				m_FullScreenRec.Bottom = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
			}
			m_IsInit = true;
		}

		/// <summary>
		/// disable or enable TaskBar for Full-screen
		/// </summary>
		/// <param name="disable">True: TaskBar is disable</param>
		public static bool DisableTaskBar( bool disable)
		{
			bool retValue = true;
			try
			{
				retValue = retValue && m_IsInit;

				if (retValue)
				{
					if (disable)
					{
						IntPtr desktophWind = WinApi.FindWindow("DesktopExplorerWindow", null);
						if ( desktophWind != IntPtr.Zero)
						{
							// SWP_NOMOVE keeps the position, and Right and Bottom serve as width
							// and height, which is valid because Left and Top are 0. A window that
							// is not found is skipped without affecting the result.
							retValue = retValue && ( 0 != WinApi.SetWindowPos( desktophWind, IntPtr.Zero, 0, 0, m_FullScreenRec.Right, m_FullScreenRec.Bottom, SWP_NOACTIVATE | SWP_NOMOVE));
						}

						IntPtr hTaskBarWind = WinApi.FindWindow("HHTaskBar", null);
						if( hTaskBarWind != IntPtr.Zero)
						{
							retValue = retValue && ( 0 != WinApi.SetWindowPos( hTaskBarWind, IntPtr.Zero, 0, 0, 0, 0, SWP_HIDEWINDOW | SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE));
						}

						// In this branch retValue && short-circuits, so once a step fails the
						// following steps are skipped.
						retValue = retValue && ( 0 != WinApi.SystemParametersInfo(SPI_SETWORKAREA, 0,  m_FullScreenRec.Buffer, 0x02));	// SPIF_SENDCHANGE
					}
					else
					{
						// Restoring runs in reverse order: work area first, then taskbar, then
						// desktop size; a failed step does not skip the later ones.
						retValue = retValue && ( 0 != WinApi.SystemParametersInfo(SPI_SETWORKAREA, 0,  m_WorkingAreaRec.Buffer, 0x02));	// SPIF_SENDCHANGE

						IntPtr hTaskBarWind = WinApi.FindWindow("HHTaskBar", null);
						if( hTaskBarWind != IntPtr.Zero)
						{
							retValue = ( 0 != WinApi.SetWindowPos( hTaskBarWind, IntPtr.Zero, 0, 0, 0, 0, SWP_SHOWWINDOW | SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE)) && retValue;
						}

						IntPtr hDesktopWind = WinApi.FindWindow("DesktopExplorerWindow", null);
						if( hDesktopWind != IntPtr.Zero)
						{
							// The size is derived from the snapshot; for example, a working area
							// of {0, 26, 240, 320} gives 240 x 294.
							retValue = ( 0 != WinApi.SetWindowPos( hDesktopWind, IntPtr.Zero, 0, 0, m_WorkingAreaRec.Right - m_WorkingAreaRec.Left, m_WorkingAreaRec.Bottom - m_WorkingAreaRec.Top, SWP_NOACTIVATE | SWP_NOMOVE)) && retValue;
						}
					}
				}
			} //end of try
			catch
			{
				// Any exception makes the result false, whichever steps have already taken effect.
				retValue = false;
			}
			return retValue;
		}
		#endregion
	} // class
} //namespace
