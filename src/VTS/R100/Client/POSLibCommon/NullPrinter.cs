using System;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	/// <summary>
	/// This printer does absolutely nothing. If no printer can be found this NULL printer object
	/// will be loaded for use with the processing of the POSLib request. 
	/// </summary>
	public class NullPrinter : IPrinter
	{
		#region IPrinter Members

		/// <summary>
		/// Acquire always succeeds, so callers proceed as if a printer were present.
		/// </summary>
		public bool Acquire()
		{
			return true;
		}

		public void Release()
		{
		}

		#endregion

		#region IDisposable Members

		public virtual void Dispose()
		{
		}

		#endregion

		#region IPrinter Members


		public void CutPaper()
		{
			return;
		}

		public bool Print(string text)
		{
			// Returns false so that callers can tell nothing was printed.
			return false;
		}

		#endregion
	}
}
