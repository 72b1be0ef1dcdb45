using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using OpenNETCF.IO.Serial;

using Ralranor.Log;
using Ralranor.Native;


namespace Ralranor.Io.Serial
{

/// <summary>
/// Mit der SerialConnection können die I/O-Operationen über den COM-Port durchgeführt
/// werden.
/// </summary>
/// <remarks>
/// <para>
/// Der SerialConnection schafft standardisierte Zugriffsrechte über den COM-Port
/// über <see cref="OpenNETCF.IO.Serial.Port"/> .
/// </para>
/// <para>
/// Es werden Verbindungen zu serielle Verbindungen hergestellt, Datenverbindungen geöffnet (Open),
/// geschlossen (Close), die Geschwindigkeit geändert (ChangeSpeed) sowie das serielle Datenhandle 
/// (Handle) ausgelesen.
/// </para>
/// </remarks>
public class SerialConnection : ISerialConnection, IDisposable
{
	#region Private Konstanten

	// From Extapi.h  
	private const int FILE_DEVICE_SERIAL_PORT = 0x1B;
	private const int METHOD_BUFFERED = 0;
	private const int FILE_ANY_ACCESS = 0;


	#endregion


	#region Felder

	private ILogger								m_Logger;				// Den Datenspeicher aus denen kommende Ereignisse und Aufrufe aufgezeichnet werden können
	private string								m_PortName;
	private SerialConnectionSettings			m_Settings;
    private OpenNETCF.IO.Serial.Port			m_Port;
	private bool								m_Disposed;
	private bool								m_PowerOnRequired;		// Zeigt an "false", dass die Versorgungsspannung bereits eingeschaltet ist. Die erforderlichen Schritte werden von SerialConnection nicht unternommen.
	private bool								m_AllowPowerOffExplicitly;	// Zeigt an ob C# allein das ausschaltet oder nach dem Programm
	/// <summary>
	/// This is true only after this connection switched the supply on successfully. Close switches
	/// the supply off only in that case, so a supply switched on elsewhere is left alone.
	/// </summary>
	private bool								m_PoweredOn;

	#endregion


	#region Felder Events

	public event SerialConnectionEvent			DataReceived;		// Gibt an, wann im Zeichenpuffer Zeichen vorhanden sind, die gelesen validieren.	
	public event SerialConnectionEvent			DataSent;			// Gibt an, wann sich im Zeichenpuffer keine Zeichen mehr zum Senden befinden.
	public event SerialConnectionEvent			FlagCharReceived;	// Gibt an, wann ein spezielles Zeichen im Eingabepuffer validieren.
	public event SerialConnectionEvent			PowerEvent;			// Gibt an, wann eine Änderung im Stromversorgungszustand des seriellen Geräts gemeldet wird.
	public event SerialConnectionEvent			HighWater;			// Gibt an, wann ein spezielles Zeichen im Eingabepuffer überprüft wird.

	public event SerialConnectionChangedEvent	DSRChange;			// Gibt an, ob die DSRM (Data-Set-Ready)-Zeile (Datenbereit)-Zeile vorhanden ist bzw. nach dem Schließen des COM-Ports gelöscht wird.
	public event SerialConnectionChangedEvent	RingChange;			// Gibt an, wenn ein Telefon klingelt und validiert die RING-Zeile
	public event SerialConnectionChangedEvent	CTSChange;			// Gibt an, ob die Bestätigung zum Senden vorhanden ist bzw. nach dem Schließen des COM-Ports gelöscht wird.
	public event SerialConnectionChangedEvent	RLSDChange;			// Gibt an, wann sich der Zustand der RLSD (Receive-Line-Signal-Detect)-Zeile ändert.

	public event SerialConnectionErrorEvent		Error;				// Gibt an, wann am seriellen Anschluß ein Fehler gemeldet wird.

