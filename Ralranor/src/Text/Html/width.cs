/*
 * Renders a width attribute as a number plus the unit text from HtmlHelper.Convert for its
 * sizeTypes value; cellpadding, cellspacing, rowspan and colspan reuse this by changing
 * AttributeName.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class width : AttributeBase
    {
        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public sizeTypes Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        private sizeTypes m_type = sizeTypes.Percent;
        private int m_width = 100;

        /// <summary>
        /// The defaults of 100 and Percent also become the starting values of every subclass.
        /// </summary>
        public width()
            : this(100,sizeTypes.Percent)
        {
        }

        public width(int width)
            : this(width, sizeTypes.Percent)
        {
        }

        public width(int width, sizeTypes type)
        {
            m_width = width;
            m_type = type;
            AttributeName = "width";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = m_width.ToString() + HtmlHelper.Convert(m_type);
            return GetAttribute();
        }
    }
}
