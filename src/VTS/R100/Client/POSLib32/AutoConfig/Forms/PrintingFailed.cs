using System;
using System.Windows.Forms;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Says the test page did not print and asks whether to choose the printer again: Yes sends the
	/// wizard back to printer selection, No keeps the printer settings as they are.
	/// </summary>
	internal class PrintingFailed : PrintTestPageQuery
	{
		public PrintingFailed()
		{
			this.Controls["message"].Text = "The test page could not be printed. Do you want to set up the printer again?";
			this.Name = "PrintingFailed";
		}
	}
}
