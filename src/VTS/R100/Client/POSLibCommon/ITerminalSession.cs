/*
 * Declares the contract for a session with a terminal. A session is opened with a terminal ID and
 * a POS label, with optional arguments. It then runs functions either synchronously or through one
 * of two asynchronous forms. Dialog and receipt handlers can be plugged in.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	using System;
	using System.Windows.Forms;
	using System.Drawing.Text;
	using System.Collections.Specialized;

	using Galsabex.Payments.VTS.R100.POSTypes;
	using Galsabex.Payments.VTS.R100.Client.POSLib32;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;

	using Galsabex.Payments.VTS.R100.ClientConfiguration;
	using Galsabex.Payments.Core.Logging;
	using System.Net.NetworkInformation;

	/// <summary>
	/// ExecuteFunctionHandler calls this on a pool thread with the function's result, and only when
	/// the delegate is not null.
	/// </summary>
	public delegate void ExecuteCompleteDelegate(ExecuteFunctionResult result);

	public delegate void ExecuteDialogComplete(POSDialogResult result);

	public interface IPrinterHandler : IDisposable
	{
		bool OnPrintReceipt(string receiptText, ReceiptType receiptType);
	}

	public interface ITerminalSession : IDisposable
	{
		bool Open(string terminalID, string posLabel);
		bool Open(string terminalID, string posLabel, NameValueCollection args);
		void Close();
		void Interrupt();
		bool IsOpen { get; }
		void BeginExecuteFunction(NameValueCollection arguments, ExecuteCompleteDelegate handler);
		/// <summary>
		/// This form returns an int handle instead of taking a delegate; GetFunctionResult takes
		/// that handle to fetch the result.
		/// </summary>
		int BeginExecuteFunction(NameValueCollection arguments);
		ExecuteFunctionResult GetFunctionResult(int messageHandle);
		ExecuteFunctionResult ExecuteFunction(NameValueCollection arguments);
		IDialogHandler DialogHandler { get; set; }
		IPrinterHandler PrinterHandler { get; set; }
	}

}
