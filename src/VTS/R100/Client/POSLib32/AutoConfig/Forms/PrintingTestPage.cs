using System;
using System.Windows.Forms;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Shown, without waiting, while the test page prints.
	/// </summary>
	internal class PrintingTestPage : TerminalServerCheck
	{
		public PrintingTestPage()
		{
			this.Controls["message"].Text = "Printing the test page...";
			this.Name = "PrintingTestPage";
		}
	}
}
