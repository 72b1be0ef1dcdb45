/*
 * Renders a p element with an optional align attribute, which ToHtml writes into the inherited
 * Attributes before returning GetTag().
 */
namespace Ralranor.Text.Html
{
    public class P
        : TagBase
    {
        /// <summary>
        /// Starts null, unlike in DIV, so no align is emitted until it is set or the align getter
        /// is read, which stores left.
        /// </summary>
        private align m_Alignment;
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
        public P(string InLay)
        {
            this.InLay = InLay;
            Name = "p";
        }

        public P()
            : this("")
        {
        }

        /// <summary>
        /// A null Alignment leaves the attribute out.
        /// </summary>
        public P(align Alignment) 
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
