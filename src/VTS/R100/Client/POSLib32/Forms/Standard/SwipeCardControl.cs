using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// Card entry. A keyboard-wedge reader types the card's tracks into the card box, each
	/// framed by its start sentinel ('%' or ';') and end sentinel ('?'); the result is then that
	/// text as typed. When the dialog allows manual PAN entry, a card number and an expiry date
	/// may be keyed instead while the card box is empty; the result is then the card number and
	/// the expiry as yyyyMMdd.
	/// </summary>
	internal class SwipeCardControl : DataControl
	{
		private const int Spacing = 5;

		private static readonly Regex Tracks = new Regex(@"^([%;][^?]*\?)+$");

		private ValidationDelegate validateHandler_;

		private Label labelTrack_ = new Label();
		private TextBox txtTrack_ = new TextBox();
		private NumericText pan_ = null;
		private DateTimeControl expiry_ = null;

		public SwipeCardControl(POSCardSwipeDialog dialog, ValidationDelegate validateHandler, Font dataFont)
		{
			Font = dataFont;
			validateHandler_ = validateHandler;

			labelTrack_.Font = dataFont;
			labelTrack_.UseCompatibleTextRendering = true;
			labelTrack_.Bounds = new Rectangle(0, 0, 200, 16);
			labelTrack_.Text = "Card";
			labelTrack_.TabStop = false;

			txtTrack_.Font = dataFont;
			txtTrack_.Bounds = new Rectangle(0, 16, 200, 16);
			txtTrack_.TextChanged += new EventHandler(txtTrack_TextChanged);

			Controls.Add(txtTrack_);
			Controls.Add(labelTrack_);

			if (dialog.AllowManualPAN)
			{
				InputValidationDelegate handler = new InputValidationDelegate(ValidateFields);

				// A PAN has 12 to 19 digits.
				pan_ = new NumericText(new InputField("Card Number", InputFieldType.Numeric, 12, 19, ""), handler, dataFont);
				expiry_ = new DateTimeControl(new InputField("Expiry Date", InputFieldType.Date, 8, 8, ""), handler, false, dataFont);

				Controls.Add(pan_);
				Controls.Add(expiry_);
			}

			ValidateFields();
		}

		public override int GetPreferredWidth()
		{
			int width = txtTrack_.Width;

			if (pan_ != null)
			{
				width = Math.Max(width, Math.Max(pan_.GetPreferredWidth(), expiry_.GetPreferredWidth()));
			}

			return width;
		}

		public override void Initialise(int width)
		{
			int top = txtTrack_.Bottom;

			if (pan_ != null)
			{
				pan_.Initialise(width);
				pan_.Location = new Point(0, top + Spacing);
				expiry_.Initialise(width);
				expiry_.Location = new Point(0, pan_.Bottom + Spacing);
				top = expiry_.Bottom;
			}

			Size = new Size(width, top);
		}

		public override bool ValidateControl()
		{
			if (Swiped)
			{
				return true;
			}

			bool result = false;

			if ((pan_ != null) && (txtTrack_.TextLength == 0))
			{
				// Both are checked so each shows its own warning.
				result = pan_.ValidateControl();
				result = expiry_.ValidateControl() && result;
			}

			return result;
		}

		public override ArrayList GetResultData()
		{
			ArrayList result = new ArrayList();

			if (Swiped)
			{
				result.Add(txtTrack_.Text);
			}
			else
			{
				result.AddRange(pan_.GetResultData());
				result.AddRange(expiry_.GetResultData());
			}

			return result;
		}

		private bool Swiped
		{
			get
			{
				return Tracks.IsMatch(txtTrack_.Text);
			}
		}

		private void ValidateFields()
		{
			validateHandler_(ValidateControl());
		}

		private void txtTrack_TextChanged(object sender, EventArgs e)
		{
			ValidateFields();
		}
	}
}
