using System;
using System.Drawing;
using System.IO;
using Ralranor.Configuration;
using Ralranor.Log;
using Ralranor.Reflection;
using Ralranor.Security.Cryptography;
using Ralranor.Text.Html;

namespace RalranorExample
{
	/// <summary>
	/// Example: a daily rolling log, the hash of a file, an encrypted configuration and a small HTML
	/// table, written into the folder given on the command line (default: ./example-output).
	/// </summary>
	static class Program
	{
		/// <summary>Plain font and body attributes for the HTML builder.</summary>
		class HtmlConfiguration : IHtmlBuilderConfiguration
		{
			public string GetBodyAttributes() { return ""; }
			public string GetFontAttributes(string face, int size) { return "face=\"" + face + "\""; }
			public string GetFontAttributes(string face, int size, int argb)
			{
				return GetFontAttributes(face, size) + " color=\"#" + HtmlHelper.Convert(Color.FromArgb(argb)) + "\"";
			}
		}

		/// <summary>A configuration with one plain and one encrypted value.</summary>
		public class ExampleConfig : ConfigBase
		{
			private string m_Station = "";
			private string m_Secret = "";

			[ObjectIoInfo("Station")]
			public string Station { get { return m_Station; } set { m_Station = value; } }

			[ObjectIoInfo("Secret", ObjectIoInfoAttribute.EncryptObject.Yes)]
			public string Secret { get { return m_Secret; } set { m_Secret = value; } }

			public override int Version { get { return 1; } }
			public override string Name { get { return "Example"; } }
			public override string ReadableName { get { return "Example configuration"; } }
			protected override string Filename { get { return "example.config.xml"; } }
			public override void Invalidate() { }
			protected override bool OnConfigurationFileNotExisting() { return true; }
		}

		static void Main(string[] args)
		{
			string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "example-output");
			Directory.CreateDirectory(folder);

			// Daily rolling log: one file a day, the newest seven kept.
			LogRollingFile log = new LogRollingFile(Path.Combine(folder, "example"), LogLevel.Info, 7);
			log.Add(LogLevel.Info, "Example started", "RalranorExample");

			// Hash of a file.
			string file = Path.Combine(folder, "data.txt");
			File.WriteAllText(file, "TorraLor");
			using (FileStream stream = File.OpenRead(file))
			{
				string hash = BitConverter.ToString(new SHA256Algorithm().ComputeHash(stream));
				Console.WriteLine("SHA-256 of data.txt: " + hash);
				log.AddFormat(LogLevel.Info, "SHA-256 of {0}: {1}", "RalranorExample", file, hash);
			}

			// An encrypted configuration: saved, then loaded again.
			string configFile = Path.Combine(folder, "example.config.xml");
			ExampleConfig config = new ExampleConfig();
			config.Station = "127.0.0.1";
			config.Secret = "Stellwerk";
			config.Save(configFile);
			ExampleConfig loaded = (ExampleConfig)new ExampleConfig().Load(configFile);
			Console.WriteLine("Configuration: station {0}, secret {1} ({2} on disk)", loaded.Station, loaded.Secret,
				File.ReadAllText(configFile).Contains("Stellwerk") ? "plain" : "encrypted");

			// A small HTML table.
			HtmlDataTable table = new HtmlDataTable();
			table.Columns.Add("Lok", typeof(object));
			table.Columns.Add("Adresse", typeof(object));
			table.TableAttributes.border = new border(1);
			HtmlRowBuilder row = new HtmlRowBuilder();
			row.CreateRow(new TD(), "BR 218", "18");
			table.InsertRow(row);
			HtmlDocument document = new HtmlDocument();
			document.TitleOfDocument = "Loks";
			document.Add(new DataTableView(table));
			File.WriteAllText(Path.Combine(folder, "table.html"), document.ToHtml(new HtmlConfiguration()));
			Console.WriteLine("HTML table written to " + Path.Combine(folder, "table.html"));

			log.Add(LogLevel.Info, "Example finished", "RalranorExample");
			log.Close();
			Console.WriteLine("Log written to " + folder);
		}
	}
}
