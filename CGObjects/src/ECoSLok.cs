/*
 * Represents one locomotive on an ECoS command station reached through a CGCom connection. It
 * queues text requests (get, set, request and release control) and updates its cached state from
 * the replies and events that CGCom raises through OnObjectInfo, keeping only those that carry
 * this loco's ID. Speed setters either send a speed at once or, when the loco's ini file turns on
 * speed calculation, store a target instead. A low-priority worker thread then ramps the signed
 * SpeedReal towards that target using per-direction acceleration times and sends whole-step
 * changes through SpeedDirect. The constructor subscribes, requests the basic values and starts
 * the worker; Dispose releases control, stops the worker and unsubscribes.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using CalbeDor;
using CalbeDor.TCP;

namespace CGObjects
{
	/// <summary>
	/// Hier wird das Objekt mit allen Eigenschaften definiert
	/// </summary>
	public class ECoSLok : IDisposable
	{
		/// <summary>
		/// Handlers get the loco or message ID plus old and new values; start/stop passes true when
		/// the speed leaves 0 and false when it reaches 0.
		/// </summary>
		public delegate void OnLokStartStopEvent(int id, bool started);
		public delegate void OnLokSpeedChangedEvent(int id, int speedOld, int speedNew);
		public delegate void OnLokSpeedRealChangedEvent(int id, double speedOld, double speedNew);
		public delegate void OnLokSoundEnabledChangedEvent();
		public delegate void OnLokFunctionSettingChangedEvent(int id, bool setting);
		public delegate void OnValueChangedEvent();
		public delegate void OnFunctionAddEvent();

		/// <summary>
		/// WaitForSingleObject returns this when its timeout elapses; the worker keeps running only
		/// while the shutdown wait gives this result.
		/// </summary>
		private const int WAIT_TIMEOUT = 0x102;

		private bool m_ECoS2;		// neue ECoS Version
		private int m_ID;
		private string m_Description;
		private int m_Address;
		private string m_Protocol;
		private bool m_DirectionBackwards;
		private int m_Speed;
		/// <summary>
		/// Target speed on the 0..126 scale that the worker ramps towards when speed calculation is
		/// on.
		/// </summary>
		private int m_SpeedSet;
		private int m_SpeedStep;
		/// <summary>
		/// Highest step of the current protocol, derived from the protocol reply; it stays 0 until
		/// that reply arrives.
		/// </summary>
		private int m_SpeedStepMax;
		private int m_SpeedIndicator;
		/// <summary>
		/// Created lazily with 17 entries by the Functions getter.
		/// </summary>
		private ECoSLokFunction[] m_Function = null;

		private CGCom m_ECoSCom;
		/// <summary>
		/// Updated only from station replies and messages, not by the HasControl setter, so it lags
		/// behind the requests.
		/// </summary>
		private bool m_HasControl;
		private bool m_StopOnExit;
		private bool m_DeactivateFunctionsOnExit;

		private bool m_SoundEnabled;					// Sounddaten vorhanden, und soll aktiviert werden
		private bool m_FunctionsLoaded = false;		// matching function names to buttons are requested

		/// <summary>
		/// Time of the last speed change; the worker takes elapsed time from it and does not ramp
		/// while it is still MinValue.
		/// </summary>
		private DateTime m_SpeedLastSet = DateTime.MinValue;
		/// <summary>
		/// Simulated signed speed, negative for backward travel.
		/// </summary>
		private double m_SpeedReal = 0;

		// Parameter
		private int[] m_Acceleration = new int[2];
		/// <summary>
		/// Percentage of SpeedMax allowed forward (index 0) and backward (index 1).
		/// </summary>
		private int[] m_SpeedPercent = new int[2] { 100, 100 };
		private int m_SpeedMax = 126;
		/// <summary>
		/// Set from the ini key Geschwindigkeitssteuerung; when true, Speed and SpeedStep only set
		/// a target for the worker.
		/// </summary>
		private bool m_SpeedCalculation = false;

		// events
		private event OnValueChangedEvent m_OnValueChanged;
		private event OnFunctionAddEvent m_OnFunctionAdd;
		private event OnLokStartStopEvent m_OnLokStartStop;
		private event OnLokSpeedChangedEvent m_OnLokSpeedChanged;
		private event OnLokSpeedRealChangedEvent m_OnLokSpeedRealChanged;
		private event OnLokSoundEnabledChangedEvent m_OnLokSoundEnabledChanged;
		private event OnLokFunctionSettingChangedEvent m_OnLokFunctionSettingChanged;

		// thread
		private Thread m_WorkerThread;
		/// <summary>
		/// Win32 event handles created in StartWorkerThread; the started handle is closed right
		/// after the start wait, the others in StopWorkerThread.
		/// </summary>
		private IntPtr m_WorkerThreadStartedEvent;
		private IntPtr m_WorkerThreadAbortedEvent;
		private IntPtr m_WorkerThreadShutdownEvent;
		private IntPtr m_WorkerThreadResumeEvent;
		private IntPtr m_WorkerThreadSuspendedEvent;
		private bool m_WorkerThreadStarted;
		/// <summary>
		/// Set by SuspendWorkerThread and cleared on resume; the worker reads it on each pass
		/// without locking.
		/// </summary>
		private bool m_WorkerThreadSuspended;

		// public methods called from client

		// constructor
		public ECoSLok(bool ecos2, int id, CGCom ecosCom, bool stopOnExit, bool deactivateFunctionsOnExit)
		{
			m_ECoS2 = ecos2;

			m_ID = id;
			m_ECoSCom = ecosCom; // dieses wird genutzt
			m_HasControl = false;
			m_StopOnExit = stopOnExit;
			m_DeactivateFunctionsOnExit = deactivateFunctionsOnExit;

			// The handler is registered before any request is queued, so it is already in place
			// when the replies to those requests come back.
			m_ECoSCom.OnObjectInfo += new CGCom.OnObjectInfoEvent(ECoSLok_OnObjectInfo);

			// einige grundsätzliche Infos anfordern ("view")
			m_ECoSCom.AddRequest(ID, "request", "view");
			m_ECoSCom.AddRequest(ID, "get", "name");
			m_ECoSCom.AddRequest(ID, "get", "speedindicator");
			m_ECoSCom.AddRequest(ID, "get", "dir");
			m_ECoSCom.AddRequest(ID, "get", "addr");
			m_ECoSCom.AddRequest(ID, "get", "speed");
			// Blocks until the worker thread has signalled that it is running.
			StartWorkerThread();
		}

		/// <summary>
		/// Unload all functions
		/// </summary>
		public void Dispose()
		{
			// Dispose() njuss sicherstellen ,daß die Kontrolle der Lok aufgegeben wird und einstellungen
			// übernommen werden
			if (m_ECoSCom != null)
			{
				// Runs before control is released and before the function array is cleared, since
				// it goes through the function objects.
				if (m_DeactivateFunctionsOnExit)
				{
					if (m_Function != null)
					{
						for (int i = 0; i < m_Function.Length; i++)
						{
							if (m_Function[i] != null)
								m_Function[i].Setting = false;
						}
					}
				}
				// Only queues a release request; m_HasControl changes when the reply arrives.
				if (this.HasControl)
					this.HasControl = false;

				if (m_Function != null)
				{
					for (int i = 0; i < m_Function.Length; i++)
					{
						if (m_Function[i] != null)
						{
							// A new delegate over the same method and target compares equal, so
							// this removes the handler that Functions added.
							m_Function[i].OnChanged -= new ECoSLokFunction.OnChangedEvent(ECoSLok_OnChanged);
							m_Function[i] = null;
						}
					}
					m_Function = null;
				}
				// Stopping the worker first means no ramp step can follow the final stop.
				StopWorkerThread();

				// Sent directly: with speed calculation Speed only sets the target of the stopped
				// worker.
				if (m_StopOnExit)
					this.SpeedDirect = 0;

				m_ECoSCom.OnObjectInfo -= new CGCom.OnObjectInfoEvent(ECoSLok_OnObjectInfo);
			}
		}

		public event OnValueChangedEvent OnValueChanged
		{
			add { m_OnValueChanged += value; }
			remove { m_OnValueChanged -= value; }
		}
		public event OnFunctionAddEvent OnFunctionAdd
		{
			add { m_OnFunctionAdd += value; }
			remove { m_OnFunctionAdd -= value; }
		}
		public event OnLokStartStopEvent OnLokStartStop
		{
			add { m_OnLokStartStop += value; }
			remove { m_OnLokStartStop -= value; }
		}
		public event OnLokSpeedChangedEvent OnLokSpeedChanged
		{
			add { m_OnLokSpeedChanged += value; }
			remove { m_OnLokSpeedChanged -= value; }
		}
		public event OnLokSpeedRealChangedEvent OnLokSpeedRealChanged
		{
			add { m_OnLokSpeedRealChanged += value; }
			remove { m_OnLokSpeedRealChanged -= value; }
		}
		public event OnLokSoundEnabledChangedEvent OnLokSoundEnabledChanged
		{
			add { m_OnLokSoundEnabledChanged += value; }
			remove { m_OnLokSoundEnabledChanged -= value; }
		}
		public event OnLokFunctionSettingChangedEvent OnLokFunctionSettingChanged
		{
			add { m_OnLokFunctionSettingChanged += value; }
			remove { m_OnLokFunctionSettingChanged -= value; }
		}

		/// <summary>
		/// Keeps only messages whose ID is this loco's, skips queryObjects replies, and then checks
		/// each response's command by substring, updating the cached fields and raising the
		/// matching events. Each response is parsed in its own try, so a bad number drops only that
		/// response. OnValueChanged fires once at the end.
		/// </summary>
		void ECoSLok_OnObjectInfo(object obj)
		{
			string messageResponse;
			int messageID = 0;
			ArrayList messageResponses;
			bool queryingObjects = false;
			bool functionChange = false;

			// Antwort auf eine Abfrage
			if (obj.GetType() == typeof(TcpMessageReply))
			{
				TcpMessageReply messageReply = (TcpMessageReply)obj;
				messageResponses = messageReply.Responses;
				if (messageReply.Command == "queryObjects")
					queryingObjects = true;
				messageID = messageReply.ID;
			}
			// textseitiges Ereignis
			else if (obj.GetType() == typeof(TcpMessageEvent))
			{
				TcpMessageEvent messageEvent = (TcpMessageEvent)obj;
				messageResponses = messageEvent.Responses;
				messageID = messageEvent.ID;
			}
			else
				return;

			if (messageID != ID)
				return;

			if (queryingObjects)
				return;

			foreach (TcpMessageResponse response in messageResponses)
			{
				try
				{
					// A reply naming control counts as a loss only when the reply's command was
					// release; any other such reply marks the loco as held.
					if (response.Command.IndexOf("control") > -1)
					{
						if (obj is TcpMessageReply)
						{
							if (((TcpMessageReply)obj).Command == "release")
								m_HasControl = false;
							else
								m_HasControl = true;
						}
					}
					// Name der Lok
					if (response.Command.IndexOf("name") > -1)
					{
						messageResponse = response.Data;
						// Surrounding quotes are stripped, so a quoted "V 100" is stored as V 100.
						if (messageResponse.StartsWith("\"") && messageResponse.EndsWith("\""))
							messageResponse = messageResponse.Substring(1, messageResponse.Length - 2);
						if (messageResponse != null)
							m_Description = messageResponse;
						// A new name resets the simulated speed and loads that loco's ini
						// settings, which are keyed by the name.
						m_SpeedReal = 0;

						Reload_IniData();
					}

					// Protocol
					if (response.Command.IndexOf("protocol") > -1)
					{
						functionChange = true;
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							m_Protocol = messageResponse;
							// 128 is tested before 28 because "128" also ends with "28"; a
							// 128-step protocol maps to 126 usable steps, and unknown suffixes
							// fall back to 126.
							if (m_Protocol.EndsWith("128"))
							{
								m_SpeedStepMax = 126;
							}
							else if (m_Protocol.EndsWith("14"))
							{
								m_SpeedStepMax = 14;
							}
							else if (m_Protocol.EndsWith("27"))
							{
								m_SpeedStepMax = 27;
							}
							else if (m_Protocol.EndsWith("28"))
							{
								m_SpeedStepMax = 28;
							}
							else
							{
								m_SpeedStepMax = 126;
							}
						}
					}

					// Geschwindigkeit
					if (response.Command.IndexOf("speedstep") > -1)
					{
						// speedstep is tested before speedindicator and speed because
						// IndexOf("speed") also matches those commands.
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							int value = Int32.Parse(messageResponse);
							// Start/stop fires on transitions to and from 0; the speed-changed
							// event here runs before m_SpeedStep is stored, so handlers reading
							// SpeedStep still see the old step.
							if (value == 0 && m_SpeedStep != 0)
							{
								if (m_OnLokStartStop != null)
									m_OnLokStartStop(messageID, false);
							}
							else if (value != 0 && m_SpeedStep == 0)
							{
								if (m_OnLokStartStop != null)
									m_OnLokStartStop(messageID, true);
							}
							if (value != m_SpeedStep)
							{
								if (m_OnLokSpeedChanged != null)
									m_OnLokSpeedChanged(messageID, m_SpeedStep, value);
							}
							m_SpeedStep = value;
						}
					}
					else if (response.Command.IndexOf("speedindicator") > -1)
					{
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							try
							{
								// An unparsable indicator becomes 0 instead of dropping the
								// response.
								m_SpeedIndicator = Int32.Parse(messageResponse);
							}
							catch
							{
								m_SpeedIndicator = 0;
							}
						}
					}
					else if (response.Command.IndexOf("speed") > -1)
					{
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							int value = Int32.Parse(messageResponse);
							if (value == 0 && m_Speed != 0)
							{
								if (m_OnLokStartStop != null)
									m_OnLokStartStop(messageID, false);
							}
							else if (value != 0 && m_Speed == 0)
							{
								if (m_OnLokStartStop != null)
									m_OnLokStartStop(messageID, true);
							}
							int speedOld = m_Speed;
							// Stamping the time and resuming the worker let the ramp re-evaluate
							// against the reported speed.
							m_SpeedLastSet = DateTime.Now;
							m_Speed = value;
							// Raised once the new speed is stored, so a handler reading Speed sees it.
							if (value != speedOld)
							{
								if (m_OnLokSpeedChanged != null)
									m_OnLokSpeedChanged(messageID, speedOld, value);
							}
							ResumeWorkerThread();
							if (m_SpeedReal == -999)
								SpeedReal = ((m_DirectionBackwards == true) ? (m_Speed * -1) : (m_Speed));
						}
					}

					// Lokadresse
					if (response.Command.IndexOf("addr") > -1)
					{
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							m_Address = Int32.Parse(messageResponse);
						}
					}

					// Fahrtrichtung
					if (response.Command.IndexOf("dir") > -1)
					{
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							// Only "1" means backward; the DirectionBackwards setter relies on
							// this reply to change the cached direction.
							m_DirectionBackwards = (messageResponse == "1");
						}
					}

					// Funktion Flags
					if (response.Command.IndexOf("funcdesc") > -1)
					{
						// The index is taken between the brackets, so funcdesc[3] gives 3;
						// funcdesc is tested before func because func matches both.
						if (response.Command.IndexOf("[") > 0)
						{
							string indexText = response.Command.Substring(response.Command.IndexOf("[") + 1);
							if (indexText.IndexOf("]") > -1)
							{
								int id = Int32.Parse(indexText.Substring(0, indexText.IndexOf("]")));

								int symbol;
								string type;
								// Data "5,moment" gives symbol 5 and type moment; without a comma
								// the whole value is the symbol and the type defaults to switch.
								if (response.Data.IndexOf(",") > 0)
								{
									symbol = Int32.Parse(response.Data.Substring(0, response.Data.IndexOf(",")));
									type = response.Data.Substring(response.Data.IndexOf(",")+1).Trim();
								}
								else
								{
									type = "switch";
									symbol = Int32.Parse(response.Data);
								}
								if (symbol == 2)
									symbol = 0;

								// Functions creates the array on first use; an index of 17 or more
								// throws, and the per-response catch swallows it.
								Functions[id].Symbol = symbol;
								Functions[id].Type = type;
							}
						}
					}
					else if (response.Command.IndexOf("func") > -1)
					{
						if (response.Command.IndexOf("[") > 0)
						{
							string indexText = response.Command.Substring(response.Command.IndexOf("[") + 1);
							if (indexText.IndexOf("]") > -1)
							{
								int id = Int32.Parse(indexText.Substring(0, indexText.IndexOf("]")));

								// Only "1" switches the function on.
								bool setting = (response.Data == "1");

								Functions[id].SettingChanged(setting);
							}
						}
					}

					// Nachricht anzeigen
					if (response.Command.IndexOf("msg") > -1)
					{
						messageResponse = response.Data;
						if (messageResponse != null)
						{
							if (messageResponse == "CONTROL_LOST")
								m_HasControl = false;
							if (messageResponse == "CONTROL")
								m_HasControl = true;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// functionChange is set by a protocol response anywhere in the message.
			if (functionChange)
			{
				if (m_OnFunctionAdd != null)
					m_OnFunctionAdd();
			}
			// Raised for every message that passed the ID and queryObjects filters, even if no
			// response matched.
			if (m_OnValueChanged != null)
				m_OnValueChanged();
		}

		/// <summary>
		/// Forwards a function's OnChanged as OnLokFunctionSettingChanged, with the function's id
		/// and new setting.
		/// </summary>
		void ECoSLok_OnChanged(int id, bool setting)
		{
			if (m_OnLokFunctionSettingChanged != null)
				m_OnLokFunctionSettingChanged(id, setting);
		}

		/// <summary>
		/// Formats as Description (Address-Protocol), for example V 100 (24-MM28); empty until the
		/// name reply arrives.
		/// </summary>
		public override string ToString()
		{
			if (m_Description != null)
			{
				return string.Format("{0} ({1}-{2})", m_Description, m_Address, m_Protocol);
			}
			else
			{
				return "";
			}
		}

		// public properties
		public string ToStringName
		{
			get
			{
				// Same as ToString but without the protocol.
				if (m_Description != null)
				{
					return string.Format("{0} ({1})", m_Description, m_Address.ToString());
				}
				else
				{
					return "";
				}
			}
		}

		public int ID
		{
			get { return m_ID; }
		}

		public bool SoundEnabled
		{
			get { return m_SoundEnabled; }
			set
			{
				// Both events fire only on an actual change.
				if (value != m_SoundEnabled)
				{
					m_SoundEnabled = value;
					if (m_OnLokSoundEnabledChanged != null)
						m_OnLokSoundEnabledChanged();
					if (m_OnValueChanged != null)
						m_OnValueChanged();
				}
			}
		}

		public string Description
		{
			get { return m_Description; }
		}

		public string DescriptionNative
		{
			// The name reduced to file-name characters; Reload_IniData uses it as the base of the
			// ini file name.
			get { return BuildImageFileName(); }
		}

		public int Address
		{
			get { return m_Address; }
		}

		public string Protocol
		{
			get { return m_Protocol; }
		}

		public bool DirectionBackwards
		{
			get { return m_DirectionBackwards; }
			set
			{
				// Only queues requests; m_DirectionBackwards changes when the station reports dir.
				// The current Speed is resent after the direction, wrapped in a control request
				// and release unless control was already held.
				if (m_DirectionBackwards != value)
				{
					// die Lok muss uns gehören ...
					bool control = this.HasControl;
					if (!control)
						this.HasControl = true;
					m_ECoSCom.AddRequest(ID, "set", string.Format("dir[{0}]", value == true ? "1" : "0"));
					// hier muss anschließend noch die Geschwindigkeit neu gesetzt werden!!
					m_ECoSCom.AddRequest(ID, "set", string.Format("speed[{0}]", Speed.ToString()));
					if (!control)
						this.HasControl = false;
				}
			}
		}

		public int Speed
		{
			get { return m_Speed; }
			set
			{
				// The range is clamped to 0..126 first and then to the percentage of SpeedMax
				// allowed in the direction of travel.
				if (value > 126)
					value = 126;
				else if (value < 0)
					value = 0;
				// Example: SpeedMax 126 and 80 percent forward give 126*80/100 = 100 by integer
				// division, so a request for 110 is cut to 100.
				int limit = SpeedMax * m_SpeedPercent[m_DirectionBackwards ? 1 : 0] / 100;
				if (value > limit)
					value = limit;
				// With calculation the value is compared with the target, otherwise with the
				// reported speed, so repeating the current value sends nothing.
				if ((m_SpeedCalculation ? m_SpeedSet : m_Speed) != value)
				{
					// berechnung?
					if (m_SpeedCalculation)
					{
						// Only the target changes; the worker ramps SpeedReal and sends whole
						// steps through SpeedDirect.
						this.SpeedSet = value;
					}
					else
					{
						// die Lok muss uns gehören ...
						bool control = this.HasControl;
						if (!control)
							this.HasControl = true;
						// Each command is wrapped in request control (forced) and release, so the
						// loco is taken over just for this request and handed back afterwards; a
						// control held before stays held.
						m_ECoSCom.AddRequest(ID, "set", new string[] { string.Format("speed[{0}]", value.ToString()) }, TimeSpan.FromMilliseconds(100));
						if (!control)
							this.HasControl = false;
					}
				}
			}
		}

		public int SpeedSet
		{
			get { return m_SpeedSet; }
			set
			{
				// No clamping here; Speed and SpeedStep clamp before they reach this setter.
				if (m_SpeedSet != value)
				{
					m_SpeedSet = value;
					// The ramp measures its first step from this change.
					m_SpeedLastSet = DateTime.Now;
					ResumeWorkerThread();
				}
			}
		}

		public int SpeedMax
		{
			get { return m_SpeedMax; }
			set
			{
				if (m_SpeedMax != value)
				{
					m_SpeedMax = value;
				}
			}
		}

		public int SpeedStepSet
		{
			get { return m_SpeedSet; }
			set
			{
				// Converts a protocol step to the 0..126 scale with truncation: step 7 of 14 gives
				// 126*0.5 = 63, and step 10 of 28 gives 45. The getter returns the 0..126 target,
				// not a step.
				int speedGes = (int)(126 * ((double)value / SpeedStepMax));
				if (m_SpeedSet != speedGes)
				{
					this.SpeedSet = speedGes;
				}
			}
		}

		/// <summary>
		/// Sends the speed at once, clamped to 0..126 but without the percentage limit or the ramp;
		/// the worker and Dispose use it.
		/// </summary>
		public int SpeedDirect
		{
			get { return m_Speed; }
			set
			{
				if (value > 126)
					value = 126;
				else if (value < 0)
					value = 0;
				if (m_Speed != value)
				{
					// die Lok muss uns gehören ...
					bool control = this.HasControl;
					if (!control)
						this.HasControl = true;
					m_ECoSCom.AddRequest(ID, "set", new string[] { string.Format("speed[{0}]", value.ToString()) }, TimeSpan.FromMilliseconds(100));
					if (!control)
						this.HasControl = false;
				}
			}
		}
		/// <summary>
		/// Every change restamps m_SpeedLastSet, so the worker measures each step from the previous
		/// one. The event fires only when the integer part changes: 6.3 to 6.9 is silent, while 6.9
		/// to 12.6 raises it.
		/// </summary>
		public double SpeedReal
		{
			get { return m_SpeedReal; }
			set
			{
				if (value != m_SpeedReal)
				{
					m_SpeedLastSet = DateTime.Now;
					double oldVal = m_SpeedReal;
					m_SpeedReal = value;
					if ((int)oldVal != (int)m_SpeedReal)
					{
						if (m_OnLokSpeedRealChanged != null)
							m_OnLokSpeedRealChanged(m_ID, oldVal, m_SpeedReal);
					}
				}
			}
		}

		public int SpeedStep
		{
			get { return m_SpeedStep; }
			set
			{
				// Only one bound applies: a value above SpeedStepMax is cut to it, and the
				// SpeedMax cut is reached only for values within 0..SpeedStepMax.
				if (value > SpeedStepMax)
					value = SpeedStepMax;
				else if (value < 0)
					value = 0;
				else if (value > SpeedMax)
					value = SpeedMax;
				if (m_SpeedStep != value)
				{
					// berechnung?
					if (m_SpeedCalculation)
					{
						// With calculation the step is scaled to 0..126 and ramped by the worker;
						// otherwise it is sent as speedstep.
						this.SpeedStepSet = value;
					}
					else
					{
						// die Lok muss uns gehören ...
						bool control = this.HasControl;
						if (!control)
							this.HasControl = true;
						m_ECoSCom.AddRequest(ID, "set", new string[] { string.Format("speedstep[{0}]", value.ToString()) }, TimeSpan.FromMilliseconds(100));
						if (!control)
							this.HasControl = false;
					}
				}
			}
		}

		public int SpeedStepMax
		{
			get { return m_SpeedStepMax; }
		}

		public int SpeedIndicator
		{
			get { return m_SpeedIndicator; }
		}

		/// <summary>
		/// Built on first read with 17 function objects (indices 0..16), each hooked to
		/// ECoSLok_OnChanged; an array assigned through the setter is not hooked.
		/// </summary>
		public ECoSLokFunction[] Functions
		{
			get
			{
				if (m_Function == null)
				{
					m_Function = new ECoSLokFunction[17];
					for (int i = 0; i < m_Function.Length; i++)
					{
						m_Function[i] = new ECoSLokFunction(m_ECoSCom, this, i);
						m_Function[i].OnChanged += new ECoSLokFunction.OnChangedEvent(ECoSLok_OnChanged);
					}
				}
				return m_Function;
			}
			set { m_Function = value; }
		}

		public bool HasControl
		{
			get { return m_HasControl; }
			set
			{
				// The setter only queues a forced control request or a release; the getter
				// reflects the station's answer, so reading it right after setting may still show
				// the old state.
				if (value == true)
				{
					m_ECoSCom.AddRequest(ID, "request", "control", "force");
				}
				else
				{
					m_ECoSCom.AddRequest(ID, "release", "control");
				}
			}
		}

		public bool InMultiTraktion
		{
			get
			{
				return m_ECoSCom.IsLokInMultiTraktion(this.ID);
			}
		}

		public bool IsMultiTraktion
		{
			get
			{
				return m_ECoSCom.IsLokIsMultiTraktion(this.ID);
			}
		}

		/// <summary>
		/// Sends the station's stop command and zeroes the target and the simulated speed;
		/// m_SpeedSet is written directly, so the worker is not resumed.
		/// </summary>
		public void Stop()
		{
			// Lok stoppen

			// die Lok muss uns gehören ...
			bool control = this.HasControl;
			if (!control)
				this.HasControl = true;
			m_ECoSCom.AddRequest(this.ID, "set", "stop");
			// The loco stands: the next speed ramps from 0.
			m_SpeedSet = 0;
			SpeedReal = 0;
			if (!control)
				this.HasControl = false;
		}

		/// <summary>
		/// Funktion zu Funktionstasten zuordnen und Symbole festlegen.
		/// Sollte einmalig pro Lok aufgerufen werden (nicht wiederholen!)
		/// </summary>
		public void LoadFunctions()
		{
			// The flag is set before the requests, so a second call queues nothing; the protocol
			// request goes last, and its reply sets SpeedStepMax and raises OnFunctionAdd.
			if (m_FunctionsLoaded == false)
			{
				m_FunctionsLoaded = true;
				// Funktionszuordnung anfordern
				for (int i = 0; i < 17; i++)
				{
					// erst ab MFX haben MM Loks mehr als 8 Funktionen, somit sollte hier aufgespaltet werden
					if (i >= 9)
						if (Protocol == "MM14" || Protocol == "MM27" || Protocol == "MM28")
							continue;
					// For MM14, MM27 and MM28 only indices 0..8 are requested; while no protocol
					// reply has arrived, Protocol is null and all 17 are requested.
					m_ECoSCom.AddRequest(ID, "get", string.Format("funcdesc[{0}]", i.ToString()));
				}

				// Protokollabfrage senden
				m_ECoSCom.AddRequest(ID, "get", "protocol");
			}
		}
		/// <summary>
		/// Keeps digits, ASCII letters, umlauts, '-', '_', space and '.', drops everything else and
		/// then trims, so BR 01/2 becomes BR 012.
		/// </summary>
		private string BuildImageFileName()
		{
			string ret = "";

			if (Description != null)
			{
				foreach (char c in Description)
				{
					if (
						c >= '0' && c <= '9'
						|| c >= 'A' && c <= 'Z'
						|| c >= 'a' && c <= 'z'
						|| c == '-'
						|| c == '_'
						|| c == 'ä'
						|| c == 'Ä'
						|| c == 'ö'
						|| c == 'Ö'
						|| c == 'ü'
						|| c == 'Ü'
						|| c == ' '
						|| c == '.'
						)
					{
						ret += c;
					}
				}
			}
			return ret.Trim();
		}

		/// <summary>
		/// Reads section Allgemein of the file named after the loco; the relative path is resolved
		/// against the current directory. Missing keys take the defaults shown, and a value that
		/// fails to parse ends reading but keeps the values read before it. When no file exists,
		/// the earlier settings stay unchanged.
		/// </summary>
		void Reload_IniData()
		{
			try
			{
				string filename = string.Format("{0}.ini", DescriptionNative);
				if (System.IO.File.Exists(filename))
				{
					INIFile inifile = new INIFile(filename);
					if (inifile != null)
					{
						int value;
						value = int.Parse(inifile.GetKey("Allgemein", "Beschleunigungszeit_Vorwaerts", "0"));
						m_Acceleration[0] = value;
						value = int.Parse(inifile.GetKey("Allgemein", "Beschleunigungszeit_Rueckwaerts", "0"));
						m_Acceleration[1] = value;

						value = int.Parse(inifile.GetKey("Allgemein", "Maximalgeschwindigkeit_Vorwaerts", "100"));
						m_SpeedPercent[0] = value;
						value = int.Parse(inifile.GetKey("Allgemein", "Maximalgeschwindigkeit_Rueckwaerts", "100"));
						m_SpeedPercent[1] = value;

						value = int.Parse(inifile.GetKey("Allgemein", "Geschwindigkeitssteuerung", "0"));
						// Only 1 turns speed calculation on.
						m_SpeedCalculation = (value == 1);
						m_SpeedMax = int.Parse(inifile.GetKey("Allgemein", "MaximalGeschwindigkeit", "126"));
					}
				}
			}
			catch
			{
			}
		}

		#region multithreading
		private Thread WorkerThread
		{
			get { return m_WorkerThread; }
			set { m_WorkerThread = value; }
		}

		private IntPtr WorkerThreadStartedEvent
		{
			get { return m_WorkerThreadStartedEvent; }
			set { m_WorkerThreadStartedEvent = value; }
		}

		private IntPtr WorkerThreadAbortedEvent
		{
			get { return m_WorkerThreadAbortedEvent; }
			set { m_WorkerThreadAbortedEvent = value; }
		}

		private IntPtr WorkerThreadSuspendedEvent
		{
			get { return m_WorkerThreadSuspendedEvent; }
			set { m_WorkerThreadSuspendedEvent = value; }
		}

		private IntPtr WorkerThreadShutdownEvent
		{
			get { return m_WorkerThreadShutdownEvent; }
			set { m_WorkerThreadShutdownEvent = value; }
		}

		private IntPtr WorkerThreadResumeEvent
		{
			get { return m_WorkerThreadResumeEvent; }
			set { m_WorkerThreadResumeEvent = value; }
		}

		private bool WorkerThreadSuspended
		{
			get { return m_WorkerThreadSuspended; }
			set { m_WorkerThreadSuspended = value; }
		}

		private bool WorkerThreadStarted
		{
			get { return m_WorkerThreadStarted; }
			set { m_WorkerThreadStarted = value; }
		}

		/// <summary>
		/// Creates the events and the lowest-priority worker, then blocks until the worker sets the
		/// started event; WorkerThreadStarted becomes true only if that wait returned 0. When the
		/// worker is already running, the call just resumes it.
		/// </summary>
		private void StartWorkerThread()
		{
			if (!WorkerThreadStarted)
			{
				WorkerThreadStartedEvent = WinApi.CreateEvent(true, false, null);
				WorkerThreadAbortedEvent = WinApi.CreateEvent(true, false, null);
				WorkerThreadShutdownEvent = WinApi.CreateEvent(false, false, null);
				WorkerThreadResumeEvent = WinApi.CreateEvent(false, false, null);
				WorkerThreadSuspendedEvent = WinApi.CreateEvent(false, false, null);
				WorkerThread = new Thread(new ThreadStart(WorkerThreadMethod));
				WorkerThread.Priority = ThreadPriority.Lowest;
				WorkerThread.Start();
				WorkerThreadStarted = WinApi.WaitForSingleObject(WorkerThreadStartedEvent, -1) == 0;
				WinApi.CloseHandle(WorkerThreadStartedEvent);
			}
			else
				ResumeWorkerThread();
		}

		private void StopWorkerThread()
		{
			if (WorkerThreadStarted)
			{
				// Resume is set together with shutdown so that a worker parked in its suspend wait
				// wakes and sees the shutdown on its next pass.
				WinApi.SetEvent(WorkerThreadShutdownEvent);
				WinApi.SetEvent(WorkerThreadResumeEvent);

				while (true)
				{
					// Waits without timeout for the aborted event that the worker sets in its
					// finally block; the handles are closed only after that.
					if (WinApi.WaitForMultipleObjects(new IntPtr[] //hEvents
																{WorkerThreadAbortedEvent},
																false, //bWaitAll
																-1 //dwMilliseconds
																) != 1)
						break;
					Thread.Sleep(0);
				}

				WinApi.CloseHandle(WorkerThreadAbortedEvent);
				WinApi.CloseHandle(WorkerThreadShutdownEvent);
				WinApi.CloseHandle(WorkerThreadResumeEvent);
				WinApi.CloseHandle(WorkerThreadSuspendedEvent);
				WorkerThreadStarted = false;
			}
		}

		private void SuspendWorkerThread()
		{
			if (WorkerThreadStarted && !WorkerThreadSuspended)
			{
				// The resume event is not reset: a resume given after the worker's last check
				// wakes it again at once.
				WorkerThreadSuspended = true;
			}
		}

		private void ResumeWorkerThread()
		{
			// Resume signals whenever the thread is started, also while the worker is still
			// between its check and its suspend; the auto-reset event holds one signal, so
			// repeated speed updates do not pile up signals.
			if (WorkerThreadStarted)
			{
				WorkerThreadSuspended = false;
				WinApi.SetEvent(WorkerThreadResumeEvent);
			}
		}

		/// <summary>
		/// Polls the shutdown event with a zero timeout on every pass. While not suspended, it
		/// compares the target (Speed, or SpeedSet with calculation, negated for backward) with
		/// SpeedReal and moves SpeedReal by the time elapsed since m_SpeedLastSet, suspending
		/// itself once they match. Any exception inside the loop ends it, and the finally block
		/// sets the aborted event that StopWorkerThread waits for.
		/// </summary>
		void WorkerThreadMethod()
		{
			int timeout = 0;

			try
			{
				// Signal that the thread has started
				WinApi.SetEvent(WorkerThreadStartedEvent);

				bool bShutdown = false;
				while (!bShutdown)
				{
					try
					{
						System.Threading.Thread.Sleep(0);
						// Leave the loop unless the shutdown wait timed out
						if (WinApi.WaitForSingleObject(WorkerThreadShutdownEvent, timeout) != WAIT_TIMEOUT)
						{
							break;
						}
						else
						{
							if (!m_WorkerThreadSuspended)
							{
								int speedTarget = this.Speed;
								if (m_SpeedCalculation)
									speedTarget = this.SpeedSet;
								if (m_DirectionBackwards)
									speedTarget *= -1;
								// There is no ramp before the first speed reply or set, since
								// m_SpeedLastSet is still MinValue then.
								if (speedTarget != SpeedReal && m_SpeedLastSet != DateTime.MinValue)
								{
									DateTime timeNow = DateTime.Now;
									int acceleration = m_Acceleration[(SpeedReal < 0 || SpeedReal == 0 && speedTarget < 0 ? 1 : 0)];
									if (acceleration == 0)
									{
										// No acceleration: the target is sent at once.
										if (m_SpeedCalculation)
											SpeedDirect = Math.Abs(speedTarget);
										this.SpeedReal = speedTarget;
									}
									else
									{
										int dir = (SpeedReal < 0 || SpeedReal == 0 && speedTarget < 0 ? 1 : 0);
										// Acceleration is the time in seconds to go from 0 to 126,
										// so the step is speed units per second; the entry is
										// picked by the sign of SpeedReal, at standstill by the sign
										// of the target, as checked above: index 0 for forward and
										// 1 for backward.
										double speedStep = 126.0 / m_Acceleration[dir];
										if (speedTarget < SpeedReal)
											speedStep *= -1;
										// Elapsed seconds: milliseconds
										// divided by 1000. With acceleration 10 the step is 126/10
										// = 12.6 per second, so 0.5 s elapsed adds 6.3 to
										// SpeedReal.
										double secondsSinceLastUpdate = timeNow.Subtract(m_SpeedLastSet).TotalMilliseconds / 1000;
										double add = secondsSinceLastUpdate * speedStep;
										// When no time has passed since the last change, add is 0
										// and m_SpeedLastSet is kept, so elapsed time builds up
										// until a step can be made.
										if (add != 0)
										{
											double speedNew = SpeedReal + add;
											// The new value is clamped to the target: going from
											// 60 towards 63 with 6.3 added, 66.3 becomes 63, so
											// the ramp does not overshoot.
											if (speedStep < 0)
											{
												if (speedNew < speedTarget)
													speedNew = speedTarget;
											}
											else
											{
												if (speedNew > speedTarget)
													speedNew = speedTarget;
											}
											// Only whole-step changes are pushed to the command
											// station when speed calculation is on, so fractional
											// progress does not flood the connection with
											// identical speed requests. The station takes the speed
											// without the sign that marks backward travel.
											if ((int)SpeedReal != (int)speedNew)
											{
												if (m_SpeedCalculation)
												{
													if (SpeedDirect != Math.Abs((int)speedNew))
													{
														SpeedDirect = Math.Abs((int)speedNew);
													}
												}
											}
											// Setting SpeedReal restamps m_SpeedLastSet, so the
											// next pass measures from here.
											SpeedReal = speedNew;
										}
									}
								}
								else
									SuspendWorkerThread();
							}
							else
							{
								// Signal the suspension and wait until resumed
								WinApi.SetEvent(WorkerThreadSuspendedEvent);
								// Blocks until ResumeWorkerThread or StopWorkerThread sets the
								// resume event.
								WinApi.WaitForSingleObject(WorkerThreadResumeEvent, -1);
								m_WorkerThreadSuspended = false;
							}
						}
					}
					catch (Exception)
					{
						// An exception ends the loop; the finally block still signals
						// StopWorkerThread.
						bShutdown = true;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Signal that the thread has an exit code and will exit
				WinApi.SetEvent(WorkerThreadAbortedEvent);
				// Cleared so that ResumeWorkerThread stops signalling a thread that has exited.
				m_WorkerThreadStarted = false;
			}
		}
		#endregion
	}
}
