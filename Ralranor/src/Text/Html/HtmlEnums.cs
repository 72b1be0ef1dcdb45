using System;

namespace Ralranor.Text.Html
{
    /// <summary>
    /// Horizontale Ausrichtung; der Name wird als Wert des align Attributs geschrieben.
    /// </summary>
    public enum TextAlignment
    {
        left
    }

    /// <summary>
    /// Vertikale Ausrichtung; der Name wird als Wert des valign Attributs geschrieben.
    /// </summary>
    public enum TextVAlignment
    {
        baseline
    }

    /// <summary>
    /// Einheit einer Größe; HtmlHelper.Convert liefert den Text, der der Zahl folgt.
    /// </summary>
    public enum sizeTypes
    {
        /// <summary>Keine Einheit (Pixel bzw. Anzahl).</summary>
        None,
        /// <summary>Prozent, geschrieben als "%".</summary>
        Percent
    }

    /// <summary>
    /// Werte des rules Attributs einer Tabelle; der Name wird geschrieben.
    /// </summary>
    public enum ruleTypes
    {
        none
    }

    /// <summary>
    /// Werte des frame Attributs einer Tabelle; der Name wird geschrieben.
    /// </summary>
    public enum frameTypes
    {
        border
    }

    /// <summary>
    /// Hintergrundfarben einer TableViewRowEx.
    /// </summary>
    public enum TableViewRowColors
    {
        White,
        Gray,
        Red,
        Green
    }

    /// <summary>
    /// Farbe der Hyperlinks eines HtmlDocument.
    /// </summary>
    public enum HyperlinkColors
    {
        Default,
        Black,
        Blue,
        Red
    }
}
