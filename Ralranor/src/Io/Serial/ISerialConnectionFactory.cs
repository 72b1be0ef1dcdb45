namespace Ralranor.Io.Serial
{

/// <summary>
/// Erzeugt gerätespezifische serielle Datenverbindungen.
/// </summary>
public interface ISerialConnectionFactory
{
	ISerialConnection Create ();
}

}
