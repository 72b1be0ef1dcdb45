using System;
using System.Windows.Forms;

namespace TorraLor
{
	/// <summary>
	/// Entry point; the main form's run loop lives as long as the app.
	/// </summary>
	static class Program
	{
		[MTAThread]
		static void Main()
		{
			//	Startfenster anzeigen und Applikation ausführen

			Application.Run(new MainForm());
		}
	}
}
