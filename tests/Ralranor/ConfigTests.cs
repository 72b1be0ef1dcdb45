/*
 * Saves and loads ConfigGlobal, both in a temporary folder and as a root copy at the file system
 * root. Create fills every directory for the test and the production setting and gives one admin
 * password. The tests check the round trip, which of the production, test or root copies Load
 * picks, and the faults of saving, loading and read-only configs.
 */
using System;
using System.Collections;
using System.IO;
using Ralranor;
using Ralranor.Configuration;
using Ralranor.Security;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// ConfigGlobal keeps its root copy and the test environment marker in the file system root
	/// ("\" on the device, "/" here); the tests remove both again.
	/// </summary>
	[Collection("ObjectIo")]
	public class ConfigTests
	{
		const string RootCopy = "/config.Global.xml";
		static readonly DateTime From = new DateTime(2012, 3, 4, 8, 0, 0);

		static ConfigGlobal Create(string dir, string password)
		{
			ConfigGlobal cfg = new ConfigGlobal();
			cfg.TempDirectory = dir;
			// The directories are held per environment. Setting TestEnvironment first selects
			// which set the assignments fill, so each set points to its own subfolder, and the
			// loop ends with production selected.
			foreach (bool test in new[] { true, false })
			{
				cfg.TestEnvironment = test;
				cfg.ConfigDirectory = cfg.ApplicationDirectory = cfg.DataDirectory = cfg.DataOutDirectory = Path.Combine(dir, test ? "test" : "prod");
			}
			cfg.AdminPasswordList = new ArrayList { password };
			return cfg;
		}

		static string Password(ConfigBase cfg)
		{
			return (string)Assert.Single(((ConfigGlobal)cfg).AdminPasswordList);
		}

		[Fact]
		public void ConfigBaseSaveAndLoadRoundTrip()
		{
			using (TempFolder dir = new TempFolder())
			{
				string password = AdminPassword.Create(From, From.AddHours(1));
				Create(dir.Path, password).Save(dir["config.xml"]);

				string text = File.ReadAllText(dir["config.xml"]);
				Assert.Contains(dir["prod"], text);
				// The directories appear as plain text in the file but the password does not, so
				// the password list is stored in another form. Load turns it back, as the Validate
				// check below shows.
				Assert.DoesNotContain(password, text);

				ConfigGlobal loaded = (ConfigGlobal)new ConfigGlobal().Load(dir["config.xml"]);
				Assert.Equal(dir["prod"], loaded.DataOutDirectory);
				Assert.Equal(dir.Path, loaded.TempDirectory);
				Assert.False(loaded.Edited);
				Assert.True(AdminPassword.Validate(Password(loaded), From.AddMinutes(30)));
			}
		}

		[Fact]
		public void ConfigGlobalLoadsProductionOrTestCopy()
		{
			using (TempFolder dir = new TempFolder())
			{
				Directory.CreateDirectory(dir["prod"]);
				Directory.CreateDirectory(dir["test"]);
				string[] passwords = { AdminPassword.Create(From, From.AddHours(1)), AdminPassword.Create(From, From.AddHours(2)), AdminPassword.Create(From, From.AddHours(3)) };
				ConfigGlobal cfg = Create(dir.Path, passwords[0]);
				try
				{
					// The first save writes the root copy, the second the production folder and
					// the third, with TestEnvironment set, the test folder. Each save has its own
					// password so that Load shows which file it read.
					cfg.Save(@"\config.Global.xml");
					cfg.AdminPasswordList = new ArrayList { passwords[1] };
					cfg.Save();
					cfg.TestEnvironment = true;
					cfg.AdminPasswordList = new ArrayList { passwords[2] };
					cfg.Save();
					Assert.True(File.Exists(Path.Combine(dir["test"], "config.Global.xml")));

					// Load on a new instance follows the environment last set on cfg: the test
					// copy here, and the production copy once cfg is switched back.
					Assert.Equal(passwords[2], Password(new ConfigGlobal().Load()));
					cfg.TestEnvironment = false;
					Assert.Equal(dir["prod"], cfg.ConfigDirectory);
					Assert.Equal(passwords[1], Password(new ConfigGlobal().Load()));
					// Without a copy in its folder the root copy is kept.
					File.Delete(Path.Combine(dir["prod"], "config.Global.xml"));
					Assert.Equal(passwords[0], Password(new ConfigGlobal().Load()));
					File.Delete(RootCopy);
					Assert.Throws<ConfigException>(() => new ConfigGlobal().Load());
				}
				finally
				{
					// Switching back to production and deleting the root copy leave the file
					// system root as it was for the other tests in the ObjectIo collection.
					cfg.TestEnvironment = false;
					File.Delete(RootCopy);
				}
			}
		}

		[Fact]
		public void SaveAndLoadFaults()
		{
			using (TempFolder dir = new TempFolder())
			{
				// A value not set fails the save; a missing or unnamed file fails the load.
				Assert.Throws<ConfigException>(() => new ConfigGlobal().Save(dir["config.xml"]));
				Assert.Throws<ConfigException>(() => new ConfigGlobal().Load(dir["config.xml"]));
				Assert.Throws<ConfigException>(() => new ConfigGlobal().Load(""));

				// A read-only config drops writes.
				ConfigGlobal cfg = Create(dir.Path, AdminPassword.Create(From, From.AddHours(1)));
				cfg.ReadOnly = true;
				// Edited is cleared first so that the check below shows the dropped write did not
				// set it again.
				cfg.Edited = false;
				cfg.TempDirectory = "x";
				Assert.Equal(dir.Path, cfg.TempDirectory);
				Assert.False(cfg.Edited);
			}
		}
	}
}
