using System;
using System.Collections;
using System.IO;
using System.Text;

namespace CalbeDor
{
	/// <summary>
	/// Summary description for INIFile.
	/// </summary>
	public class INIFile
	{
		private ArrayList m_Sections;
		private string m_Filename;
		private System.Text.Encoding m_Encoding;
		private bool m_BufferedMode;

		/// <summary>
		/// Has no filename, so the parameterless Save would fail until a file is given. It defaults
		/// to code page 1252 in buffered mode.
		/// </summary>
		public INIFile()
		{
			m_BufferedMode = true;
			m_Encoding = System.Text.Encoding.GetEncoding(1252);
		}

		/// <summary>
		/// Unbuffered by default: each SetKey saves immediately. The file is created if missing.
		/// </summary>
		public INIFile(string filename)
		{
			Load(filename, System.Text.Encoding.GetEncoding(1252), false);
		}

		public INIFile(string filename, bool bufferedMode)
		{
			Load(filename, System.Text.Encoding.GetEncoding(1252), bufferedMode);
		}

        public INIFile(string filename, Encoding encoding)
		{
			Load(filename, encoding, false);
		}

        public INIFile(string filename, Encoding encoding, bool bufferedMode)
		{
			Load(filename, encoding, bufferedMode);
		}

		public string Filename 
		{
			get
			{
				return m_Filename;
			}
		}

		public ArrayList Sections
		{
			get
			{
				if (m_Sections == null)
					m_Sections = new ArrayList();

				return m_Sections;
			}
		}

		public void Save()
		{
			Save(Filename);
		}

        public void Save(Encoding encoding)
		{
			Save(Filename, encoding);
		}

		public void Save(string filename)
		{
			Save(filename, m_Encoding);
		}

        public void Save(string filename, Encoding encoding)
		{
			// FileMode.Create truncates the existing file before writing.
			using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				SaveInternal(fs, encoding);
			}

		}

		public void Save(System.IO.Stream stream)
		{
			SaveInternal(stream, m_Encoding);
		}

		public void Save(System.IO.Stream stream, System.Text.Encoding encoding)
		{
			SaveInternal(stream, encoding);
		}

		/// <summary>
		/// Returns the first matching key of the first matching section. Duplicates later in the
		/// file are never read. A null section or key throws on Trim.
		/// </summary>
		public string GetKey(string section, string key, string defaultValue)
		{
			INISection iniSection=new INISection();
			INIKey iniKey=new INIKey();

			//TrimAllExtrenalSpaces the given strings
			section = section.Trim();
			key = key.Trim();

			//none of these sections may be of zero length
			if(section.Length==0 || key.Length==0)
				return defaultValue;

			//loop over all found sections, search for 
			//given one
			int i;
			for(i=0;i<Sections.Count;i++)
			{
				//is it the right one?
				iniSection=(INISection)Sections[i];
				if(iniSection.Name.ToUpper()==section.ToUpper())
					break;
			}

			if(i<Sections.Count)
			{
				//the section was found
				//search the key
				int j;
				for(j=0;j<iniSection.Keys.Count;j++)
				{
					//is it the right one?
					iniKey=(INIKey)iniSection.Keys[j];
					if(iniKey.Name.ToUpper()==key.ToUpper())
						break;
				}

				if(j<iniSection.Keys.Count)
				{
					//found it, so return the key
					return iniKey.Value;
				}

				//didn't find the key, so just return
				return defaultValue;
			}
			else
				//didn't find the section, so just return
				return defaultValue;
		}

		/// <summary>
		/// Returns the live key list, so changes by the caller alter the file contents. Returns
		/// null for empty input and an empty new list when the section is absent.
		/// </summary>
		public ArrayList GetKeyNames(string sectionName)
		{
			if (sectionName == null)
				return null;

			sectionName = sectionName.Trim();
			if (sectionName.Length == 0)
				return null;

			foreach (INISection section in Sections)
				if (section.Name.ToUpper() == sectionName.ToUpper())
					return section.Keys;

			return new ArrayList();
		}

