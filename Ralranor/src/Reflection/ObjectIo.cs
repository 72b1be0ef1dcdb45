/*
 * Writes an object graph to an exporter and rebuilds it from an importer by reflection. Each type
 * is classified with ObjectHelper.GetObjectClass and sent to a handler for simple values, enum
 * converters, arrays, lists or nested objects. Simple values become named attributes. Arrays,
 * lists and other objects become nested nodes whose properties come from a cached ObjectMap, and
 * collection elements are named "_i0", "_i1", … next to a "_count" attribute. The constructor
 * chosen decides whether the instance exports or imports, and only the two-argument constructors
 * create the CryptoHelper that encrypted properties need. Unexpected exceptions are wrapped in
 * ObjectIoException with a method tag, while an ObjectIoException is rethrown as is.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Globalization;

using Ralranor.Security.Cryptography;

namespace Ralranor.Reflection
{
	/// <summary>
	/// Import- und Export-Funktion eines Objekts in beliebige Ziele.
	/// </summary>
	public class ObjectIo
	{
		/// <summary>
		/// Attribute written on every array or list node, holding the number of slots. Import reads
		/// it before any element so it can size the array or know how many "_iN" entries to fetch.
		/// </summary>
		private const string ControlAttributeCount = "_count";
		/// <summary>
		/// The same pattern is used by ToString on export and ParseExact on import, so both sides
		/// must agree on it exactly. It has no fractional seconds, so milliseconds are dropped in a
		/// round trip.
		/// </summary>
		private const string DateTimeFormat = "dd.MM.yyyy-HH:mm:ss";

		/// <summary>
		/// Set only by the exporter constructors; an import-side instance leaves it null.
		/// </summary>
		private ObjectExporterBase	m_Exporter;
		/// <summary>
		/// Set only by the importer constructors. Calling Import on an export instance therefore
		/// reaches a null importer, and the resulting exception comes back wrapped as "Unerwartete
		/// Ausnahme".
		/// </summary>
		private ObjectImporterBase	m_Importer;
		/// <summary>
		/// Stays null with the one-argument constructors. ExportSimpleEncrypt and
		/// ImportSimpleDecrypt test for null and throw "Unbekannte Transformation". The
		/// enum-converter paths use it without that test, so there a missing helper surfaces as the
		/// wrapped unexpected exception.
		/// </summary>
		private	CryptoHelper		m_CryptoHelper;

		/// <summary>
		/// False unless set. When true, ExportArray and ExportIList compare each non-null element's
		/// exact runtime type with ArrayType, so an element of a derived type fails the check;
		/// import does not read this flag.
		/// </summary>
		private bool				m_AdvancedErrorChecking;
		/// <summary>
		/// Filled lazily by DefaultCulture; keep using it through that property so it is never read
		/// while still null.
		/// </summary>
		private CultureInfo			m_DefaultCulture;

		/// <summary>
		/// Verwendung des internen ObjectExporter zum Schreiben des Objekts.
		/// </summary>
		/// <param name="exporter">Verwendeter Exporter</param>
		public ObjectIo(ObjectExporterBase exporter)
		{
			// Export-only instance with no crypto helper, so any property that resolves to
			// encryption makes export throw.
			m_Exporter = exporter;
		}

		/// <summary>
		/// Verwendung des internen ObjectExporter zum Schreiben des Objekts.
		/// </summary>
		/// <param name="exporter">Verwendeter Exporter</param>
		/// <param name="cryptoTransform">Transform (Engryptor) für zu verschlüsselnde Objekte</param>
		public ObjectIo(ObjectExporterBase exporter, ICryptoTransform cryptoTransform)
		{
			m_Exporter = exporter;
			// The encryptor array lists the caller's transform first and a Base64 encoder second.
			// The encrypted text is then expected to be Base64 and fit in an attribute value.
			m_CryptoHelper = new CryptoHelper();
			m_CryptoHelper.EncryptTransformer = new ICryptoTransform[]{cryptoTransform,Base64Transform.CreateEncryptor()};
		}

		/// <summary>
		/// Verwendung des internen ObjectImporter zum Lesen eines Objekts.
		/// </summary>
		/// <param name="importer">Verwendeter Importer</param>
		public ObjectIo(ObjectImporterBase importer)
		{
			// Import-only instance without a crypto helper, so encrypted properties cannot be read
			// back.
			m_Importer = importer;
		}

		/// <summary>
		/// Verwendung des internen ObjectImporter zum Lesen eines Objekts.
		/// </summary>
		/// <param name="importer">Verwendeter Importer</param>
		/// <param name="cryptoTransform">Transform (Dekryptor) für zu entschlüsselnde Objekte</param>
		public ObjectIo(ObjectImporterBase importer, ICryptoTransform cryptoTransform)
		{
			m_Importer = importer;
			m_CryptoHelper = new CryptoHelper();
			// Mirror of the exporter chain: Base64 decoding is listed first and the caller's
			// transform second, undoing the export order.
			m_CryptoHelper.DecryptTransformer = new ICryptoTransform[]{Base64Transform.CreateDecryptor(),cryptoTransform};
		}

		/// <summary>
		/// Bestimmt ob fehlerhafte Arrays oder Listen erkannt und eine Ausnahme erzeugt werden.
		/// </summary>
		public bool									AdvancedErrorChecking
		{
			get {return m_AdvancedErrorChecking;}
			set {m_AdvancedErrorChecking = value;}
		}

		/// <summary>
		/// Exportiert ein Objekt und alle im Objektbaum enthaltenen Objekte in einen XML-Stream.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		public void Export(object obj, string name)
		{
			// Uses an attribute built from the name alone. Roots that need ArrayType and
			// ArrayClass, such as arrays and lists, should use the overload that takes a full
			// ObjectIoInfoAttribute.
			try
			{
				ExportStart(obj,new ObjectIoInfoAttribute(name));
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.Export", ex);
			}
		}

		/// <summary>
		/// Exportiert ein Objekt und alle im Objektbaum enthaltenen Objekte in einen XML-Stream.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="objIoInfo"></param>
		public void Export(object obj, ObjectIoInfoAttribute objIoInfo)
		{
			try
			{
				// ExportStart already wraps its own failures, so this outer wrap mostly matters
				// for exceptions raised before it runs.
				ExportStart(obj,objIoInfo);
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.Export", ex);
			}
		}

		/// <summary>
		/// Importiert ein Objekt und alle im Objektbaum enthaltenen Objekte aus einem XML-Stream.
		/// </summary>
		/// <param name="objType"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public object Import(Type objType, string name)
		{
			try
			{
				// The requested type, not the stored data, decides how the root is read; a type
				// mismatch shows up as a parse or constructor failure.
				return ImportStart(objType,new ObjectIoInfoAttribute(name));
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.Import", ex);
			}
		}

		/// <summary>
		/// Importiert ein Objekt und alle im Objektbaum enthaltenen Objekte aus einem XML-Stream.
		/// </summary>
		/// <param name="objType"></param>
		/// <param name="objIoInfo"></param>
		/// <returns></returns>
		public object Import(Type objType, ObjectIoInfoAttribute objIoInfo)
		{
			try
			{
				// Array roots are read using objIoInfo.ArrayType and ArrayClass, so these must
				// match what was used for export.
				return ImportStart(objType,objIoInfo);
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.Import", ex);
			}
		}

		/// <summary>
		/// Frühzeitige Erzeugung der ObjectMap eines Objekts für den ObjectIo-Ablauf vorziehen.
		/// </summary>
		/// <param name="type"></param>
		public static void AddObjectMap(Type type)
		{
			// Builds the map now and caches it in the shared table, so the reflection cost is not
			// paid during the first export or import. Calling it again for the same type only does
			// a lookup.
			GetObjectMap(type);
		}

		//----------------------------------------------------------------------------
		//	ExportProperties
		//
		private void ExportProperties(object obj, ObjectMap map, bool forceEncryption)
		{
			object value;
			// Properties are visited in the map's order. A null value writes nothing, so on import
			// that property keeps whatever the parameterless constructor gave it.
			for (int ndx=0; ndx<map.PropertyCount; ndx++)
			{
				value = map.PropertyInfo[ndx].GetValue(obj,null);
				if (value!=null)
				{
					// A property is encrypted when it is marked Yes, or when an enclosing node
					// forced encryption and the property is not Forbidden. Import uses the same
					// rule, so both sides must see the same attribute settings.
					bool encrypt = (map.PropertyIoInfo[ndx].Encrypted==ObjectIoInfoAttribute.EncryptObject.Yes) ||
						(forceEncryption && map.PropertyIoInfo[ndx].Encrypted!=ObjectIoInfoAttribute.EncryptObject.Forbidden);

					// Simple and enum-converter values go out as attributes of the current node,
					// while arrays, lists and nested objects become child nodes. ImportProperties
					// relies on this split: it reads attributes in one pass and nodes in a second.
					switch (map.PropertyClass[ndx])
					{
						case ObjectHelper.ObjectClass.Primitive:
						case ObjectHelper.ObjectClass.String:
						case ObjectHelper.ObjectClass.Decimal:
						case ObjectHelper.ObjectClass.DateTime:
						case ObjectHelper.ObjectClass.TimeSpan:
						case ObjectHelper.ObjectClass.IConvertible:
							if (encrypt)
								ExportSimpleEncrypt(map.PropertyClass[ndx],value,map.PropertyIoInfo[ndx].Name);
							else
								ExportSimple(map.PropertyClass[ndx],value,map.PropertyIoInfo[ndx].Name);
							break;
						case ObjectHelper.ObjectClass.IEnumConverter:
							// The PropertyInfo is passed so that an EnumConverterAttribute on the
							// property wins over one on the property's type.
							ExportIEnumConverter(value,map.PropertyIoInfo[ndx].Name,map.PropertyInfo[ndx],encrypt);
							break;
						case ObjectHelper.ObjectClass.Array:
							// The property's own ObjectIoInfoAttribute carries the element type
							// and element class that ExportArray requires.
							ExportArray(value,map.PropertyIoInfo[ndx],encrypt);
							break;
						case ObjectHelper.ObjectClass.IList:
							ExportIList(value,map.PropertyIoInfo[ndx],encrypt);
							break;
						case ObjectHelper.ObjectClass.Unknown:
							// A nested object gets its own node named after the property and is
							// walked recursively with the same encryption flag.
							ExportUnknown(value,map.PropertyIoInfo[ndx].Name,encrypt);
							break;
					}
				}
			}
		}

		//----------------------------------------------------------------------------
		//	ImportProperties
		//
		private void ImportProperties(object obj, ObjectMap map, bool forceDecryption)
		{
			// Fills an already constructed object from the current importer node. Attribute and
			// child-node names are looked up by IO name, and a name the map does not know (index
			// below zero) is skipped. That includes "_count" and "_iN" on collection nodes, unless
			// the map itself defines such a name.
			string[] names;
			string[] values;
			int count,ndx;

			///////////////////////////////////////////////////////////////////////////////////
			// Attribute

			count = m_Importer.GetAttributes(out names,out values);
			for (ndx=0; ndx<count; ndx++)
			{
				int propertyIndex = map.GetPropertyIndexByIoName(names[ndx]);
				if (propertyIndex>=0)
				{
					bool decrypt = (map.PropertyIoInfo[propertyIndex].Encrypted==ObjectIoInfoAttribute.EncryptObject.Yes) ||
						(forceDecryption && map.PropertyIoInfo[propertyIndex].Encrypted!=ObjectIoInfoAttribute.EncryptObject.Forbidden);
					PropertyInfo propertyInfo = map.PropertyInfo[propertyIndex];
					switch (map.PropertyClass[propertyIndex])
					{
						case ObjectHelper.ObjectClass.Primitive:
						case ObjectHelper.ObjectClass.String:
						case ObjectHelper.ObjectClass.Decimal:
						case ObjectHelper.ObjectClass.DateTime:
						case ObjectHelper.ObjectClass.TimeSpan:
						case ObjectHelper.ObjectClass.IConvertible:
							if (decrypt)
								propertyInfo.SetValue(obj,ImportSimpleDecrypt(map.PropertyClass[propertyIndex],propertyInfo.PropertyType,values[ndx]),null);
							else
								propertyInfo.SetValue(obj,ImportSimple(map.PropertyClass[propertyIndex],propertyInfo.PropertyType,values[ndx]),null);
							break;
						case ObjectHelper.ObjectClass.IEnumConverter:
							// Same lookup order as on export: the property's converter attribute
							// first, then the type's.
							propertyInfo.SetValue(obj,ImportIEnumConverter(propertyInfo.PropertyType,propertyInfo,values[ndx],decrypt),null);
							break;
					}
				}
			}

			///////////////////////////////////////////////////////////////////////////////////
			// Items

			string[] subNames;
			int subCount,subNdx;
			// Node pass: only array, list and nested-object properties are handled here. Each
			// import helper enters the child node by name itself, so these calls must run while
			// the parent node is still current.
			subCount = m_Importer.GetNodes(out subNames);
			for (subNdx=0; subNdx<subCount; subNdx++)
			{
				int propertyIndex = map.GetPropertyIndexByIoName(subNames[subNdx]);
				if (propertyIndex>=0)
				{
					bool decrypt = (map.PropertyIoInfo[propertyIndex].Encrypted==ObjectIoInfoAttribute.EncryptObject.Yes) ||
						(forceDecryption && map.PropertyIoInfo[propertyIndex].Encrypted!=ObjectIoInfoAttribute.EncryptObject.Forbidden);
					PropertyInfo propertyInfo = map.PropertyInfo[propertyIndex];
					switch (map.PropertyClass[propertyIndex])
					{
						case ObjectHelper.ObjectClass.Array:
							propertyInfo.SetValue(obj,ImportArray(map.PropertyIoInfo[propertyIndex],decrypt),null);
							break;
						case ObjectHelper.ObjectClass.IList:
							propertyInfo.SetValue(obj,ImportIList(propertyInfo.PropertyType,map.PropertyIoInfo[propertyIndex],decrypt),null);
							break;
						case ObjectHelper.ObjectClass.Unknown:
							// If the importer cannot enter the node, ImportUnknown returns null
							// and the property is set to null.
							propertyInfo.SetValue(obj,ImportUnknown(propertyInfo.PropertyType,map.PropertyIoInfo[propertyIndex].Name,decrypt),null);
							break;
					}
				}
			}
		}

		//----------------------------------------------------------------------------
		//	ExportStart
		//
		private void ExportStart(object obj, ObjectIoInfoAttribute objIoInfo)
		{
			try
			{
				ObjectHelper.ObjectClass objClass;
				// Root objects are never encrypted; encryption only starts at properties marked
				// Yes, which then force it on their children.
				objClass = ObjectHelper.GetObjectClass(obj.GetType());

				switch (objClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
					case ObjectHelper.ObjectClass.String:
					case ObjectHelper.ObjectClass.Decimal:
					case ObjectHelper.ObjectClass.DateTime:
					case ObjectHelper.ObjectClass.TimeSpan:
					case ObjectHelper.ObjectClass.IConvertible:
						// A root DateTime equal to DateTime.MinValue writes no attribute at all;
						// importing that name later gives null.
						ExportSimple(objClass,obj,objIoInfo.Name);
						break;
					case ObjectHelper.ObjectClass.IEnumConverter:
						// No PropertyInfo exists for a root, so only an EnumConverterAttribute on
						// the value's type can be used; without one, nothing is written.
						ExportIEnumConverter(obj,objIoInfo.Name,null,false);
						break;
					case ObjectHelper.ObjectClass.Array:
						ExportArray(obj,objIoInfo,false);
						break;
					case ObjectHelper.ObjectClass.IList:
						ExportIList(obj,objIoInfo,false);
						break;
					case ObjectHelper.ObjectClass.Unknown:
						ExportUnknown(obj,objIoInfo.Name,false);
						break;
				}
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportObject", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportSimple
		//
		private void ExportSimple(ObjectHelper.ObjectClass objClass, object obj, string objName)
		{
			try
			{
				// Converts a value to its attribute text using the same culture and format rules
				// that ImportSimple parses back.
				switch (objClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
						// Written with the fixed en-US culture, as import parses a double or single,
						// so for example 1.5 is always written as "1.5".
						m_Exporter.AddAttribute(objName,Convert.ToString(obj,DefaultCulture));
						break;
					case ObjectHelper.ObjectClass.String:
						// Strings are written as they are. A string property holding null never
						// reaches this point because ExportProperties skips nulls.
						m_Exporter.AddAttribute(objName,(string)obj);
						break;
					case ObjectHelper.ObjectClass.Decimal:
						// Decimal uses en-US, matching Decimal.Parse with DefaultCulture on
						// import.
						m_Exporter.AddAttribute(objName,((decimal)obj).ToString(DefaultCulture));
						break;
					case ObjectHelper.ObjectClass.DateTime:
						DateTime dateTime;
						dateTime = (DateTime)obj;
						// DateTime.MinValue is left out. On import the property keeps its default,
						// which for DateTime is MinValue, so the value still round-trips.
						if (dateTime != DateTime.MinValue)
							m_Exporter.AddAttribute(objName,dateTime.ToString(DateTimeFormat,DefaultCulture));
						break;
					case ObjectHelper.ObjectClass.TimeSpan:
						TimeSpan timeSpan;
						timeSpan = (TimeSpan)obj;
						// Stored as the raw tick count, e.g. 1.5 seconds becomes "15000000", and
						// import rebuilds it with new TimeSpan(Int64.Parse(…)).
						m_Exporter.AddAttribute(objName,timeSpan.Ticks.ToString());
						break;
					case ObjectHelper.ObjectClass.IEnumConverter:
						EnumConverterAttribute enumConverterAttribute;
						enumConverterAttribute = ObjectHelper.GetAttributeFromType(obj.GetType(),typeof(EnumConverterAttribute)) as EnumConverterAttribute;
						if (enumConverterAttribute != null)
							m_Exporter.AddAttribute(objName,enumConverterAttribute.Converter.ConvertToString(obj));
						break;
					case ObjectHelper.ObjectClass.IConvertible:
						// Other IConvertible types are turned into a string by Convert.ChangeType
						// with en-US. Import calls ChangeType back from string to the property
						// type.
						m_Exporter.AddAttribute(objName,Convert.ChangeType(obj,typeof(string),DefaultCulture).ToString());
						break;
				}
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportSimple", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportSimpleEncrypt
		//
		private void ExportSimpleEncrypt(ObjectHelper.ObjectClass objClass, object obj, string objName)
		{
			// This test runs before the try so the caller gets the specific message. A missing
			// helper here means the instance was built without a transform.
			if (m_CryptoHelper==null)
				throw new ObjectIoException("Unbekannte Transformation","ObjectIo.ExportSimpleEncrypt");

			try
			{
				switch (objClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
						// Each branch builds the same text ExportSimple would write and then
						// encrypts it. ImportSimpleDecrypt must decrypt before parsing.
						m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(Convert.ToString(obj,DefaultCulture)));
						break;
					case ObjectHelper.ObjectClass.String:
						m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString((string)obj));
						break;
					case ObjectHelper.ObjectClass.Decimal:
						m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(((decimal)obj).ToString(DefaultCulture)));
						break;
					case ObjectHelper.ObjectClass.DateTime:
						DateTime dateTime;
						dateTime = (DateTime)obj;
						// A DateTime.MinValue is left out here as well, so the encrypted and plain
						// paths treat it the same.
						if (dateTime != DateTime.MinValue)
							m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(dateTime.ToString(DateTimeFormat,DefaultCulture)));
						break;
					case ObjectHelper.ObjectClass.TimeSpan:
						TimeSpan timeSpan;
						timeSpan = (TimeSpan)obj;
						// Unlike ExportSimple, a zero TimeSpan writes no attribute. A property
						// then keeps its default of zero, and a TimeSpan array slot read as null
						// is stored as zero by Array.SetValue.
						if (timeSpan.Ticks!=0)
							m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(timeSpan.Ticks.ToString()));
						break;
					case ObjectHelper.ObjectClass.IConvertible:
						m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(Convert.ChangeType(obj,typeof(string),DefaultCulture).ToString()));
						break;
				}
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportSimpleEncrypt", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportIEnumConverter
		//
		private void ExportIEnumConverter(object obj, string objName, PropertyInfo propertyInfo, bool forceEncryption)
		{
			try
			{
				// A property-level converter attribute has priority over the type-level one.
				// Import uses the same order, so both sides pick the same converter.
				EnumConverterAttribute enumConverterAttribute = null;
				if (propertyInfo!=null)
					enumConverterAttribute = ObjectHelper.GetAttributeFromProperty(propertyInfo,typeof(EnumConverterAttribute)) as EnumConverterAttribute;
				if (enumConverterAttribute==null)
					enumConverterAttribute = ObjectHelper.GetAttributeFromType(obj.GetType(),typeof(EnumConverterAttribute)) as EnumConverterAttribute;
				// With no converter attribute on either the property or the type, the value is
				// silently left out.
				if (enumConverterAttribute!=null)
				{
					if (forceEncryption)
						m_Exporter.AddAttribute(objName,m_CryptoHelper.EncryptString(enumConverterAttribute.Converter.ConvertToString(obj)));
					else
						m_Exporter.AddAttribute(objName,enumConverterAttribute.Converter.ConvertToString(obj));
				}
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportExportIEnumConverter", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportUnknown
		//
		private void ExportUnknown(object obj, string objName, bool forceEncryption)
		{
			try
			{
				// The node must be opened before any property is written and closed after;
				// CreateNode and CloseNode have to stay paired so later siblings land in the
				// parent node.
				m_Exporter.CreateNode(objName);
				ObjectMap map;
				map = GetObjectMap(obj.GetType());
				// IoNotification comes from the map, and the cast assumes the object implements
				// IObjectIoNotification. The start and end callbacks bracket the property export.
				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportStart();
				ExportProperties(obj,map,forceEncryption);
				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportEnd();
				m_Exporter.CloseNode();
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportUnknown", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportArray
		//
		private void ExportArray(object obj, ObjectIoInfoAttribute objIoInfo, bool forceEncryption)
		{
			try
			{
				// Arrays need the element type and element class from the attribute, so a
				// name-only attribute fails here.
				if (objIoInfo.ArrayType == null)
					throw new ObjectIoException("Fehlender Array-Typ","ObjectIo.ExportArray");

				Array arr;
				arr = obj as Array;
				if (arr==null)
					throw new ObjectIoException("Fehler beim Array-Cast","ObjectIo.ExportArray");

				// Elements that are themselves arrays or lists are rejected. Only a single level
				// of collection is supported.
				if( (objIoInfo.ArrayClass==ObjectHelper.ObjectClass.Array) ||  // mehrdimensional nicht möglich
					(objIoInfo.ArrayClass==ObjectHelper.ObjectClass.IList)   ) // mehrdimensional nicht möglich
					throw new ObjectIoException("Export mehrdimensionaler Arrays nicht unterstützt","ObjectIo.ExportArray");

				int lowerBound,upperBound;
				// Only dimension 0 is read. Element names count from the lower bound, so bounds
				// 5..7 give "_count" 3 and names "_i0" to "_i2". Import always creates a
				// zero-based array.
				lowerBound = arr.GetLowerBound(0);
				upperBound = arr.GetUpperBound(0);

				// This runs over all elements before the node is created, so a type failure leaves
				// no partial node behind.
				if (m_AdvancedErrorChecking)
				{
					for (int ndx=lowerBound; ndx<=upperBound; ndx++)
					{
						object value;
						value = arr.GetValue(ndx);
						if (value!= null && value.GetType()!=objIoInfo.ArrayType)
							throw new ObjectIoException("Falscher Array-Typ","ObjectIo.ExportArray");
					}
				}

				m_Exporter.CreateNode(objIoInfo.Name);
				ObjectMap map;
				// The map of the collection's own runtime type supplies any properties of the
				// collection object itself. These are written before the count and elements.
				map = GetObjectMap(obj.GetType());
				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportStart();
				ExportProperties(obj,map,forceEncryption);

				// Control-Attribute (Anzahl Elemente)
				m_Exporter.AddAttribute(ControlAttributeCount,(upperBound-lowerBound+1).ToString());

				switch (objIoInfo.ArrayClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
					case ObjectHelper.ObjectClass.String:
					case ObjectHelper.ObjectClass.Decimal:
					case ObjectHelper.ObjectClass.DateTime:
					case ObjectHelper.ObjectClass.TimeSpan:
					case ObjectHelper.ObjectClass.IConvertible:
						for (int ndx=lowerBound; ndx<=upperBound; ndx++)
						{
							object value;
							value = arr.GetValue(ndx);
							if (value!=null)
							{
								// Elements follow only the collection's encryption flag. There is
								// no per-element attribute to mark an element Yes or Forbidden.
								if (forceEncryption)
									ExportSimpleEncrypt(objIoInfo.ArrayClass,value,"_i"+(ndx-lowerBound).ToString());
								else
									ExportSimple(objIoInfo.ArrayClass,value,"_i"+(ndx-lowerBound).ToString());
							}
						}
						break;
					case ObjectHelper.ObjectClass.IEnumConverter:
						for (int ndx=lowerBound; ndx<=upperBound; ndx++)
						{
							object value;
							value = arr.GetValue(ndx);
							if (value!=null)
								ExportIEnumConverter(value,"_i"+(ndx-lowerBound).ToString(),null,forceEncryption);
						}
						break;
					case ObjectHelper.ObjectClass.Unknown:
						for (int ndx=lowerBound; ndx<=upperBound; ndx++)
						{
							object value;
							value = arr.GetValue(ndx);
							if (value!=null)
								ExportUnknown(value,"_i"+(ndx-lowerBound).ToString(),forceEncryption);
						}
						break;
				}

				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportEnd();
				m_Exporter.CloseNode();
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportArray", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ExportIList
		//
		private void ExportIList(object obj, ObjectIoInfoAttribute objIoInfo, bool forceEncryption)
		{
			try
			{
				// Same rules as ExportArray, except that list indices always start at 0, so
				// element names match list positions directly.
				if (objIoInfo.ArrayType == null)
					throw new ObjectIoException("Fehlender Array-Typ","ObjectIo.ExportIList");

				IList arr;
				arr = obj as IList;
				if (arr==null)
					throw new ObjectIoException("Fehler beim IList-Cast","ObjectIo.ExportIList");

				if( (objIoInfo.ArrayClass==ObjectHelper.ObjectClass.Array) ||  // mehrdimensional nicht möglich
					(objIoInfo.ArrayClass==ObjectHelper.ObjectClass.IList)   ) // mehrdimensional nicht möglich
					throw new ObjectIoException("Export mehrdimensionaler Listen nicht unterstützt","ObjectIo.ExportIList");

				if (m_AdvancedErrorChecking)
				{
					for (int ndx=0; ndx<arr.Count; ndx++)
					{
						object value;
						value = arr[ndx];
						if (value!= null && value.GetType()!=objIoInfo.ArrayType)
							throw new ObjectIoException("Falscher Array-Typ","ObjectIo.ExportIList");
					}
				}

				m_Exporter.CreateNode(objIoInfo.Name);
				ObjectMap map;
				map = GetObjectMap(obj.GetType());
				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportStart();
				ExportProperties(obj,map,forceEncryption);

				// Control-Attribute (Anzahl Elemente)
				m_Exporter.AddAttribute(ControlAttributeCount,arr.Count.ToString());

				switch (objIoInfo.ArrayClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
					case ObjectHelper.ObjectClass.String:
					case ObjectHelper.ObjectClass.Decimal:
					case ObjectHelper.ObjectClass.DateTime:
					case ObjectHelper.ObjectClass.TimeSpan:
					case ObjectHelper.ObjectClass.IConvertible:
						for (int ndx=0; ndx<arr.Count; ndx++)
						{
							object value;
							value = arr[ndx];
							if (value!=null)
							{
								if (forceEncryption)
									ExportSimpleEncrypt(objIoInfo.ArrayClass,value,"_i"+ndx.ToString());
								else
									ExportSimple(objIoInfo.ArrayClass,value,"_i"+ndx.ToString());
							}
						}
						break;
					case ObjectHelper.ObjectClass.IEnumConverter:
						for (int ndx=0; ndx<arr.Count; ndx++)
						{
							object value;
							value = arr[ndx];
							if (value!=null)
								ExportIEnumConverter(value,"_i"+ndx.ToString(),null,forceEncryption);
						}
						break;
					case ObjectHelper.ObjectClass.Unknown:
						for (int ndx=0; ndx<arr.Count; ndx++)
						{
							object value;
							value = arr[ndx];
							if (value!=null)
								ExportUnknown(value,"_i"+ndx.ToString(),forceEncryption);
						}
						break;
				}

				if (map.IoNotification)
					((IObjectIoNotification)obj).OnExportEnd();
				m_Exporter.CloseNode();

			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ExportIList", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ImportStart
		//
		private object ImportStart(Type objType, ObjectIoInfoAttribute objIoInfo)
		{
			object retValue;
			ObjectHelper.ObjectClass objClass;
			try
			{
				// The switch below chooses a handler by the requested type's class. Any class not
				// listed returns null without reading anything.
				objClass = ObjectHelper.GetObjectClass(objType);

				switch (objClass)
				{
					case ObjectHelper.ObjectClass.Primitive:
						// Primitive and the other simple classes go to the same ImportSimple call;
						// the separate case changes nothing in behavior.
						retValue = ImportSimple(objClass,objType,m_Importer.GetAttribute(objIoInfo.Name));
						break;
					case ObjectHelper.ObjectClass.String:
					case ObjectHelper.ObjectClass.Decimal:
					case ObjectHelper.ObjectClass.DateTime:
					case ObjectHelper.ObjectClass.TimeSpan:
					case ObjectHelper.ObjectClass.IConvertible:
						retValue = ImportSimple(objClass,objType,m_Importer.GetAttribute(objIoInfo.Name));
						break;
					case ObjectHelper.ObjectClass.IEnumConverter:
						// A root has no PropertyInfo, so only the type's converter attribute
						// applies, as on export.
						retValue = ImportIEnumConverter(objType,null,m_Importer.GetAttribute(objIoInfo.Name),false);
						break;
					case ObjectHelper.ObjectClass.Array:
						// The array instance is created from objIoInfo.ArrayType and the stored
						// count, not from objType.
						retValue = ImportArray(objIoInfo,false);
						break;
					case ObjectHelper.ObjectClass.IList:
						// objType must have a parameterless constructor in its map, since
						// ImportIList creates the list through it.
						retValue = ImportIList(objType,objIoInfo,false);
						break;
					case ObjectHelper.ObjectClass.Unknown:
						retValue = ImportUnknown(objType,objIoInfo.Name,false);
						break;
					default:
						retValue = null;
						break;
				}
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.Import", ex);
			}

			return retValue;
		}

		//----------------------------------------------------------------------------
		//	ImportSimple
		//
		private object ImportSimple(ObjectHelper.ObjectClass objClass, Type objType, string value)
		{
			object retValue;
			try
			{
				// A null value means the attribute was absent, and the result is then null rather
				// than an exception.
				if (value != null)
				{
					switch (objClass)
					{
						case ObjectHelper.ObjectClass.Primitive:
							// The type tests are exact and in a fixed order. Integer and bool
							// parses use the current culture with default styles. Primitives not
							// listed, such as IntPtr, give null.
							if (objType==typeof(System.Int32))
								retValue = Int32.Parse(value);
							else if (objType==typeof(System.UInt32))
								retValue = UInt32.Parse(value);
							else if (objType==typeof(System.Int64))
								retValue = Int64.Parse(value);
							else if (objType==typeof(System.UInt64))
								retValue = UInt64.Parse(value);
							else if (objType==typeof(System.Double))
								// en-US as written; a value written before with the current culture
								// (for example "1,5") is read with that culture.
								retValue = Double.TryParse(value,NumberStyles.Float,DefaultCulture,out double d) ? d : Double.Parse(value);
							else if (objType==typeof(System.Boolean))
								retValue = Boolean.Parse(value);
							else if (objType==typeof(System.Byte))
								retValue = Byte.Parse(value);
							else if (objType==typeof(System.SByte))
								retValue = SByte.Parse(value);
							else if (objType==typeof(System.Int16))
								retValue = Int16.Parse(value);
							else if (objType==typeof(System.UInt16))
								retValue = UInt16.Parse(value);
							else if (objType==typeof(System.Char))
								retValue = value[0];
							else if (objType==typeof(System.Single))
								retValue = Single.TryParse(value,NumberStyles.Float,DefaultCulture,out float f) ? f : Single.Parse(value);
							else
								retValue = null;
							break;
						case ObjectHelper.ObjectClass.String:
							retValue = value;
							break;
						case ObjectHelper.ObjectClass.Decimal:
							// Parsed with en-US, matching the text ExportSimple wrote.
							retValue = Decimal.Parse(value,DefaultCulture);
							break;
						case ObjectHelper.ObjectClass.DateTime:
							// ParseExact fails on any text that does not match the pattern
							// exactly, for example a value missing the seconds.
							retValue = DateTime.ParseExact(value,DateTimeFormat,DefaultCulture);
							break;
						case ObjectHelper.ObjectClass.TimeSpan:
							// The stored text is a tick count, e.g. "15000000" becomes 1.5
							// seconds.
							retValue = new TimeSpan(Int64.Parse(value));
							break;
						case ObjectHelper.ObjectClass.IConvertible:
							// Converts the string back with en-US, the reverse of the ChangeType
							// call on export.
							retValue = Convert.ChangeType(value,objType,DefaultCulture);
							break;
						default:
							retValue = null;
							break;
					}
				}
				else
					retValue = null;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportSimple", ex);
			}

			return retValue;
		}

		//----------------------------------------------------------------------------
		//	ImportSimpleDecrypt
		//
		private object ImportSimpleDecrypt(ObjectHelper.ObjectClass objClass, Type objType, string value)
		{
			// Like ImportSimple, but each branch decrypts the attribute text first and parses the
			// plaintext. Without a crypto helper it fails before reading anything.
			if (m_CryptoHelper==null)
				throw new ObjectIoException("Unbekannte Transformation","ObjectIo.ImportSimpleDecrypt");
			
			object retValue;
			try
			{
				if (value != null)
				{
					switch (objClass)
					{
						case ObjectHelper.ObjectClass.Primitive:
							if (objType==typeof(System.Int32))
								retValue = Int32.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.UInt32))
								retValue = UInt32.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Int64))
								retValue = Int64.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.UInt64))
								retValue = UInt64.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Double))
								retValue = Double.TryParse(m_CryptoHelper.DecryptString(value),NumberStyles.Float,DefaultCulture,out double d) ? d : Double.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Boolean))
								retValue = Boolean.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Byte))
								retValue = Byte.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.SByte))
								retValue = SByte.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Int16))
								retValue = Int16.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.UInt16))
								retValue = UInt16.Parse(m_CryptoHelper.DecryptString(value));
							else if (objType==typeof(System.Char))
								retValue = m_CryptoHelper.DecryptString(value)[0];
							else if (objType==typeof(System.Single))
								retValue = Single.TryParse(m_CryptoHelper.DecryptString(value),NumberStyles.Float,DefaultCulture,out float f) ? f : Single.Parse(m_CryptoHelper.DecryptString(value));
							else
								retValue = null;
							break;
						case ObjectHelper.ObjectClass.String:
							// The decrypted text is returned directly as the string value.
							retValue = m_CryptoHelper.DecryptString(value);
							break;
						case ObjectHelper.ObjectClass.Decimal:
							retValue = Decimal.Parse(m_CryptoHelper.DecryptString(value),DefaultCulture);
							break;
						case ObjectHelper.ObjectClass.DateTime:
							retValue = DateTime.ParseExact(m_CryptoHelper.DecryptString(value),DateTimeFormat,DefaultCulture);
							break;
						case ObjectHelper.ObjectClass.TimeSpan:
							retValue = new TimeSpan(Int64.Parse(m_CryptoHelper.DecryptString(value)));
							break;
						case ObjectHelper.ObjectClass.IEnumConverter:
							EnumConverterAttribute enumConverterAttribute;
							enumConverterAttribute = ObjectHelper.GetAttributeFromType(objType,typeof(EnumConverterAttribute)) as EnumConverterAttribute;
							if (enumConverterAttribute != null)
								retValue = enumConverterAttribute.Converter.ConvertFromString(m_CryptoHelper.DecryptString(value));
							else
								retValue = null;
							break;
						case ObjectHelper.ObjectClass.IConvertible:
							// Decrypted text goes through the same ChangeType conversion as the
							// plain path.
							retValue = Convert.ChangeType(m_CryptoHelper.DecryptString(value),objType,DefaultCulture);
							break;
						default:
							retValue = null;
							break;
					}
				}
				else
					retValue = null;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportSimpleDecrypt", ex);
			}

			return retValue;
		}

		//----------------------------------------------------------------------------
		//	ImportIEnumConverter
		//
		private object ImportIEnumConverter(Type objType, PropertyInfo propertyInfo, string value, bool forceEncryption)
		{
			try
			{
				// A missing attribute gives null. So does a type with no converter attribute on
				// the property or the type.
				if (value != null)
				{
					EnumConverterAttribute enumConverterAttribute = null;
					if (propertyInfo!=null)
						enumConverterAttribute = ObjectHelper.GetAttributeFromProperty(propertyInfo,typeof(EnumConverterAttribute)) as EnumConverterAttribute;
					if (enumConverterAttribute==null)
						enumConverterAttribute = ObjectHelper.GetAttributeFromType(objType,typeof(EnumConverterAttribute)) as EnumConverterAttribute;
					if (enumConverterAttribute != null)
					{
						// The flag decides whether the text is decrypted before ConvertFromString;
						// it must match the flag used on export.
						if (forceEncryption)
							return enumConverterAttribute.Converter.ConvertFromString(m_CryptoHelper.DecryptString(value));
						else
							return enumConverterAttribute.Converter.ConvertFromString(value);
					}
				}
				return null;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportIEnumConverter", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ImportUnknown
		//
		private object ImportUnknown(Type objType, string name, bool forceEncryption)
		{
			try
			{
				object obj = null;
				// If the node is absent, no object is created and null is returned. When the node
				// is entered, CloseNode below restores the parent as the current node.
				if ( m_Importer.EnterNode(name) )
				{
					// Objekterzeugung mittels ObjectMap.Construktor
					ObjectMap map;
					map = GetObjectMap(objType);
					// The map's parameterless constructor creates the object before any property
					// is set. A type without one fails when its map is built or here.
					obj = map.ConstructorInfo.Invoke(new object[]{});
							
					if (map.IoNotification)
						((IObjectIoNotification)obj).OnImportStart();
					// The start and end callbacks bracket the property import, so OnImportEnd sees
					// a fully filled object.
					ImportProperties(obj,map,forceEncryption);
					if (map.IoNotification)
						((IObjectIoNotification)obj).OnImportEnd();
					m_Importer.CloseNode();
				}
				return obj;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportUnknown", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ImportArray
		//
		private object ImportArray(ObjectIoInfoAttribute objIoInfo, bool forceEncryption)
		{
			try
			{
				Array arr = null;
				if ( m_Importer.EnterNode(objIoInfo.Name) )
				{
					// Controll-Attribut (Anzahl Elemente)
					int count;
					try
					{
						// A missing count (null) or non-numeric text makes Int32.Parse throw,
						// which is reported as a missing or invalid control attribute.
						count = Int32.Parse(m_Importer.GetAttribute(ControlAttributeCount));
					}
					catch (Exception ex)
					{
						throw new ObjectIoException("Fehlendes oder ungültiges Control-Attribut","ObjectIo.ImportArray",ex);
					}
							
					try
					{
						// A negative count or an unusable ArrayType makes CreateInstance throw;
						// the new array is always zero-based.
						arr = Array.CreateInstance(objIoInfo.ArrayType,count);
					}
					catch (Exception ex)
					{
						throw new ObjectIoException("Fehler beim Erstellen der Instanz","ObjectIo.ImportArray",ex);
					}

					ObjectMap map;
					// The map for ArrayType's array type. It matches the one used on export when
					// the exported array had exactly that type.
					map = GetObjectMap(arr.GetType());
					if (map.IoNotification)
						((IObjectIoNotification)arr).OnImportStart();
					// The collection's own properties are read first. The "_count" and "_iN" names
					// seen in this pass are skipped because the map does not know them.
					ImportProperties(arr,map,forceEncryption);

					switch (objIoInfo.ArrayClass)
					{
						case ObjectHelper.ObjectClass.Primitive:
						case ObjectHelper.ObjectClass.String:
						case ObjectHelper.ObjectClass.Decimal:
						case ObjectHelper.ObjectClass.DateTime:
						case ObjectHelper.ObjectClass.TimeSpan:
						case ObjectHelper.ObjectClass.IConvertible:
							// Slots are read by position 0 to count-1. A missing "_iN" gives null,
							// and SetValue stores the default value for value-type elements.
							for (int ndx=0; ndx<count; ndx++)
							{
								if (forceEncryption)
									arr.SetValue(ImportSimpleDecrypt(objIoInfo.ArrayClass,objIoInfo.ArrayType,m_Importer.GetAttribute("_i"+ndx.ToString())),ndx);
								else
									arr.SetValue(ImportSimple(objIoInfo.ArrayClass,objIoInfo.ArrayType,m_Importer.GetAttribute("_i"+ndx.ToString())),ndx);
							}
							break;
						case ObjectHelper.ObjectClass.IEnumConverter:
							for (int ndx=0; ndx<count; ndx++)
							{
								// No PropertyInfo exists for elements, so the type-level converter
								// attribute is used. Passing forceEncryption keeps this in step
								// with the export side.
								arr.SetValue(ImportIEnumConverter(objIoInfo.ArrayType,null,m_Importer.GetAttribute("_i"+ndx.ToString()),forceEncryption),ndx);
							}
							break;
						case ObjectHelper.ObjectClass.Unknown:
							for (int ndx=0; ndx<count; ndx++)
							{
								// Each element is read from its own child node. An absent node
								// leaves that slot null.
								arr.SetValue(ImportUnknown(objIoInfo.ArrayType,"_i"+ndx.ToString(),forceEncryption),ndx);
							}
							break;
					}
							
					if (map.IoNotification)
						((IObjectIoNotification)arr).OnImportEnd();
					m_Importer.CloseNode();
				}
				return arr;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportArray", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	ImportIList
		//
		private object ImportIList(Type objType, ObjectIoInfoAttribute objIoInfo, bool forceEncryption)
		{
			try
			{
				IList arr = null;
				if ( m_Importer.EnterNode(objIoInfo.Name) )
				{
					// Controll-Attribut (Anzahl Elemente)
					int count;
					try
					{
						// Same control-attribute rule as ImportArray: the count must be present
						// and numeric before any element is read.
						count = Int32.Parse(m_Importer.GetAttribute(ControlAttributeCount));
					}
					catch (Exception ex)
					{
						throw new ObjectIoException("Fehlendes oder ungültiges Control-Attribut","ObjectIo.ImportIList",ex);
					}

					ObjectMap map;
					map = GetObjectMap(objType);
					try
					{
						// The list is created empty through the map's parameterless constructor
						// for objType. Failure is reported as an instance creation error.
						arr = (IList)map.ConstructorInfo.Invoke(new object[]{});
					}
					catch (Exception ex)
					{
						throw new ObjectIoException("Fehler beim Erstellen der Instanz","ObjectIo.ImportIList",ex);
					}

					if (map.IoNotification)
						((IObjectIoNotification)arr).OnImportStart();
					ImportProperties(arr,map,forceEncryption);

					switch (objIoInfo.ArrayClass)
					{
						case ObjectHelper.ObjectClass.Primitive:
						case ObjectHelper.ObjectClass.String:
						case ObjectHelper.ObjectClass.Decimal:
						case ObjectHelper.ObjectClass.DateTime:
						case ObjectHelper.ObjectClass.TimeSpan:
						case ObjectHelper.ObjectClass.IConvertible:
							// Elements are appended with Add in index order, so "_iN" ends up at
							// position N of the new list.
							for (int ndx=0; ndx<count; ndx++)
							{
								if (forceEncryption)
									arr.Add(ImportSimpleDecrypt(objIoInfo.ArrayClass,objIoInfo.ArrayType,
										m_Importer.GetAttribute("_i"+ndx.ToString())));
								else
									arr.Add(ImportSimple(objIoInfo.ArrayClass,objIoInfo.ArrayType,
										m_Importer.GetAttribute("_i"+ndx.ToString())));
							}
							break;
						case ObjectHelper.ObjectClass.IEnumConverter:
							for (int ndx=0; ndx<count; ndx++)
							{
								arr.Add(ImportIEnumConverter(objIoInfo.ArrayType,null,
									m_Importer.GetAttribute("_i"+ndx.ToString()),forceEncryption));
							}
							break;
						case ObjectHelper.ObjectClass.Unknown:
							for (int ndx=0; ndx<count; ndx++)
							{
								// An absent element node adds null to the list.
								arr.Add(ImportUnknown(objIoInfo.ArrayType,"_i"+ndx.ToString(),forceEncryption));
							}
							break;
					}
							
					if (map.IoNotification)
						((IObjectIoNotification)arr).OnImportEnd();
					m_Importer.CloseNode();
				}
				return arr;
			}
			catch (ObjectIoException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectIoException("Unerwartete Ausnahme", "ObjectIo.ImportIList", ex);
			}
		}

		//----------------------------------------------------------------------------
		//	DefaultCulture
		//
		private CultureInfo DefaultCulture
		{
			get
			{
				// Created on first use. Until then the field is null, so code must read the
				// culture through this property and not through m_DefaultCulture.
				if (m_DefaultCulture == null)
					m_DefaultCulture = CultureInfo.CreateSpecificCulture("en-US");
				return m_DefaultCulture;
			}
		}

		/// <summary>
		/// Shared by all instances and threads; looked up and filled under its own lock, so two
		/// threads building the same missing map at once add it only once.
		/// </summary>
		private static Hashtable	m_HashedObjectMaps = new Hashtable();
		/// <summary>
		/// Returns the shared map for a type, creating it on first request. Maps are keyed by
		/// type.ToString(), the type's full name. ObjectMap is constructed inside the lock; if it
		/// throws, nothing is stored and the next call tries again.
		/// </summary>
		private static ObjectMap GetObjectMap(Type type)
		{
			try
			{
				ObjectMap map;
				lock (m_HashedObjectMaps)
				{
					map = m_HashedObjectMaps[type.ToString()] as ObjectMap;
					if (map==null)
					{
						map = new ObjectMap(type);
						m_HashedObjectMaps.Add(type.ToString(),map);
					}
				}
				return map;
			}
			catch (ObjectMapException ex)
			{
				// Reraise : Ausnahme nach oben weiterleiten
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ObjectMapException("Unerwartete Ausnahme", "ObjectMap.GetObjectMap", ex);
			}
		}
	}
}
