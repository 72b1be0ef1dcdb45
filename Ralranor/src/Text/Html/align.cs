/*
 * Renders an align attribute whose value is the TextAlignment member name in lower case, left by
 * default.
 */
using System;

namespace Ralranor.Text.Html
{
    public class align : AttributeBase
    {
        private TextAlignment m_Alignment;
        public TextAlignment Alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
        public align()
            : this(TextAlignment.left)
        {
        }

        public align(TextAlignment Alignment)
        {
            m_Alignment = Alignment;
            AttributeName = "align";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // Uses the enum member name, so TextAlignment.left gives left; renaming enum members
            // changes the HTML.
            AttributeValue = m_Alignment.ToString().ToLower();
            return GetAttribute();
        }
    }
}
