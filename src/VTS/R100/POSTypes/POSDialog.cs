using System;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A abstract base class used for dialogs which might be executed on a pinpad.
    /// </summary>
    public abstract class POSDialog
    {
        private string title_;
        private PromptInfo prompt_;
        private BeepInfo beepInfo_;
        /// <summary>
        /// TimeSpan.MaxValue means no timeout when the dialog is executed.
        /// </summary>
        private TimeSpan timeout_;

        /// <summary>
        /// Initialises an instance of the POSDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Dialog timeout.</param>
        public POSDialog(string title, PromptInfo prompt, BeepInfo beepInfo, TimeSpan timeout)
        {
            title_		= title;
            prompt_		= prompt;
            beepInfo_	= beepInfo;
            timeout_	= timeout;
        }

        /// <summary>
        /// Gets the type name of the dialog instance derived from this abstract base class. 
        /// </summary>
        public string DialogType
        {
            // The runtime type name, e.g. "POSListDialog" for a list dialog.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Equality compares ToString output, so dialogs of one type with the same fields are
        /// equal. Subclasses add their own fields to that string.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equal = false;
            POSDialog dialog = obj as POSDialog;

            if (dialog != null)
            {
                equal = (this.ToString() == dialog.ToString());
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Uses only the title, which stays consistent with Equals because equal strings
            // contain equal titles. A null title throws here.
            return (this.title_.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("[Type='{0}', Title='{1}', Prompt='{2}', Beep='{3}', Timeout='{4}']",
                DialogType,
                title_,
                prompt_,
                beepInfo_,
                timeout_);
        }

        /// <summary>
        /// Dialog title.
        /// </summary>
        public string Title
        {
            get { return title_; }
            set { title_ = value; }
        }

        /// <summary>
        /// Dialog prompt.
        /// </summary>
        public PromptInfo Prompt
        {
            get { return prompt_; }
            set { prompt_ = value; }
        }

        /// <summary>
        /// Dialog beeper settings.
        /// </summary>
        public BeepInfo BeepInfo
        {
            get { return beepInfo_; }
            set { beepInfo_ = value; }
        }
    
        /// <summary>
        /// Dialog timeout.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return timeout_; }
            set { timeout_ = value; }
        }
    }
}
