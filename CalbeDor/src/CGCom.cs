/*
 * Talks to a remote host over TcpCommunication and turns its traffic into events. AddRequest
 * records each request in RequestsRunning and puts it on RequestQueue, which the connection
 * consumes; replies and events come back on ResponseQueue, which the private WorkerThread drains.
 * For a reply, the worker first removes the matching sent request by its RequestKey string and
 * lowers the send-buffer count, then dispatches it by object id; events whose id is in
 * IgnoreEventsOnId and that mention STATE are dropped. Start creates the list, queues, connection
 * and worker, so it must run before AddRequest, Idle or SendBufferLength are useful; Stop stops
 * and releases them.
 */
using System;
using System.Collections;
using System.Threading;
using Ralranor.Threading;

namespace CalbeDor
{
    public class CGCom
    {
        /// <summary>
        /// Relayed from the connection's OnDataSend by TcpCommunication_OnDataSend; exceptions
        /// thrown by subscribers are caught there and do not reach the connection.
        /// </summary>
        public delegate void OnDataSendEvent(string data);
        public event OnDataSendEvent OnDataSend;

        /// <summary>
        /// Relayed the same way from the connection's OnDataReceive.
        /// </summary>
        public delegate void OnDataReceiveEvent(string data);
        public event OnDataReceiveEvent OnDataReceive;

        /// <summary>
        /// Relayed from TcpCommunication's own idle notification, not computed from the Idle
        /// property here.
        /// </summary>
        public delegate void OnIdleChangedEvent(bool idle);
        public event OnIdleChangedEvent OnIdleChanged;

        private string m_TcpHostname;
        private int m_TcpPort;
        private bool m_Started;
        private TcpCommunication m_TcpCommunication;
        /// <summary>
        /// Requests waiting to be sent; Start creates a new instance each time and hands it to
        /// TcpCommunication, and Stop disposes it.
        /// </summary>
        private Ralranor.Collections.WaitableQueue m_RequestQueue;
        /// <summary>
        /// Filled by TcpCommunication and drained by WorkerThread; items other than TcpMessageReply
        /// and TcpMessageEvent are dequeued but then ignored by ECoSCom_OnResponseAdd.
        /// </summary>
        private Ralranor.Collections.WaitableQueue m_ResponseQueue;
        private WorkerThread Worker;
        /// <summary>
        /// Every request added and not yet matched by a reply; shared with TcpCommunication, and
        /// locked by AddRequest and NewReplyReceived while they change it.
        /// </summary>
        private ArrayList m_RequestsRunning;
        /// <summary>
        /// Filled by callers through MultiTraktionLok; this class only searches it, and expects
        /// MultiTraktion entries whose Childs hold ints.
        /// </summary>
        private ArrayList m_MultiTraktionLok;
        /// <summary>
        /// Same as m_MultiTraktionLok, but searched by the Schaltartikel methods.
        /// </summary>
        private ArrayList m_MultiTraktionSchaltartikel;

        /// <summary>
        /// Only stores the address; no connection is made until Start.
        /// </summary>
        public CGCom(string hostname, int port)
        {
            TcpHostname = hostname;
            TcpPort = port;
        }

        /// <summary>
        /// Uses port 15471 when none is given.
        /// </summary>
        public CGCom(string hostname)
            : this(hostname, 15471)
        {
        }

        #region Privat Properties
        //-----------------------------------------------------------------------------------------
        // Private Properties
        //-----------------------------------------------------------------------------------------

        private string TcpHostname
        {
            get { return m_TcpHostname; }
            set { m_TcpHostname = value; }
        }

        private int TcpPort
        {
            get { return m_TcpPort; }
            set { m_TcpPort = value; }
        }

        private TcpCommunication TcpCommunication
        {
            get { return m_TcpCommunication; }
            set { m_TcpCommunication = value; }
        }
        #endregion

        #region Public Properties
        //-----------------------------------------------------------------------------------------
        // Public Properties
        //-----------------------------------------------------------------------------------------

        public Ralranor.Collections.WaitableQueue RequestQueue
        {
            get { return m_RequestQueue; }
            set { m_RequestQueue = value; }
        }

