using OpenNETCF.IO.Serial;

namespace Ralranor.Io.Serial
{

/// <summary>
/// Die Einstellungen des seriellen Anschlusses, die <see cref="SerialConnection.Open"/> an den
/// Port übergibt.
/// </summary>
public class SerialConnectionSettings
{
	public SerialConnectionSpeed	Speed = new SerialConnectionSpeed (9600);
	public byte						ByteSize = 8;
	public Parity					Parity;
	public StopBits					StopBits;

	public bool						AbortOnError;
	public bool						DiscardNulls;
	public bool						DSRSensitive;
	public DTRControlFlows			DTRControl;
	public RTSControlFlows			RTSControl;
	public bool						InX;				// XON/XOFF beim Empfang
	public bool						OutX;				// XON/XOFF beim Senden
	public bool						OutCTS;				// CTS-Flußkontrolle beim Senden
	public bool						OutDSR;				// DSR-Flußkontrolle beim Senden
	public bool						TxContinueOnXOff;
	public bool						ReplaceErrorChar;

	public char						EOFChar;
	public char						ErrorChar;
	public char						EVTChar;
	public char						XonChar = (char)0x11;
	public char						XoffChar = (char)0x13;
}

}
