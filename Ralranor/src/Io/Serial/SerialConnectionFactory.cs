using Ralranor.Log;

namespace Ralranor.Io.Serial
{
/// <summary>
/// Mit Hilfe des <see cref="SerialConnectionFactory"/> wird die gerätespezifische
/// Serielle Datenverbindung erstellt.
/// </summary>
/// <remarks>
/// <para>
/// Es wird mittels der <see cref="Create"/>-Methode eine Verbindung zur IRIS-Codiergerät
/// für diese serielle Verbindung erstellt.
/// </para>
/// </remarks>
public class SerialConnectionFactory : ISerialConnectionFactory
{


	//Der Datenspeicher  aus denen kommende Ereignisse und Aufrufe aufgezeichnet werden können
	private ILogger m_Logger;
	/// <summary>
	/// These values are stored as given and passed unchanged to every connection. Nothing is
	/// validated here.
	/// </summary>
	private string m_PortName;
	private bool m_PowerOnRequired;
	private bool m_AllowPowerOffExplicitly;



	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="SerialConnectionFactory"/>-Klasse.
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
	public SerialConnectionFactory (ILogger logger, string portName, bool powerOnRequired) :
		this (logger, portName, powerOnRequired, false)
	{
	}



	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="SerialConnectionFactory"/>-Klasse.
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
	public SerialConnectionFactory (ILogger logger, string portName, bool powerOnRequired, bool allowPowerOffExplicitly)
	{
		// A null logger is accepted; the connection falls back to LogNull when it first logs.
		m_Logger = logger;
		m_PortName = portName;
		m_PowerOnRequired = powerOnRequired;
		m_AllowPowerOffExplicitly = allowPowerOffExplicitly;
	}



	/// <summary>
	/// Erstellt die gerätespezifische Serielle 
	/// Datenverbindung eines IRIS-Codiergerätes.
	/// </summary>
	/// <returns>
	/// <see cref="ISerialConnection"/>
	/// </returns>
	public ISerialConnection Create ()
	{
		// Every call returns a new, unopened connection that shares the logger. Settings is not
		// assigned here, so the caller must set it before Open.
		return new SerialConnection (m_Logger, m_PortName, m_PowerOnRequired, m_AllowPowerOffExplicitly);
	}
}

}
