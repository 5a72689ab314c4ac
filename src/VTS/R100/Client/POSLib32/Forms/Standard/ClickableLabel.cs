using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// A list row: a label that reports a click through LabelClick, with itself as the sender.
	/// </summary>
	internal class ClickableLabel : Label
	{
		public event EventHandler LabelClick;

		public ClickableLabel(Font font)
		{
			Font = font;
			TextAlign = ContentAlignment.MiddleLeft;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			if (LabelClick != null)
			{
				LabelClick(this, e);
			}
		}
	}
}
