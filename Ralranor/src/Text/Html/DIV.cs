/*
 * Renders a div element: ToHtml turns the optional align object into the inherited Attributes
 * string and returns GetTag(), with InLay supplied through the constructor or set later.
 */
namespace Ralranor.Text.Html
{
    public class DIV
        : TagBase
    {
        /// <summary>
        /// Starts non-null, so a fresh DIV emits align with the value left; assign null to drop the
        /// attribute.
        /// </summary>
        private align m_Alignment = new align();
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
        public DIV(string InLay)
        {
            this.InLay = InLay;
            Name = "div";
        }

        public DIV()
            : this("")
        {
        }

        public DIV(align Alignment) 
            : this() 
        {
            m_Alignment = Alignment;
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            Attributes = 
                ((m_Alignment == null) ? "" : align.ToHtml(configuration)) ;
            return GetTag();
        }

    }
}
