using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Ralranor.Reflection
{
	/// <summary>
	/// Abbildung eines Typs für ObjectIo: die mit ObjectIoInfo markierten Eigenschaften,
	/// deren Klassen, die Benachrichtigung und der Konstruktor.
	/// </summary>
	public class ObjectMap
	{
		private PropertyInfo[]				m_PropertyInfo;
		private ObjectIoInfoAttribute[]		m_PropertyIoInfo;
		private ObjectHelper.ObjectClass[]	m_PropertyClass;
		private bool						m_IoNotification;
		private ConstructorInfo				m_ConstructorInfo;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="type">Abzubildender Typ</param>
		public ObjectMap(Type type)
		{
			ArrayList properties = new ArrayList();
			ArrayList names = new ArrayList();
			// Each type of the hierarchy is read on its own, so private properties of base
			// classes (ConfigBase.FileVersion) are mapped too; a property redeclared further down
			// is taken once, from the most derived type.
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (PropertyInfo property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (ObjectHelper.GetObjectIoInfo(property) != null && !names.Contains(property.Name))
					{
						properties.Add(property);
						names.Add(property.Name);
					}
				}
			}

			m_PropertyInfo = (PropertyInfo[])properties.ToArray(typeof(PropertyInfo));
			m_PropertyIoInfo = new ObjectIoInfoAttribute[m_PropertyInfo.Length];
			m_PropertyClass = new ObjectHelper.ObjectClass[m_PropertyInfo.Length];
			for (int ndx=0; ndx<m_PropertyInfo.Length; ndx++)
			{
				m_PropertyIoInfo[ndx] = ObjectHelper.GetObjectIoInfo(m_PropertyInfo[ndx]);
				m_PropertyClass[ndx] = ObjectHelper.GetObjectClass(m_PropertyInfo[ndx]);
			}

			m_IoNotification = ObjectHelper.ImplementsInterface(type, typeof(IObjectIoNotification));
			// Null when the type has no parameterless constructor (arrays); only import of
			// objects and lists calls it.
			m_ConstructorInfo = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		}

		/// <summary>
		/// Anzahl der abgebildeten Eigenschaften
		/// </summary>
		public int PropertyCount
		{
			get {return m_PropertyInfo.Length;}
		}

		/// <summary>
		/// Eigenschaften
		/// </summary>
		public PropertyInfo[] PropertyInfo
		{
			get {return m_PropertyInfo;}
		}

		/// <summary>
		/// ObjectIoInfo der Eigenschaften (gleicher Index)
		/// </summary>
		public ObjectIoInfoAttribute[] PropertyIoInfo
		{
			get {return m_PropertyIoInfo;}
		}

		/// <summary>
		/// Objektklassen der Eigenschaften (gleicher Index)
		/// </summary>
		public ObjectHelper.ObjectClass[] PropertyClass
		{
			get {return m_PropertyClass;}
		}

		/// <summary>
		/// Typ implementiert IObjectIoNotification
		/// </summary>
		public bool IoNotification
		{
			get {return m_IoNotification;}
		}

		/// <summary>
		/// Parameterloser Konstruktor
		/// </summary>
		public ConstructorInfo ConstructorInfo
		{
			get {return m_ConstructorInfo;}
		}

		/// <summary>
		/// Index der Eigenschaft mit dem angegebenen I/O-Namen
		/// </summary>
		/// <param name="ioName">Name aus ObjectIoInfo</param>
		/// <returns>Index, oder -1 wenn nicht vorhanden</returns>
		public int GetPropertyIndexByIoName(string ioName)
		{
			// Case is ignored, as for registry key names (Mono's registry hands sub key names
			// back in lower case).
			for (int ndx=0; ndx<m_PropertyIoInfo.Length; ndx++)
				if (string.Compare(m_PropertyIoInfo[ndx].Name, ioName, true, CultureInfo.InvariantCulture) == 0)
					return ndx;
			return -1;
		}
	}
}
