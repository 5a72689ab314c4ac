/*
 * Dialog that asks for the terminal server host and port, optionally prefilled from a
 * ServerAgentConfig. Continue is enabled only while the host box holds non-blank text. It closes
 * the dialog with OK only after the port text parses as an int. SetValues copies the entries back
 * into a config and relies on that check, since it parses the port again.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	internal class TerminalServerForm : BaseForm
	{
		//--------------------------------------------------------------------
		private System.Windows.Forms.Label hostLabel;
		private System.Windows.Forms.TextBox host;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.Button continueBtn;
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.TextBox port;
		private System.ComponentModel.Container components = null;

		//--------------------------------------------------------------------
		public TerminalServerForm()
		{
			InitializeComponent();

			// The TextChanged handler is wired only after the host text is set, so this call is
			// what first disables Continue for an empty host.
			host_TextChanged(this, null);
		}

		//--------------------------------------------------------------------
		public TerminalServerForm(ServerAgentConfig config)
		{
			InitializeComponent();

			host.Text = config.TerminalServerAddress;
			port.Text = Convert.ToString(config.TerminalServerPort);
			host_TextChanged(this, null);
		}

		//--------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		//--------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.host = new System.Windows.Forms.TextBox();
			this.hostLabel = new System.Windows.Forms.Label();
			this.portLabel = new System.Windows.Forms.Label();
			this.continueBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.port = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// host
			// 
			this.host.Location = new System.Drawing.Point(8, 40);
			this.host.Name = "host";
			this.host.Size = new System.Drawing.Size(264, 20);
			this.host.TabIndex = 0;
			this.host.Text = "";
			this.host.TextChanged += new EventHandler(host_TextChanged);
			// 
			// hostLabel
			// 
			this.hostLabel.Location = new System.Drawing.Point(8, 16);
			this.hostLabel.Name = "hostLabel";
			this.hostLabel.Size = new System.Drawing.Size(264, 23);
			this.hostLabel.TabIndex = 1;
			this.hostLabel.Text = "Enter Terminal Server hostname or IP address:";
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point(8, 72);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(264, 23);
			this.portLabel.TabIndex = 2;
			this.portLabel.Text = "Enter Terminal Server connection port:";
			// 
			// continueBtn
			// 
			this.continueBtn.Location = new System.Drawing.Point(56, 136);
			this.continueBtn.Name = "continueBtn";
			this.continueBtn.TabIndex = 2;
			this.continueBtn.Text = "Continue";
			this.continueBtn.Click += new EventHandler(continueBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(152, 136);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 3;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.Click += new EventHandler(cancelBtn_Click);
			// 
			// port
			// 
			this.port.Location = new System.Drawing.Point(8, 96);
			this.port.Name = "port";
			this.port.Size = new System.Drawing.Size(264, 20);
			this.port.TabIndex = 1;
			this.port.Text = "";
			this.port.Validating += new System.ComponentModel.CancelEventHandler(this.port_Validating);
			// 
			// TerminalServerForm
			// 
			this.AcceptButton = this.continueBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(282, 168);
			this.Controls.Add(this.port);
			this.Controls.Add(this.host);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.continueBtn);
			this.Controls.Add(this.portLabel);
			this.Controls.Add(this.hostLabel);
			this.Name = "TerminalServerForm";
			this.ResumeLayout(false);

		}

		//--------------------------------------------------------------------
		public void SetValues(ServerAgentConfig config) 
		{
			config.TerminalServerAddress = host.Text; 
			// Null, empty or whitespace-only text, such as "  ", falls back to 127.0.0.1.
			if (config.TerminalServerAddress == null || (config.TerminalServerAddress != null && config.TerminalServerAddress.Trim().Length == 0)) 
			{
				config.TerminalServerAddress = "127.0.0.1"; 
			}
			// Throws on any text port_Validating would have rejected.
			config.TerminalServerPort = int.Parse(port.Text); 
		}
		
		//--------------------------------------------------------------------
		private void continueBtn_Click(object sender, EventArgs e)
		{
			// ValidateChildren runs port_Validating even when the port box never had the focus. A
			// cancelled validation returns false, and the dialog stays open.
			if (ValidateChildren())
			{
				DialogResult = DialogResult.OK;
			}
	    
		}

		//--------------------------------------------------------------------
		private void cancelBtn_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		//--------------------------------------------------------------------
		private void port_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				int.Parse(port.Text);
			}
			catch 
			{
				// Cancelling keeps focus here and makes ValidateChildren return false, so Continue
				// does nothing. Any text int.Parse accepts, such as "4001", passes.
				e.Cancel = true;
				port.Focus();
			}
		}

		//--------------------------------------------------------------------
		private void host_TextChanged(object sender, EventArgs e)
		{
			continueBtn.Enabled = (host.Text != null && host.Text.Trim().Length > 0);
		}
	}
}