	#endregion

	
	#region Konstruktoren

	
	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="SerialConnection"/>-Klasse.
	/// Es wird eine Verbindung zur IRIS-Codiergerät-Datenverbindung erstellt und die Objekt-
	/// werte zugewiesen.
	/// </summary>
	/// <param name="logger">
	/// Der Datenspeicher, von dem Aufzeichnungen abgerufen werden.
	/// </param>
	/// <param name="portName">Der Name C1:, C2:, C3:</param>
	public SerialConnection (ILogger logger, string portName) : 
		this (logger, portName, false, false)
	{
	}



	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="SerialConnection"/>-Klasse.
	/// Es wird eine Verbindung zur IRIS-Codiergerät-Datenverbindung erstellt und die Objekt-
	/// werte zugewiesen.
	/// </summary>
	/// <param name="logger">
	/// Der Datenspeicher, von dem Aufzeichnungen abgerufen werden.
	/// </param>
	/// <param name="portName">Der Name C1:, C2:, C3:</param>
	/// <param name="powerOnRequired">
	/// Die Versorgungsspannung wird eingeschaltet. Die erforderlichen Schritte werden von SerialConnection nicht unternommen.
	/// </param>
	public SerialConnection (ILogger logger, string portName, bool powerOnRequired) : 
		this (logger, portName, powerOnRequired, false)
	{
	}

	

	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="SerialConnection"/>-Klasse.
	/// Es wird eine Verbindung zur IRIS-Codiergerät-Datenverbindung erstellt und die Objekt-
	/// werte zugewiesen.
	/// </summary>
	/// <param name="logger">
	/// Der Datenspeicher, von dem Aufzeichnungen abgerufen werden.
	/// </param>
	/// <param name="portName">Der Name C1:, C2:, C3:</param>
	/// <param name="powerOnRequired">
	/// Die Versorgungsspannung wird eingeschaltet. Die erforderlichen Schritte werden von SerialConnection nicht unternommen.
	/// </param>
	/// <param name="allowPowerOffExplicitly">
	/// Das Ausschalten der Spannungsversorgung erfolgt explizit. Mit "allowPowerOffExplicitly = false" 
	/// wird die Standardvorgehensweise gewählt. C# macht dies an die Steuerung je Programm gebunden.
	/// </param>
	public SerialConnection (ILogger logger, string portName, bool powerOnRequired, bool allowPowerOffExplicitly)
	{
		m_Logger = logger;
		m_PortName = portName;
		m_PowerOnRequired = powerOnRequired;
		m_AllowPowerOffExplicitly = allowPowerOffExplicitly;
	}


	#region Destructor

	/// <summary>
	/// Destruktor der <see cref="SerialConnection"/>-Klasse.
	/// </summary>
	~SerialConnection ()
	{
		Dispose (false);
	}

	#endregion

	#endregion


	#region private Eigenschaften

	/// <summary>
	/// Ermöglicht den Zugriff der Datenverbindung zu den zumindest den Datenspeicher
	/// aus denen kommende Ereignisse und Aufrufe aufgezeichnet werden können.
	/// </summary>
	private ILogger Logger
	{
		get
		{
			// A null logger is replaced on first use, so the logging calls need no null checks.
			if (m_Logger == null)
			{
				m_Logger = new LogNull ();
			}

			return m_Logger;
		}
	}

	#endregion


	#region private Methoden

	/// <summary>
	/// Schaltet die Versorgung an den Endpunkt ein.
	/// </summary>
	/// <param name="portHandle"></param>
	/// <param name="error"></param>
	/// <returns></returns>
	private bool EnablePowerSupply (IntPtr portHandle, out int error)
	{
		int bytesReturned = 0;
		// Under the standard Windows layout (device type << 16 | access << 14 | function << 2 |
		// method), this is 0x1B0000 | 0x2000 = 0x1B2000.
		int controlCode = WinApi.CTL_CODE (
			FILE_DEVICE_SERIAL_PORT, 0x800, METHOD_BUFFERED, FILE_ANY_ACCESS);
		// The single input byte selects the state. 1 here switches the supply on;
		// DisablePowerSupply sends 0 with the same control code.
		byte[] inBuffer = new byte[1] { 1 };

		if (WinApi.DeviceIoControl (portHandle, controlCode, inBuffer, 1,
			new byte[0], 0, ref bytesReturned, IntPtr.Zero) != 0)
		{
			error = 0;
			return true;
		}
		else
		{
			// The error is read immediately after the failed call, before another call can
			// overwrite it.
			error = Marshal.GetLastWin32Error ();
			return false;
		}
	}
	


