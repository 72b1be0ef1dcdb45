namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Wird von der Anwendung umgesetzt und beim <see cref="IPowerOffManager"/> registriert;
	/// HandlePowerOff wird vor dem Ausschalten gerufen.
	/// </summary>
	public interface IPowerOffNotification
	{
		void HandlePowerOff();
	}
}
