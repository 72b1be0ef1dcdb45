/*
 * Renders an hr element from optional align, size, width and noshade settings; the fields start
 * null, so a new HR emits no attributes until a setting is assigned or a property is read.
 */
namespace Ralranor.Text.Html
{
    public class HR
        : SingleTagBase
    {
        public align align
        {
            get
            {
                // Each getter stores a default object, so merely reading align, width or size adds
                // that attribute to the next ToHtml output.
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
        public size size
        {
            get
            {
                if (m_size == null)
                {
                    m_size = new size();
                }
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }
        public bool NoShade
        {
            get { return m_bNoShade; }
            set { m_bNoShade = value; }
        }
        private align m_Alignment;
        private width m_width;
        private size m_size;
        private bool m_bNoShade;


        public HR()
            : base()
        {
            Name = "hr";
        }

        /// <summary>
        /// Null arguments leave the matching attribute out.
        /// </summary>
        public HR(align Alignment, width Width, size Size, bool bNoShade)
            : this()
        {
            m_Alignment = Alignment;
            m_width = Width;
            m_size = Size;
            m_bNoShade = bNoShade;
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // Attributes are emitted in the order align, size, width, noshade; a default width
            // read through the property gives 100 with Percent, and a default size gives 1 with
            // None.
            Attributes =
                ((m_Alignment == null) ? "" : align.ToHtml(configuration)) +
                ((m_size == null) ? "" : size.ToHtml(configuration)) +
                ((m_width == null) ? "" : width.ToHtml(configuration)) +
                ((NoShade) ? " noshade " : "");
            return GetTag();
        }
    }
}
