/*
 * Builds one HTML table row holding a single left-aligned cell that spans two columns, with one
 * line per added entry, each ended by a br. Every SetLine, SetHyperlink and SetLineWithHyperlink
 * call appends exactly one item to each of seven parallel lists, so index i in every list
 * describes the same line. ToHtml walks these lists by index and emits either a plain font line or
 * an anchor, depending on whether that entry has a non-empty link value. The row's background
 * comes from the color chosen at construction.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;

namespace Ralranor.Text.Html
{
    public class TableViewRowEx : TableViewRowBase
    {
        /// <summary>
        /// Holds the line texts; for hyperlink entries it holds the visible link name.
        /// </summary>
        private ArrayList m_Text;
        private ArrayList Text
        {
            get
            {
                if (m_Text == null)
                {
                    m_Text = new ArrayList();
                }
                return m_Text;
            }
        }
        private ArrayList m_TextColor;
        private ArrayList TextColor
        {
            get
            {
                if (m_TextColor == null)
                {
                    m_TextColor = new ArrayList();
                }
                return m_TextColor;
            }
        }
        private ArrayList m_Bold;
        private ArrayList Bold
        {
            get
            {
                if (m_Bold == null)
                {
                    m_Bold = new ArrayList();
                }
                return m_Bold;
            }
        }
        private ArrayList m_FontSize;
        private ArrayList FontSize
        {
            get
            {
                if (m_FontSize == null)
                {
                    m_FontSize = new ArrayList();
                }
                return m_FontSize;
            }
        }
        private ArrayList m_HyperlinkValue;
        private ArrayList HyperlinkValue
        {
            get
            {
                if (m_HyperlinkValue == null)
                {
                    m_HyperlinkValue = new ArrayList();
                }
                return m_HyperlinkValue;
            }
        }
        private ArrayList m_TextBeforeHyperlink;
        private ArrayList TextBeforeHyperlink
        {
            get
            {
                if (m_TextBeforeHyperlink == null)
                {
                    m_TextBeforeHyperlink = new ArrayList();
                }
                return m_TextBeforeHyperlink;
            }
        }
        /// <summary>
        /// Holds a bool false for plain lines but the string form of useBrackets for links; both
        /// parse with bool.Parse, since bool.ToString gives True or False.
        /// </summary>
        private ArrayList m_HyperlinkBrackets;
        private ArrayList HyperlinkBrackets
        {
            get
            {
                if (m_HyperlinkBrackets == null)
                {
                    m_HyperlinkBrackets = new ArrayList();
                }
                return m_HyperlinkBrackets;
            }
        }
        /// <summary>
        /// The White default is overwritten by every constructor.
        /// </summary>
        private TableViewRowColors m_BackgroundColor = TableViewRowColors.White;

        public TableViewRowEx(TableViewRowColors color) 
        {
            m_BackgroundColor = color;
        }

        /// <summary>
        /// true selects Gray and false selects White.
        /// </summary>
        public TableViewRowEx(bool bGrayTitleBackground) : this((bGrayTitleBackground) ? TableViewRowColors.Gray : TableViewRowColors.White) {}
        
        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<tr ");
            builder.Append(String.Format("bgcolor=\"#{0}\">",GetBackgroundColor(m_BackgroundColor)));
            builder.Append("<td align=\"left\" colspan=\"2\">");

            // The count of Text drives the loop, so the other lists must be at least as long; the
            // Set methods ensure this by always adding to all seven.
            for (int i = 0; i < Text.Count; i++)
            {
                // These are the defaults used when parsing fails: not bold, with brackets, font
                // size 2.
                bool bBold = false;
                bool bUseBrackets =  true;
                uint uiFontSize = 2;
                
                string sText = Text[i] as string;
                Color colText = (Color)TextColor[i];
                string sHyperlinkValue = HyperlinkValue[i] as string;
                string sTextBeforeHyperlink = TextBeforeHyperlink[i] as string;

                // sicherheitshalber mit try..catch 
                // hat eigentlich schon funktioniert.. 
                try
                {
                    // Parsing stops at the first failure, so if Bold cannot be parsed, the bracket
                    // and size defaults remain as well; the catch swallows any exception.
                    bBold           = bool.Parse(Bold[i].ToString());
                    bUseBrackets    = bool.Parse(HyperlinkBrackets[i].ToString());
                    uiFontSize      = uint.Parse(FontSize[i].ToString());
                }
                catch {}

                // create String ftom font attributes
                string strFontAttributes = configuration.GetFontAttributes("Arial", (int) uiFontSize);

                // Hyperlink lines ignore the stored text color and use only the font attributes;
                // plain lines add a color attribute from GetTextColorString.
                if (IsHyperlink(i))
                {
                    // Only entries added by SetLineWithHyperlink carry this prefix text, which is
                    // written before the link and followed by the literal text &nbsp.
                    if (sTextBeforeHyperlink != null)
                        builder.Append(
                            String.Format("{0}{1}{2}&nbsp",
                                          (bBold) ? "<b>" : "",
                                          HtmlHelper.MaskReservedCharacters(sTextBeforeHyperlink,false),
                                          (bBold) ? "</b>" : ""));

                    builder.Append(String.Format("<a href=\"{0}\">", HtmlHelper.MaskReservedCharacters(sHyperlinkValue,false)));
                    // With brackets, the visible name is framed by &lt and &gt; for example, a
                    // bold entry with brackets gives b, &lt, the masked name, &gt and /b inside
                    // the font tag.
                    builder.Append(String.Format("<font {0}>{1}{2}{3}{4}{5}",
                                                 strFontAttributes,
                                                 (bBold) ? "<b>" : "",
                                                 (bUseBrackets) ? "&lt" : "",
                                                 HtmlHelper.MaskReservedCharacters(sText,false),
                                                 (bUseBrackets) ? "&gt" : "",
                                                 (bBold) ? "</b>" : ""));
                    builder.Append("</font></a>");
                    builder.Append("<br>");
                }
                else
                {
                    // For Color.Empty, GetTextColorString returns an empty string, so only the
                    // font attributes are written.
                    builder.Append(String.Format("{0}<font {1} {2}>{3}</font>{4}", 
                        (bBold) ? "<b>" : "",
                        strFontAttributes,
                         GetTextColorString(colText),
                        HtmlHelper.MaskReservedCharacters(sText,false),
                        (bBold) ? "</b>" : ""));
                    builder.Append("<br>");
                }
            }

            builder.Append("</td>");
            builder.Append("</tr>");

            return builder.ToString();
        }

        /// <summary>
        /// Returns true only when the entry's link value exists and its string form is non-empty;
        /// an out-of-range index is caught and counts as no link.
        /// </summary>
        private bool IsHyperlink(int index)
        {
            try
            {
                if ((HyperlinkValue[index] != null) && (HyperlinkValue[index].ToString().Length > 0))
                    return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Maps the row color to a hex string for bgcolor; values not listed fall back to the White
        /// string.
        /// </summary>
        private string GetBackgroundColor(TableViewRowColors color)
        {
            switch (color)
            {
                case TableViewRowColors.Gray:       return "CCCCCC";
                case TableViewRowColors.Red:        return "FF9999";
                case TableViewRowColors.White:      return "FFFFFF";
                case TableViewRowColors.Green:      return "009000";
                default:                            return "FFFFFF";
            }
        }

        /// <summary>
        /// Builds a color attribute from the RGB bytes as two-digit upper-case hex, dropping alpha:
        /// Color.FromArgb(255, 0, 128) gives color = "#FF0080". Color.Empty yields an empty string.
        /// </summary>
        private string GetTextColorString(Color color)
        {
            string strTextColor = String.Empty;
            if (color != Color.Empty)
            {
                string hex = String.Format("{0}{1}{2}",
                    color.R.ToString("X2"),
                    color.G.ToString("X2"),
                    color.B.ToString("X2"));

                strTextColor = String.Format("color = \"#{0}\"", hex);
            }
            return strTextColor;
        }

        /// <summary>
        /// These overloads fill in font size 2 and Color.Empty, the latter meaning no color
        /// attribute.
        /// </summary>
        public void SetLine(string text, bool bold) 
        { 
            SetLine(text, bold, (uint) 2);
        }

        public void SetLine(string text, bool bold, Color textColor) 
        { 
            SetLine(text, bold, (uint) 2, textColor);
        }

        public void SetLine(string text, bool bold, uint fontSize) 
        { 
            SetLine(text, bold, fontSize, Color.Empty);
        }
        
        /// <summary>
        /// Adds null link and prefix values, so IsHyperlink reports false for this entry.
        /// </summary>
        public void SetLine(string text, bool bold, uint fontSize, Color textColor) 
        {
            TextColor.Add(textColor);
            Text.Add(text);
            Bold.Add(bold);
            FontSize.Add(fontSize);
            HyperlinkValue.Add(null);
            TextBeforeHyperlink.Add(null);
            HyperlinkBrackets.Add(false);
        }

        /// <summary>
        /// Text color is fixed to Color.Empty because hyperlink rendering does not use it.
        /// </summary>
        public void SetHyperlink(string hyperlinkName, string hyperlinkValue, uint fontSize, bool bold, bool useBrackets)
        {
            TextColor.Add(Color.Empty);
            Text.Add(hyperlinkName);
            Bold.Add(bold);
            FontSize.Add(fontSize);
            HyperlinkValue.Add(hyperlinkValue);
            TextBeforeHyperlink.Add(null);
            HyperlinkBrackets.Add(useBrackets.ToString());
        }

        /// <summary>
        /// Brackets default to true.
        /// </summary>
        public void SetHyperlink(string hyperlinkName, string hyperlinkValue, uint fontSize, bool bold)
        {
            SetHyperlink(hyperlinkName, hyperlinkValue, fontSize, bold, true);
        }
        
        /// <summary>
        /// Works like SetHyperlink but also stores text that is written before the link on the same
        /// line.
        /// </summary>
        public void SetLineWithHyperlink(string text, string hyperlinkName, string hyperlinkValue, uint fontSize, bool bold, bool useBrackets)
        {
            TextColor.Add(Color.Empty);
            Text.Add(hyperlinkName);
            Bold.Add(bold);
            FontSize.Add(fontSize);
            HyperlinkValue.Add(hyperlinkValue);
            TextBeforeHyperlink.Add(text);
            HyperlinkBrackets.Add(useBrackets.ToString());
        }

        public void SetLineWithHyperlink(string text, string hyperlinkName, string hyperlinkValue, uint fontSize, bool bold)
        {
            SetLineWithHyperlink(text, hyperlinkName, hyperlinkValue, fontSize, bold, true);
        }
    }
}
