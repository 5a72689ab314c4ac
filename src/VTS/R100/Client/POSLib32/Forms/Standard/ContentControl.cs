using System;
using System.Drawing;
using System.Windows.Forms;
using Font = System.Drawing.Font;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// Base class for content controls
	/// </summary>
	internal abstract class ContentControl : UserControl
	{
		/// <summary>
		/// Returns the preferred width of the control.
		/// </summary>
		/// <returns></returns>
		public abstract int GetPreferredWidth(); 

		/// <summary>
		/// Initialises the control. May return the preferred width of the control if greater than the width
		/// passed thru.
		/// </summary>
		/// <param name="width"></param>
		public abstract void Initialise(int width);

		/// <summary>
		/// Base constructor
		/// </summary>
		public ContentControl()
		{
			TabStop = true;
		}

		/// <summary>
		/// Scale int and round to int.
		/// </summary>
		/// <param name="orig"></param>
		/// <param name="factor"></param>
		/// <returns></returns>
		private static int ScaleInt(int orig, double factor)
		{
			// Rounds to the nearest integer before truncating, so 10 × 1.25 = 12.5 rounds to 12
			// under banker's rounding.
			return (int)Math.Round(orig * factor,0);
		}

		/// <summary>
		/// Scales a control and its children. Ignores height adjustments.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="factor"></param>
		public static void ScaleControlX(Control target, double factor)
		{
			// Scales left, top and width by the factor but keeps height as is. It recurses, so
			// children scale inside already-scaled parents.
			Rectangle rect = target.Bounds;

			rect = new Rectangle(ScaleInt(rect.Left,factor), 
				ScaleInt(target.Bounds.Top,factor), 
				ScaleInt(target.Bounds.Width,factor), 
				target.Bounds.Height); 
			
			target.Bounds = rect;

			// The font is replaced only when actually scaling, so a factor of 1.0 keeps the
			// existing Font instance.
			if (factor != 1.0)
			{
				Font newFont = new Font(target.Font.Name, 
					target.Font.Size*(float)factor, 
					target.Font.Style);

				target.Font = newFont;
			}

			foreach (Control child in target.Controls)
			{
				ScaleControlX(child,factor);
			}

		}


		/// <summary>
		/// Factory method to create data entry content controls.
		/// </summary>
		/// <param name="dialog"></param>
		/// <param name="validateHandler"></param>
		/// <param name="clickHandler"></param>
		/// <param name="dataFont"></param>
		/// <returns></returns>
		public static DataControl CreateDataControl(POSTypes.POSDialog dialog, ValidationDelegate validateHandler, ButtonClickDelegate clickHandler, Font dataFont)
		{
			DataControl result = null;

			// Dispatches on the DialogType string and casts to the matching class; an unknown type
			// returns null.
			switch (dialog.DialogType)
			{
				case "POSCardSwipeDialog":
				{
					//...We have a card swipe control
					POSTypes.POSCardSwipeDialog swipeCardDialog = (POSTypes.POSCardSwipeDialog) dialog;
		
					result = new SwipeCardControl(swipeCardDialog, validateHandler, dataFont);
					// Only the swipe control has Font set here; the others receive dataFont
					// through their constructors.
					result.Font = dataFont;

					break;
				}
				case "POSInputDialog":
				{
					//...We have a data entry control
					POSTypes.POSInputDialog inputDialog = (POSTypes.POSInputDialog) dialog;

					result = new InputControl(inputDialog, validateHandler, dataFont);

					break;
				}
				case "POSListDialog":
				{
					//...Depends of item count...
					POSTypes.POSListDialog listDialog = (POSTypes.POSListDialog) dialog;

					// Up to 14 items are shown without scrolling; longer lists use the scrolling
					// control.
					if (listDialog.Items.Count <= 14)
					{
						result = new NonScrollingListControl(listDialog, validateHandler, clickHandler, dataFont);
					}
					else
					{
						result = new ListControl(listDialog, validateHandler, 5, clickHandler, dataFont);
					}

					break;
				}
				case "POSTableDialog":
				{
					POSTypes.POSTableDialog tableDialog = (POSTypes.POSTableDialog) dialog;

					result = new TableControl(tableDialog, dataFont);
					break;
				}
				case "POSMessageDialog":
				{
					POSTypes.POSMessageDialog messageDiag = (POSTypes.POSMessageDialog)dialog;

					result = new MessageControl(messageDiag, dataFont);
					break;
				}
							
			} //...of switch on content

			return result;
		}
	}
}
