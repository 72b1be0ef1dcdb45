namespace Ralranor.Reflection
{
	/// <summary>
	/// Exportierter Objektbaum
	/// </summary>
	public abstract class ObjectExporterBase
	{
		/// <summary>
		/// Neuen Knoten erstellen
		/// </summary>
		/// <param name="nodeName">Knoten-/Elementname</param>
		public abstract void CreateNode(string nodeName);

		/// <summary>
		/// Knotenattribut erstellen
		/// </summary>
		/// <param name="attributeName">Name des Attributs</param>
		/// <param name="attributeValue">Wert des Attributs</param>
		public abstract void AddAttribute(string attributeName, string attributeValue);

		/// <summary>
		/// Knoten schließen
		/// </summary>
		public abstract void CloseNode();

	}
}
