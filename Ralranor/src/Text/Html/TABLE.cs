/*
 * Renders a TABLE element whose attributes come from optional align, width, cellpadding,
 * cellspacing, border, rules and frame objects, plus a background color. Each object field starts
 * null and is written only when it is set, passed to the full constructor, or created by reading
 * its property getter. ToHtml concatenates the non-null ones in a fixed order into the inherited
 * Attributes and returns GetTag().
 */
using System;
using System.Drawing;

namespace Ralranor.Text.Html
{
    public class TABLE
        : TagBase
    {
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
        private width m_width;
        public width width
        {
            get
            {
                // Reading any of these getters on a fresh TABLE stores a default object, such as
                // width 100 with Percent, which then appears in the output. Code that only reads a
                // property therefore still changes the rendered HTML.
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

        private cellpadding m_cellpadding;
        public cellpadding cellpadding
        {
            get
            {
                if (m_cellpadding == null)
                {
                    // The default cellpadding inherits width's 100 and Percent rather than a small
                    // pixel value.
                    m_cellpadding = new cellpadding();
                }
                return m_cellpadding;
            }
            set
            {
                m_cellpadding = value;
            }
        }

        private cellspacing m_cellspacing;
        public cellspacing cellspacing
        {
            get
            {
                if (m_cellspacing == null)
                {
                    m_cellspacing = new cellspacing();
                }
                return m_cellspacing;
            }
            set
            {
                m_cellspacing = value;
            }
        }

        private border m_border;
        public border border
        {
            get
            {
                if (m_border == null)
                {
                    m_border = new border();
                }
                return m_border;
            }
            set
            {
                m_border = value;
            }
        }

        /// <summary>
        /// Transparent means no bgcolor attribute; any other color is written as # plus
        /// HtmlHelper.Convert of the color.
        /// </summary>
        private System.Drawing.Color m_bgColor = System.Drawing.Color.Transparent;
        public System.Drawing.Color bgColor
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

        private rules m_rules;
        public rules rules
        {
            get
            {
                if (m_rules == null)
                {
                    // A default rules object still renders, with ruleTypes.none converted by
                    // HtmlHelper.
                    m_rules = new rules();
                }
                return m_rules;
            }
            set
            {
                m_rules = value;
            }
        }
        private frame m_frame;
        public frame frame
        {
            get
            {
                if (m_frame == null)
                {
                    // The default frame uses frameTypes.border.
                    m_frame = new frame();
                }
                return m_frame;
            }
            set
            {
                m_frame = value;
            }
        }

        public TABLE()
        {
            // Name is upper case, matching TD and TR but not div, p or hr.
            Name = "TABLE";
        }

        /// <summary>
        /// Arguments are stored as given; each null one leaves its attribute out of ToHtml.
        /// </summary>
        public TABLE(align Alignment, width Width, border Border, 
            Color bgColor,
            cellpadding CellPadding, cellspacing CellSpacing, rules Rules, frame Frame)
            : this()
        {
            m_Alignment = Alignment;
            m_width = Width;
            m_border = Border;
            m_bgColor = bgColor;

            m_cellpadding = CellPadding;
            m_cellspacing = CellSpacing;

            m_rules = Rules;
            m_frame = Frame;
        }

        public override string ToHtml(IHtmlBuilderConfiguration configuration)
        {
            // Output order is align, cellpadding, cellspacing, width, border, bgcolor, rules,
            // frame.
            Attributes =
                ((m_Alignment == null) ? "" : m_Alignment.ToHtml(configuration)) +
                ((m_cellpadding == null) ? "" : m_cellpadding.ToHtml(configuration)) +
                ((m_cellspacing == null) ? "" : m_cellspacing.ToHtml(configuration)) +
                ((m_width == null) ? "" : m_width.ToHtml(configuration)) +
                ((m_border == null) ? "" : m_border.ToHtml(configuration)) +
                ((m_bgColor == System.Drawing.Color.Transparent) ? "" :  " bgcolor=\"#" + HtmlHelper.Convert(m_bgColor) + "\" ") +
                ((m_rules == null) ? "" : m_rules.ToHtml(configuration)) +
                ((m_frame == null) ? "" : m_frame.ToHtml(configuration));
            return GetTag();
        }
    }
}
