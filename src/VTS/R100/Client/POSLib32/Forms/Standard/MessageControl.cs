/*
 * Shows an endlessly cycling progress bar when the POSMessageDialog asks for a progress indicator,
 * and otherwise shrinks to zero size. A one-second timer advances the bar while barVisible is
 * true. Disposing the control, or the bar itself, clears that flag, and disposing the control also
 * stops and releases the timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal class MessageControl : DataControl
    {
        #region Instance Variables 
		#pragma warning disable 414
        
        bool               barVisible;
        private ProgressBar     progressBar_ ;
        private Timer           timer_ ;
        #endregion
        #region Constructors And Initialisers
        public MessageControl(POSMessageDialog dialog, Font dataFont)
        {
            InitialiseComponent(dataFont);
            // Kept so Initialise and timer_Tick skip the bar when no indicator is wanted; the
            // timer is still created and running in that case.
            barVisible = dialog.UseProgressIndicator;
            if(!dialog.UseProgressIndicator)
            {
                progressBar_.Visible = false;
                
                //dialog data doesn't enforce the message
                Height = 0; 
                Width  = 0;
                return;
            }
            progressBar_.Visible = true; 
       }
        #endregion      
        #region Overridden controlBase Members
        public override System.Collections.ArrayList GetResultData()
        {
            return null;
        }
        public override void Initialise(int width)
        {
            if(barVisible)
            {
                // Width is still the old 200 pixels here, so the bar is centred before the control
                // widens: width 300 gives x = 150 - 100 = 50.
                progressBar_.Location = new Point(width/2-Width/2, 0);
                Width = width;
            }
        }
        public override int GetPreferredWidth()
        {
            // The bar's fixed 200 pixels, set in InitialiseComponent.
            return progressBar_.Width;
        }
        public override bool ValidateControl()
        {
            return false;
        }
        #endregion
        #region Private Members
        protected override void Dispose(bool disposing)
        {
            // timer_ is set to null afterwards, so a second Dispose call skips this block.
            if(timer_ != null)
            {
                timer_.Enabled = false;
                timer_.Dispose();
                timer_ = null;
            }

            barVisible = false;
            base.Dispose(disposing);
        }
        private void InitialiseComponent(Font dataFont)
        {
            Font = dataFont;
            progressBar_ =new ProgressBar();
            timer_  = new Timer();
            timer_.Tick += new EventHandler(timer_Tick);
            progressBar_.Location = new Point(0, 0);
            progressBar_.Size = new Size(200, 24);
            progressBar_.Minimum =0;
            progressBar_.Maximum = 100;
            progressBar_.Visible =true;
            progressBar_.Disposed +=new EventHandler(progressBar_Disposed);
            timer_.Enabled = true;
            timer_.Interval =1000;
            Controls.Add(progressBar_);
            Size = new Size(200, 24);
        }
        #endregion
        #region Event Handling
        private void timer_Tick(object sender, EventArgs e)
        {
            if(barVisible)
            {
                // Steps by 10 on each one-second tick and wraps from 100 back to 0, so one cycle
                // takes ten ticks.
                progressBar_.Value+=10;
                if(progressBar_.Value == progressBar_.Maximum)
                    progressBar_.Value = progressBar_.Minimum;
            }
        }
        private void progressBar_Disposed(object sender, EventArgs e)
        {
            // Stops timer_Tick from touching a bar that has been disposed.
            barVisible = false;
        }
       #endregion  
    }
}
