using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// The button row at the bottom of a dialog: one button per ButtonInfo of a message dialog,
	/// whose code is the result, or OK ("#OK") and Cancel for every other dialog. A click records
	/// the code and closes the form.
	/// </summary>
	internal class ButtonControl : ContentControl
	{
		private const int Spacing = 6;

		private Form parent_;
		private ArrayList buttons_ = new ArrayList();
		private Button ok_ = null;
		/// <summary>
		/// A form that closes with no button clicked has been closed by DialogManager when its
		/// time ran out (a cancel is reported as "#ABORTED" by DialogHandler whatever this holds).
		/// </summary>
		private string resultCode_ = DialogManager.TimeoutCode;

		public ButtonControl(POSDialog dialog, Form parent, Font font)
		{
			parent_ = parent;
			Font = font;
			TabStop = true;

			if (dialog is POSMessageDialog)
			{
				foreach (ButtonInfo info in ((POSMessageDialog)dialog).Buttons)
				{
					AddButton(info.Label, info.Code);
				}
			}
			else
			{
				ok_ = AddButton("OK", "#OK");
				parent_.AcceptButton = ok_;
				parent_.CancelButton = AddButton("Cancel", DialogManager.CancelCode);
			}

			Height = (buttons_.Count > 0) ? ((Button)buttons_[0]).Height : 0;
		}

		public override int GetPreferredWidth()
		{
			int width = 0;

			foreach (Button button in buttons_)
			{
				width += button.Width + Spacing;
			}

			return Math.Max(width - Spacing, 0);
		}

		/// <summary>
		/// Centres the row in the given width.
		/// </summary>
		public override void Initialise(int width)
		{
			Width = width;

			int left = (width - GetPreferredWidth()) / 2;

			foreach (Button button in buttons_)
			{
				button.Left = left;
				left += button.Width + Spacing;
			}
		}

		/// <summary>
		/// Bound to ValidationDelegate: OK can be clicked only while the data is valid.
		/// </summary>
		public void SetValidStatus(bool valid)
		{
			if (ok_ != null)
			{
				ok_.Enabled = valid;
			}
		}

		/// <summary>
		/// Bound to ButtonClickDelegate: ends the dialog with the given code.
		/// </summary>
		public void ClickButton(string buttonCode)
		{
			resultCode_ = buttonCode;

			parent_.Close();
		}

		public string ResultCode
		{
			get
			{
				return resultCode_;
			}
		}

		private Button AddButton(string label, string code)
		{
			Button button = new Button();
			button.Font = Font;
			button.Text = label;
			button.Tag = code;

			using (Graphics graphics = CreateGraphics())
			{
				// At least the standard 75 x 23, wider for a long label.
				button.Size = new Size(Math.Max(75, (int)Math.Ceiling(graphics.MeasureString(label, Font).Width) + 16), 23);
			}

			button.Click += new EventHandler(button_Click);

			buttons_.Add(button);
			Controls.Add(button);

			return button;
		}

		private void button_Click(object sender, EventArgs e)
		{
			ClickButton((string)((Button)sender).Tag);
		}
	}
}
