using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Galsabex.Payments.VTS.R100.Client.POSLibCommon;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Chooses the kind of receipt printer: a Windows printer or a serial printer.
	/// </summary>
	internal class PrinterSelection : BaseForm
	{
		private System.Windows.Forms.Label message;
		private System.Windows.Forms.RadioButton windowsPrinter;
		private System.Windows.Forms.RadioButton serialPrinter;
		private System.Windows.Forms.Button continueBtn;
		private System.Windows.Forms.Button cancelBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PrinterSelection()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// A serial printer config selects the serial printer; anything else the Windows printer.
		/// </summary>
		public PrinterSelection(ServerAgentConfig config)
		{
			InitializeComponent();

			serialPrinter.Checked = (config.PrinterConfig is SerialPrinterConfig);
			windowsPrinter.Checked = !serialPrinter.Checked;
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
			this.windowsPrinter = new System.Windows.Forms.RadioButton();
			this.serialPrinter = new System.Windows.Forms.RadioButton();
			this.continueBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(264, 23);
			this.message.TabIndex = 0;
			this.message.Text = "Select the receipt printer:";
			this.message.Location = new System.Drawing.Point(8, 16);
			// 
			// windowsPrinter
			// 
			this.windowsPrinter.Checked = true;
			this.windowsPrinter.Location = new System.Drawing.Point(16, 40);
			this.windowsPrinter.Name = "windowsPrinter";
			this.windowsPrinter.Size = new System.Drawing.Size(240, 24);
			this.windowsPrinter.TabIndex = 1;
			this.windowsPrinter.TabStop = true;
			this.windowsPrinter.Text = "Windows printer";
			// 
			// serialPrinter
			// 
			this.serialPrinter.Location = new System.Drawing.Point(16, 64);
			this.serialPrinter.Name = "serialPrinter";
			this.serialPrinter.Size = new System.Drawing.Size(240, 24);
			this.serialPrinter.TabIndex = 2;
			this.serialPrinter.Text = "Serial printer";
			// 
			// continueBtn
			// 
			this.continueBtn.Location = new System.Drawing.Point(56, 104);
			this.continueBtn.Name = "continueBtn";
			this.continueBtn.TabIndex = 3;
			this.continueBtn.Text = "Continue";
			this.continueBtn.Click += new System.EventHandler(this.continueBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(152, 104);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 4;
			this.cancelBtn.Text = "Cancel";
			// 
			// PrinterSelection
			// 
			this.AcceptButton = this.continueBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(282, 136);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.continueBtn);
			this.Controls.Add(this.serialPrinter);
			this.Controls.Add(this.windowsPrinter);
			this.Controls.Add(this.message);
			this.Name = "PrinterSelection";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Sets config.PrinterConfig to the chosen kind. A config of that kind already there is
		/// kept, so its values are offered again on the parameters form.
		/// </summary>
		public void SetValues(ServerAgentConfig config)
		{
			if (serialPrinter.Checked)
			{
				if (!(config.PrinterConfig is SerialPrinterConfig))
				{
					config.PrinterConfig = new SerialPrinterConfig();
				}
			}
			else if (!(config.PrinterConfig is WindowsPrinterConfig))
			{
				config.PrinterConfig = new WindowsPrinterConfig();
			}
		}

		private void continueBtn_Click(object sender, System.EventArgs e)
		{
			if (this.Validate())
			{
				DialogResult = DialogResult.OK;
			}
		}

	}
}