	/// <summary>
	/// Schaltet am Endpunkt die Versorgung aus.
	/// </summary>
	/// <param name="portHandle"></param>
	/// <param name="error"></param>
	/// <returns></returns>
	private bool DisablePowerSupply (IntPtr portHandle, out int error)
	{
		int bytesReturned = 0;
		int controlCode = WinApi.CTL_CODE (
			FILE_DEVICE_SERIAL_PORT, 0x800, METHOD_BUFFERED, FILE_ANY_ACCESS);
		// A fresh byte array is zero, which is the "off" value for the shared control code.
		byte[] inBuffer = new byte[1];

		if (WinApi.DeviceIoControl (portHandle, controlCode, inBuffer, 1,
			new byte[0], 0, ref bytesReturned, IntPtr.Zero) != 0)
		{
			error = 0;
			return true;
		}
		else
		{
			error = Marshal.GetLastWin32Error ();
			return false;
		}
	}



	/// <summary>
	/// Gestattet explizit das Ausschalten. 
	/// </summary>
	/// <param name="portHandle"></param>
	/// <param name="error"></param>
	/// <returns></returns>
	private bool AllowPowerOff (IntPtr portHandle, out int error)
	{
		const int IOCTL_SERENUM_LINE_CONTROL = 0x800; // 0x00000800
		int bytesReturned = 0;

		// Device type 0x8000 shifted left by 16 is 0x80000000. Adding 0x800 << 2 = 0x2000 gives
		// 0x80002000, which is negative as an int. No input or output buffer is sent.
		if (WinApi.DeviceIoControl (portHandle,
			WinApi.CTL_CODE (0x8000, IOCTL_SERENUM_LINE_CONTROL, METHOD_BUFFERED, FILE_ANY_ACCESS),
			null, 0,
			null,
			0, ref bytesReturned, IntPtr.Zero) != 0)
		{
			error = 0;
			return true;
		}
		else
		{
			error = Marshal.GetLastWin32Error ();
			return false;
		}
	}

	#endregion


	#region private Methoden Events

	/// <summary>
	/// These handlers relay the Port event to subscribers. With no subscriber, the event is
	/// dropped.
	/// </summary>
	private void OnDataReceived ()
	{
		if (DataReceived != null)
		{
			DataReceived ();
		}
	}



	private void OnCTSChange (bool newState)
	{
		if (CTSChange != null)
		{
			CTSChange (newState);
		}
	}



	private void OnDSRChange (bool newState)
	{
		if (DSRChange != null)
		{
			DSRChange (newState);
		}
	}



	private void OnFlagCharReceived ()
	{
		if (FlagCharReceived != null)
		{
			FlagCharReceived ();
		}
	}



	private void OnHighWater ()
	{
		if (HighWater != null)
		{
			HighWater ();
		}
	}



	private void OnError (string description)
	{
		if (Error != null)
		{
			// The description comes from Port unchanged.
			Error (description);
		}
	}



	private void OnPowerEvent ()
	{
		if (PowerEvent != null)
		{
			PowerEvent ();
		}
	}

	
	
	private void OnRingChange (bool newState)
	{
		if (RingChange != null)
		{
			RingChange (newState);
		}
	}



	private void OnRLSDChange (bool newState)
	{
		if (RLSDChange != null)
		{
			RLSDChange (newState);
		}
	}

	
	
	private void OnTxDone ()
	{
		if (DataSent != null)
		{
			DataSent ();
		}
	}
	#endregion


