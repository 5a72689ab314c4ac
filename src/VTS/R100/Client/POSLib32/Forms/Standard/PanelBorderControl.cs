/*
 * Draws a one-pixel black border around the control's client area on every paint and makes the
 * control a tab stop.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    /// <summary>
    /// Custom framework layout control.
    /// </summary>
    internal class PanelBorderControl : UserControl
    {
		private Graphics gxOff_;
		
		/// <summary>
		/// CTOR.
		/// </summary>
        public PanelBorderControl()
        {
			this.InitialiseComponent();
		}
           
		private void InitialiseComponent() 
		{
			this.Paint += new PaintEventHandler(this.OnPaint);
			this.TabStop = true;
		}

		protected override void Dispose(bool disposing) 
		{
			base.Dispose (disposing);
		}

		private void OnPaint(object sender, PaintEventArgs e) 
		{
			// Width-1 and Height-1 keep the right and bottom edges inside the control, since
			// DrawRectangle covers width+1 by height+1 pixels.
			Rectangle rect = new Rectangle(0, 0, this.Width-1, this.Height-1);
			this.gxOff_ = e.Graphics;
			this.gxOff_.DrawRectangle(Pens.Black, rect);
		}
    }
}
