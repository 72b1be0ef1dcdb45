/*
 * Exception subclass whose constructors pass the message, and optionally an inner exception, to
 * System.Exception.
 */
using System;

namespace CalbeDor 
{
	/// <summary>
	/// Summary description for WinAPIException.
	/// </summary>
	public class WinAPIException: Exception
	{
		public WinAPIException (string message, string source):
			base (message)
		{}

		public WinAPIException (string message, string source, Exception innerException):
            base (message, innerException)
		{}
	}
}