	#region public Methoden

	/// <summary>
	/// Öffnet eine Datenverbindung zur IRISScan-Datenverbindung.
	/// </summary>
	public bool Open ()
	{
		if (m_Disposed)
		{
			throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
		}

		// When already connected, this only logs a warning and Open returns false.
		if (State == SerialConnectionState.Disconnected)
		{
			Logger.AddFormat (LogLevel.Debug, "Öffne seriellen Anschluß <{0}>", "SerialConnection.Open", this.PortName);

			// Settings must be assigned before Open. It is read here, outside the try, so a null
			// Settings throws out of Open instead of returning false.
			DetailedPortSettings portSettings = new DetailedPortSettings ();
			portSettings.AbortOnError = Settings.AbortOnError;
			portSettings.BasicSettings.BaudRate = Settings.Speed;
			portSettings.BasicSettings.ByteSize = Settings.ByteSize;
			portSettings.BasicSettings.Parity = Settings.Parity;
			portSettings.BasicSettings.StopBits = Settings.StopBits;
			portSettings.DiscardNulls = Settings.DiscardNulls;
			portSettings.DSRSensitive = Settings.DSRSensitive;
			portSettings.DTRControl = Settings.DTRControl;
			portSettings.EOFChar = Settings.EOFChar;
			portSettings.ErrorChar = Settings.ErrorChar;
			portSettings.EVTChar = Settings.EVTChar;
			portSettings.InX = Settings.InX;
			portSettings.OutCTS = Settings.OutCTS;
			portSettings.OutDSR = Settings.OutDSR;
			portSettings.OutX = Settings.OutX;
			portSettings.ReplaceErrorChar = Settings.ReplaceErrorChar;
			portSettings.RTSControl = Settings.RTSControl;
			portSettings.TxContinueOnXOff = Settings.TxContinueOnXOff;
			portSettings.XoffChar = Settings.XoffChar;
			portSettings.XonChar = Settings.XonChar;

			try
			{
				m_Port = new Port (m_PortName, portSettings, 1024, 1024);
				// Handlers are attached before m_Port.Open, so events are relayed from the first
				// moment the port is open.
				m_Port.CTSChange += new Port.CommChangeEvent (OnCTSChange);
				m_Port.DataReceived += new Port.CommEvent (OnDataReceived);
				m_Port.DSRChange += new Port.CommChangeEvent (OnDSRChange);
				m_Port.FlagCharReceived += new Port.CommEvent (OnFlagCharReceived);
				m_Port.HighWater += new Port.CommEvent (OnHighWater);
				m_Port.OnError += new Port.CommErrorEvent (OnError);
				m_Port.PowerEvent += new Port.CommEvent (OnPowerEvent);
				m_Port.RingChange += new Port.CommChangeEvent (OnRingChange);
				m_Port.RLSDChange += new Port.CommChangeEvent (OnRLSDChange);
				m_Port.TxDone += new Port.CommEvent (OnTxDone);

				if (m_Port.Open ())
				{
					Logger.AddFormat (LogLevel.Debug, "Serieller Anschluß <{0}, Handle: 0x{1:x8}> geöffnet", "SerialConnection.Open", PortName, (int)m_Port.Handle);
					if (PowerOnRequired)
					{
						Logger.AddFormat (LogLevel.Debug, "Aktiviere Spannungsversorgung für seriellen Anschluß", "SerialConnection.Open");
						int powerError;
						// A failed switch-on only logs a warning. Open still returns true, and
						// m_PoweredOn stays false, so Close will not try to switch the supply off.
						m_PoweredOn = EnablePowerSupply (m_Port.Handle, out powerError);
						if (m_PoweredOn)
						{
							Logger.AddFormat (LogLevel.Debug, "Spannungsversorgung für seriellen Anschluß aktiviert", "SerialConnection.Open");
						}
						else
						{
							Logger.AddFormat (LogLevel.Warning, "Fehler <0x{0:x8}> beim Aktivieren der Spannungsversorgung für seriellen Anschluß", "SerialConnection.Open", powerError);
						}
					}
                    else
                    {
                        // This is reset explicitly because Close leaves the flag untouched.
                        // Otherwise a reopen without PowerOnRequired would inherit true and switch
                        // off a supply it never switched on.
                        m_PoweredOn = false;
                    }

					if (m_AllowPowerOffExplicitly)
					{
						int powerSetModeError;
						// A failure here is only logged and does not change the result of Open.
						if (!AllowPowerOff (m_Port.Handle, out powerSetModeError))
						{
							Logger.AddFormat (LogLevel.Warning, "Fehler <0x{0:x8}> beim Erlauben des Ausschaltens", "SerialConnection.Open", powerSetModeError);
						}
					}

					return true;
				}
				else
				{
					Logger.AddFormat (LogLevel.Error, "Serieller Anschluß nicht geöffnet", "SerialConnection.Open");
				}
			}
			catch (Exception exc)
			{
				Logger.AddFormat (LogLevel.Error, "Fehler <{0}> beim Öffnen des seriellen Anschlusses", "SerialConnection.Open", exc.Message);
			}

			// Reached on every failed attempt. Dropping the port keeps State at Disconnected, so
			// Open can be tried again.
			m_Port = null;
		}
		else
		{
			Logger.AddFormat (LogLevel.Warning, "Serieller Anschluß bereits geöffnet", "SerialConnection.Open");
		}
		return false;
	}



