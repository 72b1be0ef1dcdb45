using System;
using System.IO;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// A fresh folder under the system temp folder, removed again on Dispose.
	/// </summary>
	public sealed class TempFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ralranor-" + Guid.NewGuid().ToString("N"));

		public TempFolder()
		{
			Directory.CreateDirectory(Path);
		}

		public string this[string name]
		{
			get { return System.IO.Path.Combine(Path, name); }
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Path, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
