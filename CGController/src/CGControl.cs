/*
 * Connects to a model railway command station over TCP through a CGCom instance and keeps wrapper
 * objects for its locomotives, switching articles, S88 objects and local switches. The constructor
 * only stores settings; Init creates the connection, attaches reply handlers and queues view and
 * query requests, and the manager replies later fill the ID lists and object arrays while Status
 * steps forward. Replies to per-object queries record multi-traction members in CGCom's lists. The
 * base object's replies and events keep the stop/go flag, and while it is set the forwarding
 * handlers hold back object events. DeInit undoes this in reverse: objects are detached and
 * disposed, views are released, then the connection stops.
 */
using System;
using CalbeDor;
using CGObjects;
using CalbeDor.TCP;
using System.Collections;
using System.Threading;

namespace CGController
{
	public class CGControl
	{
		#region Member
		/// <summary>
		/// Set by OnBasisInfo when a base reply names the newer model, and passed to each ECoSLok
		/// at creation, so it only affects locomotives built after that reply has been handled.
		/// </summary>
		bool m_ECoS2;
		string m_TcpHostname;
		int m_TcpPort;

		CGCom m_ECoSCom;

		ECoSLok[] m_ECoSLokList;
		ECoSSchaltartikel[] m_ECoSSchaltartikelList;
		ECoSS88[] m_ECoSS88List;
		ECoSSchalter[] m_ECoSSchalterList;

		/// <summary>
		/// Progress marker: -1 after construction, 0 while Init runs, 1 once requests are queued,
		/// then 2, 3 or 4 when the locomotive, switching article or S88 manager reply has been
		/// processed, in whatever order those replies arrive.
		/// </summary>
		int m_Status;

		ArrayList m_LinkedObjectsLok;
		ArrayList m_LinkedObjectsSchaltartikel;

		/// <summary>
		/// Filled from the manager replies and read by the Is...ID lookups; each is null until its
		/// reply has been handled.
		/// </summary>
		int[] m_LokIDList;
		int[] m_SchaltartikelIDList;
		int[] m_S88IDList;

		/// <summary>
		/// Assigned only in OnBasisInfo from the base object's status, and checked by every
		/// forwarding handler before it raises an event.
		/// </summary>
		bool m_Stopped;
		bool m_StopOnExit;
		bool m_DeactivateFunctionsOnExit;

		int m_BlinkDauerS88;
		int m_BlinkDauerSchaltartikel;
		int m_BlinkFrequenz;
		#endregion

		#region Events

		public delegate void OnStatusChangedEvent(int status);
		public event OnStatusChangedEvent OnStatusChanged;

		public delegate void OnLokStartStopInfoEvent(int id, bool started);
		public event OnLokStartStopInfoEvent OnLokStartStopInfo;

		public delegate void OnLokSpeedChangedInfoEvent(int id, int speedOld, int speedNew);
		public event OnLokSpeedChangedInfoEvent OnLokSpeedChangedInfo;

		public delegate void OnObjektStateChangedInfoEvent(int id, int stateOld, int stateNew);
		public event OnObjektStateChangedInfoEvent OnObjektStateChangedInfo;

		#endregion

		#region Properties

		public CGCom CGCom
		{
			get
			{
				return m_ECoSCom;
			}
		}

		public ECoSLok[] ECoSLokList
		{
			get
			{
				return m_ECoSLokList;
			}
		}

		public ECoSSchaltartikel[] ECoSSchaltartikelList
		{
			get
			{
				return m_ECoSSchaltartikelList;
			}
		}

		public ECoSS88[] ECoSS88List
		{
			get
			{
				return m_ECoSS88List;
			}
		}

		public ECoSSchalter[] ECoSSchalterList
		{
			get
			{
				return m_ECoSSchalterList;
			}
		}

		public int Status
		{
			get
			{
				return m_Status;
			}

			// The event is raised before the field is written, so a handler reading Status still
			// sees the old value, and assigning the current value raises nothing.
			set
			{
				if (m_Status != value)
				{
					if (OnStatusChanged != null)
					{
						OnStatusChanged(value);
					}
				}

				m_Status = value;
			}
		}