	/// <summary>
	/// Schließt eine Datenverbindung zur SerialPort-Datenverbindung.
	/// </summary>
	public bool Close ()
	{
		if (m_Disposed)
		{
			throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
		}

		if (State != SerialConnectionState.Disconnected)
		{
			Logger.AddFormat (LogLevel.Debug, "Schließe seriellen Anschluß <{0}, Handle: 0x{1:x8}>", "SerialConnection.Close", PortName, (int)m_Port.Handle);
			// The supply is switched off before the port closes, because the call needs the
			// still-open handle.
			if (m_PoweredOn && (m_Port.Handle != System.IntPtr.Zero))
			{
				Logger.AddFormat (LogLevel.Debug, "Deaktiviere Spannungsversorgung für seriellen Anschluß", "SerialConnection.Close");
				int powerError;
				if (DisablePowerSupply (m_Port.Handle, out powerError))
				{
					Logger.AddFormat (LogLevel.Debug, "Spannungsversorgung für seriellen Anschluß deaktiviert", "SerialConnection.Close");
				}
				else
				{
					Logger.AddFormat (LogLevel.Warning, "Fehler <0x{0:x8}> beim Deaktivieren der Spannungsversorgung für seriellen Anschluß", "SerialConnection.Close", powerError);
				}
			}

			m_Port.Close ();
			m_Port = null;
			Logger.AddFormat (LogLevel.Debug, "Serieller Anschluß geschlossen", "SerialConnection.Close");
			return true;
		}
		else
		{
			Logger.AddFormat (LogLevel.Debug, "Serieller Anschluß bereits geschlossen", "SerialConnection.Close");
			// Closing an already closed connection is not an error and also returns true.
			return true;
		}
	}



	/// <summary>
	/// Wird das serielle IRISScan-Datenhandle zurückgegeben.
	/// </summary>
	public IntPtr Handle
	{
		get
		{
			if (m_Disposed)
			{
				throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
			}

			if (m_Port == null)
			{
				// A closed connection yields IntPtr.Zero instead of throwing.
				return IntPtr.Zero;
			}
			else
			{
				return m_Port.Handle;
			}
		}	
	}



	/// <summary>
	/// Wird der serielle IRISScan-Eingabepuffer zurückgegeben.
	/// </summary>
	public byte[] Input
	{
		get
		{
			if (m_Disposed)
			{
				throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
			}

			// Input, Output, both buffer counts and DtrEnabled need an open port. While closed,
			// m_Port is null and they throw NullReferenceException.
			return m_Port.Input;
		}
	}

