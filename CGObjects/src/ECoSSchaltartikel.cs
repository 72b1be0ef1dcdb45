/*
 * Models one switchable accessory on a command station reached through a CalbeDor.CGCom object,
 * together with a static catalog of drawable object types (GPObject). The constructor hooks the
 * com object's OnObjectInfo event, sends a view request and one get request per attribute, and
 * starts a low-priority worker thread. Incoming replies and events whose ID matches are parsed
 * line by line into the private fields and reported through the events. The State and HasControl
 * setters only send requests, and the fields change when the station answers. After each state
 * update the worker blinks the state through OnStateChangedEx for a set time, then reports the
 * final state and suspends itself until the next update.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;

namespace CGObjects
{
    /// <summary>
    /// Dispose must be called to stop the worker thread and to remove the handler from the com
    /// object's event, which otherwise keeps a reference to this instance.
    /// </summary>
    public class ECoSSchaltartikel : IDisposable
    {
        /// <summary>
        /// Station-side object ID; the message handler drops every message carrying another ID.
        /// </summary>
        private int m_ID;
        /// <summary>
        /// Last state reported by the station. Only the message handler writes it; the State setter
        /// leaves it unchanged.
        /// </summary>
        private int m_State;
        private int m_Address;
        /// <summary>
        /// Shown by ToString instead of m_Address when m_Address is 0 and this is not "0".
        /// </summary>
        private string m_AddressExt;
        private string m_Protocol;
        private string m_Name1;
        private string m_Name2;
        private string m_Name3;
        /// <summary>
        /// The value "PULSE" changes how the State setter sends requests and when replies raise
        /// OnValueChanged.
        /// </summary>
        private string m_Mode;
        private string m_Type;
        private int m_Duration;
        /// <summary>
        /// Raw symbol number as received; the Symbol property shifts values above 31 up by one.
        /// </summary>
        private int m_Symbol;
        private CalbeDor.CGCom m_ECoSCom;
        /// <summary>
        /// Updated only from incoming control and msg responses, not by the HasControl setter.
        /// </summary>
        private bool m_HasControl;
        /// <summary>
        /// Length of a blink period in seconds, compared against the time since m_StateChangedTime.
        /// </summary>
        private int m_BlinkDauer;
        /// <summary>
        /// Milliseconds between two blink toggles.
        /// </summary>
        private int m_BlinkFrequenz;
        /// <summary>
        /// DateTime.MinValue means no blink period is running, which makes the worker suspend
        /// itself.
        /// </summary>
        private DateTime m_StateChangedTime;
        /// <summary>
        /// Time of the last blink toggle; MinValue forces a toggle on the worker's next pass.
        /// </summary>
        private DateTime m_StateSwitchedTime;
        /// <summary>
        /// Last value the worker sent through OnStateChangedEx while blinking: -1 for the off
        /// phase, or State.
        /// </summary>
        private int m_StateEx;

        /// <summary>
        /// Matches the type number given to GP_text in InitializeInternalObjects, the one value the
        /// Symbol property never returns.
        /// </summary>
        public static int TypeText = 32;

        /// <summary>
        /// Set to true after a successful InitializeExternalObjects run; nothing here resets it.
        /// </summary>
        private static bool m_ExternalInitialized = false;
        private static bool m_InternalInitialized = false;

        /// <summary>
        /// Static, so the one catalog is shared by every instance; it holds internal and external
        /// entries mixed, each removed and re-added only by its own Initialize method.
        /// </summary>
        private static ArrayList m_GPObjects;

        /// <summary>
        /// Example: Name1 "Signal", Name2 "A", Name3 null, Address 0, AddressExt "12", Protocol
        /// "DCC" gives "Signal A (12-DCC)", because the Description trim removes the trailing blank
        /// left by the null name.
        /// </summary>
        public override string ToString()
        {
            if (Description != null)
                if (m_Address == 0 && m_AddressExt != "0")
                    return String.Format("{0} ({1}-{2})", Description, m_AddressExt, m_Protocol);
                else
                    return String.Format("{0} ({1}-{2})", Description, m_Address, m_Protocol);
            else
                return "";
        }
        /// <summary>
        /// Counts every catalog entry, internal and external.
        /// </summary>
        public static int MaxItems
        {
            get { return GPObjects.Count; }
        }
        /// <summary>
        /// After InitializeInternalObjects alone this is 34, the entries with types 0 to 33.
        /// </summary>
        public static int MaxItemsIntern
        {
            get
            {
                int ret = 0;
                foreach (GPObject o in GPObjects)
                {
                    if (o.External == false)
                        ret++;
                }
                return ret;
            }
        }
        private static ArrayList GPObjects
        {
            // Creates the list on first access, so the Initialize methods and lookups work in any
            // order.
            get { 
                if(m_GPObjects == null)
                    m_GPObjects = new ArrayList();

                return m_GPObjects; 
            }
        }

        /// <summary>
        /// Linear search returning the first entry whose Type matches, or null. Internal types 0 to
        /// 33 and external types from 10000 upward do not overlap.
        /// </summary>
        public static GPObject GetObject(int type)
        {
            foreach (GPObject gps in GPObjects)
            {
                if (gps.Type == type)
                    return gps;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the external part of the catalog from an INI file and leaves internal entries
        /// untouched. An object is added only when all of its bitmaps exist. It returns false when
        /// the file is missing or when any parse throws, and entries added before the exception
        /// stay in the catalog.
        /// </summary>
        public static bool InitializeExternalObjects(string filename)
        {
            bool ret = true;

            CalbeDor.INIFile inif = null;
            try
            {
                for (int i = 0; i < GPObjects.Count; i++)
                {
                    if (((GPObject)GPObjects[i]).External == true)
                    {
                        // Stepping i back after RemoveAt makes the loop test the element that
                        // moved into slot i; without it, two adjacent external entries would leave
                        // the second in place.
                        GPObjects.RemoveAt(i);
                        i--;
                    }
                }

                // The old external entries are already gone here, so a missing file leaves only
                // internal ones.
                ret = ret && System.IO.File.Exists(filename);
                if (ret == true)
                    inif = new CalbeDor.INIFile(filename, true);

                ret = ret && (inif != null);
                if (ret == true)
                {
                    // A missing count key gives zero objects. A non-numeric value throws and ends
                    // in the catch with false.
                    int anzahl = int.Parse(inif.GetKey("allgemein", "anzahl", "0"));
                    for (int i = 0; i < anzahl; i++)
                    {
                        // Sections are numbered from 1 (Objekt_1, Objekt_2, ...), while the loop
                        // index starts at 0.
                        string name = inif.GetKey(String.Format("Objekt_{0}", i + 1), "Name", "GP_leer");
                        int c = int.Parse(inif.GetKey(String.Format("Objekt_{0}", i + 1), "States", "0"));
                        // The state array holds 1 to c; States 3 gives { 1, 2, 3 }, and a missing
                        // key gives an empty array.
                        byte[] state = new byte[c];
                        for (int j = 0; j < state.Length; j++)
                            state[j] = (byte)(j + 1);

                        bool isok = true;
                        // Relative file names resolve against the current working directory.
                        // Example: Name "Kran" with States 2 needs Kran_0_0.bmp, Kran_0_1.bmp and
                        // Kran_0_2.bmp. One missing file skips the object without any error.
                        isok = isok && System.IO.File.Exists(String.Format("{0}_{1}_{2}.bmp", name, 0, 0));
                        for (int j = 0; j < state.Length; j++)
                            isok = isok && System.IO.File.Exists(String.Format("{0}_{1}_{2}.bmp", name, 0, state[j]));

                        if (isok == true)
                        {
                            // Type is 10000 plus the zero-based index, so section Objekt_1 becomes
                            // type 10000 even if an earlier section was skipped.
                            GPObject o = new GPObject(true, (10000 + i), state, name, null);
                            GPObjects.Add(o);
                        }
                    }
                }
            }
            catch
            {
                ret = false;
            }
            if (ret == true)
                m_ExternalInitialized = true;
            return ret;
        }

        /// <summary>
        /// Replaces the internal part of the catalog with a fixed set of 34 entries and keeps
        /// external entries. When external objects were loaded first, the internal entries end up
        /// after them in the list; lookups go by type, so the order does not matter to GetObject.
        /// </summary>
        public static bool InitializeInternalObjects()
        {
            bool ret = true;
            try
            {
                int i;
                // Same remove-and-step-back pattern as in InitializeExternalObjects, here for the
                // internal entries.
                for (i = 0; i < GPObjects.Count; i++)
                {
                    if (((GPObject)GPObjects[i]).External == false)
                    {
                        GPObjects.RemoveAt(i);
                        i--;
                    }
                }

                // Type numbers run from 0 to 33 in the order added. Entries with null as the third
                // argument get no state array, and the others list their states from 1 upward.
                GPObjects.Add(new GPObject(false, 0, null, "GP_gerade", new GPWay[] { new GPWay(1, new int[] { 3 }), new GPWay(3, new int[] { 1 }) }));
                GPObjects.Add(new GPObject(false, 1, null, "GP_gerade_kurz", new GPWay[] { new GPWay(1, new int[] { 3 }), new GPWay(3, new int[] { 1 }) }));
                GPObjects.Add(new GPObject(false, 2, null, "GP_kurve", new GPWay[] { new GPWay(2, new int[] { 3 }), new GPWay(3, new int[] { 2 }) }));
                GPObjects.Add(new GPObject(false, 3, new byte[] { 1, 2 }, "GP_weiche_2", new GPWay[] { new GPWay(1, new int[] { 3 }, new int[] { 0 }), new GPWay(3, new int[] { 1, 4 }, new int[] { 0, 1 }), new GPWay(4, new int[] { 3 }, new int[] { 1 }) }));
                GPObjects.Add(new GPObject(false, 4, new byte[] { 1, 2, 3 }, "GP_weiche_3", new GPWay[] { new GPWay(1, new int[] { 3 }, new int[] { 0 }), new GPWay(3, new int[] { 1, 4, 2 }, new int[] { 0, 1, 2 }) }));
                GPObjects.Add(new GPObject(false, 5, null, "GP_kreuzung", new GPWay[] { new GPWay(1, new int[] { 3 }), new GPWay(3, new int[] { 1 }), new GPWay(2, new int[] { 4 }), new GPWay(4, new int[] { 2 }) }));
                GPObjects.Add(new GPObject(false, 6, null, "GP_schraege", new GPWay[] { new GPWay(2, new int[] { 3 }), new GPWay(3, new int[] { 2 }) }));
                GPObjects.Add(new GPObject(false, 7, new byte[] { 1, 2 }, "GP_light", null));
                GPObjects.Add(new GPObject(false, 8, null, "GP_prellbock", null));
                GPObjects.Add(new GPObject(false, 9, new byte[] { 1, 2 }, "GP_zweibegriff", null));
                GPObjects.Add(new GPObject(false, 10, new byte[] { 1, 2, 3 }, "GP_dreibegriff", null));
                GPObjects.Add(new GPObject(false, 11, new byte[] { 1, 2, 3, 4 }, "GP_vierbegriff", null));
                GPObjects.Add(new GPObject(false, 12, new byte[] { 1, 2 }, "GP_kupplung", null));
                GPObjects.Add(new GPObject(false, 13, new byte[] { 1, 2, 3, 4 }, "GP_dkw", new GPWay[] { new GPWay(1, new int[] { 3, 2 }, new int[] { 0, 2 }), new GPWay(3, new int[] { 1, 4 }, new int[] { 0, 3 }), new GPWay(2, new int[] { 4, 1 }, new int[] { 1, 2 }), new GPWay(4, new int[] { 2, 3 }, new int[] { 1, 3 }) }));
                GPObjects.Add(new GPObject(false, 14, new byte[] { 1 }, "GP_pin_blue", null));
                GPObjects.Add(new GPObject(false, 15, new byte[] { 1 }, "GP_pin_red", null));
                GPObjects.Add(new GPObject(false, 16, new byte[] { 1 }, "GP_pin_green", null));
                GPObjects.Add(new GPObject(false, 17, new byte[] { 1 }, "GP_pin_yellow", null));
                GPObjects.Add(new GPObject(false, 18, new byte[] { 1, 2 }, "GP_pfeil_blue", null));
                GPObjects.Add(new GPObject(false, 19, new byte[] { 1, 2 }, "GP_pfeil_red", null));
                GPObjects.Add(new GPObject(false, 20, new byte[] { 1, 2 }, "GP_pfeil_yellow", null));
                GPObjects.Add(new GPObject(false, 21, new byte[] { 1, 2 }, "GP_pfeil_green", null));
                GPObjects.Add(new GPObject(false, 22, new byte[] { 1, 2 }, "GP_pfeil_klein_blue", null));
                GPObjects.Add(new GPObject(false, 23, new byte[] { 1, 2 }, "GP_pfeil_klein_red", null));
                GPObjects.Add(new GPObject(false, 24, new byte[] { 1, 2 }, "GP_pfeil_klein_yellow", null));
                GPObjects.Add(new GPObject(false, 25, new byte[] { 1, 2 }, "GP_pfeil_klein_green", null));
                GPObjects.Add(new GPObject(false, 26, new byte[] { 1, 2 }, "GP_dkw_2", new GPWay[] { new GPWay(1, new int[] { 3, 2 }, new int[] { 0, 1 }), new GPWay(2, new int[] { 4, 1 }, new int[] { 0, 1 }), new GPWay(3, new int[] { 1, 4 }, new int[] { 0, 1 }), new GPWay(4, new int[] { 2, 3 }, new int[] { 0, 1 }) }));
                GPObjects.Add(new GPObject(false, 27, null, "GP_kreuzung_schraeg", null));
                GPObjects.Add(new GPObject(false, 28, null, "GP_bruecke", new GPWay[] { new GPWay(1, new int[] { 3 }), new GPWay(3, new int[] { 1 }) }));
                GPObjects.Add(new GPObject(false, 29, null, "GP_bruecke_uebergang", new GPWay[] { new GPWay(1, new int[] { 3 }), new GPWay(3, new int[] { 1 }), new GPWay(2, new int[] { 4 }), new GPWay(4, new int[] { 2 }) }));
                GPObjects.Add(new GPObject(false, 30, new byte[] { 1, 2 }, "GP_gleissperre", null));
                GPObjects.Add(new GPObject(false, 31, null, "GP_zahnrad", null));
                GPObjects.Add(new GPObject(false, 32, null, "GP_text", null));
                GPObjects.Add(new GPObject(false, 33, null, "GP_gerade_kurz_pfeil", new GPWay[] { new GPWay(1, new int[] { 3 }) }));
            }
            catch
            {
                ret = false;
            }
            if (ret == true)
                m_InternalInitialized = true;
            return ret;
        }

        #region Events
        /// <summary>
        /// OnValueChanged and OnDefinitionChanged fire at most once per incoming message, after all
        /// its lines are handled.
        /// </summary>
        public delegate void OnValueChangedEvent();
        public event OnValueChangedEvent OnValueChanged;

        public delegate void OnDefinitionChangedEvent();
        public event OnDefinitionChangedEvent OnDefinitionChanged;

        /// <summary>
        /// Raised for each state line, on the thread that raises the com object's OnObjectInfo.
        /// </summary>
        public delegate void OnStateChangedEvent(int id, int stateOld, int stateNew);
        public event OnStateChangedEvent OnStateChanged;

        /// <summary>
        /// Raised from the worker thread, so handlers run off the caller's thread; the state
        /// argument is -1 during off phases of a blink.
        /// </summary>
        public delegate void OnStateChangedExEvent(int id, int state);
        public event OnStateChangedExEvent OnStateChangedEx;
        #endregion

        /// <summary>
        /// Handles each message the com object reports. Only exact TcpMessageReply or
        /// TcpMessageEvent instances are accepted. Each response line is matched by substring
        /// against the known attribute names and written to the matching field. A line whose data
        /// fails int.Parse throws out of this method, and the lines after it are not handled.
        /// </summary>
        private void ECoSSchaltartikel_OnObjectInfo(object obj)
        {
            string str;
            int id;

            ArrayList responses;

            bool isquery = false;
            CalbeDor.TcpMessageReply rep;
            CalbeDor.TcpMessageEvent ev;
            if (obj.GetType() == typeof(CalbeDor.TcpMessageReply))
            {
                rep = (CalbeDor.TcpMessageReply)obj;
                responses = rep.Responses;
                if (rep.Command == "queryObjects")
                    isquery = true;
                id = rep.ID;
            }
            else if (obj.GetType() == typeof(CalbeDor.TcpMessageEvent))
            {
                ev = (CalbeDor.TcpMessageEvent)obj;
                responses = ev.Responses;
                id = ev.ID;
            }
            else return;

            // Every instance subscribes to the same com event, so each one sees all messages and
            // keeps only its own.
            if (id != ID) return;

            // A reply to queryObjects is ignored whole, including any state or name lines it
            // carries.
            if (isquery)
                return;

            bool definitionChanged = false, valueChanged = false;

            foreach (CalbeDor.TCP.TcpMessageResponse r in responses)
            {
                // Matching is by substring, so any response command containing "state" lands here.
                // In PULSE mode both replies and events update the state, but only a reply sets
                // valueChanged.
                if (r.Command.IndexOf("state") > -1)
                {
                    if (m_Mode == "PULSE")
                    {
                        if (obj.GetType() == typeof(CalbeDor.TcpMessageReply))
                        {
                            str = r.Data;
                            if (str != null)
                            {
                                int stateOld = m_State;
                                // Example: data "1" with m_State 0 sets m_State to 1 and fires
                                // OnStateChanged(ID, 0, 1).
                                m_State = int.Parse(str);

                                valueChanged = true;

                                // Clearing the switched time makes the worker's first blink check
                                // toggle at once. Setting the changed time starts a blink period
                                // of m_BlinkDauer seconds. ResumeWorkerThread does nothing unless
                                // the worker is started.
                                m_StateSwitchedTime = DateTime.MinValue;
                                m_StateChangedTime = DateTime.Now;
                                ResumeWorkerThread();

                                if (OnStateChanged != null)
                                    this.OnStateChanged(ID, stateOld, m_State);
                            }
                        }
                        else if (obj.GetType() == typeof(CalbeDor.TcpMessageEvent))
                        {
                            str = r.Data;
                            if (str != null)
                            {
                                int stateOld = m_State;
                                m_State = int.Parse(str);

                                m_StateSwitchedTime = DateTime.MinValue;
                                m_StateChangedTime = DateTime.Now;
                                ResumeWorkerThread();

                                if (OnStateChanged != null)
                                    this.OnStateChanged(ID, stateOld, m_State);
                            }
                        }
                    }
                    else
                    {
                        str = r.Data;
                        if (str != null)
                        {
                            int stateOld = m_State;
                            m_State = int.Parse(str);

                            m_StateSwitchedTime = DateTime.MinValue;
                            m_StateChangedTime = DateTime.Now;
                            ResumeWorkerThread();

                            if (OnStateChanged != null)
                                this.OnStateChanged(ID, stateOld, m_State);
                        }
                    }
                }

                // "addrext" is checked first because it also contains "addr"; the else keeps an
                // addrext line from being parsed as the integer address.
                if (r.Command.IndexOf("addrext") > -1)
                {
                    str = r.Data;
                    if (str != null)
                    {
                        m_AddressExt = str;
                    }
                }
                else if (r.Command.IndexOf("addr") > -1)
                {
                    str = r.Data;
                    if (str != null)
                    {
                        m_Address = int.Parse(str);
                    }
                }

                if (r.Command.IndexOf("protocol") > -1)
                {
                    str = r.Data;
                    if (str != null)
                    {
                        m_Protocol = str;
                    }
                }

                if (r.Command.IndexOf("name1") > -1)
                {
                    str = r.Data;
                    // Strips one pair of surrounding double quotes, so data "\"Weiche 1\"" is
                    // stored as Weiche 1. Unquoted data is stored as it is.
                    if (str != null && str.StartsWith("\"") && str.EndsWith("\""))
                        str = str.Substring(1, (str.Length - 2));
                    if (str != null)
                    {
                        m_Name1 = str;
                    }
                }

                if (r.Command.IndexOf("name2") > -1)
                {
                    str = r.Data;
                    if (str != null && str.StartsWith("\"") && str.EndsWith("\""))
                        str = str.Substring(1, (str.Length - 2));
                    if (str != null)
                    {
                        m_Name2 = str;
                    }
                }

                if (r.Command.IndexOf("name3") > -1)
                {
                    str = r.Data;
                    if (str != null && str.StartsWith("\"") && str.EndsWith("\""))
                        str = str.Substring(1, (str.Length - 2));
                    if (str != null)
                    {
                        m_Name3 = str;
                    }
                }

                // Mode, type and symbol lines set definitionChanged even when their data is null.
                if (r.Command.IndexOf("mode") > -1)
                {
                    definitionChanged = true;
                    str = r.Data;
                    if (str != null)
                    {
                        m_Mode = str;
                    }
                }

                if (r.Command.IndexOf("type") > -1)
                {
                    definitionChanged = true;
                    str = r.Data;
                    if (str != null)
                    {
                        m_Type = str;
                    }
                }

                if (r.Command.IndexOf("duration") > -1)
                {
                    str = r.Data;
                    if (str != null)
                    {
                        m_Duration = int.Parse(str);
                    }
                }

                if (r.Command.IndexOf("symbol") > -1)
                {
                    definitionChanged = true;
                    str = r.Data;
                    if (str != null)
                    {
                        m_Symbol = int.Parse(str);
                    }
                }

                // Same ordering as addrext and addr: "control,force" gives control, and any other
                // line containing "control" clears it.
                if (r.Command.IndexOf("control,force") > -1)
                {
                    m_HasControl = true;
                }
                else if (r.Command.IndexOf("control") > -1)
                {
                    m_HasControl = false;
                }

                // The station's control messages override the flag set by the control lines above
                // in the same message.
                if (r.Command.IndexOf("msg") > -1)
                {
                    str = r.Data;
                    if (str != null)
                    {
                        if (str == "CONTROL_LOST")
                            m_HasControl = false;
                        if (str == "CONTROL")
                            m_HasControl = true;
                    }
                }
            }

            // Raised once per message, after all its response lines. Events always raise
            // OnValueChanged, and replies raise it only after a PULSE-mode state update.
            if (obj.GetType() == typeof(CalbeDor.TcpMessageEvent) || valueChanged == true)
                if (OnValueChanged != null)
                    OnValueChanged();
            // Fires once per message when any mode, type or symbol line was seen.
            if (definitionChanged == true)
                if (OnDefinitionChanged != null)
                    OnDefinitionChanged();
        }

        /// <summary>
        /// Fixed at construction; every request and the message filter use it.
        /// </summary>
        public int ID { get { return m_ID; } }
        /// <summary>
        /// The getter returns the last reported state. The setter returns right after passing its
        /// requests to AddRequest, and m_State changes only when the station answers.
        /// </summary>
        public int State
        {
            get { return m_State; }
            set
            {
                // In PULSE mode the calls go in the order control request with force, set,
                // release, and then one more release from the line after this if. The local flag
                // is set to true in between, and no reply is awaited.
                if (this.Mode == "PULSE")
                {
                    this.m_HasControl = false;
                    this.HasControl = true;
                    if (value == 0)
                        this.m_ECoSCom.AddRequest(ID, "set", new string[] { String.Format("state[{0}]", value) });
                    else
                        this.m_ECoSCom.AddRequest(ID, "set", new string[] { String.Format("state[{0}]", value) });
                    this.m_HasControl = true;
                    this.HasControl = false;
                }
                else
                {
                    // Control is requested only if none is recorded. Example: value 2 sends "set"
                    // with "state[2]", and the release follows below.
                    if (HasControl == false)
                        HasControl = true;
                    this.m_ECoSCom.AddRequest(ID, "set", new string[] { String.Format("state[{0}]", value.ToString()) });
                }
                HasControl = false;
            }
        }
        public int Address { get { return m_Address; } }
        public string AddressExt { get { return m_AddressExt; } }
        public string Protocol { get { return m_Protocol; } }
        /// <summary>
        /// Concatenating null names gives empty parts, and Trim removes the leftover blanks.
        /// </summary>
        public string Description { get { return (Name1 + " " + Name2 + " " + Name3).Trim(); } }
        public string Name1 { get { return m_Name1; } }
        public string Name2 { get { return m_Name2; } }
        public string Name3 { get { return m_Name3; } }
        public string Mode { get { return m_Mode; } }
        public string Type { get { return m_Type; } }
        public int Duration { get { return m_Duration; } }
        /// <summary>
        /// Raw values 32 and higher come back one higher: 31 stays 31, 32 becomes 33 and 33 becomes
        /// 34, so 32 is never returned.
        /// </summary>
        public int Symbol
        {
            get
            {
                if (m_Symbol > 31) return m_Symbol + 1;
                else return m_Symbol;
            }
        }
        /// <summary>
        /// A ROUTE type has two states whatever its symbol. Otherwise the number comes from the
        /// shifted Symbol value, and symbols without a case (negative, 32, above 34) give 0.
        /// Example: raw symbol 33 becomes Symbol 34, which gives 2.
        /// </summary>
        public int States
        {
            get
            {
                if (Type == "ROUTE")
                    return 2;

                int ret = 0;
                switch (Symbol)
                {
                    case 0:
                        ret = 2;
                        break;
                    case 1:
                        ret = 2;
                        break;
                    case 2:
                        ret = 3;
                        break;
                    case 3:
                        ret = 2;
                        break;
                    case 4:
                        ret = 4;
                        break;
                    case 5:
                        ret = 2;
                        break;
                    case 6:
                        ret = 2;
                        break;
                    case 7:
                        ret = 3;
                        break;
                    case 8:
                        ret = 2;
                        break;
                    case 9:
                        ret = 2;
                        break;
                    case 10:
                        ret = 2;
                        break;
                    case 11:
                        ret = 3;
                        break;
                    case 12:
                        ret = 4;
                        break;
                    case 13:
                        ret = 2;
                        break;
                    case 14:
                        ret = 2;
                        break;
                    case 15:
                        ret = 2;
                        break;
                    case 16:
                        ret = 2;
                        break;
                    case 17:
                        ret = 2;
                        break;
                    case 18:
                        ret = 2;
                        break;
                    case 19:
                        ret = 2;
                        break;
                    case 20:
                        ret = 2;
                        break;
                    case 21:
                        ret = 2;
                        break;
                    case 22:
                        ret = 2;
                        break;
                    case 23:
                        ret = 2;
                        break;
                    case 24:
                        ret = 2;
                        break;
                    case 25:
                        ret = 2;
                        break;
                    case 26:
                        ret = 4;
                        break;
                    case 27:
                        ret = 2;
                        break;
                    case 28:
                        ret = 3;
                        break;
                    case 29:
                        ret = 4;
                        break;
                    case 30:
                        ret = 3;
                        break;
                    case 31:
                        ret = 2;
                        break;
                    case 33:
                        ret = 2;
                        break;
                    case 34:
                        ret = 2;
                        break;
                }
                return ret;
            }
        }

        /// <summary>
        /// The getter reflects the station's answers. The setter only sends a forced control
        /// request or a release, and the getter changes once a matching response arrives.
        /// </summary>
        public bool HasControl
        {
            get { return m_HasControl; }
            set
            {
                if (value == true)
                    this.m_ECoSCom.AddRequest(ID, "request", new string[] { "control", "force" });
                else
                    this.m_ECoSCom.AddRequest(ID, "release", new string[] { "control" });
            }
        }

        /// <summary>
        /// Both multi-traction queries are delegated to the com object by this object's ID.
        /// </summary>
        public bool InMultiTraktion
        {
            get { return m_ECoSCom.IsSchaltartikelInMultiTraktion(this.ID); }
        }

        public bool IsMultiTraktion
        {
            get { return m_ECoSCom.IsSchaltartikelIsMultiTraktion(this.ID); }
        }

        /// <summary>
        /// Registers the handler before sending any request, so replies to the requests below reach
        /// it.
        /// </summary>
        public ECoSSchaltartikel(int id, CalbeDor.CGCom ecosCom, int blinkDauer, int blinkFrequenz)
        {
            this.m_ID = id;
            this.m_ECoSCom = ecosCom;

            this.m_BlinkDauer = blinkDauer;
            this.m_BlinkFrequenz = blinkFrequenz;

            this.m_HasControl = false;

            m_ECoSCom.OnObjectInfo += new CalbeDor.CGCom.OnObjectInfoEvent(ECoSSchaltartikel_OnObjectInfo);

            m_StateEx = 0;
            m_StateChangedTime = DateTime.MinValue;
            m_StateSwitchedTime = DateTime.MinValue;

            m_ECoSCom.AddRequest(ID, "request", new string[] { "view" });

            m_ECoSCom.AddRequest(ID, "get", new string[] { "state" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "addr" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "protocol" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "name1" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "name2" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "name3" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "mode" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "type" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "duration" });
            m_ECoSCom.AddRequest(ID, "get", new string[] { "symbol" });
            // Blocks until the worker signals that it has started. The worker then finds no blink
            // period and suspends itself until the first state update resumes it.
            StartWorkerThread();
        }

        /// <summary>
        /// Safe to call twice: StopWorkerThread checks the started flag, and removing a handler
        /// that is already gone has no effect. The removal works with a new delegate because
        /// delegates compare equal by target and method.
        /// </summary>
        public void Dispose()
        {
            if (HasControl == true)
                HasControl = false;
            StopWorkerThread();
            if (m_ECoSCom != null)
                m_ECoSCom.OnObjectInfo -= new CalbeDor.CGCom.OnObjectInfoEvent(ECoSSchaltartikel_OnObjectInfo);
        }

        #region Worker Thread

        /// <summary>
        /// The Win32 WAIT_TIMEOUT return code of WaitForSingleObject.
        /// </summary>
        private const int WAIT_TIMEOUT = 258;

        private Thread m_WorkerThread;
        /// <summary>
        /// Handles for the thread handshake: started is set once by the worker, aborted when it
        /// exits, shutdown asks it to exit, resume wakes it from suspension, and suspended is set
        /// when it parks.
        /// </summary>
        private IntPtr m_WorkerThreadStartedEvent;
        private IntPtr m_WorkerThreadAbortedEvent;
        private IntPtr m_WorkerThreadShutdownEvent;
        private IntPtr m_WorkerThreadResumeEvent;
        private IntPtr m_WorkerThreadSuspendedEvent;

        /// <summary>
        /// Cleared again by the worker itself when it exits.
        /// </summary>
        private bool m_WorkerThreadStarted;
        private bool m_WorkerThreadSuspended;
        private Thread WorkerThread
        {
            set { m_WorkerThread = value; }
            get { return m_WorkerThread; }
        }
        private IntPtr WorkerThreadStartedEvent
        {
            set { m_WorkerThreadStartedEvent = value; }
            get { return m_WorkerThreadStartedEvent; }
        }
        private IntPtr WorkerThreadAbortedEvent
        {
            set { m_WorkerThreadAbortedEvent = value; }
            get { return m_WorkerThreadAbortedEvent; }
        }
        private IntPtr WorkerThreadSuspendedEvent
        {
            set { m_WorkerThreadSuspendedEvent = value; }
            get { return m_WorkerThreadSuspendedEvent; }
        }
        private IntPtr WorkerThreadShutdownEvent
        {
            set { m_WorkerThreadShutdownEvent = value; }
            get { return m_WorkerThreadShutdownEvent; }
        }
        private IntPtr WorkerThreadResumeEvent
        {
            set { m_WorkerThreadResumeEvent = value; }
            get { return m_WorkerThreadResumeEvent; }
        }
        private bool WorkerThreadSuspended
        {
            set { m_WorkerThreadSuspended = value; }
            get { return m_WorkerThreadSuspended; }
        }
        private bool WorkerThreadStarted
        {
            set { m_WorkerThreadStarted = value; }
            get { return m_WorkerThreadStarted; }
        }
        /// <summary>
        /// A second call only resumes the existing thread. The first call waits with no time limit
        /// on the started event, and WorkerThreadStarted becomes true only if the wait returns 0.
        /// The started handle is closed right away because the worker has already set it.
        /// </summary>
        private void StartWorkerThread()
        {
            if (WorkerThreadStarted == false)
            {
                WorkerThreadStartedEvent = CalbeDor.WinApi.CreateEvent(true, false, null);
                WorkerThreadAbortedEvent = CalbeDor.WinApi.CreateEvent(true, false, null);
                WorkerThreadShutdownEvent = CalbeDor.WinApi.CreateEvent(false, false, null);
                WorkerThreadResumeEvent = CalbeDor.WinApi.CreateEvent(false, false, null);
                WorkerThreadSuspendedEvent = CalbeDor.WinApi.CreateEvent(false, false, null);

                WorkerThread = new Thread(WorkerThreadMethod);
                this.WorkerThread.Priority = ThreadPriority.Lowest;
                WorkerThread.Start();
                WorkerThreadStarted = (CalbeDor.WinApi.WaitForSingleObject(WorkerThreadStartedEvent, -1) == 0);
                CalbeDor.WinApi.CloseHandle(WorkerThreadStartedEvent);
            }
            else
                ResumeWorkerThread();
        }

        /// <summary>
        /// Shutdown must be set before resume: the woken worker goes back to the top of its loop,
        /// where the zero-timeout shutdown check has to find the event set. Without the resume, a
        /// parked worker would wait on the resume event forever. The handles are closed only after
        /// the aborted event reports the thread has exited.
        /// </summary>
        private void StopWorkerThread()
        {
            if (WorkerThreadStarted == true)
            {
                CalbeDor.WinApi.SetEvent(WorkerThreadShutdownEvent);
                CalbeDor.WinApi.SetEvent(WorkerThreadResumeEvent);
                while (CalbeDor.WinApi.WaitForMultipleObjects(new IntPtr[] { WorkerThreadAbortedEvent }, false, -1) == 1)
                {
                    Thread.Sleep(0);
                }
                CalbeDor.WinApi.CloseHandle(WorkerThreadAbortedEvent);
                CalbeDor.WinApi.CloseHandle(WorkerThreadShutdownEvent);
                CalbeDor.WinApi.CloseHandle(WorkerThreadResumeEvent);
                CalbeDor.WinApi.CloseHandle(WorkerThreadSuspendedEvent);
                WorkerThreadStarted = false;
            }
        }
        /// <summary>
        /// Only sets the flag. On its next pass the worker signals the suspended event and waits on
        /// the resume event.
        /// </summary>
        private void SuspendWorkerThread()
        {
            if ((WorkerThreadStarted == true) && (WorkerThreadSuspended == false))
            {
                // The resume event is not reset: a resume given after the worker's last check
                // wakes it again at once; otherwise it blocks until ResumeWorkerThread sets it.
                WorkerThreadSuspended = true;
            }
        }
        /// <summary>
        /// Called from the message handler on every state update and from a second
        /// StartWorkerThread call.
        /// </summary>
        private void ResumeWorkerThread()
        {
            // Resume signals whenever the thread is started, also while the worker is still
            // between its check and its suspend.
            if (WorkerThreadStarted == true)
            {
                WorkerThreadSuspended = false;
                CalbeDor.WinApi.SetEvent(WorkerThreadResumeEvent);
            }
        }

        /// <summary>
        /// Runs the blink loop. The shutdown check uses a zero timeout, so one pass takes about the
        /// one-millisecond sleep. Example: m_BlinkDauer 3 and m_BlinkFrequenz 500 give a first
        /// toggle at once, then one every half second, roughly six in all, then one final
        /// OnStateChangedEx with State, after which the next pass suspends.
        /// </summary>
        private void WorkerThreadMethod()
        {
            int timeout = 0;

            try
            {
                CalbeDor.WinApi.SetEvent(WorkerThreadStartedEvent);
                bool shutdown = false;

                while (shutdown == false)
                {
                    try
                    {
                        // Any wait result other than WAIT_TIMEOUT, whether signaled or failed,
                        // ends the loop.
                        if ((CalbeDor.WinApi.WaitForSingleObject(WorkerThreadShutdownEvent, timeout) != WAIT_TIMEOUT) || (shutdown == true))
                            break;
                        if (m_WorkerThreadSuspended == false)
                        {
                            Thread.Sleep(1);
                            // Checked again after the sleep because a suspension may have been
                            // requested meanwhile.
                            if (m_WorkerThreadSuspended == false)
                            {
                                bool ok = false;

                                if (m_StateChangedTime != DateTime.MinValue)
                                {
                                    if (m_StateChangedTime != DateTime.MinValue)
                                        ok = true;

                                    DateTime now = DateTime.Now;
                                    // At the end of the period the final state is reported and the
                                    // period is cleared. m_StateEx keeps its last value, so if it
                                    // was -1 the next period's first toggle sends State.
                                    if (now.Subtract(m_StateChangedTime) > TimeSpan.FromSeconds(m_BlinkDauer))
                                    {
                                        if (OnStateChangedEx != null)
                                            this.OnStateChangedEx(this.ID, State);
                                        m_StateChangedTime = DateTime.MinValue;
                                    }
                                    else if (DateTime.Now.Subtract(m_StateSwitchedTime) > TimeSpan.FromMilliseconds(m_BlinkFrequenz))
                                    {
                                        m_StateSwitchedTime = DateTime.Now;
                                        // Alternates between -1 and State; the initial 0 makes the
                                        // very first toggle send -1.
                                        m_StateEx = m_StateEx == -1 ? State : -1;
                                        if (OnStateChangedEx != null)
                                            this.OnStateChangedEx(this.ID, m_StateEx);
                                    }
                                }

                                // ok is false only when no blink period was running on this pass,
                                // so suspension comes one pass after the period ends.
                                if (ok == false)
                                    SuspendWorkerThread();
                            }
                        }
                        else
                        {
                            // Parks here until ResumeWorkerThread or StopWorkerThread sets the
                            // resume event, then clears the flag itself.
                            CalbeDor.WinApi.SetEvent(WorkerThreadSuspendedEvent);
                            CalbeDor.WinApi.WaitForSingleObject(WorkerThreadResumeEvent, -1);
                            m_WorkerThreadSuspended = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in a pass ends the loop instead of propagating out of the
                        // thread.
                        shutdown = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Setting the aborted event releases StopWorkerThread's wait; clearing the flag
                // makes ResumeWorkerThread and SuspendWorkerThread treat the worker as gone.
                CalbeDor.WinApi.SetEvent(WorkerThreadAbortedEvent);
                m_WorkerThreadStarted = false;
            }
        }
        #endregion
    }
}
