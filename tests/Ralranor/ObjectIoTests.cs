/*
 * Exports objects to XML or the registry and imports them back through ObjectIo. ObjectIo reads
 * the properties marked with ObjectIoInfo, stores enums through their converter, encrypts marked
 * values with the transform it is given, and calls the notification hooks around each object. Lok
 * carries one property of each kind, and AssertRoundTrip checks what comes back. The tests share
 * the ObjectIo collection, so xUnit runs them one after another, and one of them changes the
 * thread culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Xml;
using Ralranor.Reflection;
using Ralranor.Security.Cryptography;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// The attribute makes ObjectIo store the values as the words from RichtungConverter rather
	/// than as numbers.
	/// </summary>
	[EnumConverter(typeof(RichtungConverter))]
	public enum Richtung { Vor = 1, Zurueck = 2 }

	public class RichtungConverter : IEnumConverter
	{
		/// <summary>
		/// Any text other than vor converts back to Zurueck.
		/// </summary>
		public string ConvertToString(object value) { return (Richtung)value == Richtung.Vor ? "vor" : "zurueck"; }
		public object ConvertFromString(string value) { return value == "vor" ? Richtung.Vor : Richtung.Zurueck; }
	}

	public class Lok : IObjectIoNotification
	{
		/// <summary>
		/// The hooks count here: one export or import of this object adds 2, one for the start and
		/// one for the end.
		/// </summary>
		public int Exports, Imports;
		[ObjectIoInfo("Name")] public string Name { get; set; }
		/// <summary>
		/// It is private yet still exported under Adresse, and AdresseWert gives the test access to
		/// it.
		/// </summary>
		[ObjectIoInfo("Adresse")] private int Adresse { get; set; }
		[ObjectIoInfo("Richtung")] public Richtung Richtung { get; set; }
		[ObjectIoInfo("Code", ObjectIoInfoAttribute.EncryptObject.Yes)] public string Code { get; set; }
		[ObjectIoInfo("Stopp", ObjectIoInfoAttribute.EncryptObject.Yes)] public Richtung Stopp { get; set; }
		/// <summary>
		/// The int array is written with a _count entry and one entry for each element.
		/// </summary>
		[ObjectIoInfo("Takte", typeof(int))] public int[] Takte { get; set; }
		/// <summary>
		/// The elements of the ArrayList are read back as Lok, the type named in the attribute.
		/// </summary>
		[ObjectIoInfo("Zug", typeof(Lok))] public ArrayList Zug { get; set; }
		/// <summary>
		/// Without the attribute it is neither written nor read, so AssertRoundTrip expects null.
		/// </summary>
		public string NichtExportiert { get; set; }

		public int AdresseWert { get { return Adresse; } set { Adresse = value; } }
		public void OnImportStart() { Imports++; }
		public void OnImportEnd() { Imports++; }
		public void OnExportStart() { Exports++; }
		public void OnExportEnd() { Exports++; }

		public static Lok Create()
		{
			Lok lok = new Lok { Name = "BR 218", AdresseWert = 218, Richtung = Richtung.Vor, Code = "geheim",
				Stopp = Richtung.Zurueck, Takte = new[] { 3, 5 }, NichtExportiert = "x" };
			lok.Zug = new ArrayList { new Lok { Name = "Wagen", Richtung = Richtung.Zurueck } };
			return lok;
		}

		public static void AssertRoundTrip(Lok lok)
		{
			Assert.Equal("BR 218", lok.Name);
			Assert.Equal(218, lok.AdresseWert);
			Assert.Equal(Richtung.Vor, lok.Richtung);
			Assert.Equal("geheim", lok.Code);
			Assert.Equal(Richtung.Zurueck, lok.Stopp);
			Assert.Equal(new[] { 3, 5 }, lok.Takte);
			Assert.Null(lok.NichtExportiert);
			// A value of 2 means OnImportStart and OnImportEnd each ran once on the imported
			// object.
			Assert.Equal(2, lok.Imports);
			Lok wagen = (Lok)Assert.Single(lok.Zug);
			Assert.Equal("Wagen", wagen.Name);
			Assert.Equal(Richtung.Zurueck, wagen.Richtung);
		}
	}

	/// <summary>
	/// Holds culture-sensitive double and DateTime values, both in plain and in encrypted form.
	/// </summary>
	public class Messung
	{
		[ObjectIoInfo("Wert")] public double Wert { get; set; }
		[ObjectIoInfo("Zeit")] public DateTime Zeit { get; set; }
		[ObjectIoInfo("WertGeheim", ObjectIoInfoAttribute.EncryptObject.Yes)] public double WertGeheim { get; set; }
		[ObjectIoInfo("ZeitGeheim", ObjectIoInfoAttribute.EncryptObject.Yes)] public DateTime ZeitGeheim { get; set; }
	}

	[Collection("ObjectIo")]
	public class ObjectIoTests
	{
		[Fact]
		public void ValuesWrittenUnderOneCultureAreReadUnderAnother()
		{
			DateTime zeit = new DateTime(2020, 1, 2, 3, 4, 5);
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Root");
			doc.AppendChild(root);
			// The culture is restored in finally, so other tests keep theirs.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// fi-FI writes "1,5" and the time as 03.04.05.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
				// The values are exported under fi-FI, which writes a decimal comma and a dotted
				// time, and read back under en-US; getting the same values shows that both the
				// plain and the encrypted values are stored independent of culture.
				new ObjectIo(new XmlExporter(doc, root), RC4Transform.CreateEncryptor("k")).Export(
					new Messung { Wert = 1.5, Zeit = zeit, WertGeheim = 2.5, ZeitGeheim = zeit }, "Messung");

				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				Messung messung = (Messung)new ObjectIo(new XmlImporter(root), RC4Transform.CreateDecryptor("k")).Import(typeof(Messung), "Messung");
				Assert.Equal(1.5, messung.Wert);
				Assert.Equal(zeit, messung.Zeit);
				Assert.Equal(2.5, messung.WertGeheim);
				Assert.Equal(zeit, messung.ZeitGeheim);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ExportAndImportXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Root");
			doc.AppendChild(root);
			new ObjectIo(new XmlExporter(doc, root), RC4Transform.CreateEncryptor("k")).Export(Lok.Create(), "Lok");

			XmlElement node = (XmlElement)root.FirstChild;
			// Richtung goes through the converter and Adresse is written as digits, while Code and
			// Stopp are encrypted, so neither plain text appears.
			Assert.Equal("vor", node.GetAttribute("Richtung"));
			Assert.Equal("218", node.GetAttribute("Adresse"));
			Assert.NotEqual("", node.GetAttribute("Code"));
			Assert.DoesNotContain("geheim", doc.OuterXml);
			Assert.NotEqual("zurueck", node.GetAttribute("Stopp"));
			// The int array becomes a child element that carries its element count.
			Assert.Equal("2", ((XmlElement)node["Takte"]).GetAttribute("_count"));

			Lok lok = (Lok)new ObjectIo(new XmlImporter(root), RC4Transform.CreateDecryptor("k")).Import(typeof(Lok), "Lok");
			Lok.AssertRoundTrip(lok);
		}

		[Fact]
		public void ExportAndImportRegistry()
		{
			string key = @"Software\TorraLorTests-" + Guid.NewGuid().ToString("N");
			try
			{
				new ObjectIo(new RegistryExporter(key), RC4Transform.CreateEncryptor("k")).Export(Lok.Create(), "Lok");
				// Reads the raw values under LocalMachine to check the layout: a converted enum,
				// an encrypted code, and a subkey for the array and one for the list.
				using (Microsoft.Win32.RegistryKey lokKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key + @"\Lok"))
				{
					Assert.Equal("vor", lokKey.GetValue("Richtung"));
					Assert.NotEqual("geheim", lokKey.GetValue("Code"));
					Assert.Equal(new[] { "takte", "zug" }, Sorted(lokKey.GetSubKeyNames()));	// Mono keeps key names in lower case
				}

				Lok lok = (Lok)new ObjectIo(new RegistryImporter(key), RC4Transform.CreateDecryptor("k")).Import(typeof(Lok), "Lok");
				Lok.AssertRoundTrip(lok);
			}
			finally
			{
				// With false, DeleteSubKeyTree does not throw when the export failed before the
				// key was created.
				Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false);
			}
		}

		[Fact]
		public void NullExporterRunsExportWithoutOutput()
		{
			Lok lok = Lok.Create();
			ObjectIo io = new ObjectIo(new NullExporter(), RC4Transform.CreateEncryptor("k"));
			io.Export(lok, "Lok");
			// NullExporter still walks the whole object graph, so the hooks of both the Lok and
			// its wagon run.
			Assert.Equal(2, lok.Exports);
			Assert.Equal(2, ((Lok)lok.Zug[0]).Exports);

			// The same dry run finds a list element of the wrong type.
			lok.Zug.Add("kein Wagen");
			// With AdvancedErrorChecking the list elements are checked against the declared type
			// Lok, so the string element makes the export throw.
			io.AdvancedErrorChecking = true;
			Assert.Throws<ObjectIoException>(() => io.Export(lok, "Lok"));
		}

		[Fact]
		public void EncryptionNeedsTransformAndImportSkipsUnknownNames()
		{
			// Without a transform an encrypted property is refused rather than written in plain text.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Root");
			// The encrypted Code cannot be written without a transform, and the next line checks
			// that nothing was written in plain text.
			Assert.Throws<ObjectIoException>(() => new ObjectIo(new XmlExporter(doc, root)).Export(Lok.Create(), "Lok"));
			Assert.DoesNotContain("geheim", root.OuterXml);

			// Unknown attributes and nodes are passed over; a missing node gives null; an array
			// node without its count is refused.
			doc.LoadXml("<Root><Lok Name='a' Fremd='x' Adresse='7'><Fremd /></Lok><Zug><Takte _i0='1' /></Zug></Root>");
			ObjectIo io = new ObjectIo(new XmlImporter(doc.DocumentElement));
			// Fremd is no property of Lok, so the attribute and the child node are skipped while
			// Name and Adresse still load.
			Lok lok = (Lok)io.Import(typeof(Lok), "Lok");
			Assert.Equal("a", lok.Name);
			Assert.Equal(7, lok.AdresseWert);
			Assert.Null(io.Import(typeof(Lok), "Fehlt"));
			// The Zug node holds a Takte element with _i0 but no _count, so importing the array
			// throws.
			Assert.Throws<ObjectIoException>(() => io.Import(typeof(Lok), "Zug"));
		}

		[Fact]
		public void EnumRootNullArrayElementAndMissingNodeComeBackAsExported()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Root");
			doc.AppendChild(root);
			AssertComeBack(new ObjectIo(new XmlExporter(doc, root), RC4Transform.CreateEncryptor("k")),
				new ObjectIo(new XmlImporter(root), RC4Transform.CreateDecryptor("k")));

			string key = @"Software\TorraLorTests-" + Guid.NewGuid().ToString("N");
			try
			{
				AssertComeBack(new ObjectIo(new RegistryExporter(key), RC4Transform.CreateEncryptor("k")),
					new ObjectIo(new RegistryImporter(key), RC4Transform.CreateDecryptor("k")));
			}
			finally
			{
				Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false);
			}
		}

		static void AssertComeBack(ObjectIo exporter, ObjectIo importer)
		{
			exporter.Export(Richtung.Zurueck, "Richtung");
			// The attribute form names Lok as the element type of the array, and the null element
			// has to come back as null.
			exporter.Export(new[] { new Lok { Name = "a" }, null }, new ObjectIoInfoAttribute("Loks", typeof(Lok)));

			Assert.Equal(Richtung.Zurueck, importer.Import(typeof(Richtung), "Richtung"));
			Lok[] loks = (Lok[])importer.Import(typeof(Lok[]), new ObjectIoInfoAttribute("Loks", typeof(Lok)));
			Assert.Equal("a", loks[0].Name);
			Assert.Null(loks[1]);
			// A name that was never exported gives null rather than an exception.
			Assert.Null(importer.Import(typeof(Lok), "Fehlt"));
		}

		static string[] Sorted(string[] names)
		{
			// Array.Sort sorts in place, and the same array is returned so it can be used inside
			// Assert.Equal.
			Array.Sort(names);
			return names;
		}
	}
}