		/// <summary>
		/// Returns false for null or blank names. Missing sections and keys are appended at the
		/// end, and the names are stored trimmed.
		/// </summary>
		public bool SetKey(string section, string key, string value)
		{
			INISection iniSection=new INISection();
			INIKey iniKey=new INIKey();

			if(section==null || key==null)
				return false;

			//TrimAllExtrenalSpaces the given strings
			section = section.Trim();
			key = key.Trim();

			//none of these sections may be of zero length
			if(section.Length==0 || key.Length==0)
				return false;

			//loop over all found sections, search for given one
			int i;
			for(i=0;i<Sections.Count;i++)
			{
				iniSection=(INISection)Sections[i];
				if(iniSection.Name.ToUpper()==section.ToUpper())
					break;
			}

			//did we find it?
			if(i==Sections.Count)
			{
				//didn't find it, so add it at the end
				iniSection=new INISection();
				iniSection.Name=section;
				Sections.Add(iniSection);
			}

			//search for the key
			int j;
			for(j=0;j<iniSection.Keys.Count;j++)
			{
				iniKey=(INIKey)iniSection.Keys[j];
				if(iniKey.Name.ToUpper()==key.ToUpper())
					break;
			}

			//did we find it?
			if(j==iniSection.Keys.Count)
			{
				//didn't find it, so create it at the end
				iniKey=new INIKey();
				iniKey.Name=key;
				iniSection.Keys.Add(iniKey);
			}

			//set the value
			iniKey.Value=value;

			if(!m_BufferedMode)
				Save();

			return true;
		}

		/// <summary>
		/// Replaces all sections. A bracketed line needs a name of at least one character, such as
		/// "[A]"; "[]" is not a section and is skipped. Keys before the first
		/// section and lines with no name before "=" are dropped; only the first "=" splits, so
		/// values may contain "=".
		/// </summary>
		protected virtual void LoadInternal(System.IO.Stream stream, System.Text.Encoding encoding, bool bufferedMode)
		{
			Sections.Clear();
			m_Encoding = encoding;
			m_BufferedMode = bufferedMode;
			using (StreamReader sr = new StreamReader(stream, encoding))
			{
				//go through every line of the file
				string currentLine;
				int pos;
				INISection currentSection=null;
				while((currentLine=sr.ReadLine())!=null)
				{
					//trim blanks from start and end
					currentLine=currentLine.Trim();

					if(currentLine.Length>2 && currentLine[0]=='[' 
						&& currentLine[currentLine.Length-1]==']')
					{
						//it is a new section, so create it and add it
						currentSection=new INISection();
						currentSection.Name=currentLine.Substring(1, currentLine.Length-2);
						Sections.Add(currentSection);
					}
					else
					{
						//it is no new Section, it could be a new key and value, so find 
						//the "=" that sould be in between
						pos=currentLine.IndexOf('=', 0, currentLine.Length);
						if(pos>0 && currentSection!=null)
						{
							INIKey currentKey=new INIKey();
							currentKey.Name=currentLine.Substring(0, pos).Trim();
							// For example, "Port = 15471 " gives name "Port" and value "15471".
							currentKey.Value=currentLine.Substring(pos+1, currentLine.Length-pos-1).Trim();
							currentSection.Keys.Add(currentKey);
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposing the writer also closes the given stream.
		/// </summary>
		protected virtual void SaveInternal(System.IO.Stream stream, System.Text.Encoding encoding)
		{
			using (StreamWriter sw = new StreamWriter(stream, encoding))
			{
				int iSection, iKey;
				//go through all sections
				INISection currentSection=new INISection();
				INIKey currentKey=new INIKey();
				for(iSection=0;iSection<Sections.Count;iSection++)
				{
					//form the right string and write it in
					currentSection=(INISection)Sections[iSection];
					// A blank line separates sections, with none before the first.
					if(iSection>0)
						sw.WriteLine();
					sw.WriteLine('['+currentSection.Name+']');

					//now go through all Keys...and do the same
					for(iKey=0;iKey<currentSection.Keys.Count;iKey++)
					{
						currentKey=(INIKey)currentSection.Keys[iKey];
						sw.WriteLine(currentKey.Name+'='+currentKey.Value);
					}
				}
				sw.Flush();
			}
		}

        private void Load(string filename, Encoding encoding, bool bufferedMode)
		{
			m_Filename=filename;

			// OpenOrCreate with read-only access.
			using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read))
				LoadInternal(fs, encoding, bufferedMode);
		}
	}	
}
