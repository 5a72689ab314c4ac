using System;
using System.Collections;
using System.Xml.Serialization;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A dialog used to display a table, and offer a number of options via buttons,
    /// e.g. 
    ///      "Balance I/Q" 
    ///             
    ///      Account      Balance      
    ///      Cheque       $50          
    ///      
    ///      [OK]
    /// </summary>
    public class POSTableDialog : POSDialog
    {
        private IconType icon_;
        /// <summary>
        /// Headers and cells are kept as two separate flat lists, and nothing here checks that
        /// their counts match.
        /// </summary>
        private ArrayList headers_ = new ArrayList();
        private ArrayList cells_ = new ArrayList();

        /// <summary>
        /// Initialises a new instance of the POSTableDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Dialog timeout.</param>
        public POSTableDialog(
                            string title,
                            PromptInfo prompt,
                            BeepInfo beepInfo,
                            TimeSpan timeout) 
            : base(title, prompt, beepInfo, timeout)
        {
        }
    
        public void AddHeader(TableHeaderInfo header)
        {
            headers_.Add(header);
        }
        
        public void AddCell(TableCellInfo cell)
        {
            cells_.Add(cell);
        }

        /// <summary>
        /// Icon to display.
        /// </summary>
        public IconType IconType
        {
            get { return icon_; }
            set { icon_ = value; }
        }

        /// <summary>
        /// Table headers.
        /// </summary>
        public ArrayList Headers
        {
            // Returns the live list, so changes through it alter the dialog and its equality.
            get { return headers_; }
        }

        /// <summary>
        /// Table cells.
        /// </summary>
        public ArrayList Cells
        {
            get { return cells_; }
        }

        public override string ToString()
        {
            string headerString = "(";

            bool first = true;
            // Every element must be a TableHeaderInfo, or the cast in the loop throws
            // InvalidCastException.
            foreach (TableHeaderInfo header in headers_)
            {
                if (!first) headerString += string.Format(",{0}", header);
                else
                {
                    headerString += string.Format("{0}", header);
                    first = false;
                }
            }

            headerString += ")";

            string cellString = "(";
            first = true;
            // Every element must be a TableCellInfo, or the cast in the loop throws
            // InvalidCastException.
            foreach (TableCellInfo cell in cells_)
            {
                if (!first) cellString += string.Format(",{0}", cell);
                else
                {
                    cellString+= string.Format("{0}", cell);
                    first = false;
                }
            }

            cellString += ")";
            
            // Headers, cells and icon all take part in Equals through this text. Empty lists give
            // "()".
            return string.Format("[{0}, Headers='{1}', Cells='{2}', Icon='{3}']", 
                base.ToString(), 
                headerString, 
                cellString,
                icon_);
        }
    }
}
