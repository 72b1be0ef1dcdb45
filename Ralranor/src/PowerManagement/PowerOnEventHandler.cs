using System;

namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Das Gerät wurde eingeschaltet.
	/// </summary>
	public delegate void PowerOnEventHandler(object sender, EventArgs e);
}