		/// <summary>
		/// The getter creates an empty list on first use, so it never returns null; OnLokInfo
		/// replaces the list for each reply it handles.
		/// </summary>
		public ArrayList LinkedObjectsLok
		{
			get
			{
				if (m_LinkedObjectsLok == null)
				{
					m_LinkedObjectsLok = new ArrayList();
				}

				return m_LinkedObjectsLok;
			}

			set
			{
				m_LinkedObjectsLok = value;
			}
		}

		public ArrayList LinkedObjectsSchaltartikel
		{
			get
			{
				if (m_LinkedObjectsSchaltartikel == null)
				{
					m_LinkedObjectsSchaltartikel = new ArrayList();
				}

				return m_LinkedObjectsSchaltartikel;
			}

			set
			{
				m_LinkedObjectsSchaltartikel = value;
			}
		}

		public bool Stopped
		{
			get
			{
				return m_Stopped;
			}

			// Only queues a stop or go request when the value differs from the last known state;
			// m_Stopped itself changes later, when OnBasisInfo handles the base object's reply or
			// event.
			set
			{
				if (value != m_Stopped)
				{
					CGCom.AddRequest(Const.ECoS_OBJ_Basis, "set", value ? "stop" : "go");
				}
			}
		}
		#endregion

		#region Objektinitialisierung
		/// <summary>
		/// Queues a member query for every ID; the replies are handled in OnLokInfo, which records
		/// any locomotive that lists members as a multi-traction entry.
		/// </summary>
		private bool Init_MultiTraktionLok(int[] idList)
		{
			foreach (int id in idList)
			{
				CGCom.AddRequest(id, "queryObjects");
			}

			return true;
		}

		/// <summary>
		/// Builds one ECoSLok per ID in list order and hooks its start/stop and speed events to the
		/// forwarding handlers below, which DeInit later detaches again.
		/// </summary>
		private bool Init_Lokomotive(int[] idList)
		{
			m_ECoSLokList = new ECoSLok[idList.Length];

			int i = 0;

			foreach (int id in idList)
			{
				m_ECoSLokList[i] = new ECoSLok(m_ECoS2, id, CGCom, m_StopOnExit, m_DeactivateFunctionsOnExit);
				m_ECoSLokList[i].OnLokStartStop += new ECoSLok.OnLokStartStopEvent(OnLokStartStop);
				m_ECoSLokList[i].OnLokSpeedChanged += new ECoSLok.OnLokSpeedChangedEvent(OnLokSpeedChanged);

				i++;
			}

			return true;
		}

		private bool Init_MultiTraktionSchaltartikel(int[] idList)
		{
			foreach (int id in idList)
			{
				CGCom.AddRequest(id, "queryObjects");
			}

			return true;
		}

		private bool Init_Schaltartikel(int[] idList)
		{
			m_ECoSSchaltartikelList = new ECoSSchaltartikel[idList.Length];

			int i = 0;

			foreach (int id in idList)
			{
				m_ECoSSchaltartikelList[i] = new ECoSSchaltartikel(id, CGCom, m_BlinkDauerSchaltartikel, m_BlinkFrequenz);
				m_ECoSSchaltartikelList[i].OnStateChanged += new ECoSSchaltartikel.OnStateChangedEvent(OnSchaltartikelStateChanged);

				i++;
			}

			return true;
		}

		private bool Init_S88(int[] idList)
		{
			m_ECoSS88List = new ECoSS88[idList.Length];

			int i = 0;

			foreach (int id in idList)
			{
				m_ECoSS88List[i] = new ECoSS88(id, CGCom, m_BlinkDauerS88, m_BlinkFrequenz);
				m_ECoSS88List[i].OnStateChanged += new ECoSS88.OnStateChangedEvent(OnS88StateChanged);

				i++;
			}

			return true;
		}

		/// <summary>
		/// Local switches get synthetic IDs counting up from 100000, so three switches get 100000,
		/// 100001 and 100002.
		/// </summary>
		private bool Init_Schalter(int anzahl)
		{
			m_ECoSSchalterList = new ECoSSchalter[anzahl];

			for (int i = 0; i < m_ECoSSchalterList.Length; i++)
			{
				m_ECoSSchalterList[i] = new ECoSSchalter(100000 + i, CGCom);
				m_ECoSSchalterList[i].OnStateChanged += new ECoSSchalter.OnStateChangedEvent(OnSchalterStateChanged);
			}

			return true;
		}

