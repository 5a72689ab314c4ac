using System;
using System.Collections;
using System.Xml.Serialization;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A dialog used to display a list of selectable items.
    /// </summary>
    public class POSListDialog : POSDialog
    {
        private int defaultIndex_;
        private ArrayList items_ = new ArrayList();

        /// <summary>
        /// Initialises a new instance of the POSListDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Prompt timeout.</param>
        public POSListDialog(string title, PromptInfo prompt, BeepInfo beepInfo, TimeSpan timeout) 
            : base(title, prompt, beepInfo, timeout)
        {
        }

        public void AddItem(string item)
        {
            items_.Add(item);
        }

        /// <summary>
        /// Dialog items to display.
        /// </summary>
        public ArrayList Items
        {
            // Returns the live list, so changes through it alter the dialog and its equality.
            get { return items_; }
        }

        /// <summary>
        /// Default list item index.
        /// </summary>
        public int DefaultIndex
        {
            // Not checked against the number of items.
            get { return defaultIndex_; }
            set { defaultIndex_ = value; }
        }

        public override string ToString()
        {
            string itemString = "(";

            bool first = true;
            // Every item must be a string, or the cast in the loop throws InvalidCastException.
            foreach (string item in items_)
            {
                if (!first) itemString += string.Format(",{0}", item);
                else
                {
                    itemString += string.Format("{0}",item);
                    first = false;
                }
            }

            itemString += ")";

            // The default index is part of the text, so it takes part in Equals.
            return string.Format("[{0}, Items='{1}', Default='{2}']",
                base.ToString(), 
                itemString, 
                defaultIndex_);
        }
    }
}
