using System;

namespace Ralranor.PowerManagement
{
	/// <summary>
	/// Die Idle-Zeit ist erreicht.
	/// </summary>
	public delegate void InactivityTimeReachedEventHandler(object sender, EventArgs e);
}
