namespace Ralranor.Io.Serial
{

/// <summary>
/// Ereignis am seriellen Anschluß.
/// </summary>
public delegate void SerialConnectionEvent ();

/// <summary>
/// Eine Steuerleitung des seriellen Anschlusses hat ihren Zustand geändert.
/// </summary>
public delegate void SerialConnectionChangedEvent (bool newState);

/// <summary>
/// Am seriellen Anschluß wurde ein Fehler gemeldet.
/// </summary>
public delegate void SerialConnectionErrorEvent (string description);

}