		#endregion

		#region Objektinitialisierung
		/// <summary>
		/// Basisobjekte hinzufügen
		/// </summary>
		/// <param name="anzahlSchalter">Anzahl der zu initialisierenden Schalter</param>
		/// <param name="blinkDauerS88">Blinkdauer für neue Ereignisse von S88 in ms</param>
		/// <param name="blinkDauerSchaltartikel">Blinkdauer für neue Ereignisse von Schaltartikel in ms</param>
		/// <param name="blinkFrequenz">Blinkfrequenz in ms</param>
		/// <returns>Initialierung wurde durchgeführt oder nicht</returns>
		public bool Init(out string errorMessage, bool log, int anzahlSchalter, int blinkDauerS88, int blinkDauerSchaltartikel, int blinkFrequenz)
		{
			// Resetting to 0 first means a Status of 1 after return shows that every request was
			// queued without an exception.
			Status = 0;
			errorMessage = "";

			try
			{
				m_BlinkDauerS88 = blinkDauerS88;
				m_BlinkDauerSchaltartikel = blinkDauerSchaltartikel;
				m_BlinkFrequenz = blinkFrequenz;

				// Handlers are attached after Start, so anything CGCom raises before the
				// subscriptions are in place reaches none of this class's handlers.
				m_ECoSCom = new CGCom(m_TcpHostname, m_TcpPort);
				CGCom.Start();

				CGCom.OnEachInfo += new CGCom.OnEachInfoEvent(OnEachInfo);
				CGCom.OnLokManagerInfo += new CGCom.OnLokManagerInfoEvent(OnLokManagerInfo);
				CGCom.OnSchaltartikelManagerInfo += new CGCom.OnSchaltartikelManagerInfoEvent(OnSchaltartikelManagerInfo);
				CGCom.OnS88ManagerInfo += new CGCom.OnS88ManagerInfoEvent(OnS88ManagerInfo);
				CGCom.OnObjectInfo += new CGCom.OnObjectInfoEvent(OnLokInfo);
				CGCom.OnBasisInfo += new CGCom.OnBasisInfoEvent(OnBasisInfo);

				// The base object is asked for its info before the managers are queried, so the
				// ECoS2 flag can be set before the locomotive list is built, provided replies come
				// back in request order.
				CGCom.AddRequest(Const.ECoS_OBJ_Basis, "request", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_Basis, "get", "info");
				CGCom.AddRequest(Const.ECoS_OBJ_LokManager, "request", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_SchaltartikelManager, "request", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_S88Manager, "request", "view");

				// Each queryObjects reply lists the object IDs of one manager and is handled by
				// the matching manager handler.
				CGCom.AddRequest(Const.ECoS_OBJ_LokManager, "queryObjects");
				CGCom.AddRequest(Const.ECoS_OBJ_SchaltartikelManager, "queryObjects");
				CGCom.AddRequest(Const.ECoS_OBJ_S88Manager, "queryObjects");

				Init_Schalter(anzahlSchalter);

				Status = 1;

                return true;
			}
			catch (Exception ex)
			{
                // The full exception text, stack trace included, is returned and Status stays 0.
                errorMessage = ex.ToString();

				return false;
			}
		}
		#endregion

		#region Deinitialisierung

