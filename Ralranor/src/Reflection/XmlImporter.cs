/*
 * Reads an object tree from XML elements below a given root. A stack of elements holds the current
 * node. The constructor pushes the root, a successful EnterNode pushes the matching child element,
 * and CloseNode pops it. The attribute and node readers always look at the top element.
 */
using System.Xml;
using System.Collections;


namespace Ralranor.Reflection
{
    public class XmlImporter : ObjectImporterBase
    {
        Stack m_NodeStack = new Stack();


        public XmlImporter(XmlElement xmlRoot)
        {
            AddNode(xmlRoot);
        }

        public void AddNode(XmlElement node)
        {
            m_NodeStack.Push(node);
        }

        public void RemoveNode()
        {
            m_NodeStack.Pop();
        }

        public XmlElement GetCurrentNode()
        {
            return m_NodeStack.Peek() as XmlElement;
        }


        public override bool EnterNode(string nodeName)
        {
            XmlElement currentElement = GetCurrentNode();
            // GetElementsByTagName searches all descendants, so the ParentNode test keeps only
            // direct children. With duplicate names the first child in document order is entered,
            // and on false nothing is pushed.
            XmlNodeList nodeList = currentElement.GetElementsByTagName(nodeName);

            foreach (XmlNode node in nodeList)
            {
                if (node.ParentNode == currentElement)
                {
                    AddNode(node as XmlElement);
                    return true;
                }
            }

            return false;
        }


        public override int GetAttributes(out string[] attributeNames, out string[] attributeValues)
        {
            XmlAttributeCollection attributeCollection = GetCurrentNode().Attributes;

            attributeNames = new string[attributeCollection.Count];
            attributeValues = new string[attributeCollection.Count];

            int index = 0;

            foreach (XmlAttribute attribute in attributeCollection)
            {
                attributeNames[index] = attribute.Name;
                attributeValues[index] = attribute.Value;
                index++;
            }

            return attributeCollection.Count;
        }


        public override string GetAttribute(string attributeName)
        {
            try
            {
                // XmlElement.GetAttribute returns an empty string, not null, for a missing
                // attribute; null comes back only when the call throws, such as when there is no
                // current element.
                return GetCurrentNode().GetAttribute(attributeName);
            }
            catch
            {
                return null;
            }
        }


        public override int GetNodes(out string[] nodeNames)
        {
            // ChildNodes includes text and comment nodes, so names such as "#text" appear in the
            // result alongside element names.
            XmlNodeList nodeList = GetCurrentNode().ChildNodes;

            nodeNames = new string[nodeList.Count];

            int index = 0;

            foreach (XmlNode node in nodeList)
            {
                nodeNames[index] = node.Name;
                index++;
            }

            return nodeNames.Length;
        }

        public override void CloseNode()
        {
            RemoveNode();
        }
    }
}
