/*
 * Declares an exception for enum converter errors and an attribute, allowed on enums and
 * properties, that creates one IEnumConverter instance from a given type as soon as the attribute
 * is constructed. The type must implement IEnumConverter and have a parameterless constructor,
 * public or not, and every failure comes out as an EnumConverterException.
 */
using System;
using System.Reflection;
using Ralranor.ExceptionBase;

namespace Ralranor.Reflection
{
	#region EnumConverterException

	/// <summary>
	/// Ausnahmenotifizierung von EnumConverter
	/// </summary>
	public class EnumConverterException : RalranorException 
	{
		public EnumConverterException(string message, string source) : base(message, source)
		{
		}
		public EnumConverterException(string message, string source, Exception innerException) : base(message, source, innerException)
		{
		}
	}

	#endregion


	/// <summary>
	/// Attribut für das benutzerdefinierte Konvertieren von Enums.
	/// </summary>
	/// <remarks>
	/// Der Wert der Enumeration muss eine unabhängige, nummerische Wertigkeit haben!
	/// </remarks>
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Property, AllowMultiple=false)]
	public class EnumConverterAttribute : Attribute
	{
		#region Felder

		protected IEnumConverter m_Converter;

		#endregion


		#region Konstruktoren

		/// <summary>
		/// Attribute constructors run when reflection reads the attribute, for example through
		/// ObjectHelper.GetObjectClass, so a faulty converter type throws there.
		/// </summary>
		public EnumConverterAttribute(Type converterType)
		{
			try
			{
				// Klasse holen
				if (converterType == null)
					throw new EnumConverterException("Enum-Converter fehlt", "EnumConverterAttribute.ctor");

				// Klasse überprüfen
				if (!ObjectHelper.ImplementsInterface(converterType, typeof(IEnumConverter)))
					throw new EnumConverterException("Enum-Converter implementiert IEnumConverter nicht", "EnumConverterAttribute.ctor");

				// Default-Konstruktor holen
				ConstructorInfo defaultConstructor = converterType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				// The binding flags include NonPublic, so a private parameterless constructor is
				// also accepted.
				if (defaultConstructor == null)
					throw new EnumConverterException("Enum-Converter besitzt keinen passenden Konstruktor", "EnumConverterAttribute.ctor");

				// Converterinstanziieren
				try
				{
					m_Converter = defaultConstructor.Invoke(new object[0]) as IEnumConverter;
				}
				catch
				{
					throw new EnumConverterException("Enum-Converter konnte nicht erstellt werden", "EnumConverterAttribute.ctor");
				}
			}
			catch (EnumConverterException ex)
			{
				// Its own exceptions are rethrown here so that the general catch below does not
				// wrap them as unexpected.
				throw ex;
			}
			catch (Exception ex)
			{
				throw new EnumConverterException("Unerwartete Ausnahme", "EnumConverterAttribute.ctor", ex);
			}
		}

		#endregion


		#region Eigenschaften

		public IEnumConverter Converter
		{
			get {return m_Converter;}
		}

		#endregion
	}
}
