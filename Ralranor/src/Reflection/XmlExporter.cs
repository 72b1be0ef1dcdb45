/*
 * Builds XML elements for an exported object tree inside a given XmlDocument. A stack of elements
 * tracks the current parent. The constructor pushes the root element, CreateNode appends a new
 * child to the top element and pushes it, AddAttribute sets an attribute on the top element, and
 * CloseNode pops it.
 */
using System.Xml;
using System.Collections;


namespace Ralranor.Reflection
{
    public class XmlExporter : ObjectExporterBase
    {
        private XmlDocument m_XmlDocument;
        Stack m_NodeStack = new Stack();

        public XmlDocument XmlDocument
        {
            get
            {
                return m_XmlDocument;
            }
            set
            {
                m_XmlDocument = value;
            }
        }

        public XmlExporter(XmlDocument xmlDocument, XmlElement xmlRoot)
        {
            XmlDocument = xmlDocument;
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


        public override void CreateNode(string nodeName)
        {
            XmlElement element = XmlDocument.CreateElement(nodeName);

            XmlElement parent = GetCurrentNode();

            // With a null root, the first new element becomes the document's own child.
            // XmlDocument allows only one document element, so a second top-level node then fails.
            if (parent == null)
            {
                XmlDocument.AppendChild(element);
            }
            else
            {
                parent.AppendChild(element);
            }

            AddNode(element);
        }

        public override void AddAttribute(string attributeName, string attributeValue)
        {
            GetCurrentNode().SetAttribute(attributeName, attributeValue);
        }

        public override void CloseNode()
        {
            RemoveNode();
        }


    }


}
