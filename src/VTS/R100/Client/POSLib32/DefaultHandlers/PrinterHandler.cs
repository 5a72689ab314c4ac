using System;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers
{
	/// <summary>
	/// Provides a default implementation of the IPrinterHandler interface.
	/// </summary>
	public class PrinterHandler : IPrinterHandler, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the PrinterHandler class.
		/// </summary>
		public PrinterHandler( IPrinter printer )
		{
			printer_ = printer;
		}

		public void Dispose()
		{
			// Only drops the reference, and the printer itself is not disposed here.
			printer_ = null;
		}
        
		/// <summary>
		/// Prints a receipt.
		/// </summary>
		/// <param name="receiptText">Receipt Text</param>
		/// <param name="receiptType">Receipt Type</param>
		/// <returns>Returns whether or not the operation was successful.</returns>
		public virtual bool OnPrintReceipt( string receiptText, ReceiptType receiptType )
		{
			// Stays false when there is no printer or it cannot be acquired. Paper is cut only
			// after a successful print.
			bool				ok = false;

			// If we have a printer, and successfully acquire it...
			if( printer_ != null && printer_.Acquire() )
			{
				try
				{
					// Print the receipt.
					ok = printer_.Print( receiptText );

					// Did it print ok?  If so, cut the paper.
					if( ok )
					{
						printer_.CutPaper();
					}
				}
					// In all cases, release the printer when we're done.
				finally
				{
					// Runs even if Print or CutPaper throws, so the printer is never left held
					// after this call.
					printer_.Release();
				}
			}

			return ok;
		}
        
		#region Private Datamembers
		private IPrinter printer_;
		#endregion Private Datamembers
	}

}
