/*
 * Mutable table-dialog cell with text, alignment and style; unless set, alignment is left and
 * style is Normal.
 */
using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A cell of a table dialog; cells are given row by row.
    /// </summary>
    public class TableCellInfo
    {
        /// <summary>
        /// Starts null; string.Format prints a null text as nothing between the quotes.
        /// </summary>
        private string text_;
        private TextAlignment alignment_ = TextAlignment.AlignLeft;
        private TableCellStyle style_ = TableCellStyle.Normal;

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

        public TableCellStyle Style
        {
            get { return style_; }
            set { style_ = value; }
        }

        public override string ToString()
        {
            return string.Format("[Text='{0}', Align='{1}', Style='{2}']", text_, alignment_, style_);
        }
    }
}
