/*
 * Renders a TR row element with optional align, valign and background color; the caller places the
 * row content in InLay, as DataTableView does with concatenated TD output.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class TR
        : TagBase
    {
        private align m_Alignment;
        private valign m_VAlignment;
        public valign valign
        {
            get
            {
                if (m_VAlignment == null)
                {
                    m_VAlignment = new valign();
                }
                return m_VAlignment;
            }
            set
            {
                m_VAlignment = value;
            }
        }
        public align align
        {
            get
            {
                // Reading align or valign stores a default, left or baseline, that is then
                // emitted.
                if (m_Alignment == null)
                {
                    m_Alignment = new align();
                }
                return m_Alignment;
            }
            set
            {
                m_Alignment = value;
            }
        }
        /// <summary>
        /// Transparent means no bgcolor attribute.
        /// </summary>
        private System.Drawing.Color m_bgColor = System.Drawing.Color.Transparent;
        public System.Drawing.Color bgColor
        {
            get
            {
                return m_bgColor;
            }
            set
            {
                m_bgColor = value;
            }
        }
        /// <summary>
        /// Only Name is set; all attributes start absent.
        /// </summary>
        public TR()
        {
            Name = "TR";
        }

        /// <summary>
        /// Attributes are written in the order align, valign, bgcolor.
        /// </summary>
        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            Attributes =
                ((m_Alignment == null) ? "" : m_Alignment.ToHtml(configuration)) +
                ((m_VAlignment == null) ? "" : m_VAlignment.ToHtml(configuration)) +
                ((m_bgColor == System.Drawing.Color.Transparent) ? "" : " bgcolor=\"#" + HtmlHelper.Convert(m_bgColor) + "\" ");
            return GetTag();
        }
    }
}
