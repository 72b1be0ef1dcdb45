/*
 * Renders a valign attribute whose value is the TextVAlignment member name in lower case, baseline
 * by default.
 */
using System;

namespace Ralranor.Text.Html
{
    public class valign : AttributeBase
    {
        public TextVAlignment Alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public valign()
            : this(TextVAlignment.baseline)
        {
        }

        private TextVAlignment m_Alignment = TextVAlignment.baseline;
        public valign(TextVAlignment Alignment)
        {
            m_Alignment = Alignment;
            AttributeName = "valign";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // TextVAlignment.baseline gives baseline, so the enum member names are the HTML
            // values.
            AttributeValue = m_Alignment.ToString().ToLower();
            return GetAttribute();
        }
    }
}
