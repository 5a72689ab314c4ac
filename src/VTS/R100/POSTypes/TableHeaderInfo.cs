/*
 * Mutable column header with text and alignment, left-aligned unless set.
 */
using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A column header of a table dialog.
    /// </summary>
    public class TableHeaderInfo
    {
        /// <summary>
        /// Starts null, which ToString prints as Text=''.
        /// </summary>
        private string text_;
        private TextAlignment alignment_ = TextAlignment.AlignLeft;

        public string Text
        {
            get { return text_; }
            set { text_ = value; }
        }

        public TextAlignment Alignment
        {
            get { return alignment_; }
            set { alignment_ = value; }
        }

        public override string ToString()
        {
            return string.Format("[Text='{0}', Align='{1}']", text_, alignment_);
        }
    }
}
