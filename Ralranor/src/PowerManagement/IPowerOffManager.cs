using System;

namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Steuert das Ausschalten des Geräts: Idle-Timeout, Erlaubnis zum Ausschalten, Devicelock
	/// und Benachrichtigungen vor dem Ausschalten.
	/// </summary>
	/// <remarks>
	/// Init muss vor allen anderen Methoden gerufen werden; bis dahin liefern sie false.
	/// Umgesetzt von <see cref="PowerOffManagerDummy"/> und <see cref="PowerOffManagerNetCF"/>.
	/// </remarks>
	public interface IPowerOffManager : IDisposable
	{
		/// <summary>
		/// Initialisiert die Instanz.
		/// </summary>
		bool Init();

		/// <summary>
		/// Deinitialisiert die Instanz.
		/// </summary>
		void Deinit();

		/// <summary>
		/// Lädt die Konfigurationsdaten des Geräts.
		/// </summary>
		bool Load(out PowerManagerConfiguration configuration);

		/// <summary>
		/// Speichert die Konfigurationsdaten des Geräts.
		/// </summary>
		bool Save(PowerManagerConfiguration configuration);

		/// <summary>
		/// Setzt die Idle Timeout Zeit neu.
		/// </summary>
		bool SetIdleTimeout(Int32 timeout);

		/// <summary>
		/// Setzt die Idle Timeout Zeit zurück.
		/// </summary>
		bool ResetIdleTimeout();

		/// <summary>
		/// Aktiviert den IdleMonitor.
		/// </summary>
		bool Enable();

		/// <summary>
		/// Deaktiviert den IdleMonitor.
		/// </summary>
		bool Disable();

		/// <summary>
		/// Erlaubt (true) oder verbietet (false) das Ausschalten.
		/// </summary>
		bool PermitPowerOff(bool permit);

		/// <summary>
		/// Erlaubt das Ausschalten einmalig, unabhängig von vorherigen Aufrufen.
		/// </summary>
		bool ForcePermitPowerOff();

		/// <summary>
		/// Prüft, ob das Ausschalten erlaubt ist.
		/// </summary>
		bool PermittedPowerOff(out bool permitted);

		/// <summary>
		/// Schaltet aus.
		/// </summary>
		void PowerOff();

		/// <summary>
		/// Registriert eine Benachrichtigung, die vor dem Ausschalten gerufen wird.
		/// </summary>
		bool RegisterPowerOffNotification(IPowerOffNotification notification, TimeSpan handlePowerOffTime);

		/// <summary>
		/// Deregistriert eine Benachrichtigung.
		/// </summary>
		bool DeregisterPowerOffNotification(IPowerOffNotification notification);

		/// <summary>
		/// Aktiviert oder deaktiviert den Windows Devicelock.
		/// </summary>
		bool EnableDeviceLockScreen(bool enable);

		/// <summary>
		/// Prüft, ob der Windows Devicelock aktiviert ist.
		/// </summary>
		bool DeviceLockScreenEnabled(out bool enabled);

		/// <summary>
		/// Zeigt oder verbirgt den Devicelock.
		/// </summary>
		bool SetDeviceLockScreenVisible(bool visible);

		/// <summary>
		/// Prüft, ob der Devicelock sichtbar ist.
		/// </summary>
		bool DeviceLockScreenVisible(out bool visible);

		/// <summary>
		/// Erlaubt oder verbietet das automatische Ausschalten.
		/// </summary>
		bool PermitAutoPowerOff(bool enable);

		/// <summary>
		/// Prüft, ob das automatische Ausschalten erlaubt ist.
		/// </summary>
		bool PermittedAutoPowerOff(out bool enabled);

		/// <summary>
		/// Erlaubt das automatische Ausschalten, unabhängig von vorherigen Aufrufen.
		/// </summary>
		bool ForcePermitAutoPowerOff();

		/// <summary>
		/// Notification bei Idle.
		/// </summary>
		event InactivityTimeReachedEventHandler InactivityTimeReached;

		/// <summary>
		/// Notification beim Einschalten.
		/// </summary>
		event PowerOnEventHandler PowerOn;
	}
}
