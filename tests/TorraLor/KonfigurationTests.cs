/*
 * Checks that values written through one Konfiguration's KonfigLok come back typed through a
 * second Konfiguration opened on the same name, and that getters fall back to their defaults.
 */
using System;
using ECoSControlGui;
using Microsoft.Win32;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// Konfiguration on the registry (Mono keeps it in files).
	/// </summary>
	public class KonfigurationTests
	{
		[Fact]
		public void TypedValuesRoundTrip()
		{
			// A fresh GUID name keeps runs apart; the finally deletes that tree, with false so a
			// missing key throws nothing.
			string name = "TorraLorTests-" + Guid.NewGuid().ToString("N");
			try
			{
				Konfiguration lok = new Konfiguration(null, name).KonfigLok;
				DateTime when = new DateTime(2024, 5, 17, 8, 30, 0);
				lok.SetValue("Zahl", 42);
				lok.SetValue("ZahlText", "17");
				lok.SetValue("Text", "BR 218");
				lok.SetValue("An", true);
				lok.SetValue("Wann", when.ToString("s"));

				Konfiguration again = new Konfiguration(null, name).KonfigLok;
				Assert.Equal(42, again.GetValueInt("Zahl", 0));
				Assert.Equal(17, again.GetValueInt("ZahlText", 0));
				// "BR 218" is not a number, so the default 5 comes back.
				Assert.Equal(5, again.GetValueInt("Text", 5));
				Assert.Equal("BR 218", again.GetValueString("Text", ""));
				Assert.True(again.GetValueBoolean("An"));
				Assert.False(again.GetValueBoolean("Fehlt"));
				Assert.True(again.GetValueBoolean("Fehlt", true));
				Assert.Equal(when, again.GetValueDateTime("Wann", DateTime.MinValue));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(name, false);
			}
		}
	}
}
