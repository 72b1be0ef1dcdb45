/*
 * Renders a TD table cell whose attributes come from optional align, valign, width, height,
 * colspan and rowspan objects, plus a background color and a nowrap flag. As in TABLE, the object
 * fields start null and are filled by the constructors or by the first read of a property. ToHtml
 * writes only the non-null ones into the inherited Attributes before returning GetTag().
 * DataTableView builds its rows from TD and TR objects this way.
 */
using System;
using System.Drawing;
using System.Text;

namespace Ralranor.Text.Html
{
    public class TD
        : TagBase
    {
        private align m_Alignment;
        private valign m_VAlignment;
        public valign valign
        {
            get
            {
                // Reading valign on a fresh cell stores baseline, which is then emitted; the other
                // getters behave the same way.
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
        private width m_width;
        public width width
        {
            get
            {
                if (m_width == null)
                {
                    m_width = new width();
                }
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }
        /// <summary>
        /// Transparent suppresses the bgcolor attribute.
        /// </summary>
        private Color m_bgColor = Color.Transparent;
        public Color bgColor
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
        private height m_height;
        public height height
        {
            get
            {
                if (m_height == null)
                {
                    m_height = new height();
                }
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }
        private colspan m_colspan;
        public colspan colspan
        {
            get
            {
                if (m_colspan == null)
                {
                    // A default colspan renders the value 1 with the None type, because its
                    // constructor resets the inherited 100; rowspan behaves the same way.
                    m_colspan = new colspan();
                }
                return m_colspan;
            }
            set
            {
                m_colspan = value;
            }
        }
        private rowspan m_rowspan;
        public rowspan rowspan
        {
            get
            {
                if (m_rowspan == null)
                {
                    m_rowspan = new rowspan();
                }
                return m_rowspan;
            }
            set
            {
                m_rowspan = value;
            }
        }
        private bool m_bNoRap;
        public bool NoRap
        {
            get { return m_bNoRap; }
            set { m_bNoRap = value; }
        }
        public TD()
        {
            Name = "TD";
        }
        public TD(string InLay)
            : this()
        {
            this.InLay = InLay;
        }

        /// <summary>
        /// Copies the attribute objects by reference, so changing, for example, the copy's
        /// align.Alignment also changes the source cell. InLay is not copied.
        /// </summary>
        public TD(TD td)
            : this()
        {
            m_Alignment = td.m_Alignment;
            m_bgColor = td.m_bgColor;
            m_colspan = td.m_colspan;
            m_VAlignment = td.m_VAlignment;
            m_width = td.m_width;
            m_height = td.m_height;
            m_rowspan = td.m_rowspan;
            m_bNoRap = td.m_bNoRap;
        }

        /// <summary>
        /// Null object arguments omit their attributes; pass Color.Transparent for no background.
        /// </summary>
        public TD(align Alignment, valign VAlignment, Color bgColor, colspan ColSpan, rowspan RowSpan, width Width, height Height,bool bNoRap)
            : this()
        {
            m_Alignment = Alignment;
            m_bgColor = bgColor;
            m_colspan = ColSpan;
            m_VAlignment = VAlignment;
            m_width = Width;
            m_height = Height;
            m_rowspan = RowSpan;
            m_bNoRap = bNoRap;
        }

        /// <summary>
        /// Output order is align, valign, width, nowrap, height, colspan, rowspan, bgcolor.
        /// </summary>
        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // When NoRap is true, the attribute is written as the literal text " nowrap ".
            Attributes =
                ((m_Alignment == null) ? "" : m_Alignment.ToHtml(configuration)) +
                ((m_VAlignment == null) ? "" : m_VAlignment.ToHtml(configuration)) +
                ((m_width == null) ? "" : m_width.ToHtml(configuration)) +
                ((m_bNoRap) ? " nowrap ": "") +
                ((m_height == null) ? "" : m_height.ToHtml(configuration)) +
                ((m_colspan == null) ? "" : m_colspan.ToHtml(configuration)) +
                ((m_rowspan == null) ? "" : m_rowspan.ToHtml(configuration)) +
                ((m_bgColor == System.Drawing.Color.Transparent) ? "" : " bgcolor=\"#" + HtmlHelper.Convert(m_bgColor) + "\" ");
            return GetTag();
        }

        /// <summary>
        /// Returns only the cell content, not the rendered tag, so converting a TD to a string
        /// yields its InLay.
        /// </summary>
        public override string ToString()
        {
            return InLay;
        }
    }
}
