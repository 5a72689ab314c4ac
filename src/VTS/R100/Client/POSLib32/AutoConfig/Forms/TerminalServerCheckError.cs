/*
 * A modal error dialog, built on BaseForm, saying the Terminal Server connection failed. The
 * exception constructor adds that exception's message as the reason. OK is both the accept and
 * cancel button, so Enter, Escape or a click all close it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Says that the Terminal Server could not be reached, and why when the exception is known.
	/// </summary>
	internal class TerminalServerCheckError : BaseForm
	{
		private System.Windows.Forms.Label message;
		private System.Windows.Forms.Label reason;
		private System.Windows.Forms.Button okBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TerminalServerCheckError()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public TerminalServerCheckError(Exception exception)
		{
			InitializeComponent();

			// This must follow InitializeComponent, which creates the reason label. The
			// parameterless constructor leaves the label empty.
			reason.Text = exception.Message;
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
			this.reason = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(280, 32);
			this.message.TabIndex = 0;
			this.message.Text = "Could not connect to the Terminal Server. Check its address and port.";
			this.message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.message.Location = new System.Drawing.Point(8, 8);
			// 
			// reason
			// 
			this.reason.Name = "reason";
			this.reason.Size = new System.Drawing.Size(280, 48);
			this.reason.TabIndex = 1;
			this.reason.Text = "";
			this.reason.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.reason.Location = new System.Drawing.Point(8, 40);
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 2;
			this.okBtn.Text = "OK";
			this.okBtn.Location = new System.Drawing.Point(110, 96);
			// 
			// TerminalServerCheckError
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.okBtn;
			this.ClientSize = new System.Drawing.Size(294, 128);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.reason);
			this.Controls.Add(this.message);
			this.Name = "TerminalServerCheckError";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