        public Ralranor.Collections.WaitableQueue ResponseQueue
        {
            get { return m_ResponseQueue; }
            set { m_ResponseQueue = value; }
        }

        public ArrayList RequestsRunning
        {
            get { return m_RequestsRunning; }
            set { m_RequestsRunning = value; }
        }

        public bool Started
        {
            get { return m_Started; }
        }

        /// <summary>
        /// Returns true once no request is outstanding, that is when every request added, sent or
        /// still queued, has had its reply.
        /// </summary>
        public bool Idle
        {
            // RequestsRunning is null until the first Start, so reading Idle before then throws
            // NullReferenceException.
            get { return RequestsRunning.Count == 0; }
        }

        public int SendBufferLength
        {
            // Maintained by TcpCommunication; NewReplyReceived subtracts each answered request's
            // Length and resets it to 0 when nothing is outstanding. Throws before the first
            // Start.
            get { return TcpCommunication.TcpSendBufferUsedLength; }
        }

        public ArrayList MultiTraktionLok
        {
            get
            {
                // Created on first read, so callers always get a list and can add MultiTraktion
                // entries to it directly.
                if (m_MultiTraktionLok == null)
                    m_MultiTraktionLok = new ArrayList();

                return m_MultiTraktionLok;
            }
        }
        public ArrayList MultiTraktionSchaltartikel
        {
            get
            {
                if (m_MultiTraktionSchaltartikel == null)
                    m_MultiTraktionSchaltartikel = new ArrayList();

                return m_MultiTraktionSchaltartikel;
            }
        }
        #endregion

        #region Public Methods
        //-----------------------------------------------------------------------------------------
        // Public Methods
        //-----------------------------------------------------------------------------------------

        public void Start()
        {
            // A second Start while running does nothing.
            if (Started)
                return;

            // Every Start creates a fresh list and fresh queues, so nothing queued before a Stop
            // carries over into the next run.
            RequestsRunning = new ArrayList();
            RequestQueue = new Ralranor.Collections.WaitableQueue();
            ResponseQueue = new Ralranor.Collections.WaitableQueue();

            // The connection gets the same queue and list objects this class holds; that sharing
            // is how requests reach it and how it reports responses and outstanding work.
            TcpCommunication = new TcpCommunication(TcpHostname, TcpPort, RequestQueue, ResponseQueue, RequestsRunning);
            // Handlers are attached before Init and Start, so notifications raised during those
            // calls are already relayed.
            TcpCommunication.OnIdleChanged += new TcpCommunication.OnIdleChangedEvent(TcpCommunication_OnIdleChanged);
            TcpCommunication.OnDataSend += new TcpCommunication.OnDataSendEvent(TcpCommunication_OnDataSend);
            TcpCommunication.OnDataReceive += new TcpCommunication.OnDataReceiveEvent(TcpCommunication_OnDataReceive);
            TcpCommunication.Init();
            TcpCommunication.Start();

            // The worker is given the queue that the connection fills.
            Worker = new WorkerThread(this, ResponseQueue);
            Worker.Start();

            // Set only after every step above has succeeded; if one throws, Started stays false.
            m_Started = true;
        }

        public void Stop()
        {
            if (!Started)
                return;

            // The worker is stopped first, before the queues it reads are disposed below.
            Worker.Stop();

            if (TcpCommunication.Started)
                TcpCommunication.Stop();

            TcpCommunication.Deinit(false);
            // A new delegate with the same target and method compares equal, so these removals
            // detach the handlers attached in Start.
            TcpCommunication.OnIdleChanged -= new TcpCommunication.OnIdleChangedEvent(TcpCommunication_OnIdleChanged);
            TcpCommunication.OnDataSend -= new TcpCommunication.OnDataSendEvent(TcpCommunication_OnDataSend);
            TcpCommunication.OnDataReceive -= new TcpCommunication.OnDataReceiveEvent(TcpCommunication_OnDataReceive);

            // Disposed last, after both the worker and the connection were stopped; the next Start
            // creates new ones.
            RequestQueue.Dispose();
            ResponseQueue.Dispose();

            m_Started = false;
        }

