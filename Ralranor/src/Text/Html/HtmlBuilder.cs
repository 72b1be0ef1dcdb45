/*
 * Builds HTML text from a tree of HtmlBase objects, each rendering itself through ToHtml with an
 * IHtmlBuilderConfiguration that supplies body and font attributes. HtmlDocument wraps its blocks
 * in a style block, head and body. HtmlElementContainer joins blocks without wrapping. TableView
 * emits a full-width table of TableViewRow and TableViewTitleRow rows, whose text goes through
 * HtmlHelper.MaskReservedCharacters. TagBase, SingleTagBase and AttributeBase keep a checked name
 * plus raw attribute text or content, and format them into tag or attribute strings.
 * HtmlRowBuilder collects TD objects that HtmlDataTable adds as one DataTable row; ItemLayout only
 * holds layout values.
 */
using System;
using System.Data; 
using System.Text;
using System.Collections; 
using System.Drawing;

namespace Ralranor.Text.Html
{
    #region ItemLayout
    /// <summary>
    /// Benötigt von TableViewRow.
    /// </summary>
    public class ItemLayout
    {
        /// <summary>
        /// These are the defaults for any constructor that leaves them unset: light blue background
        /// and black text, while Font stays null and Alignment keeps its type's default value.
        /// </summary>
        private TextAlignment m_Alignment; 
        private Font m_Font; 
        private Color m_BackgroundColor = Color.LightBlue; 
        private Color m_ForeColor = Color.Black; 

        #region Konstruktoren
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ItemLayout"/> class.
        /// </summary>
        public ItemLayout()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ItemLayout"/> class.
        /// </summary>
        /// <param name="font">The font.</param>
        public ItemLayout(Font font)
        {
            this.Font = font; 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ItemLayout"/> class.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <param name="foreColor">Color of the fore.</param>
        public ItemLayout(Font font, Color foreColor) : this(font)
        {
            this.ForeColor = foreColor;
        }

        /// <summary>
        /// Each overload chains to the next shorter one, so font, fore colour, background and
        /// alignment are assigned in that order.
        /// </summary>
        public ItemLayout(Font font, Color foreColor, Color backgroundColor) : this(font, foreColor)
        {
            this.BackgroundColor = backgroundColor;
        }

        public ItemLayout(Font font, Color foreColor, Color backgroundColor, TextAlignment alignment) : this(font, foreColor, backgroundColor)
        {
            this.Alignment = alignment;
        }

        /// <summary>
        /// The colour-only overloads join the font chain with a null font, so Font stays null.
        /// </summary>
        public ItemLayout(Color foreColor) : this(null, foreColor)
        {
        }

        public ItemLayout(Color foreColor, Color backgroundColor) : this(null, foreColor, backgroundColor)
        {
        }

        public ItemLayout(Color foreColor, Color backgroundColor, TextAlignment alignment) : this(null, foreColor, backgroundColor, alignment)
        {
        }

        public ItemLayout(Font font, TextAlignment alignment) : this(font)
        { 
            this.Alignment = alignment; 
        }

        /// <summary>
        /// Chains to the (Font, TextAlignment) overload with a null font, leaving both colours at
        /// their defaults.
        /// </summary>
        public ItemLayout(TextAlignment alignment) : this(null, alignment)
        { 
        }
        #endregion


        #region Eigenschaften
        public Font Font
        {
            get { return m_Font; }
            set { m_Font = value;}
        }

        public Color ForeColor
        {
            get { return m_ForeColor; }
            set { m_ForeColor = value; }
        }

        public Color BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value;  }
        }

