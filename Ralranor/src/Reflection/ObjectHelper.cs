/*
 * Sorts types and properties into ObjectClass categories for generic object I/O and provides
 * reflection helpers that test for an interface or fetch a single custom attribute.
 */
using System;
using System.Reflection;
using System.Collections;

namespace Ralranor.Reflection
{
	/// <summary>
	/// Basisklasse von Objekt-Hilfsklassen
	/// </summary>
	public class ObjectHelper
	{
		public enum ObjectClass
		{
			Primitive,
			String,
			Decimal,
			DateTime,
			TimeSpan,
			Array,
			IEnumConverter,
			IConvertible,
			IList,
			Unknown
		}

		
		/// <summary>
		/// The first matching check wins, so the order matters. An int is Primitive, and a string
		/// is String even though both implement IConvertible. An array is Array even though it
		/// implements IList. A plain enum falls through to IConvertible, while an enum carrying
		/// EnumConverterAttribute is IEnumConverter.
		/// </summary>
		protected static ObjectClass GetObjectClass(Type objType, PropertyInfo property)
		{
			// Check bestimmter Typen
			if (objType.IsPrimitive)
				return ObjectClass.Primitive;
			if (objType == typeof(string))
				return ObjectClass.String;
			if (objType == typeof(decimal))
				return ObjectClass.Decimal;
			if (objType == typeof(DateTime))
				return ObjectClass.DateTime;
			if (objType == typeof(TimeSpan))
				return ObjectClass.TimeSpan;

			// Check Array
			if (objType.IsArray)
				return ObjectClass.Array;
			
			// Check spezielles Attribut
			if ((property != null) && (GetAttributeFromProperty(property, typeof(EnumConverterAttribute)) != null))
				return ObjectClass.IEnumConverter;
			// An attribute on the property is checked before one on the type itself.
			if (GetAttributeFromType(objType, typeof(EnumConverterAttribute)) != null)
				return ObjectClass.IEnumConverter;

			//	Check Interfaces
			if (ObjectHelper.ImplementsInterface(objType, typeof(IConvertible)))
				return ObjectClass.IConvertible;
			if (ObjectHelper.ImplementsInterface(objType, typeof(IList)))
				return ObjectClass.IList;			

			// Nicht unterstützter Typ
			return ObjectClass.Unknown;
		}


		public static ObjectClass GetObjectClass(Type objType)
		{
			return GetObjectClass(objType, null);
		}

		public static ObjectClass GetObjectClass(PropertyInfo property)
		{
			return GetObjectClass(property.PropertyType, property);
		}


		
		/// <summary>
		/// Compares against every interface the type implements, inherited ones included; for an
		/// interface type, the interface itself is not in that list, so it returns false.
		/// </summary>
		public static bool ImplementsInterface(Type objType, Type interfaceType)
		{
			 Type[] interfaces = objType.GetInterfaces();
			foreach(Type itf in interfaces)
				if (itf == interfaceType)
					return true;
			return false;
		}
		
		/// <summary>
		/// Returns the attribute only when exactly one is found; inherited attributes are ignored,
		/// and none gives null.
		/// </summary>
		public static object GetAttributeFromType(Type type, Type attributeType)
		{
			object[] attributes = type.GetCustomAttributes(attributeType, false);
			if (attributes.Length == 1)
			 return attributes[0];
			return null;
		}
		
		public static object GetAttributeFromProperty(PropertyInfo property, Type attributeType)
		{
			object[] attributes = property.GetCustomAttributes(attributeType, false);
			if (attributes.Length == 1)
				return attributes[0];
			return null;
		}

		public static ObjectIoInfoAttribute GetObjectIoInfo(PropertyInfo property)
		{
			object[] attributes = property.GetCustomAttributes(typeof(ObjectIoInfoAttribute), false);
			if (attributes.Length == 1)
				return attributes[0] as ObjectIoInfoAttribute;
			return null;
		}
	}
}
