using System;
using Ralranor.ExceptionBase;

namespace Ralranor.Reflection
{
	#region ObjectMapException

	/// <summary>
	/// Ausnahmenotifizierung von ObjectMap
	/// </summary>
	public class ObjectMapException : RalranorException
	{
		public ObjectMapException(string message, string source) : base(message, source)
		{
		}
		public ObjectMapException(string message, string source, Exception innerException) : base(message, source, innerException)
		{
		}
	}

	#endregion


	#region ObjectIoException

	/// <summary>
	/// Ausnahmenotifizierung von ObjectIo
	/// </summary>
	public class ObjectIoException : RalranorException
	{
		public ObjectIoException(string message, string source) : base(message, source)
		{
		}
		public ObjectIoException(string message, string source, Exception innerException) : base(message, source, innerException)
		{
		}
	}

	#endregion


	/// <summary>
	/// Attribut mit Informationen zur generischen Eigenschaften-Behandlung
	/// </summary>
	/// <remarks>
	/// Wird verwendet um Member von Klassen für Upload und Download zu serialisieren.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
	public class ObjectIoInfoAttribute : Attribute
	{
		#region Felder

		/// <summary>
		/// Name is the key used for export and import, so changing it breaks files that already
		/// exist.
		/// </summary>
		private string				m_Name;
		private Type				m_ArrayType;
		private ObjectHelper.ObjectClass m_ArrayClass;
		/// <summary>
		/// Defaults to No, so only an explicit Yes requests encryption.
		/// </summary>
		private EncryptObject		m_Encrypted = EncryptObject.No;

		#endregion


		#region Konstruktoren

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="name">Name</param>
		public ObjectIoInfoAttribute(string name)
		{
			m_Name = name;
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="arrayType">Typ der Array-Elemente</param>
		public ObjectIoInfoAttribute(string name, Type arrayType) : this(name)
		{
			m_ArrayType = arrayType;
			// The class is worked out once, when the attribute is created, from the element type
			// of the list or array.
			m_ArrayClass = ObjectHelper.GetObjectClass(arrayType);
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="encrypted">Verschlüsselungsstatus</param>
		public ObjectIoInfoAttribute(string name, EncryptObject encrypted) : this(name)
		{
			m_Encrypted = encrypted;
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="arrayType">Typ der Array-Elemente</param>
		/// <param name="encrypted">Verschlüsselungsstatus</param>
		public ObjectIoInfoAttribute(string name, Type arrayType, EncryptObject encrypted) : this(name, arrayType)
		{
			m_Encrypted = encrypted;
		}

		#endregion


		#region Aufzählungen

		/// <summary>
		/// The order of the members matters if the numeric values are stored: Yes is 0, No is 1,
		/// Forbidden is 2.
		/// </summary>
		public enum EncryptObject
		{
			Yes,
			No,
			Forbidden
		}

		#endregion


		#region Eigenschaften

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get {return m_Name;}
		}

		/// <summary>
		/// Typ
		/// </summary>
		public Type ArrayType
		{
			get {return m_ArrayType;}
		}

		/// <summary>
		/// Typ
		/// </summary>
		internal ObjectHelper.ObjectClass ArrayClass
		{
			get {return m_ArrayClass;}
		}

		/// <summary>
		/// Verschlüsselt
		/// </summary>
		public EncryptObject Encrypted
		{
			get {return m_Encrypted;}
		}

		#endregion
	}
}
