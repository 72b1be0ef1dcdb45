/*
 * Renders a font element with color, face and size attributes, then wraps it in b, i and a
 * background table as the font style and BackgroundColor require. ToHtml reads the fields
 * directly, so the Font property's lazy Arial default only takes effect once that getter has been
 * read.
 */
using System;
using System.Text;

namespace Ralranor.Text.Html
{
    public class FONT 
        : TagBase
    {
        private System.Drawing.Font m_Font;
        public System.Drawing.Font Font
        {
            get
            {
                // Reading this getter stores the default, which from then on adds face and size to
                // the output.
                if (m_Font == null)
                {
                    m_Font = new System.Drawing.Font("Arial",3);
                }
                return m_Font;
            }
            set
            {
                m_Font = value;
            }
        }
        private System.Drawing.Color m_bgColor = System.Drawing.Color.Transparent;
        public System.Drawing.Color BackgroundColor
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
        private System.Drawing.Color m_ForeColor = System.Drawing.Color.Black;
        public System.Drawing.Color ForeColor
        {
            get
            {
                return m_ForeColor;
            }
            set
            {
                m_ForeColor = value;
            }
        }


        public FONT()
            : base()
        {
            Name = "font";
        }

        public FONT(System.Drawing.Font font,System.Drawing.Color foreColor)
            : this()
        {
            m_Font = font;
            m_ForeColor = foreColor;
        }

        public FONT(System.Drawing.Font font, System.Drawing.Color foreColor,System.Drawing.Color backColor)
            : this(font,foreColor)
        {
            m_bgColor = backColor;
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            Attributes = " color=\"#" + HtmlHelper.Convert(m_ForeColor) + "\" ";
            if (m_Font != null)
            {
                Attributes += String.Format(" face=\"{0}\" ",m_Font.Name);
                // Size is truncated to an integer, so a 10.5 point font gives size 10.
                Attributes += String.Format(" size=\"{0}\" ",(int) m_Font.Size);
            }

            // Without a font the style is Regular, so no b or i is added.
            System.Drawing.FontStyle style = (m_Font != null) ? m_Font.Style : System.Drawing.FontStyle.Regular;

            StringBuilder bld = new StringBuilder();
            bld.Append(GetTag());

            // Each prefix is inserted at position 0, so the last one inserted becomes outermost.
            // With bold, italic and a background the result is table, i, b, the font tag, then the
            // closing b, i and table in matching order.
            if ((style & System.Drawing.FontStyle.Bold) != 0)
            {
                bld.Insert(0,"<b>");
            }

            if ((style & System.Drawing.FontStyle.Italic) != 0)
            {
                bld.Insert(0,"<i>");
            }

            if (m_bgColor != System.Drawing.Color.Transparent)
            {
                bld.Insert(0,String.Format("<table bgcolor=\"#{0}\">",HtmlHelper.Convert(m_bgColor)));
            }
            
            if ((style & System.Drawing.FontStyle.Bold) != 0)
            {
                bld.Append("</b>");
            }

            if ((style & System.Drawing.FontStyle.Italic) != 0)
            {
                bld.Append("</i>");
            }

            if (m_bgColor != System.Drawing.Color.Transparent)
            {
                bld.Append("</table>");
            }
            
            return bld.ToString();
        }
    }
}
