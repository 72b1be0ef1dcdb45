using System;
using System.Text;

namespace Ralranor.Text.Html
{
    /// <summary>
    /// Writes border with the width in pixels as its value, 1 by default.
    /// </summary>
    public class border : AttributeBase
    {
        private int m_border = 1;

        public border()
            : this(1)
        {
        }

        public border(int border)
        {
            m_border = border;
            AttributeName = "border";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = m_border.ToString();
            return GetAttribute();
        }
    }
}
