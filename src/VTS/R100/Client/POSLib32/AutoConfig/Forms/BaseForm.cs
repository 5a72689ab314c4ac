using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Base of the auto-configuration forms: steps a drop-down list with buttons, so a list can be
	/// worked without opening it (touchscreens).
	/// </summary>
	internal class BaseForm : Form
	{
		/// <summary>
		/// Selects the next item; the last item stays selected.
		/// </summary>
		protected void ControlPlus(ComboBox control)
		{
			if (control.SelectedIndex < control.Items.Count - 1)
			{
				control.SelectedIndex++;
			}
		}

		/// <summary>
		/// Selects the previous item; the first item stays selected.
		/// </summary>
		protected void ControlMinus(ComboBox control)
		{
			if (control.SelectedIndex > 0)
			{
				control.SelectedIndex--;
			}
		}

		/// <summary>
		/// Selects the item whose text is value; a value matching no item clears the selection.
		/// </summary>
		protected void ControlAssign(ComboBox control, string value)
		{
			control.SelectedIndex = control.Items.IndexOf(value);
		}
	}
}