	public int OutBufferCount
	{
		get { return m_Port.OutBufferCount; }
	}

	public int InBufferCount
	{
		get { return m_Port.InBufferCount; }
	}

	/// <summary>
	/// Die Byte-Werte reinschreiben, mit denen serielle 
	/// IRISScan-Geräte beschrieben werden.
	/// </summary>
	public byte[] Output
	{
		set
		{
			if (m_Disposed)
			{
				throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
			}

			m_Port.Output = value;
		}
	}



	/// <summary>
	/// Wird einmalig der neue Ausgeschaltet- oder Eingeschaltet-Status erhalten.
	/// </summary>
	public SerialConnectionState State
	{
		get
		{
			if (m_Disposed)
			{
				throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
			}

			if ((m_Port != null) && m_Port.IsOpen)
			{
				return SerialConnectionState.Connected;
			}
			else
			{
				return SerialConnectionState.Disconnected;
			}
		}
	}



	/// <summary>
	/// Wird der serielle IRISScan-Port hergestellt.
	/// </summary>
	public string PortName
	{
		// The port name is read only when Open creates the port, so a change while connected takes
		// effect at the next Open. PowerOnRequired and Settings behave the same way.
		get	{ return m_PortName; }
		set	{ m_PortName = value; }
	}


	/// <summary>
	/// Die Einschaltung der Versorgungsspannung wird berücksichtigt.
	/// Ist dies nicht der Fall muß das explizit in der oberen Ebene geschehen.
	/// </summary>
	public bool PowerOnRequired
	{
		get { return m_PowerOnRequired; }
		set { m_PowerOnRequired = value; }
	}




	/// <summary>
	/// Wird einmalig die neue Baudrate für die Datenübertragung immer mit Geschwindigkeit erhalten.
	/// </summary>
	public SerialConnectionSettings Settings
	{
		get { return m_Settings; }
		set { m_Settings = value; }
	}



	/// <summary>
	/// Daten Terminalbereit - Gibt den Status des DTR an.
	/// </summary>
	public bool DtrEnabled
	{
		get
		{
			return m_Port.DTREnable;
		}
		set
		{
			m_Port.DTREnable = value;
		}
	}

	#endregion


	/// <summary>
	/// Wird die Baudrate für das serielle IRISScan-Datenhandle verändern.
	/// </summary>
	/// <param name="speed">
	/// Übergabeparameter von der Baudrate für das serielle IRISScan-Datenhandle.
	/// Diese wird unter <see cref="SerialConnectionSpeed"/> ausgewählt.
	/// </param>
	public void ChangeSpeed (SerialConnectionSpeed speed)
	{
		if (m_Disposed)
		{
			throw new ObjectDisposedException ("SerialConnection", "Die serielle Datenverbindung ist bereits zerstört!");
		}

		// This requires an open port. Only the baud rate comes from the argument; byte size,
		// parity and stop bits are taken again from Settings. Settings.Speed is not updated, so
		// the next Open uses the configured speed again.
		BasicPortSettings portSettings = m_Port.Settings;

		portSettings.BaudRate = speed;
		portSettings.ByteSize = Settings.ByteSize;
		portSettings.Parity = Settings.Parity;
		portSettings.StopBits = Settings.StopBits;

		m_Port.Settings = portSettings;
	}



	private void Dispose (bool disposing)
	{
		if (!m_Disposed)
		{
			// komplette serielle IRISScan-Verbindung schließen
			if (State != SerialConnectionState.Disconnected)
			{
				// Close runs before m_Disposed is set, because Close throws
				// ObjectDisposedException once the flag is true. This path also runs from the
				// finalizer, where disposing is false.
				Close ();
			}

			m_Disposed = true;
		}
	}

	public void Dispose ()
	{
		Dispose (true);
		GC.SuppressFinalize (this);
	}
}

}
