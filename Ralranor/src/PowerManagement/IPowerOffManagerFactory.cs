namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Erzeugt den <see cref="IPowerOffManager"/> des Geräts.
	/// </summary>
	public interface IPowerOffManagerFactory
	{
		IPowerOffManager Create();
	}
}
