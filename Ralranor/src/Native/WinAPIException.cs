/*
 * Exception for native API failures that requires a source string and inherits the base class's
 * logging on construction.
 */
using System;

namespace Ralranor.Native {
    public class WinAPIException : Ralranor.ExceptionBase.RalranorException {
        public WinAPIException(string message, string source) : base(message, source) {}
        public WinAPIException(string message, string source, Exception innerException) : base(message, source, innerException) {}
    }
}
