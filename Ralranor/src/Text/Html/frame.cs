/*
 * Renders a frame attribute whose value HtmlHelper.Convert derives from a frameTypes value,
 * frameTypes.border by default.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class frame : AttributeBase
    {
        public frameTypes Frame
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public frame()
            : this(frameTypes.border)
        {
        }

        /// <summary>
        /// The initializer is always overwritten by the constructor.
        /// </summary>
        private frameTypes m_type = frameTypes.border;
        public frame(frameTypes type)
        {
            m_type = type;
            AttributeName = "frame";
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            AttributeValue = HtmlHelper.Convert(m_type);
            return GetAttribute();
        }
    }
}
