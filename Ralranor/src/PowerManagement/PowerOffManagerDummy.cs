using System;
using Ralranor.Log;

namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Der PowerOffManagerDummy simuliert eine Ausschalten.
	/// </summary>
	/// <remarks>
	/// Die Klasse ist Thread-sicher.
	/// </remarks>
	public sealed class PowerOffManagerDummy : IPowerOffManager
	{
		#region Private Attribuite
		/// <summary>
		/// All state below is read and written under SyncLock, except m_Logger and m_Disposed.
		/// Every operation only checks these flags and logs; none of them touches the device.
		/// </summary>
		private object m_SyncLock = new object();
		/// <summary>
		/// Set by Init and cleared by Deinit. Every other operation succeeds only while this is
		/// true.
		/// </summary>
		private bool m_Init;
		/// <summary>
		/// Set once by Dispose(bool) so that a second Dispose does not call Deinit again. No other
		/// member reads it, so Init can make a disposed instance usable again.
		/// </summary>
		private bool m_Disposed;
		private ILogger m_Logger;
		#endregion

		#region Properties
		/// <summary>
		/// Prüft ob die Instanz dieser Klasse initialisiert wurde.
		/// </summary>
		public bool IsInit
		{
			// Every operation reads this while already holding SyncLock. That works because a C#
			// lock can be taken again by the thread that holds it.
			get { lock(SyncLock) { return m_Init; } }
		}

		/// <summary>
		/// Der Logger der in dieser Instanz verwendet wird.
		/// </summary>
		public ILogger Logger
		{
			get
			{
				// Reading this never yields null. If no logger was set, or null was assigned, a
				// LogNull is created and used from then on.
				if(m_Logger == null)
				{
					m_Logger = new LogNull();
				}
				return m_Logger;
			}
			// Not locked. Setting a logger while another thread is logging leaves it open which
			// logger that call uses.
			set { m_Logger = value; }
		}
		#endregion

		#region Private Tools
		private object SyncLock
		{
			get
			{
				// Created with the instance, so two first calls at once share it. Every lock in
				// this class goes through this property, so all operations share one monitor.
				if(m_SyncLock == null)
				{
					m_SyncLock = new object();
				}
				return m_SyncLock;
			}
		}
		#endregion

		#region IPowerOffManager members
		/// <summary>
		/// Initialisiert die Instanz. Diese Methode muss aufgerufen werden, bevor weitere
		/// Funktionen aufgerufen werden können.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Die Instanz wurde erfolgreich initialisiert.
		/// </para>
		/// <para>
		/// false Die Instanz wurde nicht initialisiert. In diesem Fall sind keine weitere Funktionen
		/// verfügbar und die Instanz sollte verworfen werden.
		/// </para>
		/// </returns>
		public bool Init()
		{
			// The same pattern is used in every operation. ret starts true, each check is joined
			// with &&, and so the first failed check decides the result returned and logged.
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Init", "PowerOffManager.Init");

				if(ret == true)
				{
					// Init fails only if the instance is already initialised. That is the only
					// error case here.
					ret = ret && IsInit == false;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist bereits initialisiert.", "PowerOffManager.Init");
					}
				}
				// Set on both paths. A repeated Init returns false but leaves the instance
				// initialised.
				m_Init = true;
				// The closing entry is logged at Error level whenever the call failed. Its
				// argument is the text "true" or "false".
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Init - Status: {0}.", "PowerOffManager.Init", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Deinitialisiert die Instanz dieser Klasse. Diese Methode wird häufig im Rahmen der
		/// "Finalize" Methode eines Objects aufgerufen, da dann keine weiteren Funktionen mehr
		/// aufgerufen werden.
		/// </summary>
		public void Deinit()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Deinit", "PowerOffManager.Deinit");

				if(ret == true)
				{
					// Calling this on an instance that is not initialised logs an error and
					// changes nothing. There is no return value, so the log is the only sign of
					// it.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist bereits deinitialisiert.", "PowerOffManager.Deinit");
					}
				}
				// Cleared on both paths. After this, every operation except Init returns false
				// until Init is called again.
				m_Init = false;
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Deinit - Status: {0}.", "PowerOffManager.Deinit", (ret == true) ? "true" : "false");
			}
		}

		/// <summary>
		/// Lädt die Konfigurationsdaten des Geräts.
		/// </summary>
		/// <param name="configuration">Konfigurationsdaten des Geräts.</param>
		/// <returns>
		/// <para>
		/// true  Konfigurationsdaten des Geräts erfolgreich geladen.
		/// </para>
		/// <para>
		/// false Fehler beim Lesen der Konfigurationsdaten. In diesem Fall sollte diese Instanz nicht
		/// weiterbenutzt werden.
		/// </para>
		/// </returns>
		public bool Load(out PowerManagerConfiguration configuration)
		{
			bool ret = true;
            // Assigned before the lock, so the out value is set on every path. It stays null
            // whenever false is returned.
            configuration = null;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Load", "PowerOffManager.Load");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Load");
					}
				}
				if(ret == 	true)
				{
					// A new default configuration is returned on every successful call. Nothing is
					// read, so changes made by Save do not show up here.
					configuration = new PowerManagerConfiguration();
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Load - Status: {0}.", "PowerOffManager.Load", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Routine zum Speichern der Konfigurationsdaten.
		/// </summary>
		/// <param name="configuration">Konfigurationsdaten der Geräts.</param>
		/// <returns>
		/// <para>
		/// true  Die Konfigurationsdaten wurden erfolgreich gespeichert.
		/// </para>
		/// <para>
		/// false Fehler beim Speichern der Konfigurationsdaten. In diesem Fall sollte diese Instanz nicht
		/// weiterbenutzt werden.
		/// </para>
		/// </returns>
		public bool Save(PowerManagerConfiguration configuration)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Save", "PowerOffManager.Save");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Save");
					}
				}
                // A null configuration fails without its own error entry. Only the closing entry
                // at Error level records it. Nothing is stored on success.
                ret = ret && configuration != null;               
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Save - Status: {0}.", "PowerOffManager.Save", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Die Methode setzt die Idle Timeout Zeit neu.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Idle Timeout Zeit wurden erfolgreich neu gesetzt.
		/// </para>
		/// <para>
		/// false Fehler beim neu setzen der Idle Time Zeit. In diesem Fall sollte diese Instanz nicht
		/// weiterbenutzt werden.
		/// </para>
		/// </returns>
		public bool SetIdleTimeout(Int32 timeout)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter SetIdleTimeout", "PowerOffManager.SetIdleTimeout");

				if(ret == true)
				{
					// The result depends only on initialisation. Any timeout, including zero or a
					// negative value, returns the same result.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.SetIdleTimeout");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave SetIdleTimeout - Status: {0}.", "PowerOffManager.SetIdleTimeout", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Die Methode setzt die Idle Timeout Zeit neu.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Idle Timeout Zeit wurden erfolgreich neu gesetzt.
		/// </para>
		/// <para>
		/// false Fehler beim neu setzen der Idle Time Zeit. In diesem Fall sollte diese Instanz nicht
		/// weiterbenutzt werden.
		/// </para>
		/// </returns>
		public bool ResetIdleTimeout()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter ResetIdleTimeout", "PowerOffManager.ResetIdleTimeout");

				if(ret == true)
				{
					// Succeeds whenever the instance is initialised. No timer exists that could be
					// reset.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ResetIdleTimeout");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave ResetIdleTimeout - Status: {0}.", "PowerOffManager.ResetIdleTimeout", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Aktivieren des IdleMonitors.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Aktivieren des IdleMonitors ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool Enable()
		{
			bool ret = true;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Enable", "PowerOffManager.Enable");

				if(ret == true)
				{
					// Enable and Disable change no state. Both succeed whenever the instance is
					// initialised, in any order and any number of times.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Enable");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Enable - Status: {0}.", "PowerOffManager.Enable", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Deaktivieren des IdleMonitors.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des IdleMonitors ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool Disable()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter Disable", "PowerOffManager.Disable");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Disable");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave Disable - Status: {0}.", "PowerOffManager.Disable", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Übergeben der Erlaubnis zum Ausschalten.
		/// </summary>
		/// <param name="permit">
		/// <para>
		/// true	Ausschaltung des Geräts den PowerOffManager übergeben und ausschalten falls
		/// dies der erste Aufruf dieser Methode ist. Falls das Gerät nicht sofort ausgeschaltet wird,
		/// muss diese Methode nach eine verzögerten ausschalten je durch einen entsprechen Aufruf wieder
		/// aufgehoben werden.
		/// </para>
		/// <para>
		/// false	Die Ausschaltung des Geräts durch den PowerOffManager wird nicht mehr gestattet, da die
		/// Methode false aufgerufen wurde. Falls das Gerät nicht sofort ausgeschaltet wird, muss sie für
		/// jeden Aufruf dieser Methode mit dem Parameter true einmal wieder angestoßen werden.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des PowerOffManagers ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool PermitPowerOff(bool permit)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter PermitPowerOff", "PowerOffManager.PermitPowerOff");

				if(ret == true)
				{
					// The value of permit has no effect, and no count of true and false calls is
					// kept. So the pairing rule in the summary is not enforced here.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermitPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave PermitPowerOff - Status: {0}.", "PowerOffManager.PermitPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Uebergibt einmalig die Erlaubnis zum Ausschalten. Nferngewartungs-Erlaubnis wird
		/// verworfen.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des PowerOffManagers ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool ForcePermitPowerOff()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter ForcePermitPowerOff", "PowerOffManager.ForcePermitPowerOff");

				if(ret == true)
				{
					// Succeeds whenever the instance is initialised. No earlier permission exists
					// that could be dropped.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ForcePermitPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave ForcePermitPowerOff - Status: {0}.", "PowerOffManager.ForcePermitPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Prüfen, ob ein PowerOff zulässig ist.
		/// </summary>
		/// <param name="permitted">
		/// <para>
		/// true	Ausschaltung des Geräts durch den PowerOffManager ist gestattet.
		/// </para>
		/// <para>
		/// false	Ausschaltung des Geräts durch den PowerOffManager ist nicht gestattet.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Prüfen von PowerOff ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool PermittedPowerOff(out bool permitted)
		{
			bool ret = true;
			// Always reports true, even when false is returned because the instance is not
			// initialised.
			permitted = true;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter PermittedPowerOff", "PowerOffManager.PermittedPowerOff");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermittedPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave PermittedPowerOff - Status: {0}.", "PowerOffManager.PermittedPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Ausschalten.
		/// </summary>
		public void PowerOff()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter PowerOff", "PowerOffManager.PowerOff");

				if(ret == true)
				{
					// There is no return value. When the instance is not initialised, the Error
					// entry in the log is the only sign. Nothing is switched off in either case.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave PowerOff - Status: {0}.", "PowerOffManager.PowerOff", (ret == true) ? "true" : "false");
			}
		}

        /// <summary>
        /// Registriert einen Eventhandler der vor dem Shutdown gerufen wird.
        /// </summary>
        /// <param name="notification">Der Eventhandler.</param>
        /// <param name="handlePowerOffTime">Zeitbedarft zum Abarbeiten des Handlers.</param>
        /// <returns>
        /// <para>
        /// true  Erfolg.
        /// </para>
        /// <para>
        /// false Beim Registrieren des PowerOffManagers ist ein Fehler aufgetreten.
        /// </para>
        /// </returns>
        public bool RegisterPowerOffNotification(IPowerOffNotification notification, TimeSpan handlePowerOffTime)
        {
            bool ret = true;
            lock (SyncLock)
            {
                Logger.AddFormat(LogLevel.Info, "Enter RegisterPowerOffNotification", "PowerOffManager.RegisterPowerOffNotification");

                if (ret == true)
                {
                    // handlePowerOffTime is not checked, so zero or negative spans are accepted.
                    ret = ret && IsInit == true;

                    if (ret == false)
                    {
                        Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.RegisterPowerOffNotification");
                    }
                }
                // A null handler fails without its own error entry. A valid one is not kept, so it
                // is never called.
                ret = ret && notification != null;
                Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave RegisterPowerOffNotification - Status: {0}.", "PowerOffManager.RegisterPowerOffNotification", (ret == true) ? "true" : "false");
                return ret;
            }

        }

        /// <summary>
        /// Deregistriert einen Eventhandler.
        /// </summary>
        /// <param name="notification">Der Handler.</param>
        /// <returns>
        /// <para>
        /// true  Erfolg.
        /// </para>
        /// <para>
        /// false Beim Deregistrieren des PowerOffManagers ist ein Fehler aufgetreten.
        /// </para>
        /// </returns>
        public bool DeregisterPowerOffNotification(IPowerOffNotification notification)
        {
            bool ret = true;

            lock (SyncLock)
            {
                // Because nothing is stored, a handler that was never registered still deregisters
                // with success, and so does a second deregistration of the same handler.
                Logger.AddFormat(LogLevel.Info, "Enter DeregisterApplication", "PowerOffManager.DeregisterPowerOffNotification");

                if (ret == true)
                {
                    ret = ret && IsInit == true;

                    if (ret == false)
                    {
                        Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeregisterPowerOffNotification");
                    }
                }
                // The only check on the argument is null. It does not need to match an earlier
                // registration.
                ret = ret && notification != null;
                Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave DeregisterPowerOffNotification - Status: {0}.", "PowerOffManager.DeregisterPowerOffNotification", (ret == true) ? "true" : "false");
                return ret;
            }
        }

		/// <summary>
		/// Aktiviert oder deaktiviert den Windows Devicelock
		/// </summary>
		/// <param name="enable">
		/// <para>
		/// true Der Windows Devicelock wird aktiviert.
		/// </para>
		/// <para>
		/// false Der Windows Devicelock wird deaktiviert.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des SetEnableDevicelock ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool EnableDeviceLockScreen(bool enable)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter EnableDeviceLockScreen", "PowerOffManager.EnableDeviceLockScreen");

				if(ret == true)
				{
					// The value of enable has no effect. DeviceLockScreenEnabled still reports
					// false afterwards.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.EnableDeviceLockScreen");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave EnableDeviceLockScreen - Status: {0}.", "PowerOffManager.EnableDeviceLockScreen", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Prüft, ob der Devicelock ausgeschaltet wurde.
		/// </summary>
		/// <param name="enabled">
		/// <para>
		/// true	Der Windows Devicelock ist aktiviert.
		/// </para>
		/// <para>
		/// false	Der Windows Devicelock ist deaktiviert.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim GetEnableDevicelock ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool DeviceLockScreenEnabled(out bool enabled)
		{
			bool ret = true;
			// Always reports false, whatever EnableDeviceLockScreen was given and whether or not
			// the call succeeds.
			enabled = false;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter DeviceLockScreenEnabled", "PowerOffManager.DeviceLockScreenEnabled");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeviceLockScreenEnabled");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave DeviceLockScreenEnabled - Status: {0}.", "PowerOffManager.DeviceLockScreenEnabled", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Sets the IsDeviceLockActive Flag
		/// </summary>
		/// <param name="visible">
		/// <para>
		/// true	Show Lock Form
		/// </para>
		/// <para>
		/// false	Hide Lockform
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Setzen ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool SetDeviceLockScreenVisible(bool visible)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter SetDeviceLockScreenVisible", "PowerOffManager.SetDeviceLockScreenVisible");

				if(ret == true)
				{
					// The value of visible is not kept. DeviceLockScreenVisible still reports
					// false afterwards.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.SetDeviceLockScreenVisible");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave SetDeviceLockVisible - Status: {0}.", "PowerOffManager.SetDeviceLockScreenVisible", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Gets the IsDeviceLockActive Flag
		/// </summary>
		/// <param name="visible">
		/// <para>
		/// true	Show Lock Form
		/// </para>
		/// <para>
		/// false	Hide Lockform
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Ausführen ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool DeviceLockScreenVisible(out bool visible)
		{
			bool ret = true;
			// Always reports false, on success and on failure.
			visible = false;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter DeviceLockScreenVisible", "PowerOffManager.DeviceLockScreenVisible");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeviceLockScreenVisible");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave DeviceLockScreenEnabled - Status: {0}.", "PowerOffManager.DeviceLockScreenVisible", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// (De)aktiviert Automatisches ausschalten der Geräts. Diese Methode
		/// sollte nicht verwendet werden.
		/// </summary>
		/// <param name="enable">
		/// <para>
		/// true  Ausschalten wird aktiviert.</para>
		/// <para>
		/// false Ausschalten wird deaktiviert.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des Auto-PowerOff ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool PermitAutoPowerOff(bool enable)
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter PermitAutoPowerOff", "PowerOffManager.PermitAutoPowerOff");

				if(ret == true)
				{
					// The value of enable is not kept. PermittedAutoPowerOff still reports false
					// afterwards.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermitAutoPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave PermitAutoPowerOff - Status: {0}.", "PowerOffManager.PermitAutoPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum Prüfen, ob ein automatisches PowerOff unterdrückt wird.
		/// </summary>
		/// <param name="enabled">
		/// <para>
		/// true	Ausschaltung des Geräts durch den PowerOffManager ist gestattet.
		/// </para>
		/// <para>
		/// false	Ausschaltung des Geräts durch den PowerOffManager ist nicht gestattet.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Prüfen von AutoPowerOff ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool PermittedAutoPowerOff(out bool enabled)
		{
			bool ret = true;
			// Always reports false, on success and on failure.
			enabled = false;
			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter PermittedAutoPowerOff", "PowerOffManager.PermittedAutoPowerOff");

				if(ret == true)
				{
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermittedAutoPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave PermittedAutoPowerOff - Status: {0}.", "PowerOffManager.PermittedAutoPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}

		/// <summary>
		/// Methode zum PowerOff aufheben Wert auf False wird gesetzt.
		/// </summary>
		/// <returns>
		/// <para>
		/// true  Erfolg.
		/// </para>
		/// <para>
		/// false Beim Deaktivieren des ForcePermitAutoPowerOff ist ein Fehler aufgetreten.
		/// </para>
		/// </returns>
		public bool ForcePermitAutoPowerOff()
		{
			bool ret = true;

			lock(SyncLock)
			{
				Logger.AddFormat(LogLevel.Info, "Enter ForcePermitAutoPowerOff", "PowerOffManager.ForcePermitAutoPowerOff");

				if(ret == true)
				{
					// Succeeds whenever the instance is initialised and changes no state.
					ret = ret && IsInit == true;

					if(ret == false)
					{
						Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ForcePermitAutoPowerOff");
					}
				}
				Logger.AddFormat((ret == true) ? LogLevel.Info : LogLevel.Error, "Leave ForcePermitAutoPowerOff - Status: {0}.", "PowerOffManager.ForcePermitAutoPowerOff", (ret == true) ? "true" : "false");
				return ret;
			}
		}


		/// <summary>
		/// Notification bei Idle.
		/// </summary>
		public event InactivityTimeReachedEventHandler InactivityTimeReached;

		/// <summary>
		/// Notification bei Boot.
		/// </summary>
		public event PowerOnEventHandler PowerOn;
		#endregion

		#region IDisposable members
		private void Dispose(bool disposing)
		{
			// Only the first call does any work. Later calls return at once and do not log.
			if(m_Disposed == false)
			{
				if(disposing == true)
				{
					// Deinit runs only when called from Dispose(). If the instance was not
					// initialised, this logs an error entry but still marks it disposed.
					Deinit();
				}
				m_Disposed = true;
			}
		}

		/// <summary>
		/// Gibt die von diesem PowerOffManager belegten Ressourcen frei.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalise this object after Dispose has run.
			GC.SuppressFinalize(this);
		}
        #endregion
    }
}
