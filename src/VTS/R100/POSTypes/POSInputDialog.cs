using System;
using System.Collections;
using System.Xml.Serialization;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// Input dialog.
    /// </summary>
    public class POSInputDialog : POSDialog
    {
        private ArrayList fields_ = new ArrayList();

        /// <summary>
        /// Initialises a new instance of the POSInputDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Dialog timout.</param>
        public POSInputDialog(string title, PromptInfo prompt, BeepInfo beepInfo, TimeSpan timeout) 
            : base(title, prompt, beepInfo, timeout)
        {
        }

        public void AddField(InputField field)
        {
            fields_.Add(field);
        }
        
        /// <summary>
        /// Dialog fields, for inputting data.
        /// </summary>
        public ArrayList Fields
        {
            // Returns the live list, so changes made through it alter the dialog and its equality.
            get { return fields_; }
        }

        public override string ToString()
        {
            // No fields gives "()".
            string fieldString = "(";

            bool first = true;
            // Every element must be an InputField, or the cast in the loop throws
            // InvalidCastException.
            foreach (InputField field in fields_)
            {
                if (!first) fieldString += string.Format(",{0}", field);
                else
                {
                    fieldString += string.Format("{0}", field);
                    first = false;
                }
            }

            fieldString += ")";

            return string.Format("[{0}, Fields='{1}']",
                base.ToString(), 
                fieldString);
        }
    }


}