		/// <summary>
		/// The shutdown argument is not read here.
		/// </summary>
		public void DeInit(bool shutdown)
		{
			if (CGCom != null)
			{
				// The lists are null before the manager replies have arrived and after an earlier
				// DeInit, so each one is checked first.
				if (ECoSLokList != null)
				foreach (ECoSLok lok in ECoSLokList)
				{
					lok.OnLokStartStop -= new ECoSLok.OnLokStartStopEvent(OnLokStartStop);
					lok.OnLokSpeedChanged -= new ECoSLok.OnLokSpeedChangedEvent(OnLokSpeedChanged);

					// Control is handed back before Dispose for locomotives, switching articles
					// and S88 objects; local switches are only disposed.
					if (lok.HasControl == true)
						lok.HasControl = false;

					lok.Dispose();
				}

				m_ECoSLokList = null;

				if (ECoSSchaltartikelList != null)
				foreach (ECoSSchaltartikel schaltartikel in ECoSSchaltartikelList)
				{
					schaltartikel.OnStateChanged -= new ECoSSchaltartikel.OnStateChangedEvent(OnSchaltartikelStateChanged);
					
					if (schaltartikel.HasControl == true)
						schaltartikel.HasControl = false;

					schaltartikel.Dispose();
				}

				m_ECoSSchaltartikelList = null;

				if (ECoSS88List != null)
				foreach (ECoSS88 s88 in ECoSS88List)
				{
					s88.OnStateChanged -= new ECoSS88.OnStateChangedEvent(OnS88StateChanged);

					if (s88.HasControl == true)
						s88.HasControl = false;

					s88.Dispose();
				}

				m_ECoSS88List = null;

				if (ECoSSchalterList != null)
				foreach (ECoSSchalter schalter in ECoSSchalterList)
				{
					schalter.OnStateChanged -= new ECoSSchalter.OnStateChangedEvent(OnSchalterStateChanged);
					schalter.Dispose();
				}

				m_ECoSSchalterList = null;

				// Views are released in the reverse order Init requested them.
				CGCom.AddRequest(Const.ECoS_OBJ_S88Manager, "release", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_SchaltartikelManager, "release", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_LokManager, "release", "view");
				CGCom.AddRequest(Const.ECoS_OBJ_Basis, "release", "view");

				// The connection handlers stay attached during this 300 ms pause and are detached
				// only afterwards, just before the connection is stopped.
				Thread.Sleep(300);

				CGCom.OnEachInfo -= new CGCom.OnEachInfoEvent(OnEachInfo);
				CGCom.OnLokManagerInfo -= new CGCom.OnLokManagerInfoEvent(OnLokManagerInfo);
				CGCom.OnSchaltartikelManagerInfo -= new CGCom.OnSchaltartikelManagerInfoEvent(OnSchaltartikelManagerInfo);
				CGCom.OnS88ManagerInfo -= new CGCom.OnS88ManagerInfoEvent(OnS88ManagerInfo);
				CGCom.OnObjectInfo -= new CGCom.OnObjectInfoEvent(OnLokInfo);
				CGCom.OnBasisInfo -= new CGCom.OnBasisInfoEvent(OnBasisInfo);

				if (CGCom.Started == true)
					CGCom.Stop();
			}
		}

		#endregion
		
		#region Konstruktor
		/// <summary>
		/// The hostname and port are only used later, when Init creates the connection.
		/// </summary>
		public CGControl(string hostname, int port, bool stopOnExit, bool deactivateFunctionsOnExit)
		{
			m_TcpHostname = hostname;
			m_TcpPort = port;
			m_StopOnExit = stopOnExit;
			m_DeactivateFunctionsOnExit = deactivateFunctionsOnExit;

			Status = -1;
		}

		/// <summary>
		/// Uses port 15471 and enables both stop-on-exit and function deactivation.
		/// </summary>
		public CGControl(string hostname)
			: this(hostname, 15471, true, true)
		{
		}
		#endregion

		#region Events
		/// <summary>
		/// The forwarding handlers pass object events on only while the system is not stopped, so
		/// changes seen during a stop are not reported.
		/// </summary>
		void OnLokStartStop(int id, bool started)
		{
			if (OnLokStartStopInfo != null)
			{
				if (m_Stopped == false)
					OnLokStartStopInfo(id, started);
			}
		}

		void OnLokSpeedChanged(int id, int speedOld, int speedNew)
		{
			if (OnLokSpeedChangedInfo != null)
			{
				if (m_Stopped == false)
					OnLokSpeedChangedInfo(id, speedOld, speedNew);
			}
		}

		void OnSchaltartikelStateChanged(int id, int stateOld, int stateNew)
		{
			if (OnObjektStateChangedInfo != null)
			{
				if (m_Stopped == false)
					OnObjektStateChangedInfo(id, stateOld, stateNew);
			}
		}

		void OnS88StateChanged(int id, int stateOld, int stateNew)
		{
			if (OnObjektStateChangedInfo != null)
			{
				if (m_Stopped == false)
					OnObjektStateChangedInfo(id, stateOld, stateNew);
			}
		}

