/*
 * Renders a rules attribute from a ruleTypes value converted by HtmlHelper.Convert.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class rules
        : AttributeBase
    {
        private ruleTypes m_type;
        public ruleTypes Rule
        {
            get { return m_type; }
            set { m_type = value; }
        }
        
        /// <summary>
        /// The default ruleTypes.none still produces a rules attribute, because ToHtml always
        /// writes one.
        /// </summary>
        public rules()
            : this(ruleTypes.none)
        {
        }

        public rules(ruleTypes type)
        {
            m_type = type;
            AttributeName = "rules";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = HtmlHelper.Convert(m_type);
            return GetAttribute();
        }
    }
}
