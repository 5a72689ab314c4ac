using System;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// Card swipe dialog.
    /// </summary>
    public class POSCardSwipeDialog : POSDialog
    {
        private bool allowManualPAN_;

        /// <summary>
        /// Initialises a new instance of the POSCardSwipeDialog class.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="prompt">Dialog prompt.</param>
        /// <param name="beepInfo">Dialog beeper settings.</param>
        /// <param name="timeout">Dialog timout.</param>
        /// <param name="allowManualPAN">Indicates whether or not manual entry of PAN is allowed.</param>
        public POSCardSwipeDialog(string title, PromptInfo prompt, BeepInfo beepInfo, TimeSpan timeout, bool allowManualPAN) 
            : base(title, prompt, beepInfo, timeout)
        {
            allowManualPAN_ = allowManualPAN;
        }

        /// <summary>
        /// Appends the manual-entry flag so Equals tells apart dialogs that differ only in it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}, ManPAN='{1}']", 
                base.ToString(), 
                allowManualPAN_);
        }

        /// <summary>
        /// Indicates whether or not manual entry of PAN is allowed.
        /// </summary>
        public bool AllowManualPAN
        {
            get { return allowManualPAN_; }
            set { allowManualPAN_ = value; }
        }
    }
}
