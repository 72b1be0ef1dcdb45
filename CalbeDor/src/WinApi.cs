using System;
using System.Runtime.InteropServices;

namespace CalbeDor
{
	/// <summary>
	/// Aufrufe der Windows-CE-API (coredll.dll) für Events und Hotkeys.
	/// </summary>
	public sealed class WinApi
	{
		private const string CoreDll = "coredll.dll";

		/// <summary>EventModify: Event setzen.</summary>
		private const int EVENT_SET = 3;
		/// <summary>EventModify: Event zurücksetzen.</summary>
		private const int EVENT_RESET = 2;

		private WinApi()
		{}

		/// <summary>
		/// Modifizierer eines Hotkeys; 0x1000 (MOD_KEYUP) wird zusätzlich hineingecastet und meldet
		/// auch das Loslassen der Taste.
		/// </summary>
		[Flags]
		public enum KeyModifiers
		{
			None = 0
		}

		[DllImport(CoreDll, EntryPoint = "CreateEvent", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

		public static IntPtr CreateEvent(bool manualReset, bool initialState, string name)
		{
			return CreateEvent(IntPtr.Zero, manualReset, initialState, name);
		}

		/// <summary>
		/// SetEvent und ResetEvent sind unter CE Makros auf EventModify.
		/// </summary>
		[DllImport(CoreDll, SetLastError = true)]
		private static extern bool EventModify(IntPtr hEvent, int func);

		public static bool SetEvent(IntPtr hEvent)
		{
			return EventModify(hEvent, EVENT_SET);
		}

		public static bool ResetEvent(IntPtr hEvent)
		{
			return EventModify(hEvent, EVENT_RESET);
		}

		[DllImport(CoreDll, SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Liefert 0 (WAIT_OBJECT_0), wenn signalisiert, 258 (WAIT_TIMEOUT) nach Ablauf der Zeit.
		/// </summary>
		[DllImport(CoreDll, SetLastError = true)]
		public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

		[DllImport(CoreDll, EntryPoint = "WaitForMultipleObjects", SetLastError = true)]
		private static extern int WaitForMultipleObjects(int count, IntPtr[] handles, bool waitAll, int milliseconds);

		/// <summary>
		/// Liefert den Index des signalisierten Handles, 258 (WAIT_TIMEOUT) oder -1 (WAIT_FAILED).
		/// </summary>
		public static int WaitForMultipleObjects(IntPtr[] handles, bool waitAll, int milliseconds)
		{
			return WaitForMultipleObjects(handles.Length, handles, waitAll, milliseconds);
		}

		/// <summary>
		/// Registriert einen Hotkey für das Fenster; das Fenster erhält WM_HOTKEY.
		/// </summary>
		[DllImport(CoreDll, SetLastError = true)]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers modifiers, int virtualKey);

		[DllImport(CoreDll, SetLastError = true)]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
	}
}
