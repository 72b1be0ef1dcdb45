// Stand-in for the port settings of OpenNETCF.IO.Serial (OpenNETCF Smart Device Framework), written
// from their callers in Ralranor. The enum values are those of the Win32 DCB fields they fill.
namespace OpenNETCF.IO.Serial
{
	/// <summary>
	/// Baud rate in bits per second.
	/// </summary>
	public enum BaudRates : int
	{
		CBR_110 = 110,
		CBR_300 = 300,
		CBR_600 = 600,
		CBR_1200 = 1200,
		CBR_2400 = 2400,
		CBR_4800 = 4800,
		CBR_9600 = 9600,
		CBR_14400 = 14400,
		CBR_19200 = 19200,
		CBR_38400 = 38400,
		CBR_57600 = 57600,
		CBR_115200 = 115200,
		CBR_230400 = 230400
	}

	/// <summary>
	/// DCB.Parity: NOPARITY 0, ODDPARITY 1, EVENPARITY 2, MARKPARITY 3, SPACEPARITY 4.
	/// </summary>
	public enum Parity : byte
	{
		none = 0,
		odd = 1,
		even = 2,
		mark = 3,
		space = 4
	}

	/// <summary>
	/// DCB.StopBits: ONESTOPBIT 0, ONE5STOPBITS 1, TWOSTOPBITS 2.
	/// </summary>
	public enum StopBits : byte
	{
		one = 0,
		onePointFive = 1,
		two = 2
	}

	/// <summary>
	/// DCB.fDtrControl.
	/// </summary>
	public enum DTRControlFlows : byte
	{
		disable = 0,
		enable = 1,
		handshake = 2
	}

	/// <summary>
	/// DCB.fRtsControl.
	/// </summary>
	public enum RTSControlFlows : byte
	{
		disable = 0,
		enable = 1,
		handshake = 2,
		toggle = 3
	}

	/// <summary>
	/// Speed and frame of the port.
	/// </summary>
	public class BasicPortSettings
	{
		public BaudRates BaudRate = BaudRates.CBR_9600;
		public byte ByteSize = 8;
		public Parity Parity;
		public StopBits StopBits;
	}

	/// <summary>
	/// All settings of the port: the basic ones plus flow control and special characters.
	/// </summary>
	public class DetailedPortSettings
	{
		public BasicPortSettings BasicSettings = new BasicPortSettings();

		public bool AbortOnError;
		public bool DiscardNulls;
		public bool DSRSensitive;
		public DTRControlFlows DTRControl;
		public RTSControlFlows RTSControl;
		public bool InX;
		public bool OutX;
		public bool OutCTS;
		public bool OutDSR;
		public bool TxContinueOnXOff;
		public bool ReplaceErrorChar;

		public char EOFChar;
		public char ErrorChar;
		public char EVTChar;
		public char XonChar = (char)0x11;
		public char XoffChar = (char)0x13;
	}
}
