// Stand-in for the ECoS command station (not the device's code): the layout state it serves,
// read from a plain text file (layout.txt beside the executable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ECoS
{
	/// <summary>
	/// One object of the stand-in's layout: the station (1), an S88 module (100-999), a loco
	/// (1000-19999) or an accessory (20000-29999), with its attributes in file order.
	/// </summary>
	public class EcosObject
	{
		#region Felder

		private int m_ID;
		private List<string> m_Keys = new List<string>();
		private Dictionary<string, string> m_Values = new Dictionary<string, string>();

		#endregion

		public EcosObject(int id)
		{
			m_ID = id;
		}

		public int ID
		{
			get { return m_ID; }
		}

		public bool IsStation { get { return m_ID == 1; } }
		public bool IsS88 { get { return m_ID >= 100 && m_ID < 1000; } }
		public bool IsLoco { get { return m_ID >= 1000 && m_ID < 20000; } }
		public bool IsAccessory { get { return m_ID >= 20000 && m_ID < 30000; } }

		/// <summary>
		/// Attribute keys in file order: "name", "func[3]"; a flag such as "ECoS2" has a null value.
		/// </summary>
		public List<string> Keys
		{
			get { return m_Keys; }
		}

		public bool Has(string key)
		{
			return m_Values.ContainsKey(key);
		}

		public string Get(string key)
		{
			string value;
			return m_Values.TryGetValue(key, out value) ? value : null;
		}

		public void Set(string key, string value)
		{
			if (!m_Values.ContainsKey(key))
				m_Keys.Add(key);
			m_Values[key] = value;
		}

		/// <summary>
		/// The value line the station sends for one attribute: "1000 name[\"BR 218\"]",
		/// "1000 func[3,1]" (key "func[3]"), "1 ECoS2" (flag).
		/// </summary>
		public string Line(string key)
		{
			string value = Get(key);
			if (value == null)
				return string.Format("{0} {1}", m_ID, key);
			if (key.EndsWith("]"))
				return string.Format("{0} {1},{2}]", m_ID, key.Substring(0, key.Length - 1), value);
			return string.Format("{0} {1}[{2}]", m_ID, key, value);
		}

		/// <summary>
		/// Splits "speed[5]" into key "speed" and value "5", "func[3,1]" into "func[3]" and "1",
		/// "funcdesc[2,7,moment]" into "funcdesc[2]" and "7,moment", "name[\"a,b\"]" into "name"
		/// and "\"a,b\"" (quoted values stay whole), "ECoS2" into "ECoS2" and null.
		/// Returns false when "[" has no closing "]".
		/// </summary>
		public static bool SplitAttribute(string text, out string key, out string value)
		{
			int open = text.IndexOf('[');
			key = text;
			value = null;
			if (open < 0)
				return true;
			if (!text.EndsWith("]"))
				return false;

			key = text.Substring(0, open);
			value = text.Substring(open + 1, text.Length - open - 2);
			if (!value.StartsWith("\""))
			{
				int comma = value.IndexOf(',');
				if (comma > -1)
				{
					key = string.Format("{0}[{1}]", key, value.Substring(0, comma));
					value = value.Substring(comma + 1);
				}
			}
			return true;
		}
	}

	/// <summary>
	/// The objects of the stand-in's layout, in file order.
	/// </summary>
	public class Layout
	{
		/// <summary>
		/// The program asks funcdesc[0] .. funcdesc[16] of every loco it shows.
		/// </summary>
		private const int FunctionCount = 17;

		private List<EcosObject> m_Objects = new List<EcosObject>();

		/// <summary>
		/// Reads lines "id attribute[value]" (UTF-8, '#' starts a comment line). Every loco gets
		/// funcdesc[i] 0 and func[i] 0 for the functions the file leaves out.
		/// </summary>
		public Layout(string path)
		{
			int number = 0;
			foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
			{
				number++;
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;

				int space = line.IndexOf(' ');
				int id;
				string key, value;
				if (space < 0 || !int.TryParse(line.Substring(0, space), out id) ||
					!EcosObject.SplitAttribute(line.Substring(space + 1).Trim(), out key, out value))
				{
					throw new FormatException(string.Format("{0}:{1}: expected <id> <attribute>[<value>]: {2}", path, number, raw));
				}
				EcosObject obj = Find(id);
				if (obj == null)
				{
					obj = new EcosObject(id);
					m_Objects.Add(obj);
				}
				obj.Set(key, value);
			}

			foreach (EcosObject obj in m_Objects)
			{
				if (!obj.IsLoco)
					continue;
				for (int i = 0; i < FunctionCount; i++)
				{
					if (!obj.Has(string.Format("funcdesc[{0}]", i)))
						obj.Set(string.Format("funcdesc[{0}]", i), "0");
					if (!obj.Has(string.Format("func[{0}]", i)))
						obj.Set(string.Format("func[{0}]", i), "0");
				}
			}
		}

		public List<EcosObject> Objects
		{
			get { return m_Objects; }
		}

		public EcosObject Find(int id)
		{
			foreach (EcosObject obj in m_Objects)
			{
				if (obj.ID == id)
					return obj;
			}
			return null;
		}
	}
}
