using System;
using System.Drawing;

namespace Ralranor.Text.Html
{
    /// <summary>
    /// Hilfsfunktionen für die Html Klassen: Umwandlung von Farben und Typen in Attributwerte,
    /// Maskieren von Text und Einfassen von Text in Schrift, Farbe und Ausrichtung.
    /// </summary>
    public static class HtmlHelper
    {
        #region Convert
        /// <summary>
        /// Liefert die Farbe als "RRGGBB" (ohne "#"), wie TableViewRowEx sie für die Schrift
        /// schreibt; Alpha wird nicht geschrieben.
        /// </summary>
        public static string Convert(Color color)
        {
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Liefert die Einheit, die der Zahl folgt: "%" für Percent, "" für None.
        /// </summary>
        public static string Convert(sizeTypes type)
        {
            switch (type)
            {
                case sizeTypes.Percent:
                    return "%";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Liefert den Namen des Typs als Wert des frame Attributs.
        /// </summary>
        public static string Convert(frameTypes type)
        {
            return type.ToString();
        }

        /// <summary>
        /// Liefert den Namen des Typs als Wert des rules Attributs.
        /// </summary>
        public static string Convert(ruleTypes type)
        {
            return type.ToString();
        }
        #endregion

        #region MaskReservedCharacters
        /// <summary>
        /// Maskiert die in Html reservierten Zeichen &amp;, &lt;, &gt; und ". null ergibt "".
        /// </summary>
        /// <param name="text">Der zu maskierende Text.</param>
        /// <param name="convertLineBreaks">true: Zeilenumbrüche werden als &lt;br&gt; geschrieben.</param>
        /// <returns>Der maskierte Text.</returns>
        public static string MaskReservedCharacters(string text, bool convertLineBreaks)
        {
            if (text == null)
            {
                return "";
            }

            // & zuerst, sonst würden die eingefügten Entities nochmals maskiert.
            text = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

            if (convertLineBreaks)
            {
                text = text.Replace("\r\n", "<br>").Replace("\n", "<br>");
            }

            return text;
        }
        #endregion

        #region Text
        /// <summary>
        /// Fasst den Text in ein font Tag mit der Farbe ein.
        /// </summary>
        /// <param name="maskText">true: der Text wird vorher maskiert; false, wenn er schon Html ist.</param>
        public static string ColoredText(string text, Color color, bool maskText)
        {
            FONT font = new FONT(null, color);
            font.InLay = maskText ? MaskReservedCharacters(text, false) : text;
            return font.ToHtml(null);
        }

        /// <summary>
        /// Fasst den farbigen Text in eine einzellige Tabelle mit der Hintergrundfarbe ein; die
        /// Zelle trägt die Ausrichtung.
        /// </summary>
        /// <param name="maskText">true: der Text wird vorher maskiert; false, wenn er schon Html ist.</param>
        public static string ColoredTextColoredBackground(string text, Color textColor, Color backgroundColor, TextAlignment alignment, bool maskText)
        {
            TD td = new TD(ColoredText(text, textColor, maskText));
            td.align = new align(alignment);

            TR tr = new TR();
            tr.InLay = td.ToHtml(null);

            TABLE table = new TABLE();
            table.bgColor = backgroundColor;
            table.InLay = tr.ToHtml(null);
            return table.ToHtml(null);
        }

        /// <summary>
        /// Fasst den Text in ein FONT Tag mit Schrift und Farbe ein; eine null Schrift schreibt
        /// nur die Farbe.
        /// </summary>
        /// <param name="maskText">true: der Text wird vorher maskiert; false, wenn er schon Html ist.</param>
        public static string Font(IHtmlBuilderConfiguration configuration, Font font, Color color, string text, bool maskText)
        {
            FONT tag = new FONT(font, color);
            tag.InLay = maskText ? MaskReservedCharacters(text, false) : text;
            return tag.ToHtml(configuration);
        }

        /// <summary>
        /// Fasst den Text in ein DIV mit der Ausrichtung ein.
        /// </summary>
        public static string Alignment(string text, TextAlignment alignment)
        {
            return new DIV(new align(alignment)) { InLay = text }.ToHtml(null);
        }
        #endregion
    }
}
