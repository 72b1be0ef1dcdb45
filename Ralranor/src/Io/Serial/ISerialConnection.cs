using System;

namespace Ralranor.Io.Serial
{

/// <summary>
/// Eine serielle Datenverbindung über einen COM-Port (<see cref="SerialConnection"/>).
/// </summary>
/// <remarks>
/// Erzeugt wird sie von einer <see cref="ISerialConnectionFactory"/>. Vor Open müssen die
/// <see cref="Settings"/> gesetzt sein.
/// </remarks>
public interface ISerialConnection : IDisposable
{
	event SerialConnectionEvent			DataReceived;		// Zeichen im Eingabepuffer
	event SerialConnectionEvent			DataSent;			// Ausgabepuffer leer
	event SerialConnectionEvent			FlagCharReceived;	// Ereigniszeichen empfangen
	event SerialConnectionEvent			PowerEvent;			// Änderung der Stromversorgung
	event SerialConnectionEvent			HighWater;			// Eingabepuffer fast voll

	event SerialConnectionChangedEvent	DSRChange;
	event SerialConnectionChangedEvent	RingChange;
	event SerialConnectionChangedEvent	CTSChange;
	event SerialConnectionChangedEvent	RLSDChange;

	event SerialConnectionErrorEvent		Error;

	/// <summary>
	/// Öffnet den Anschluß.
	/// </summary>
	bool Open ();

	/// <summary>
	/// Schließt den Anschluß.
	/// </summary>
	bool Close ();

	/// <summary>
	/// Das Handle des geöffneten Anschlusses, IntPtr.Zero wenn geschlossen.
	/// </summary>
	IntPtr Handle { get; }

	/// <summary>
	/// Die empfangenen Bytes.
	/// </summary>
	byte[] Input { get; }

	int OutBufferCount { get; }

	int InBufferCount { get; }

	/// <summary>
	/// Die zu sendenden Bytes.
	/// </summary>
	byte[] Output { set; }

	SerialConnectionState State { get; }

	string PortName { get; set; }

	bool PowerOnRequired { get; set; }

	SerialConnectionSettings Settings { get; set; }

	bool DtrEnabled { get; set; }

	/// <summary>
	/// Ändert die Baudrate des geöffneten Anschlusses.
	/// </summary>
	void ChangeSpeed (SerialConnectionSpeed speed);
}

}
