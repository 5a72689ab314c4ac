using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// Beeper settings of a dialog. NumBeeps of 0 means no beeping.
    /// </summary>
    public class BeepInfo
    {
        private int numBeeps_;
        private TimeSpan initialWait_ = TimeSpan.Zero;
        private TimeSpan beepInterval_ = TimeSpan.FromSeconds(1);

        public int NumBeeps
        {
            get { return numBeeps_; }
            set { numBeeps_ = value; }
        }

        /// <summary>
        /// Wait before the first beep.
        /// </summary>
        public TimeSpan InitialWait
        {
            get { return initialWait_; }
            set { initialWait_ = value; }
        }

        /// <summary>
        /// Time from one beep to the next.
        /// </summary>
        public TimeSpan BeepInterval
        {
            get { return beepInterval_; }
            set { beepInterval_ = value; }
        }

        public override string ToString()
        {
            return string.Format("[Count='{0}', InitialWait='{1}', Interval='{2}']",
                numBeeps_, initialWait_, beepInterval_);
        }
    }
}
