/*
 * A named section of an INI file that holds its INIKey entries in order; Keys is created on first
 * read, so INIFile can add to it directly.
 */
using System.Collections;

namespace CalbeDor
{
	/// <summary>
	/// Summary description for INISection.
	/// </summary>
	public class INISection
	{
		string m_Name;
		ArrayList m_Keys;

		public INISection()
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

		public ArrayList Keys
		{
			get
			{
				if (m_Keys == null)
					m_Keys = new ArrayList();

				return m_Keys;
			}
		}
	}
}
