/*
 * Renders a size attribute as a number plus the unit text HtmlHelper.Convert gives for its
 * sizeTypes value; the defaults are 1 and None, as used by HR.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class size : AttributeBase
    {
        private sizeTypes m_type = sizeTypes.None;
        public int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }
        public sizeTypes Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        private int m_size = 1;

        public size()
            : this(1, sizeTypes.None)
        {
        }

        /// <summary>
        /// size(3) keeps None, giving 3 followed by whatever Convert returns for None.
        /// </summary>
        public size(int size)
            : this(size, sizeTypes.None)
        {
        }

        public size(int size, sizeTypes type)
        {
            m_size = size;
            m_type = type;
            AttributeName = "size";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = m_size.ToString() + HtmlHelper.Convert(m_type);
            return GetAttribute();
        }
    }
}
