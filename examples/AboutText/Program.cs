using System;

namespace AboutText
{
	/// <summary>
	/// Example: prints the About text, one line each.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			foreach (string line in ControlGuiConst.Const.AboutText)
				Console.WriteLine(line);
		}
	}
}
