using System.Collections;
using System.Windows.Forms;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// Base class for data entry controls
	/// </summary>
	internal abstract class DataControl : ContentControl
	{
		/// <summary>
		/// Implementers should validate the whole control state...
		/// </summary>
		/// <returns></returns>
		public abstract bool ValidateControl();

		/// <summary>
		/// Implementers should return a list of textual data.
		/// </summary>
		/// <returns></returns>
		public abstract ArrayList GetResultData();

	}
}
