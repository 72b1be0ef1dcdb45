/*
 * Attribute classes for cell padding, cell spacing and row and column spans, all reusing width's
 * number-plus-unit rendering under their own AttributeName.
 */
using System;

namespace Ralranor.Text.Html
{
    public class cellpadding : width
    {
        /// <summary>
        /// The implicit width() base call sets 100 and Percent first, so new cellpadding() renders
        /// 100 with the Percent unit, and cellpadding(4) keeps Percent unless a type is passed.
        /// </summary>
        public cellpadding()
        {
            AttributeName = "cellpadding";
        }

        public cellpadding(int width)
            : this()
        {
            base.Width = width;
        }

        public cellpadding(int width, sizeTypes type)
            : this(width)
        {
            base.Type = type;
        }
    }

    public class cellspacing : width
    {
        public cellspacing()
        {
            AttributeName = "cellspacing";
        }

        public cellspacing(int width)
            : this()
        {
            base.Width = width;
        }

        public cellspacing(int width, sizeTypes type)
            : this(width)
        {
            base.Type = type;
        }
    }

    public class rowspan : width
    {
        /// <summary>
        /// Hides the settable base Type behind a read-only view; the value stays None as set by the
        /// constructor, though code holding a width reference can still change it.
        /// </summary>
        new public sizeTypes Type
        {
            get { return base.Type; }
        }

        public rowspan()
        {
            AttributeName = "rowspan";
            base.Type = sizeTypes.None;
            // Width is always 100 here because of the base constructor, so this resets it to 1;
            // colspan does the same.
            if (Width >= 20) Width = 1;
        }

        public rowspan(int size)
            : this()
        {
            Width = size;
        }
    }

    public class colspan : width
    {
        new public sizeTypes Type
        {
            get { return base.Type; }
        }

        public colspan()
        {
            AttributeName = "colspan";
            base.Type = sizeTypes.None;
            if (Width >= 20) Width = 1;
        }

        public colspan(int size)
            : this()
        {
            Width = size;
        }
    }
}