        public TextAlignment Alignment
        {
            get { return m_Alignment;}
            set {m_Alignment = value; }
        }
        #endregion
    }
    #endregion



    #region HtmlBase
    /// <summary>
    /// Stellt die Basisklasse für alle erstellten Htmlblöcke dar.
    /// </summary>
    public abstract class HtmlBase
    {
        /// <summary>
        /// Erstellt einen Htmltext.
        /// </summary>
        /// <param name="configuration">Die Configuration die genutzt werden soll.</param>
        /// <returns>Erstellten Htmltext.</returns>
        public abstract string ToHtml(IHtmlBuilderConfiguration configuration);
    }
    #endregion

   
    #region SingleTagBase
    /// <summary>
    /// Stellt die Basisklasse für alle vereinzelten HtmlTags dar.
    /// </summary>
    public abstract class SingleTagBase : HtmlBase
    {
        /// <summary>
        /// Starts as "div", so GetTag has a name even if a subclass never sets one.
        /// </summary>
        private string m_Name = "div";
        /// <summary>
        /// Raw attribute text, inserted into the tag unchanged; null means the tag has no
        /// attributes.
        /// </summary>
        private string m_Attributes;

        #region Eigenschaften
        /// <summary>
        /// Gets or sets der Tagname.
        /// </summary>
        /// <value>Der Tagname.</value>
        protected string Name
        {
            get { return m_Name; }
            // Null or empty values throw TagException and leave the old name in place, so the name
            // is never null or empty.
            set 
            {
                if (value == null)
                {
                    throw new TagException("Member Name darf nicht null gesetzt werden.", "SingleTagBase.GetTag");
                }

                if (value.Length <= 0)
                {
                    throw new TagException("Member Name darf nicht unbenannt(leer) gesetzt werden.", "SingleTagBase.GetTag"); 
                }

                m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets der Wert steht für die Parameter.
        /// </summary>
        /// <value>Der Wert steht für die Parameter.</value>
        protected string Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value;  }
        }
        #endregion

        #region GetTag
        /// <summary>
        /// Erstellt aus den gesetzten Membern einen Tag.
        /// </summary>
        /// <returns>Einen gültigen Tag.</returns>
        protected string GetTag()
        {
            if (Name == null)
            {
                throw new TagException("Member Name darf nicht null sein.", "SingleTagBase.GetTag");
            }

            if (Name.Length <= 0)
            {
                throw new TagException("Member Name darf nicht unbenannt(leer) sein.", "SingleTagBase.GetTag"); 
            }

            // Only null skips the attribute part. For example, Name "br" gives <BR>, and
            // Attributes class="x" gives <BR class="x" >. An empty string still adds the spaces
            // and gives <BR  >. No closing tag is written.
            if (Attributes == null)
            {
                return string.Format("<{0}>", Name.ToUpper());
            }
            else
            {
                return string.Format("<{0} {1} >", Name.ToUpper(), Attributes);
            }
        }

        #endregion
    }
    #endregion


    #region TagBase
    /// <summary>
    /// Stellt die Basisklasse für alle Hmtl Block Tags dar. 
    /// 
    /// Tags wie z. B. P, DIV, BODY etc.
    /// </summary>
    public abstract class TagBase : HtmlBase
    {
        /// <summary>
        /// Content between the opening and closing tags. It starts empty and the InLay setter
        /// rejects null, so the content is always a string.
        /// </summary>
        private string m_InLay = "";
        private string m_Name = "div";
        /// <summary>
        /// Raw attribute text, handled as in SingleTagBase: null omits it.
        /// </summary>
        private string m_Attributes;

        #region Eigenschaften
        /// <summary>
        /// Gets or sets der Tagname.
        /// </summary>
        /// <value>Der Tagname.</value>
        protected string Name
        {
            get { return m_Name; }
            set 
            {
                if (value == null)
                {
                    throw new TagException("Member Name darf nicht null gesetzt werden.", "TagBase.get_Name");
                }

                if (value.Length <= 0)
                {
                    throw new TagException("Member Name darf nicht unbenannt(leer) gesetzt werden.", "TagBase.get_Name"); 
                }

                m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets der Wert steht für die Parameter.
        /// </summary>
        /// <value>Der Wert steht für die Parameter.</value>
        protected string Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value;  }
        }

        /// <summary>
        /// Gets or sets der Inhalt des Tags.
        /// </summary>
        /// <value>Der Inhalt des Tags.</value>
        public string InLay
        {
            get { return m_InLay; }
            set
            {
                if (value == null)
                { 
                    throw new TagException("Member InLay darf nicht null gesetzt werden.", "TagBase.get_InLay");
                }
                m_InLay = value;
            }
        }
        #endregion


        #region GetTag
        /// <summary>
        /// Erstellt aus den gesetzten Membern einen Tag.
        /// </summary>
        /// <returns>Einen gültigen Tag.</returns>
        protected string GetTag()
        {
            if (Name == null)
            {
                throw new TagException("Member Name darf nicht null sein.", "TagBase.GetTag");
            }

            if (Name.Length <= 0)
            {
                throw new TagException("Member Name darf nicht unbenannt(leer) sein.", "TagBase.GetTag"); 
            }

            if (InLay == null)
            {
                throw new TagException("Member InLay darf nicht null sein.", "TagBase.GetTag");
            }

            // Content is inserted as is. For example, Name "p" and InLay "Hi" give <P>Hi</P>, and
            // with Attributes align="left" the result is <P align="left" >Hi</P>.
            if (Attributes == null)
            {
                return string.Format("<{0}>{1}</{0}>", Name.ToUpper(), InLay);
            }
            else
            {
                return string.Format("<{0} {1} >{2}</{0}>", Name.ToUpper(), Attributes, InLay);
            }
        }
        #endregion
    }
    #endregion


    #region AttributeBase
    /// <summary>
    /// Klasse stellt die Basis für alle Attribute dar.
    /// </summary>
    public abstract class AttributeBase : HtmlBase
    {
        /// <summary>
        /// Both fields stay null until their setters run, and GetAttribute throws
        /// AttributeException until both are set.
        /// </summary>
        private string m_AttrValue;
        private string m_AttrName;


        #region Eigenschaften
        /// <summary>
        /// Internal, so only code in this assembly can set or read the name and value; subclasses
        /// in other assemblies cannot.
        /// </summary>
        internal string AttributeName
        {
            get { return m_AttrName; }
            set 
            {
                if (value == null || value.Length <= 0)
                {
                    throw new AttributeException("Member AttributeName darf nicht leer oder null gesetzt werden.", "AttributeBase.GetAttribute");
                }
                m_AttrName = value; 
            }
        }

        internal string AttributeValue
        {
            get { return m_AttrValue; }
            set 
            {
                if (value == null || value.Length <= 0)
                {
                    throw new AttributeException("Member AttributeValue darf nicht leer oder null gesetzt werden.", "AttributeBase.GetAttribute"); 
                }
                m_AttrValue = value; 
            }
        }
        #endregion


        #region GetAttribute
        /// <summary>
        /// Erstellt aus den gesetzten Membern einen Attribut String.
        /// </summary>
        /// <returns>Den Attribut String.</returns>
        protected string GetAttribute()
        {
            if (AttributeName == null || AttributeName.Length <= 0)
            {
                throw new AttributeException("Member AttributeName ist leer oder null.", "AttributeBase.GetAttribute"); 
            }

            if (AttributeValue == null || AttributeValue.Length <= 0)
            {
                throw new AttributeException("Member AttributeValue ist leer oder null.", "AttributeBase.GetAttribute"); 
            }

            // Lower-cases the name and adds a space on each side so attributes can be
            // concatenated; for example "BGCOLOR" and "#FF0000" give ' bgcolor="#FF0000" '.
            return string.Format(" {0}=\"{1}\" ", AttributeName.ToLower(), AttributeValue);
        }
        #endregion
    }
    #endregion


    #region HtmlDataTable

    /// <summary>
    /// A DataTable with InsertRow helpers that store TD objects as column values, plus a TABLE
    /// instance created per table and exposed read-only.
    /// </summary>
    public class HtmlDataTable : DataTable
    {
        private TABLE m_table = new TABLE(); 

        public TABLE TableAttributes
        {
            get { return m_table; }
        }


        public void InsertRow(params TD[] tdList)
        {
            // Rows.Add receives the TD array as its object[] values, one per column, so the
            // columns must exist first; more values than columns makes Add throw.
            this.Rows.Add(tdList);
        }

        public void InsertRow(HtmlRowBuilder builder)
        { 
            // Row returns a new array, so later CreateRow or Clear calls on the builder do not
            // change the row that was added.
            this.InsertRow(builder.Row);
        }
    }
    #endregion

    #region HtmlRowBuilder

    /// <summary>
    /// Diese Klasse erstellt eine Zeile eines Datagrids. 
    /// </summary>
    public class HtmlRowBuilder
    {
        /// <summary>
        /// Entries in insertion order; each entry is a new TD built by the CreateRow(string, TD)
        /// overload.
        /// </summary>
        private ArrayList m_values = new ArrayList(); 

        public TD[] Row
        { 
            get
            { 
                // ToArray(typeof(TD)) creates a new typed array on each call.
                return (TD[])m_values.ToArray(typeof(TD));
            }
        }
        

        public void CreateRow(string cellValue, TD cellAttributes)
        { 
            if (cellValue == null)
            {
                cellValue = ""; 
            }

            // A null template falls back to CreateRow(string), which calls back here with a new
            // TD(), so the recursion ends after one step.
            if (cellAttributes == null)
            {
                this.CreateRow(cellValue); 
                return; 
            }

            // Each entry is a new TD constructed from the template, so one template object can be
            // passed for many cells.
            TD td = new TD(cellAttributes);
            td.InLay = cellValue;
            m_values.Add(td); 
        }

        /// <summary>
        /// Die Zelle wird mit keinen weiteren Paramtern gesetzt.
        /// </summary>
        /// <param name="cellValue"></param>
        public TD CreateRow(string cellValue)
        {
            if (cellValue == null)
            {
                cellValue = ""; 
            }

            this.CreateRow(cellValue, new TD());

            // The entry just added is the last one in the list, and returning it lets the caller
            // adjust it further.
            return (TD)m_values[m_values.Count - 1]; 
        }

        public void CreateRow(TD cellAttributes, params string[] cellValues)
        {
            if (cellAttributes == null)
            {
                cellAttributes = new TD();
            }

            if (cellValues == null)
            {
                return; 
            }

            // Null values are skipped and every other value gets its own TD from the same
            // template; for example, CreateRow(t, "a", null, "b") adds two entries.
            for (int i = 0; i < cellValues.Length; i++)
            {
                if (cellValues[i] != null)
                { 
                    this.CreateRow(cellValues[i], cellAttributes); 
                }
            }
        }

        /// <summary>
        /// Clear lets one builder produce several rows: InsertRow takes the Row array, after which
        /// the list can be emptied for the next row.
        /// </summary>
        public void Clear()
        { 
            m_values.Clear();
        }
    }

    #endregion

    #region HtmlDocument
    /// <summary>
    /// Die Klasse stellt alle Html Inhalt dar.
    /// </summary>
    public class HtmlDocument : HtmlBase
    {
        /// <summary>
        /// Title written into the head; the getter turns a null title into an empty string and
        /// stores it.
        /// </summary>
        private string m_HtmlDocumentTitle = "RALRANOR";
        private ArrayList m_HtmlBlocksOfBody = new ArrayList();
        /// <summary>
        /// One colour used for link, vlink and alink alike.
        /// </summary>
        private HyperlinkColors m_HyperlinkColor; 

        #region Eigenschaften
        public string TitleOfDocument
        { 
            get
            {
                if (m_HtmlDocumentTitle == null)
                { 
                    m_HtmlDocumentTitle = ""; 
                }

                return m_HtmlDocumentTitle;
            }

            set
            {
                m_HtmlDocumentTitle = value; 
            }
        }
        #endregion

        /// <summary>
        /// The parameterless constructor uses HyperlinkColors.Default, which renders as black
        /// links.
        /// </summary>
        public HtmlDocument() : this(HyperlinkColors.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:HtmlDocument"/> class.
        /// </summary>
        public HtmlDocument(HyperlinkColors hyperlinkColor)
        {
            this.m_HyperlinkColor = hyperlinkColor;
        }

        #region Add
        /// <summary>
        /// Fügt ein Block hinzu der im Html Body geschrieben werden soll.
        /// </summary>
        /// <param name="htmlBlock">Hinzuzufügenden Htmlblock.</param>
        public void Add(HtmlBase htmlBlock)
        {
            // Null blocks are ignored, so ToHtml never meets a null entry.
            if (htmlBlock != null)
            {
                m_HtmlBlocksOfBody.Add(htmlBlock);
            }
        }

        /// <summary>
        /// Erstellt von allen hinzugefügten Blöcken einen Htmltext.
        /// </summary>
        /// <param name="configuration">Die Configuration die genutzt werden soll.</param>
        /// <returns>Erstellten Htmltext.</returns>
        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            StringBuilder htmlText = new StringBuilder();
            // The style block that keeps links underlined is written before the html element, so
            // it comes first in the output.
            htmlText.Append("<style type=\"text/css\">");
            htmlText.Append("a:link {text-decoration:underline;}");
            htmlText.Append("a:visited {text-decoration:underline;}");
            htmlText.Append("</style>");

            // The null format provider makes AppendFormat use the current culture. For example,
            // HyperlinkColors.Blue writes link, vlink and alink as "0000FF", next to whatever
            // GetBodyAttributes returns.
            htmlText.AppendFormat(null, "<html><head><title>{0}</title></head><body {1} link=\"{2}\" vlink=\"{2}\" alink=\"{2}\">", 
                                          TitleOfDocument, configuration.GetBodyAttributes(), ConvertColorToHex(m_HyperlinkColor));

            // Blocks render in the order they were added, and each receives the same
            // configuration.
            for (int i = 0; i < m_HtmlBlocksOfBody.Count; i++)
            {
                htmlText.Append(((HtmlBase)m_HtmlBlocksOfBody[i]).ToHtml(configuration));
            }

            htmlText.Append("</body></html>");

            return htmlText.ToString();
        }
        #endregion

        private string ConvertColorToHex(HyperlinkColors color)
        {
            switch(color)
            { 
                // Black and Default share "000000"; any other value yields an empty string, so the
                // three link attributes come out empty.
                case HyperlinkColors.Black:
                case HyperlinkColors.Default: 
                    return "000000"; 
                    
                case HyperlinkColors.Blue: 
                    return "0000FF";
                    
                case HyperlinkColors.Red:
                    return "FF0000";
                    
                default:
                    return "";
            }
        }
    }
    #endregion


    #region HtmlElementContainer
    /// <summary>
    /// Die Klasse stellt alle Html Inhalt dar.
    /// </summary>
    public class HtmlElementContainer : HtmlBase
    {
        /// <summary>
        /// Elements render in insertion order with nothing around them, so a container can be added
        /// to an HtmlDocument or to another container as one block.
        /// </summary>
        private ArrayList m_Elements = new ArrayList();

        /// <summary>
        /// Fügt ein Block hinzu der im Html Body geschrieben werden soll.
        /// </summary>
        /// <param name="htmlElement">Hinzuzufügenden Htmlblock.</param>
        public void Add(HtmlBase htmlElement)
        {
            if (htmlElement != null)
            {
                this.m_Elements.Add(htmlElement);
            }
        }

        #region ToHtml
        /// <summary>
        /// Erstellt von allen hinzugefügten Blöcken einen Htmltext.
        /// </summary>
        /// <param name="configuration">Die Configuration die genutzt werden soll.</param>
        /// <returns>Erstellten Htmltext.</returns>
        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            StringBuilder htmlText = new StringBuilder();

            for (int i = 0; i < this.m_Elements.Count; i++)
            {
                htmlText.Append( ((HtmlBase)this.m_Elements[i]).ToHtml(configuration));
            }

            return htmlText.ToString();
        }
        #endregion
    }
    #endregion


    #region TableView

    #region TableView
    /// <summary>
    /// Diese Klasse erstellt einen Html Block mit einem Titel und reihenweise Inhalt.
    /// </summary>
    public class TableView : HtmlBase
    {
        /// <summary>
        /// Holds only TableViewRowBase items, since Add takes that type and drops null.
        /// </summary>
        private ArrayList m_Items = new ArrayList(); 

        public void Add(TableViewRowBase item)
        {
            if (item != null)
            { 
                this.m_Items.Add(item);
            }
        }


        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            StringBuilder htmlBuilder = new StringBuilder();
            // TableViewRow and TableViewTitleRow each write a whole tr element, so the table only
            // adds the surrounding table tags.
            htmlBuilder.Append("<table width=\"100%\">");

            foreach (TableViewRowBase item in m_Items)
            {
                if (item != null)
                {
                    htmlBuilder.Append(item.ToHtml(configuration));
                }
            }

            htmlBuilder.Append("</table>");

            return htmlBuilder.ToString();
        }
    }
    #endregion


    #region TableViewRowBase
    /// <summary>
    /// Empty base type that TableView.Add accepts, so only row types can be added to a table view.
    /// </summary>
    public abstract class TableViewRowBase : HtmlBase
    {
    }
    #endregion

    #region TableViewRow
    public class TableViewRow : TableViewRowBase
    {
        /// <summary>
        /// A null title selects the single-cell layout in ToHtml; any other title, even an empty
        /// one, gives two cells.
        /// </summary>
        private string m_Title;
        private string m_Text;
        private Color m_TextColor;
        private Color m_BackgroundColor;



        #region Konstruktoren
        public TableViewRow(string text)
        {
            this.m_Text = text; 
            // The overloads without grayBackground or a colour use this alert style of light red
            // background and red text; all other overloads use black text.
            this.m_BackgroundColor = Color.FromArgb(255, 153, 153); 
            this.m_TextColor = Color.Red; 
        }

        public TableViewRow(string text, bool grayBackground)
        {
            this.m_Text = text;
            if (grayBackground) 
            {
                this.m_BackgroundColor = Color.FromArgb(204, 204, 204);
            }
            else
            {
                this.m_BackgroundColor = Color.Transparent; 
            }
            this.m_TextColor = Color.Black; 
        }

        public TableViewRow(string title, string text)
        {
            this.m_Title = title; 
            this.m_Text = text; 
            this.m_BackgroundColor = Color.FromArgb(255, 153, 153); 
            this.m_TextColor = Color.Red; 
        }
 
        public TableViewRow(string title, string text, bool grayBackground)
        {
            this.m_Title = title;
            this.m_Text = text;
            if (grayBackground)
            {
                this.m_BackgroundColor = Color.FromArgb(204, 204, 204);
            }
            else
            {
                this.m_BackgroundColor = Color.Transparent;
            }
            this.m_TextColor = Color.Black;
        }

        public TableViewRow(string title, string text, Color backgroundColor)
        {
            this.m_Title = title;
            this.m_Text = text;
            this.m_BackgroundColor = backgroundColor;
            // An explicit background always comes with black text.
            this.m_TextColor = Color.Black;
        }
        #endregion

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // Without a title, the text fills one bold, left-aligned cell spanning both columns.
            // The row and the cell share the background colour, written as '#' plus the result of
            // HtmlHelper.Convert.
            if (m_Title == null)
            {
                return string.Format("<tr bgcolor=\"#{0}\"><td bgcolor=\"#{0}\" align=\"left\" colspan=\"2\"><font {1}><b>{2}</b></font></td></tr>",
                                        HtmlHelper.Convert(m_BackgroundColor), 
                                        configuration.GetFontAttributes("Arial", 2, m_TextColor.ToArgb()), 
                                        HtmlHelper.MaskReservedCharacters(m_Text, false));
            }
            else
            {
                // With a title, a bold title cell 50px wide comes before the text cell. Both use
                // Arial size 2 in the text colour, passed as the colour's ARGB integer.
                return string.Format("<tr bgcolor=\"#{0}\"><td align=\"left\" width=\"50px\"><font {1}><b>{2}</b></font></td><td bgcolor=\"#{0}\"><font {3}>{4}</font></td></tr>",
                                        HtmlHelper.Convert(m_BackgroundColor),
                                        configuration.GetFontAttributes("Arial", 2, m_TextColor.ToArgb()),
                                        HtmlHelper.MaskReservedCharacters(m_Title, false), 
                                        configuration.GetFontAttributes("Arial", 2, m_TextColor.ToArgb()),
                                        HtmlHelper.MaskReservedCharacters(m_Text, false));
            }
        }


        #region Static Instance
        /// <summary>
        /// Returns a new instance on each access, with empty title and text and a transparent
        /// background; its non-null title selects the two-cell layout.
        /// </summary>
        public static TableViewRow Empty
        {
            get
            {
                return new TableViewRow("", "", false);
            }
        }
        #endregion
    }
    #endregion

    #region TableViewTitleRow
    public class TableViewTitleRow : TableViewRowBase
    {
        private string m_Title;
        private Color m_TextColor;
        private Color m_BackgroundColor;

        #region Konstruktoren
        public TableViewTitleRow(string title)
        {
            this.m_Title = title;
            // The default title style is a (170, 170, 255) background with black text; the alert
            // style matches TableViewRow's light red background and red text.
            this.m_BackgroundColor = Color.FromArgb(170, 170, 255);
            this.m_TextColor = Color.Black;
        }

        public TableViewTitleRow(string title, bool alert)
        {
            this.m_Title = title;

            if (alert)
            {
                this.m_BackgroundColor = Color.FromArgb(255, 153, 153);
                this.m_TextColor = Color.Red;
            }
            else
            {
                this.m_BackgroundColor = Color.FromArgb(170, 170, 255);
                this.m_TextColor = Color.Black;
            }
        }

        public TableViewTitleRow(string title, Color backgroundColor)
        {
            this.m_Title = title;
            this.m_BackgroundColor = backgroundColor;
        }
        #endregion

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // Renders one bold cell spanning two columns in Arial size 3, one step larger than the
            // size 2 used by TableViewRow.
            return string.Format("<tr bgcolor=\"#{0}\"><td align=\"left\" colspan=\"2\"><font {1}><b>{2}</b></font></td></tr>", 
                                    HtmlHelper.Convert(m_BackgroundColor), 
                                    configuration.GetFontAttributes("Arial", 3, m_TextColor.ToArgb()), 
                                    HtmlHelper.MaskReservedCharacters(m_Title, false));
        }
    }
    #endregion
    #endregion
}