        /// <summary>
        /// Any exception is swallowed, so a failure drops the request without notice; for example,
        /// before the first Start RequestsRunning is null and the lock throws.
        /// </summary>
        public void AddRequest(int id, string command, string[] parameters, TimeSpan waitForSend)
        {
            try
            {
                TcpRequest request = new TcpRequest(id, command, parameters, waitForSend);
                // The worker removes answered requests from the same list: both sides lock it.
                lock (RequestsRunning)
                    RequestsRunning.Add(request);
                // Sleep(0) gives the rest of the current time slice to other ready threads.
                System.Threading.Thread.Sleep(0);
                // Enqueued only after it is in RequestsRunning, so a reply can never arrive for a
                // request the list does not yet hold.
                RequestQueue.Enqueue(request);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overload with a zero waitForSend; AddRequest(1000, "get", "speed") passes the array {
        /// "speed" }.
        /// </summary>
        public void AddRequest(int id, string command, params string[] parameters)
        {
            AddRequest(id, command, parameters, TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// True when id is a child of any entry in MultiTraktionLok; a non-int child or a
        /// non-MultiTraktion entry throws InvalidCastException, which is caught and yields false.
        /// </summary>
        public bool IsLokInMultiTraktion(int id)
        {
            try
            {
                foreach (MultiTraktion multiTraktion in MultiTraktionLok)
                {
                    foreach (int child in multiTraktion.Childs)
                    {
                        if (child == id)
                            return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Unlike IsLokInMultiTraktion, this compares id against each entry's own ID rather than
        /// its children.
        /// </summary>
        public bool IsLokIsMultiTraktion(int id)
        {
            try
            {
                foreach (MultiTraktion multiTraktion in MultiTraktionLok)
                {
                    if (multiTraktion.ID == id)
                        return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Same search as IsLokInMultiTraktion, over MultiTraktionSchaltartikel.
        /// </summary>
        public bool IsSchaltartikelInMultiTraktion(int id)
        {
            try
            {
                foreach (MultiTraktion multiTraktion in MultiTraktionSchaltartikel)
                {
                    foreach (int child in multiTraktion.Childs)
                    {
                        if (child == id)
                            return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Same check as IsLokIsMultiTraktion, over MultiTraktionSchaltartikel.
        /// </summary>
        public bool IsSchaltartikelIsMultiTraktion(int id)
        {
            try
            {
                foreach (MultiTraktion multiTraktion in MultiTraktionSchaltartikel)
                {
                    if (multiTraktion.ID == id)
                        return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
        #endregion

        #region Private Methods
        //-----------------------------------------------------------------------------------------
        // Private Methods
        //-----------------------------------------------------------------------------------------

        private void NewReplyReceived(TcpMessageReply reply)
        {
            // The worker calls this for each reply before dispatching it, so handlers already see
            // RequestsRunning and Idle without the answered request.
            bool found = false;
            // If the scan throws, found stays false and the whole scan runs again.
            while (!found)
            {
                try
                {
                    lock (RequestsRunning)
                    foreach (TcpRequest request in RequestsRunning)
                    {
                        // Requests the connection has not yet marked Send cannot have been
                        // answered, so they are skipped.
                        if (!request.Send)
                            continue;

                        // The reply side is keyed with RequestKey.GetKey from its single
                        // Parameter; for example, ID 1000, Command "get" and Parameter "speed"
                        // give "1000getspeed", with any commas in the parameter removed.
                        if (request.Key == RequestKey.GetKey(reply.ID, reply.Command, new string[] { reply.Parameter }))
                        {
                            // Changing the list invalidates the foreach enumerator, so the break
                            // right after this is required. Only the first match is removed, so
                            // two identical outstanding requests need two replies.
                            RequestsRunning.Remove(request);
                            TcpCommunication.TcpSendBufferUsedLength -= request.Length;
                            // Once the list is empty, the counter is forced to 0, whatever the
                            // subtractions left.
                            if (RequestsRunning.Count == 0)
                                TcpCommunication.TcpSendBufferUsedLength = 0;

                            found = true;
                            break;
                        }
                    }
                    // One pass is enough: a reply that matches no sent request, e.g. one the
                    // station sent unasked, has nothing to remove and is dispatched all the same.
                    found = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Only the exact types TcpMessageReply and TcpMessageEvent are handled; a subclass or any
        /// other object is dropped, as is id 0. Events carry no error number here, so they never
        /// reach OnErrorInfo.
        /// </summary>
        private void ECoSCom_OnResponseAdd(object newResponse)
        {
            try
            {
                int id = 0;
                int errorNr = 0;

                if (newResponse.GetType() == typeof(TcpMessageReply))
                {
                    TcpMessageReply reply = (TcpMessageReply)newResponse;
                    id = reply.ID;
                    errorNr = reply.ErrorNr;
                }
                else if (newResponse.GetType() == typeof(TcpMessageEvent))
                {
                    TcpMessageEvent evt = (TcpMessageEvent)newResponse;
                    id = evt.ID;
                }
                else
                    return;

                if (id == 0)
                    return;

                // A reply with a nonzero ErrorNr raises only OnErrorInfo, never OnEachInfo or an
                // id-specific event.
                if (errorNr != 0)
                {
                    if (OnErrorInfo != null)
                        OnErrorInfo(newResponse);
                }
                else
                {
                    // Every other item raises OnEachInfo first and then at most one id-specific
                    // event; an exception in an OnEachInfo handler skips that second event.
                    if (OnEachInfo != null)
                        OnEachInfo(newResponse);

                    if (id == Const.ECoS_OBJ_Basis)
                    {
                        if (OnBasisInfo != null)
                            OnBasisInfo(newResponse);
                    }
                    else if (id == Const.ECoS_OBJ_LokManager)
                    {
                        if (OnLokManagerInfo != null)
                            OnLokManagerInfo(newResponse);
                    }
                    else if (id == Const.ECoS_OBJ_SchaltartikelManager)
                    {
                        if (OnSchaltartikelManagerInfo != null)
                            OnSchaltartikelManagerInfo(newResponse);
                    }
                    else if (id == Const.ECoS_OBJ_S88Manager)
                    {
                        if (OnS88ManagerInfo != null)
                            OnS88ManagerInfo(newResponse);
                    }
                    else if (id >= 100)
                    {
                        // Ids of 100 or more that match none of the Const values above go to
                        // OnObjectInfo; lower unmatched ids get only OnEachInfo.
                        if (OnObjectInfo != null)
                            OnObjectInfo(newResponse);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These three relays catch exceptions thrown by subscribers, so those exceptions do not
        /// propagate back into TcpCommunication's code that raised the notification.
        /// </summary>
        private void TcpCommunication_OnIdleChanged(bool idle)
        {
            try
            {
                if (OnIdleChanged != null)
                    OnIdleChanged(idle);
            }
            catch (Exception)
            {
            }
        }

        private void TcpCommunication_OnDataSend(string data)
        {
            try
            {
                if (OnDataSend != null)
                    OnDataSend(data);
            }
            catch (Exception)
            {
            }
        }

        private void TcpCommunication_OnDataReceive(string data)
        {
            try
            {
                if (OnDataReceive != null)
                    OnDataReceive(data);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Private Internal Classes
        //-----------------------------------------------------------------------------------------
        // Private Internal Classes
        //-----------------------------------------------------------------------------------------

        private class WorkerThread : ThreadBase
        {
            private CGCom m_CGSCom;
            private Ralranor.Collections.WaitableQueue m_ResponseQueue;

            public WorkerThread(CGCom cgSCom, Ralranor.Collections.WaitableQueue responseQueue)
            {
                m_CGSCom = cgSCom;
                m_ResponseQueue = responseQueue;
            }

            private CGCom CGSCom
            {
                get { return m_CGSCom; }
                set { m_CGSCom = value; }
            }

            private Ralranor.Collections.WaitableQueue ResponseQueue
            {
                get { return m_ResponseQueue; }
                set { m_ResponseQueue = value; }
            }

            protected override string ThreadName
            {
                get { return "TcpComminucation-Worker"; }
            }

            /// <summary>
            /// Drains the whole queue, then waits on its EnqueuedEvent with no timeout; whatever
            /// CheckState returns, control goes back to the Enabled check, so the loop ends only
            /// when Enabled is false.
            /// </summary>
            protected override void ThreadMethod()
            {
                // An exception anywhere ends the thread quietly, and no further responses are
                // dispatched after that.
                try
                {
                    while (Enabled == true)
                    {
                        // Count is checked before each Dequeue, so the inner loop empties the
                        // queue and then falls through to the wait.
                        while (ResponseQueue.Count > 0)
                        {
                            object newItem = ResponseQueue.Dequeue();
                            bool block = false;
                            // Event Meldungen nochmal rausfiltern, da die CS mehrere Ausgaben bei [start][stopp] produziert. Z.B.: 
                            //  <EVENT 1200>
                            //    <MONITOR>TRACK</MONITOR>
                            //    <INFO>STATE[1]</INFO>
                            //    <INFO>STATE[2]</INFO>
                            //    <INFO>ADDRESS[0]</INFO>
                            //    <INFO>ADDRESS[2]</INFO>
                            //    <INFO>ADDRESS[4]</INFO>
                            //    <INFO>ADDRESS[6]</INFO>
                            //  </EVENT>

                            if (newItem is TcpMessageEvent)
                            {
                                TcpMessageEvent evt = (TcpMessageEvent)newItem;
                                // ArrayList.Contains compares with Equals, so ids must be stored
                                // as int; a boxed long of the same value does not match.
                                if (CGSCom.IgnoreEventsOnId.Contains(evt.ID))
                                {
                                    foreach (string response in evt.Responses)
                                    {
                                        // A single line containing STATE, in any letter case,
                                        // blocks the whole event, including its other lines.
                                        if (response.ToUpper().IndexOf("STATE") > -1)
                                        {
                                            block = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (newItem is TcpMessageReply)
                            {
                                // Replies are never blocked; they are matched against
                                // RequestsRunning before being dispatched.
                                CGSCom.NewReplyReceived((TcpMessageReply)newItem);
                            }

                            if (block == false)
                                CGSCom.ECoSCom_OnResponseAdd(newItem);
                        }

                        if (CheckState(TimeSpan.MaxValue, new NativeEvent[] { ResponseQueue.EnqueuedEvent }) == true)
                            continue;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Public Delegates and Events
        //-----------------------------------------------------------------------------------------
        // Public Delegates and Events
        //-----------------------------------------------------------------------------------------


        public delegate void OnEachInfoEvent(object response);
        /// <summary>
        /// Raised for every reply or event with a nonzero id and no error, before any id-specific
        /// event.
        /// </summary>
        public event OnEachInfoEvent OnEachInfo;


        public delegate void OnErrorInfoEvent(object response);
        /// <summary>
        /// Raised only for replies with a nonzero ErrorNr.
        /// </summary>
        public event OnErrorInfoEvent OnErrorInfo;

        public delegate void OnBasisInfoEvent(object response);
        public event OnBasisInfoEvent OnBasisInfo;

        public delegate void OnLokManagerInfoEvent(object response);
        public event OnLokManagerInfoEvent OnLokManagerInfo;

        public delegate void OnSchaltartikelManagerInfoEvent(object response);
        public event OnSchaltartikelManagerInfoEvent OnSchaltartikelManagerInfo;

        public delegate void OnS88ManagerInfoEvent(object response);
        public event OnS88ManagerInfoEvent OnS88ManagerInfo;

        public delegate void OnObjectInfoEvent(object response);
        /// <summary>
        /// Raised for ids of 100 or more that equal none of the manager constants checked before
        /// it.
        /// </summary>
        public event OnObjectInfoEvent OnObjectInfo;
        #endregion
        /// <summary>
        /// Empty by default, so no event is filtered until callers add int ids; the worker thread
        /// reads this list.
        /// </summary>
        ArrayList m_IgnoreEventsOnId = new ArrayList();

        public ArrayList IgnoreEventsOnId
        {
            get { return m_IgnoreEventsOnId; }
            set { m_IgnoreEventsOnId = value; }
        }
    }
}
