/*
 * A name and value pair that INIFile reads from, and writes back as, one "Name=Value" line of a
 * section.
 */
namespace CalbeDor
{
	/// <summary>
	/// Summary description for INIKey.
	/// </summary>
	public class INIKey
	{
		string m_Name;
		string m_Value;

		public INIKey()
		{
		}

		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public string Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}
	}
}
