using System;

using Ralranor.ExceptionBase;

namespace Ralranor.Security
{
	/// <summary>
	/// Ausnahme bei Sicherheitsfunktionen (z.B. Administratorkennwort).
	/// </summary>
	public class SecurityException : RalranorException
	{
		public SecurityException(string message, string source)
			: base(message, source)
		{
		}
	}
}
