using System;
using System.Runtime;
using System.Threading;

using Ralranor.Native;

namespace Ralranor.Threading
{
    /// <summary>
    /// Eine Platformabhängige Implementierung eines WaitHandle.
    /// </summary>
    /// <remarks>
    /// Mit dieser Klasse kann auf native Events zugegriffen werden.
    /// Die Events werden dabei als Wait-Handle genutzt.
    /// </remarks>
    public class NativeEvent : WaitHandle
    {
        /// <summary>
        /// Wert für Rückgabe einer Wait-Routine bei Timeout.
        /// </summary>
        public const int WaitTimeout = Win32.WAIT_TIMEOUT;
        /// <summary>
        /// Wert für Rückgabe einer Wait-Routine im Fehlerfall.
        /// </summary>
        public const int WaitFailed = unchecked((int)0xFFFFFFFF);

        /// <summary>
        /// Konstruktor für ein neues Event.
        /// </summary>
        /// <param name="manualReset">Legt fest, ob ein manueller 
        ///     Reset nötig ist. true = man. Reset, false = autom. reset</param>
        /// <param name="initialState">Der Initialstatus des Events.</param>
        public NativeEvent(bool manualReset, bool initialState)
            : this(manualReset, initialState, null)
        { }

        /// <summary>
        /// Konstruktor für ein benanntes Event.
        /// </summary>
        /// <param name="manualReset">Legt fest, ob ein manueller 
        ///     Reset nötig ist. true = man. Reset, false = autom. reset</param>
        /// <param name="initialState">Der Initialstatus des Events.</param>
        /// <param name="name">Name des Events.</param>
        public NativeEvent(bool manualReset, bool initialState, string name)
        {
            Handle = WinApi.CreateEvent(
                manualReset, initialState, name);
        }

        /// <summary>
        /// Abfrage des Event-Handles.
        /// </summary>
        public override IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }
        private IntPtr m_Handle = IntPtr.Zero;

        /// <summary>
        /// Freigabe des Event.
        /// </summary>
        public override void Close()
        {
            if (Handle != IntPtr.Zero)
            {
                WinApi.CloseHandle(Handle);
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Event wird in den Zustand Signalled versetzt.
        /// </summary>
        /// <returns>true, wenn Anweisung erfolgreich.</returns>
        public bool Set()
        { return (Handle != IntPtr.Zero) && WinApi.SetEvent(Handle); }

        /// <summary>
        /// Event wird in den Zustand Non-Signalled versetzt.
        /// </summary>
        /// <returns>true, wenn Anweisung erfolgreich.</returns>
        public bool Reset()
        { return (Handle != IntPtr.Zero) && WinApi.ResetEvent(Handle); }

        /// <summary>
        /// Event für Ende(WaitHandle) bzw. Unterbrechung.  
        /// </summary>
        /// <returns>true, wenn Ende, nicht wenn Unterbrechung.</returns>
        public override bool WaitOne()
        { return WaitOne(TimeSpan.MaxValue); }

        /// <summary>
        /// Event für Ende(WaitHandle) bzw. Unterbrechung.  
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <returns>true, wenn Ende, nicht wenn Unterbrechung.</returns>
        public override bool WaitOne(TimeSpan timeout)
        {
            return (Handle != IntPtr.Zero)
                && (WinApi.WaitForSingleObject(Handle,
                TimeSpanToMilliseconds(timeout)) == (int)WinApi.WAIT_CONSTS.WAIT_OBJECT_0);
        }

        /// <summary>
        /// Event für Ende(WaitHandle) bzw. Unterbrechung.
        /// </summary>
        /// <param name="millisecondsTimeout">Timeout in Millisekunden.</param>
        /// <returns>true, wenn Ende, nicht wenn Unterbrechung.</returns>
        public override bool WaitOne(int millisecondsTimeout)
        { return WaitOne(TimeSpan.FromMilliseconds(millisecondsTimeout)); }

        /// <summary>
        /// Warten auf mehrere Events.
        /// </summary>
        /// <param name="events">Liste der zu beobachtenden Events.</param>
        /// <returns>Index des signalisierten Events bzw. Konstante (WaitTimeout, WaitFailed).</returns>
        public static int WaitAny(NativeEvent[] events)
        { return WaitAny(events, TimeSpan.MaxValue); }

        /// <summary>
        /// Warten auf mehrere Events.
        /// </summary>
        /// <param name="events">Liste der zu beobachtenden Events.</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>Index des signalisierten Events bzw. Konstante (WaitTimeout, WaitFailed).</returns>
        public static int WaitAny(NativeEvent[] events, TimeSpan timeout)
        {
            IntPtr[] eventHandles = new IntPtr[events.Length];
            for (int i = 0; i < events.Length; ++i)
            { eventHandles[i] = events[i].Handle; }

            return WinApi.WaitForMultipleObjects(
                eventHandles, false, TimeSpanToMilliseconds(timeout));
        }

        /// <summary>
        /// Mapping TimeSpan auf int.
        /// </summary>
        /// <param name="timeSpan">TimeSpan.</param>
        /// <returns>int.</returns>
        private static int TimeSpanToMilliseconds(TimeSpan timeSpan)
        {
            if (timeSpan.TotalMilliseconds >= Int32.MaxValue)
                return (int)WinApi.WAIT_CONSTS.WAIT_INFINITE;
            else
                return (int)timeSpan.TotalMilliseconds;
        }
    }
}
