namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms
{
	using System;
	using System.Windows.Forms;

	using Galsabex.Payments.VTS.R100.POSTypes;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
	using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;

    /// <remarks>
    /// Defines the elements of an engine for providing an EFT experience
    /// </remarks>
	internal interface IPOSForm : IDisposable
	{
        /// <summary>
        /// Result is only meaningful once the form has been disposed.
        /// </summary>
        void Initialise(POSDialog dialog);

        // Result after disposing
        POSDialogResult Result { get; }
	}
}
