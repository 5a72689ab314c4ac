/*
 * Supplies the fonts used by the standard forms. Each getter builds a new Font on every read, so
 * the caller owns and disposes each instance.
 */
using System.Drawing;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// Summary description for FontCollection.
	/// </summary>
	internal abstract class FontCollection
	{
		public static Font StandardFont
		{
			get
			{
				return new Font( "Microsoft Sans Serif", (float)7.5, FontStyle.Regular );
			}
		}
		
		public static Font PromptFont
		{
			get
			{
				return new Font( "Microsoft Sans Serif", (float)10.0, FontStyle.Regular );
			}
		}
	}
}
