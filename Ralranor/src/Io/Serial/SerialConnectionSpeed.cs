using OpenNETCF.IO.Serial;

namespace Ralranor.Io.Serial
{

/// <summary>
/// Die Baudrate einer seriellen Datenverbindung in Bit pro Sekunde, z. B. 9600.
/// </summary>
/// <remarks>
/// Wird beim Öffnen und in <see cref="SerialConnection.ChangeSpeed"/> in die
/// <see cref="BaudRates"/> des Ports gewandelt.
/// </remarks>
public struct SerialConnectionSpeed
{
	private int m_BitsPerSecond;

	public SerialConnectionSpeed (int bitsPerSecond)
	{
		m_BitsPerSecond = bitsPerSecond;
	}

	public static implicit operator BaudRates (SerialConnectionSpeed speed)
	{
		return (BaudRates)speed.m_BitsPerSecond;
	}
}

}
