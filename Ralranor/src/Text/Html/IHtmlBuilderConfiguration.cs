using System;

namespace Ralranor.Text.Html
{
    /// <summary>
    /// Wird vom Aufrufer an ToHtml übergeben und liefert die Attribute, die das Aussehen des
    /// Dokuments bestimmen (Body und Schrift).
    /// </summary>
    public interface IHtmlBuilderConfiguration
    {
        /// <summary>
        /// Liefert die Attribute des body Tags, z. B. ' bgcolor="#FFFFFF" '.
        /// </summary>
        /// <returns>Die Attribute des body Tags.</returns>
        string GetBodyAttributes();

        /// <summary>
        /// Liefert die Attribute eines font Tags ohne Farbe.
        /// </summary>
        /// <param name="face">Der Schriftname, z. B. "Arial".</param>
        /// <param name="size">Die Html Schriftgröße.</param>
        /// <returns>Die Attribute des font Tags.</returns>
        string GetFontAttributes(string face, int size);

        /// <summary>
        /// Liefert die Attribute eines font Tags mit Farbe.
        /// </summary>
        /// <param name="face">Der Schriftname, z. B. "Arial".</param>
        /// <param name="size">Die Html Schriftgröße.</param>
        /// <param name="argb">Die Schriftfarbe als Color.ToArgb().</param>
        /// <returns>Die Attribute des font Tags.</returns>
        string GetFontAttributes(string face, int size, int argb);
    }
}
