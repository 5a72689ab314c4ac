using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Shown, without waiting, while the test page prints.
	/// </summary>
	internal class PrintingTestPage : BaseForm
	{
		private System.Windows.Forms.Label message;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PrintingTestPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This is used by the designer to initialize the visual components 
		/// of the form.  
		/// </summary>
		private void InitializeComponent()
		{
			this.message = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(280, 56);
			this.message.TabIndex = 0;
			this.message.Text = "Printing the test page...";
			this.message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.message.Location = new System.Drawing.Point(8, 8);
			// 
			// PrintingTestPage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(294, 72);
			this.Controls.Add(this.message);
			this.Name = "PrintingTestPage";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
