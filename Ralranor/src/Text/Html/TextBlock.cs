/*
 * Renders a piece of text as HTML: HtmlHelper masks and aligns the text and wraps it in font and
 * color markup, optionally inside p tags. Font, colors and alignment live in one ItemLayout that
 * is created on first access, so the convenience properties all read and write that object.
 */
using System.Text;
using System.Drawing;

namespace Ralranor.Text.Html
{
    public class TextBlock : HtmlBase
    {
        public ItemLayout Layout
        {
            get
            {
                // The default layout has no font, black text, a transparent background and left
                // alignment.
                if (m_Layout == null)
                    m_Layout = new ItemLayout(null, Color.Black, Color.Transparent, TextAlignment.left);
                return m_Layout;
            }
            set
            {
                // Null is ignored, so Layout never returns null.
                if (value != null)
                    m_Layout = value;
            }
        }

        public bool Paragraph
        {
            get {return m_bParagraph;}
            set {m_bParagraph = value;}
        }

        public Font Font
        {
            get { return Layout.Font; }
            set { Layout.Font = value; }
        }

        public Color TextColor
        {
            get { return Layout.ForeColor; }
            set { Layout.ForeColor = value; }
        }

        public Color BackgroundColor
        {
            get { return Layout.BackgroundColor; }
            set { Layout.BackgroundColor = value; }
        }

        public TextAlignment TextAlignment
        {
            get { return Layout.Alignment; }
            set { Layout.Alignment = value; }
        }

        public string Text
        {
            get { return m_Text; }
            set
            {
                // Null is ignored, so Text stays a string and starts empty.
                if (value != null)
                    m_Text = value;
            }
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            StringBuilder html = new StringBuilder();

            if (Paragraph) html.Append("<p>");

            // Transparent selects the plain colored-text path; any other background uses the
            // variant that also receives the background and alignment.
            if (this.BackgroundColor == Color.Transparent)
            {
                // Nesting from the inside out is MaskReservedCharacters, Alignment, Font, then the
                // color wrapper; the text color is passed both to Font and to the wrapper.
                html.Append(HtmlHelper.ColoredText(
                    HtmlHelper.Font(configuration, this.Font, this.TextColor, HtmlHelper.Alignment(HtmlHelper.MaskReservedCharacters(Text,false), this.TextAlignment), false),
                    TextColor, false));
            }
            else
            {
                html.Append(HtmlHelper.ColoredTextColoredBackground(
                    HtmlHelper.Font(configuration, this.Font, this.TextColor, HtmlHelper.Alignment(HtmlHelper.MaskReservedCharacters(Text,false), this.TextAlignment), false),
                    TextColor,
                    BackgroundColor,
                    this.TextAlignment,
                    false));
            }

            if (Paragraph) html.Append("</p>");

            return html.ToString();
        }

        private string m_Text = "";
        private ItemLayout m_Layout;
        private bool m_bParagraph;

        public TextBlock() 
        { 
        }
    }
}
