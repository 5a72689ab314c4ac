/*
 * A modal yes/no prompt asks whether the test page printed correctly and returns the answer
 * through DialogResult. Yes requires validation to pass. No comes from the No button or from
 * Escape, since noBtn is the CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Asks whether the test page printed correctly.
	/// </summary>
	internal class PrintedOkQuery : BaseForm
	{
		private System.Windows.Forms.Button noBtn;
		private System.Windows.Forms.Button yesBtn;
		private System.Windows.Forms.Label message;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PrintedOkQuery()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Designer components are released only on an explicit dispose, before the base form
		/// cleans up.
		/// </summary>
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
			this.noBtn = new System.Windows.Forms.Button();
			this.yesBtn = new System.Windows.Forms.Button();
			this.message = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// noBtn
			// 
			this.noBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.noBtn.Name = "noBtn";
			this.noBtn.TabIndex = 2;
			this.noBtn.Text = "No";
			this.noBtn.Click += new System.EventHandler(this.noBtn_Click);
			this.noBtn.Location = new System.Drawing.Point(152, 64);
			// 
			// yesBtn
			// 
			this.yesBtn.Name = "yesBtn";
			this.yesBtn.TabIndex = 1;
			this.yesBtn.Text = "Yes";
			this.yesBtn.Click += new System.EventHandler(this.yesBtn_Click);
			this.yesBtn.Location = new System.Drawing.Point(56, 64);
			// 
			// message
			// 
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(280, 56);
			this.message.TabIndex = 0;
			this.message.Text = "Did the test page print correctly?";
			this.message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.message.Location = new System.Drawing.Point(8, 8);
			// 
			// PrintedOkQuery
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.noBtn;
			this.ClientSize = new System.Drawing.Size(290, 96);
			this.Controls.Add(this.noBtn);
			this.Controls.Add(this.yesBtn);
			this.Controls.Add(this.message);
			this.Name = "PrintedOkQuery";
			this.ResumeLayout(false);

		}
		#endregion

		private void yesBtn_Click(object sender, System.EventArgs e)
		{
			// If a control fails validation, nothing is set and the dialog stays open.
			if (this.Validate())
			{
				DialogResult = DialogResult.Yes;
			}
		}

		private void noBtn_Click(object sender, System.EventArgs e)
		{
			// This replaces the Cancel result that noBtn's DialogResult property would otherwise
			// give, so the caller sees No.
			DialogResult = DialogResult.No;
		}

	}
}
