/*
 * Holds two ImageLists, each filled by splitting a resource image strip: two keyed images in one
 * and six icons in the other. The ImageList and IconList properties return these same instances,
 * so a change made by any caller is seen by all callers.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// Summary description for ImageForm.
	/// </summary>
	internal class ImageForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ImageList publicImageList_;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList publicIconList_;

		public ImageForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageForm));
			this.publicImageList_ = new System.Windows.Forms.ImageList(this.components);
			this.publicIconList_ = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// publicImageList_
			// 
			this.publicImageList_.Images.AddStrip((System.Drawing.Image)(resources.GetObject("publicImageList_.Strip")));
			this.publicImageList_.TransparentColor = System.Drawing.Color.Transparent;
			this.publicImageList_.Images.SetKeyName(0, "");
			this.publicImageList_.Images.SetKeyName(1, "");
			// 
			// publicIconList_
			// 
			this.publicIconList_.Images.AddStrip((System.Drawing.Image)(resources.GetObject("publicIconList_.Strip")));
			this.publicIconList_.TransparentColor = System.Drawing.Color.Transparent;
			this.publicIconList_.Images.SetKeyName(0, "");
			this.publicIconList_.Images.SetKeyName(1, "");
			this.publicIconList_.Images.SetKeyName(2, "");
			this.publicIconList_.Images.SetKeyName(3, "");
			this.publicIconList_.Images.SetKeyName(4, "");
			this.publicIconList_.Images.SetKeyName(5, "");
			// 
			// ImageForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(236, 134);
			this.Name = "ImageForm";
			this.Text = "ImageForm";
			this.ResumeLayout(false);

		}
		#endregion

		public ImageList ImageList
		{
			get
			{
				return publicImageList_;
			}
		}

		public ImageList IconList
		{
			get
			{
				return publicIconList_;
			}
		}
	}
}
