using System;

namespace Ralranor.Reflection
{
	/// <summary>
	/// Zu importierender Objektbaum
	/// </summary>
	public abstract class ObjectImporterBase
	{
		/// <summary>
		/// Nächsten Knoten verwenden
		/// </summary>
		/// <param name="nodeName">Knotenname</param>
		/// <returns>Knoten vorhanden</returns>
		public abstract bool EnterNode(string nodeName);

		/// <summary>
		/// Attribute des Knotens holen
		/// </summary>
		/// <param name="attributeNames">Attributnamen</param>
		/// <param name="attributeValues">Attributinhalte</param>
		public abstract int GetAttributes(out string[] attributeNames, out string[] attributeValues);

		/// <summary>
		/// Attribut holen
		/// </summary>
		/// <param name="attributeName">Attributname</param>
		/// <returns>Attributinhalt</returns>
		public abstract string GetAttribute(string attributeName);

		/// <summary>
		/// Namen der Unterknoten holen
		/// </summary>
		/// <param name="nodeNames">Knotennamen</param>
		public abstract int GetNodes(out string[] nodeNames);

		/// <summary>
		/// Knotenexemplar schließen
		/// </summary>
		public abstract void CloseNode();
	}
}
