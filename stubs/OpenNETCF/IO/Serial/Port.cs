// Stand-in for OpenNETCF.IO.Serial.Port (OpenNETCF Smart Device Framework), written from its callers
// in Ralranor. As on the device, the port is a file handle of coredll (here the stand-in
// stubs/coredll): CreateFile opens it ("COMn:" is /dev/ttyS<n-1> there, a path such as a
// pseudo-terminal opens as given), SetCommState sets speed and frame, ReadFile and WriteFile move
// the bytes, and Handle is that handle, for the caller's DeviceIoControl. It does not hand on to
// System.IO.Ports.SerialPort: Mono's sets the DTR line on every open, which fails on a
// pseudo-terminal ("Inappropriate ioctl for device").
// A watcher thread looks at the port every 10 ms and raises DataReceived (bytes arrived), TxDone
// (the output queue ran empty after Output), CTSChange, DSRChange, RingChange and RLSDChange (modem
// lines, where the device has them) and OnError (the port failed; the watcher then ends).
// FlagCharReceived, HighWater and PowerEvent are never raised.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace OpenNETCF.IO.Serial
{
	public class Port
	{
		public delegate void CommEvent();
		public delegate void CommChangeEvent(bool newState);
		public delegate void CommErrorEvent(string description);

		public event CommEvent DataReceived;
		public event CommEvent TxDone;
		public event CommEvent FlagCharReceived;
		public event CommEvent HighWater;
		public event CommEvent PowerEvent;
		public event CommChangeEvent CTSChange;
		public event CommChangeEvent DSRChange;
		public event CommChangeEvent RingChange;
		public event CommChangeEvent RLSDChange;
		public event CommErrorEvent OnError;

		private const int PollMilliseconds = 10;

		private readonly string m_PortName;
		private readonly DetailedPortSettings m_Settings;
		private readonly int m_RxBufferSize;
		private IntPtr m_Handle = IntPtr.Zero;
		private bool m_DtrEnable;
		private Thread m_Watcher;
		private volatile bool m_Stop;
		private volatile bool m_TxPending;
		/// <summary>
		/// Bytes in the input queue when the watcher last looked (or left after Input): more than
		/// this means new bytes arrived.
		/// </summary>
		private volatile int m_SeenInQueue;

		public Port(string portName, DetailedPortSettings settings, int rxBufferSize, int txBufferSize)
		{
			m_PortName = portName;
			m_Settings = settings;
			m_RxBufferSize = rxBufferSize;
		}

		public bool IsOpen
		{
			get { return m_Handle != IntPtr.Zero; }
		}

		/// <summary>
		/// The coredll handle of the open port, IntPtr.Zero while closed.
		/// </summary>
		public IntPtr Handle
		{
			get { return m_Handle; }
		}

		/// <summary>
		/// Opens the port with the settings given to the constructor; false if it cannot be opened
		/// or does not take the settings.
		/// </summary>
		public bool Open()
		{
			if (IsOpen)
			{
				return true;
			}
			IntPtr handle = CreateFile(m_PortName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
			if (handle == IntPtr.Zero || handle == new IntPtr(-1))
			{
				return false;
			}
			if (!SetCommState(handle, ToDcb(m_Settings)))
			{
				CloseHandle(handle);
				return false;
			}
			m_Handle = handle;
			m_DtrEnable = (m_Settings.DTRControl == DTRControlFlows.enable);
			m_Stop = false;
			m_TxPending = false;
			m_SeenInQueue = 0;
			m_Watcher = new Thread(Watch);
			m_Watcher.IsBackground = true;
			m_Watcher.Start();
			return true;
		}

		public bool Close()
		{
			if (!IsOpen)
			{
				return false;
			}
			m_Stop = true;
			if (m_Watcher != Thread.CurrentThread)
			{
				m_Watcher.Join();
			}
			CloseHandle(m_Handle);
			m_Handle = IntPtr.Zero;
			return true;
		}

		/// <summary>
		/// Takes the bytes received so far (at most the receive buffer size); empty if none.
		/// </summary>
		public byte[] Input
		{
			get
			{
				int inQueue, outQueue;
				QueueCounts(out inQueue, out outQueue);
				byte[] data = new byte[Math.Min(inQueue, m_RxBufferSize)];
				int read = 0;
				if (data.Length > 0 && ReadFile(m_Handle, data, data.Length, ref read, IntPtr.Zero) == 0)
				{
					throw Failure("ReadFile");
				}
				m_SeenInQueue = inQueue - read;
				if (read < data.Length)
				{
					Array.Resize(ref data, read);
				}
				return data;
			}
		}

		/// <summary>
		/// Sends the bytes.
		/// </summary>
		public byte[] Output
		{
			set
			{
				int written = 0;
				m_TxPending = true;
				if (value.Length > 0 && WriteFile(m_Handle, value, value.Length, ref written, IntPtr.Zero) == 0)
				{
					throw Failure("WriteFile");
				}
			}
		}

		public int InBufferCount
		{
			get
			{
				int inQueue, outQueue;
				QueueCounts(out inQueue, out outQueue);
				return inQueue;
			}
		}

		public int OutBufferCount
		{
			get
			{
				int inQueue, outQueue;
				QueueCounts(out inQueue, out outQueue);
				return outQueue;
			}
		}

		/// <summary>
		/// The DTR line. Setting it fails (IOException) on a device without modem lines.
		/// </summary>
		public bool DTREnable
		{
			get { return m_DtrEnable; }
			set
			{
				if (EscapeCommFunction(m_Handle, value ? SETDTR : CLRDTR) == 0)
				{
					throw Failure("EscapeCommFunction");
				}
				m_DtrEnable = value;
			}
		}

		/// <summary>
		/// Speed and frame; a new value is applied at once to an open port.
		/// </summary>
		public BasicPortSettings Settings
		{
			get { return m_Settings.BasicSettings; }
			set
			{
				m_Settings.BasicSettings = value;
				if (IsOpen && !SetCommState(m_Handle, ToDcb(m_Settings)))
				{
					throw Failure("SetCommState");
				}
			}
		}

		private void Watch()
		{
			int modem = -1;
			while (!m_Stop)
			{
				int inQueue, outQueue;
				if (!TryQueueCounts(out inQueue, out outQueue))
				{
					Raise(OnError, "ClearCommError: Win32 error " + Marshal.GetLastWin32Error());
					return;
				}
				if (inQueue > m_SeenInQueue)
				{
					Raise(DataReceived);
				}
				m_SeenInQueue = inQueue;
				if (m_TxPending && outQueue == 0)
				{
					m_TxPending = false;
					Raise(TxDone);
				}
				uint status;
				if (GetCommModemStatus(m_Handle, out status) != 0)
				{
					if (modem >= 0)
					{
						RaiseLine(CTSChange, modem, status, MS_CTS_ON);
						RaiseLine(DSRChange, modem, status, MS_DSR_ON);
						RaiseLine(RingChange, modem, status, MS_RING_ON);
						RaiseLine(RLSDChange, modem, status, MS_RLSD_ON);
					}
					modem = (int)status;
				}
				Thread.Sleep(PollMilliseconds);
			}
		}

		private static void Raise(CommEvent handler)
		{
			if (handler != null)
			{
				handler();
			}
		}

		private static void Raise(CommErrorEvent handler, string description)
		{
			if (handler != null)
			{
				handler(description);
			}
		}

		private static void RaiseLine(CommChangeEvent handler, int before, uint now, uint line)
		{
			if (handler != null && ((uint)before & line) != (now & line))
			{
				handler((now & line) != 0);
			}
		}

		private bool TryQueueCounts(out int inQueue, out int outQueue)
		{
			uint errors;
			byte[] comStat = new byte[12];		// COMSTAT: flags, cbInQue, cbOutQue
			bool ok = ClearCommError(m_Handle, out errors, comStat) != 0;
			inQueue = ok ? BitConverter.ToInt32(comStat, 4) : 0;
			outQueue = ok ? BitConverter.ToInt32(comStat, 8) : 0;
			return ok;
		}

		private void QueueCounts(out int inQueue, out int outQueue)
		{
			if (!TryQueueCounts(out inQueue, out outQueue))
			{
				throw Failure("ClearCommError");
			}
		}

		private static IOException Failure(string call)
		{
			return new IOException(call + " failed: Win32 error " + Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// The Win32 DCB (28 bytes): 0 DCBlength, 4 BaudRate, 8 flag bits, 12 wReserved, 14 XonLim,
		/// 16 XoffLim, 18 ByteSize, 19 Parity, 20 StopBits, 21 XonChar, 22 XoffChar, 23 ErrorChar,
		/// 24 EofChar, 25 EvtChar, 26 wReserved1.
		/// </summary>
		private static byte[] ToDcb(DetailedPortSettings s)
		{
			byte[] dcb = new byte[28];
			uint flags = 1;									// fBinary
			flags |= (s.BasicSettings.Parity != Parity.none) ? 1u << 1 : 0;
			flags |= s.OutCTS ? 1u << 2 : 0;
			flags |= s.OutDSR ? 1u << 3 : 0;
			flags |= (uint)s.DTRControl << 4;
			flags |= s.DSRSensitive ? 1u << 6 : 0;
			flags |= s.TxContinueOnXOff ? 1u << 7 : 0;
			flags |= s.OutX ? 1u << 8 : 0;
			flags |= s.InX ? 1u << 9 : 0;
			flags |= s.ReplaceErrorChar ? 1u << 10 : 0;
			flags |= s.DiscardNulls ? 1u << 11 : 0;
			flags |= (uint)s.RTSControl << 12;
			flags |= s.AbortOnError ? 1u << 14 : 0;
			BitConverter.GetBytes(dcb.Length).CopyTo(dcb, 0);
			BitConverter.GetBytes((int)s.BasicSettings.BaudRate).CopyTo(dcb, 4);
			BitConverter.GetBytes(flags).CopyTo(dcb, 8);
			dcb[18] = s.BasicSettings.ByteSize;
			dcb[19] = (byte)s.BasicSettings.Parity;
			dcb[20] = (byte)s.BasicSettings.StopBits;
			dcb[21] = (byte)s.XonChar;
			dcb[22] = (byte)s.XoffChar;
			dcb[23] = (byte)s.ErrorChar;
			dcb[24] = (byte)s.EOFChar;
			dcb[25] = (byte)s.EVTChar;
			return dcb;
		}

		#region coredll

		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint OPEN_EXISTING = 3;
		private const uint SETDTR = 5;
		private const uint CLRDTR = 6;
		private const uint MS_CTS_ON = 0x10;
		private const uint MS_DSR_ON = 0x20;
		private const uint MS_RING_ON = 0x40;
		private const uint MS_RLSD_ON = 0x80;

		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
			uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int CloseHandle(IntPtr handle);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int ReadFile(IntPtr handle, byte[] buffer, int count, ref int read, IntPtr overlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int WriteFile(IntPtr handle, byte[] buffer, int count, ref int written, IntPtr overlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool SetCommState(IntPtr handle, byte[] dcb);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int ClearCommError(IntPtr handle, out uint errors, byte[] comStat);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int GetCommModemStatus(IntPtr handle, out uint status);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int EscapeCommFunction(IntPtr handle, uint function);

		#endregion
	}
}
