using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// The fields of an input dialog, one entry per InputField in order: NumericText for Numeric,
	/// DateTimeControl for Date, a text box for Text and Password. OK is enabled only while every
	/// field is valid; the result holds each field's data in field order.
	/// </summary>
	internal class InputControl : DataControl
	{
		private const int Spacing = 5;

		private ValidationDelegate validateHandler_;
		private ArrayList fields_ = new ArrayList();

		public InputControl(POSInputDialog dialog, ValidationDelegate validateHandler, Font dataFont)
		{
			Font = dataFont;
			validateHandler_ = validateHandler;

			InputValidationDelegate fieldHandler = new InputValidationDelegate(ValidateFields);

			foreach (InputField field in dialog.Fields)
			{
				DataControl control;

				switch (field.FieldType)
				{
					case InputFieldType.Numeric:
						control = new NumericText(field, fieldHandler, dataFont);
						break;
					case InputFieldType.Date:
						control = new DateTimeControl(field, fieldHandler, false, dataFont);
						break;
					default:
						control = new TextField(field, fieldHandler, dataFont);
						break;
				}

				fields_.Add(control);
				Controls.Add(control);
			}

			ValidateFields();
		}

		public override int GetPreferredWidth()
		{
			int width = 0;

			foreach (DataControl field in fields_)
			{
				width = Math.Max(width, field.GetPreferredWidth());
			}

			return width;
		}

		/// <summary>
		/// Stacks the fields top to bottom.
		/// </summary>
		public override void Initialise(int width)
		{
			int top = 0;

			foreach (DataControl field in fields_)
			{
				field.Initialise(width);
				field.Location = new Point(0, top);
				top += field.Height + Spacing;
			}

			Size = new Size(width, Math.Max(top - Spacing, 0));
		}

		/// <summary>
		/// Every field is checked, so each shows its own warning.
		/// </summary>
		public override bool ValidateControl()
		{
			bool result = true;

			foreach (DataControl field in fields_)
			{
				result = field.ValidateControl() && result;
			}

			return result;
		}

		public override ArrayList GetResultData()
		{
			ArrayList result = new ArrayList();

			foreach (DataControl field in fields_)
			{
				result.AddRange(field.GetResultData());
			}

			return result;
		}

		private void ValidateFields()
		{
			validateHandler_(ValidateControl());
		}

		/// <summary>
		/// Free text entry: NumericText's caption, text box (masked for a Password field) and warning
		/// icon, valid while its length is within the field's minimum and maximum.
		/// </summary>
		private class TextField : NumericText
		{
			public TextField(InputField field, InputValidationDelegate handler, Font dataFont)
				: base(field, handler, dataFont)
			{
				txtControl_.UseSystemPasswordChar = (field.FieldType == InputFieldType.Password);
			}

			public override bool ValidateControl()
			{
				bool result = (txtControl_.TextLength >= field_.MinFieldLength) && (txtControl_.TextLength <= field_.MaxFieldLength);

				error_.Visible = !result;

				return result;
			}
		}
	}
}
