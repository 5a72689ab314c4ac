using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Says the test page did not print and asks whether to choose the printer again.
	/// </summary>
	internal class PrintingFailed : BaseForm
	{
		private System.Windows.Forms.Label message;
		private System.Windows.Forms.Button noBtn;
		private System.Windows.Forms.Button yesBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PrintingFailed()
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
			this.noBtn = new System.Windows.Forms.Button();
			this.yesBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(280, 56);
			this.message.TabIndex = 0;
			this.message.Text = "The test page could not be printed. Do you want to set up the printer again?";
			this.message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.message.Location = new System.Drawing.Point(8, 8);
			// 
			// noBtn
			// 
			this.noBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.noBtn.Name = "noBtn";
			this.noBtn.TabIndex = 2;
			this.noBtn.Text = "No";
			this.noBtn.Click += new System.EventHandler(this.noBtn_Click);
			this.noBtn.Location = new System.Drawing.Point(158, 69);
			// 
			// yesBtn
			// 
			this.yesBtn.Name = "yesBtn";
			this.yesBtn.TabIndex = 1;
			this.yesBtn.Text = "Yes";
			this.yesBtn.Click += new System.EventHandler(this.yesBtn_Click);
			this.yesBtn.Location = new System.Drawing.Point(62, 69);
			// 
			// PrintingFailed
			// 
			this.AcceptButton = this.yesBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.noBtn;
			this.ClientSize = new System.Drawing.Size(294, 104);
			this.Controls.Add(this.noBtn);
			this.Controls.Add(this.yesBtn);
			this.Controls.Add(this.message);
			this.Name = "PrintingFailed";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Yes sends the wizard back to printer selection.
		/// </summary>
		private void yesBtn_Click(object sender, System.EventArgs e)
		{
			if (this.Validate())
			{
				DialogResult = DialogResult.Yes;
			}
		}

		/// <summary>
		/// No keeps the printer settings as they are; Esc through CancelButton lands here too.
		/// </summary>
		private void noBtn_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.No;
		}

	}
}
