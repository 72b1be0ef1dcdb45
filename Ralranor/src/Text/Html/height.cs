/*
 * Renders a height attribute as a number followed by the unit text HtmlHelper.Convert gives for
 * the sizeTypes value; the default is 100 with Percent.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class height : AttributeBase
    {
        public int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public sizeTypes Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        private sizeTypes m_type = sizeTypes.Percent;
        private int m_height = 100;

        public height()
            : this(100,sizeTypes.Percent)
        {
        }

        /// <summary>
        /// A single number keeps the Percent type, so height(50) renders 50 followed by the Percent
        /// unit.
        /// </summary>
        public height(int height)
            : this(height, sizeTypes.Percent)
        {
        }

        public height(int height, sizeTypes type)
        {
            m_height = height;
            m_type = type;
            AttributeName = "height";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = m_height.ToString() + HtmlHelper.Convert(m_type);
            return GetAttribute();
        }
    }
}
