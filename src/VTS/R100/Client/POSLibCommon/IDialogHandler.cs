/*
 * Declares a disposable handler that starts dialogs and can cancel them.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
    using System;
using Galsabex.Payments.VTS.R100.POSTypes;

	public interface IDialogHandler : IDisposable
	{
		bool OnCancelDialog();
		/// <summary>
		/// Completion is reported through the supplied callback.
		/// </summary>
		void BeginExecuteDialog(POSDialog dialog, ExecuteDialogComplete onCompletion);
	}
}
