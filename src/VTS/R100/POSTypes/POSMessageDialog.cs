using System;
using System.Collections;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A dialog used to display a message, and offer a number of options via buttons,
    /// e.g. "Are you sure? [Yes] [No]".
    /// </summary>
    public class POSMessageDialog : POSDialog
    {
        private bool useProgressIndicator_;
        private IconType icon_;
        private ArrayList buttons_ = new ArrayList();

        /// <summary>
        /// Initialises a new instance of the POSMessageDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Dialog timeout.</param>
        public POSMessageDialog(
                            string title,
                            PromptInfo prompt,
                            BeepInfo beepInfo,
                            TimeSpan timeout) 
            : base(title, prompt, beepInfo, timeout)
        {
        }

        public void AddButton(ButtonInfo button)
        {
            buttons_.Add(button);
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
        /// Dialog buttons, e.g. [Yes] [No] [Cancel].
        /// </summary>
        public ArrayList Buttons
        {
            // Returns the live list, so changes through it alter the dialog and its equality.
            get { return buttons_; }
        }

        public bool UseProgressIndicator
        {
            get { return useProgressIndicator_; }
            set { useProgressIndicator_ = value; }
        }

        public override string ToString()
        {
            string buttonString = "(";

            bool first = true;
            // Every element must be a ButtonInfo, or the cast in the loop throws
            // InvalidCastException.
            foreach (ButtonInfo button in buttons_)
            {
                if (!first) buttonString += string.Format(",{0}", button);
                else
                {
                    buttonString += string.Format("{0}", button);
                    first = false;
                }
            }

            buttonString += ")";

            // Buttons, progress flag and icon all take part in Equals through this text. No
            // buttons gives "()".
            return string.Format("[{0}, Buttons='{1}', Progress='{2}', Icon='{3}']", 
                base.ToString(), 
                buttonString,
                useProgressIndicator_,
                icon_);
        }
    }
}
