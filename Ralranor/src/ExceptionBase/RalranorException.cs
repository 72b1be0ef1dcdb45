/*
 * Defines an abstract exception base that records a source string and its creation time, and when
 * constructed optionally logs itself at error level through the global multicast log, ignoring any
 * logging failure. The static Format walks an exception's InnerException chain, using each
 * Ralranor exception's own Format text, otherwise the message or the type name, and joins them on
 * one line or on indented lines. Static LogException, LogMode and LogStyle settings are shared by
 * all instances and decide whether and how construction logs.
 */
using System;
using System.Text;
using Ralranor.Log;

namespace Ralranor.ExceptionBase {
    /// <summary>
    /// Generic base exception
    /// </summary>
    public abstract class RalranorException : ApplicationException {
        public RalranorException(string message) : this(message, null, null) {}
        public RalranorException(string message, Exception innerException) : this(message, null, innerException) {}
        public RalranorException(string message, string source) : this(message, source, null) {}
        public RalranorException(string message, string source, Exception innerException) : base(message, innerException) {
            this.m_Source = source;
            this.m_Time = DateTime.Now;
            // Logging runs inside the base constructor, so the virtual Format() it reaches is
            // called before any derived constructor body has run.
            if(LogException && LogGlobal.Multicast != null) {
                try {
                    LogGlobal.Multicast.Add(LogLevel.Error, Format(this, LogMode, LogStyle), Source);
                }
            // Ignore logging exceptions
                catch {}
            }
        }

        public string Source { get { return m_Source; } }
        public DateTime Time { get { return m_Time; } }
        protected virtual string Format() { return Source + "(): " + this.Message; }

        //---------------------------------------------------------------------
        // Exception text formatting & error printouts
        //---------------------------------------------------------------------
        public static string Format(Exception ex, ExceptionFormatMode mode, ExceptionFormatStyle style) {
            StringBuilder sb = new StringBuilder();
            try {
                // i counts depth in the chain, and ex moves to InnerException each step until it
                // is null.
                for(int i = 0; ex != null; i++, ex = ex.InnerException) {
                    String text;
                    if (ex is RalranorException) {
                        // Only a nested Ralranor exception stops the walk, e.g. outer Ralranor,
                        // then IOException, then Ralranor yields two entries and the third is
                        // dropped.
                        if (i > 0 && mode == ExceptionFormatMode.RecurseUntilFirstNative) {break;}
                        text = ((RalranorException)ex).Format();
                    } else if (ex.Message != ex.GetType().ToString())  {
                        text = ex.Message;
                    }  else {
                        text = ex.GetType().ToString();
                    }
                    // Any other style value appends nothing, so the result stays empty.
                    switch(style) {
                    case ExceptionFormatStyle.SingleLine:
                        if(sb.Length > 0) sb.Append(" --> ");
                        sb.Append(text);
                        break;
                    case ExceptionFormatStyle.MultipleLines:
                        if(sb.Length > 0) sb.Append("\n  ");
                        sb.Append(text);
                        break;
                    }
                }
            }
            catch {}
            return sb.ToString();
        }

        // Configuration
        public static bool LogException { get { return m_LogException; } set { m_LogException = value; } }
        public static ExceptionFormatMode LogMode { get { return m_LogMode; } set { m_LogMode = value;} }
        public static ExceptionFormatStyle LogStyle { get { return m_LogStyle; } set { m_LogStyle = value;} }
        private static bool m_LogException = true;
        private static ExceptionFormatMode m_LogMode = ExceptionFormatMode.RecurseUntilFirstNative;
        private static ExceptionFormatStyle m_LogStyle = ExceptionFormatStyle.SingleLine;

        //---------------------------------------------------------------------
        // Instances
        //---------------------------------------------------------------------
        protected string m_Source;
        protected DateTime m_Time;
    }
}
