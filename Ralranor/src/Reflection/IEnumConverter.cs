namespace Ralranor.Reflection
{
	/// <summary>
	/// Benutzerdefinierte Konvertierung eines Enum-Werts in Text und zurück.
	/// </summary>
	/// <remarks>
	/// Wird von EnumConverterAttribute über den parameterlosen Konstruktor der angegebenen Klasse
	/// erzeugt; ObjectIo schreibt und liest damit Enum-Werte.
	/// </remarks>
	public interface IEnumConverter
	{
		/// <summary>
		/// Enum-Wert in Text wandeln
		/// </summary>
		/// <param name="value">Enum-Wert</param>
		/// <returns>Text</returns>
		string ConvertToString(object value);

		/// <summary>
		/// Text in Enum-Wert wandeln
		/// </summary>
		/// <param name="value">Text</param>
		/// <returns>Enum-Wert</returns>
		object ConvertFromString(string value);
	}
}
