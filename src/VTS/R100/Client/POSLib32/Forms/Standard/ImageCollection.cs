/*
 * Hands out fixed icon and arrow images by position from the image lists of a single shared
 * ImageForm.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	internal abstract class ImageCollection
	{
		#region Properties

		/// <summary>
		/// This one static form instance is created once, when the class is first used, and every
		/// getter reads from it.
		/// </summary>
		private static ImageForm imageForm_ = new ImageForm();

		public static Image Cross
		{
			get
			{
				// IconList holds the six icons at indexes 0 to 5, and ImageList holds the two
				// arrows at 0 and 1. Reordering either list changes what each property returns.
				return imageForm_.IconList.Images[0];
			}
		}
		
		public static Image Exclamation
		{
			get
			{
				return imageForm_.IconList.Images[1];
			}
		}
		
		public static Image Information
		{
			get
			{
				return imageForm_.IconList.Images[2];
			}
		}
		
		public static Image Question
		{
			get
			{
				return imageForm_.IconList.Images[3];
			}
		}
		
		public static Image Tick
		{
			get
			{
				return imageForm_.IconList.Images[4];
			}
		}
		
		public static Image ValidationWarning
		{
			get
			{
				return imageForm_.IconList.Images[5];
			}
		}
		
		public static Image UpArrow
		{
			get
			{
				return imageForm_.ImageList.Images[0];
			}
		}
		
		public static Image DownArrow
		{
			get
			{
				return imageForm_.ImageList.Images[1];
			}
		}
		#endregion Properties
	}
}
