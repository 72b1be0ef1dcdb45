namespace Ralranor.Io.Serial
{

/// <summary>
/// Zustand einer <see cref="ISerialConnection"/>.
/// </summary>
public enum SerialConnectionState
{
	Disconnected,
	Connected
}

}