		void OnSchalterStateChanged(int id, int stateOld, int stateNew)
		{
			if (OnObjektStateChangedInfo != null)
			{
				if (m_Stopped == false)
					OnObjektStateChangedInfo(id, stateOld, stateNew);
			}
		}

		void OnEachInfo(object obj)
		{
			if (obj == null)
				return;
		}

		/// <summary>
		/// Only replies with an empty Parameter are read as the ID list; int.Parse throws on a
		/// non-numeric Command, which ends handling before the objects are built and leaves Status
		/// unchanged.
		/// </summary>
		void OnLokManagerInfo(object obj)
		{
			if (obj == null)
				return;

			try
			{
				if (obj.GetType() == typeof(TcpMessageReply))
				{
					TcpMessageReply reply = (TcpMessageReply)obj;

					if (reply.Parameter == "")
					{
						// The array is sized to the full response count, but responses with an
						// empty Command are skipped, so it is cut to the IDs parsed. For example,
						// 3 responses with one empty Command give [id, id].
						m_LokIDList = new int[reply.Responses.Count];

						int i = 0;

						foreach (TcpMessageResponse response in reply.Responses)
						{
							if (response.Command != "")
							{
								m_LokIDList[i] = int.Parse(response.Command);
								i++;
							}
						}

						if (i < m_LokIDList.Length)
							Array.Resize(ref m_LokIDList, i);

						// The member queries are queued before the ECoSLok objects are built; both
						// use the trimmed ID list.
						Init_MultiTraktionLok(m_LokIDList);
						Init_Lokomotive(m_LokIDList);

						Status = 2;
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Same scheme as the locomotive handler: the switching article IDs are parsed, trimmed,
		/// queried for members and wrapped in objects, and Status becomes 3.
		/// </summary>
		void OnSchaltartikelManagerInfo(object obj)
		{
			if (obj == null)
				return;

			try
			{
				if (obj.GetType() == typeof(TcpMessageReply))
				{
					TcpMessageReply reply = (TcpMessageReply)obj;

					if (reply.Parameter == "")
					{
						m_SchaltartikelIDList = new int[reply.Responses.Count];

						int i = 0;

						foreach (TcpMessageResponse response in reply.Responses)
						{
							if (response.Command != "")
							{
								m_SchaltartikelIDList[i] = int.Parse(response.Command);
								i++;
							}
						}

						if (i < m_SchaltartikelIDList.Length)
							Array.Resize(ref m_SchaltartikelIDList, i);

						Init_MultiTraktionSchaltartikel(m_SchaltartikelIDList);
						Init_Schaltartikel(m_SchaltartikelIDList);

						Status = 3;
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Same scheme for S88 objects, except that no member queries are queued; Status becomes 4.
		/// </summary>
		void OnS88ManagerInfo(object obj)
		{
			if (obj == null)
				return;

			try
			{
				if (obj.GetType() == typeof(TcpMessageReply))
				{
					TcpMessageReply reply = (TcpMessageReply)obj;

					if (reply.Parameter == "")
					{
						m_S88IDList = new int[reply.Responses.Count];

						int i = 0;

						foreach (TcpMessageResponse response in reply.Responses)
						{
							if (response.Command != "")
							{
								m_S88IDList[i] = int.Parse(response.Command);
								i++;
							}
						}

						if (i < m_S88IDList.Length)
							Array.Resize(ref m_S88IDList, i);

						Init_S88(m_S88IDList);

						Status = 4;
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// This is a linear search over the IDs the manager reply listed.
		/// </summary>
		bool IsLokID(int id)
		{
			foreach (int tid in m_LokIDList)
			{
				if (tid == id)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Like IsLokID, these run inside OnLokInfo's try block; if the matching manager reply has
		/// not arrived the list is null, the foreach throws and that block catches it.
		/// </summary>
		bool IsSchaltartikelID(int id)
		{
			foreach (int tid in m_SchaltartikelIDList)
			{
				if (tid == id)
					return true;
			}

			return false;
		}

		bool IsS88ID(int id)
		{
			foreach (int tid in m_S88IDList)
			{
				if (tid == id)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Handles queryObjects replies for single objects; the three manager IDs are skipped
		/// because their replies are the ID lists handled above.
		/// </summary>
		void OnLokInfo(object obj)
		{
			try
			{
				if (obj.GetType() != typeof(TcpMessageReply))
					return;

				TcpMessageReply reply = (TcpMessageReply)obj;

				ArrayList responses = reply.Responses;
				int id = reply.ID;
				int member;

				if (reply.Command == "queryObjects")
				{
					// The ID is checked against the locomotive list first, then switching
					// articles, then S88, so an ID present in more than one list is treated as a
					// locomotive.
					if (id != Const.ECoS_OBJ_SchaltartikelManager && id != Const.ECoS_OBJ_LokManager && id != Const.ECoS_OBJ_S88Manager)
					{
						if (IsLokID(id) == true)
						{
							LinkedObjectsLok = new ArrayList();

							// An empty or non-numeric line names no member and is skipped; a
							// plain locomotive lists none and gets no entry.
							foreach (TcpMessageResponse response in responses)
								if (int.TryParse(response.Command, out member))
									LinkedObjectsLok.Add(member);

							if (LinkedObjectsLok.Count > 0)
								m_ECoSCom.MultiTraktionLok.Add(new MultiTraktion(id, LinkedObjectsLok));
						}
						else if (IsSchaltartikelID(id) == true)
						{
							LinkedObjectsSchaltartikel = new ArrayList();

							foreach (TcpMessageResponse response in responses)
								if (int.TryParse(response.Command, out member))
									LinkedObjectsSchaltartikel.Add(member);

							if (LinkedObjectsSchaltartikel.Count > 0)
								m_ECoSCom.MultiTraktionSchaltartikel.Add(new MultiTraktion(id, LinkedObjectsSchaltartikel));
						}
						else if (IsS88ID(id) == true)
						{

						}
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Replies set the ECoS2 flag and the stop state silently; events with a status change also
		/// re-announce every moving locomotive so listeners see the effect of the stop or go.
		/// </summary>
		void OnBasisInfo(object obj)
		{
			if (obj == null)
				return;

			try
			{
				if (obj.GetType() == typeof(TcpMessageReply))
				{
					TcpMessageReply reply = (TcpMessageReply)obj;

					foreach (TcpMessageResponse response in reply.Responses)
					{
						// A line whose Command contains ECoS2 is not also checked for status,
						// because of the else.
						if (response.Command.IndexOf("ECoS2") > -1)
						{
							m_ECoS2 = true;
						}
						else if (response.Command.IndexOf("status") > -1)
						{
							if (response.Data == "GO")
							{
								m_Stopped = false;
							}
							else if (response.Data == "STOP")
							{
								m_Stopped = true;
							}
						}
					}
				}
				else if (obj.GetType() == typeof(TcpMessageEvent))
				{
					TcpMessageEvent evnt = (TcpMessageEvent)obj;

					foreach (TcpMessageResponse response in evnt.Responses)
					{
						if (response.Command.IndexOf("status") > -1)
						{
							if (response.Data == "GO")
							{
								// m_Stopped is updated before the loop, so the start/stop event
								// carries the new state: true here.
								m_Stopped = false;

								if (ECoSLokList != null)
								{
									foreach (ECoSLok lok in ECoSLokList)
									{
										// Only locomotives with a speed above zero are reported;
										// on GO one with speed 40 gives start/stop (id, true) and
										// speed (id, 0, 40).
										if (lok.Speed > 0)
										{
											if (OnLokStartStopInfo != null)
											{
												OnLokStartStopInfo(lok.ID, !m_Stopped);
											}

											if (OnLokSpeedChangedInfo != null)
											{
												OnLokSpeedChangedInfo(lok.ID, 0, lok.Speed);
											}
										}
									}
								}
							}
							else if (response.Data == "STOP")
							{
								// On STOP the same locomotive gives start/stop (id, false) and
								// speed (id, 40, 0); these go straight to the public events,
								// bypassing the stopped check in the forwarding handlers.
								m_Stopped = true;

								if (ECoSLokList != null)
								{
									foreach (ECoSLok lok in ECoSLokList)
									{
										if (lok.Speed > 0)
										{
											if (OnLokStartStopInfo != null)
											{
												OnLokStartStopInfo(lok.ID, !m_Stopped);
											}

											if (OnLokSpeedChangedInfo != null)
											{
												OnLokSpeedChangedInfo(lok.ID, lok.Speed, 0);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
			}
		}
		#endregion
	}
}
