/*
 * Implements every exporter operation as an empty method, so nodes and attributes written to it
 * are discarded.
 */
namespace Ralranor.Reflection
{
	public class NullExporter : ObjectExporterBase
	{
		public override void CreateNode(string nodeName)
		{
		}

		public override void AddAttribute(string attributeName, string attributeValue)
		{
		}

		public override void CloseNode()
		{
		}
	}
}
