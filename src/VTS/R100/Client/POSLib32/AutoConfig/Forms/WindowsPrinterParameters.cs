/*
 * Edits a Windows printer setup in a dialog. The config constructor fills the controls from an
 * existing WindowsPrinterConfig, or from defaults, and SetValues writes a new WindowsPrinterConfig
 * back from them. Two radio buttons choose between the default printer, stored as a null name, and
 * one picked from the installed-printer list. Validating handlers keep focus on a field until its
 * text parses. Continue sets DialogResult.OK only when Validate passes, and SetValues parses the
 * fields with no checks of its own.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Forms;

using Galsabex.Payments.VTS.R100.Common.Config;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms 
{
	/// <summary>
	/// Summary description for WindowsPrinterParameters.
	/// </summary>
	internal class WindowsPrinterParameters : BaseForm
	{
		private System.Windows.Forms.RadioButton useDefault;
		private System.Windows.Forms.RadioButton selectPrinter;
		private System.Windows.Forms.ComboBox installedPrinters;
		private System.Windows.Forms.Button installedPrinterMinus;
		private System.Windows.Forms.Button installedPrintersPlus;
		private System.Windows.Forms.Label leftMarginLabel;
		private System.Windows.Forms.Label topMarginLabel;
		private System.Windows.Forms.TextBox topMargin;
		private System.Windows.Forms.TextBox leftMargin;
		private System.Windows.Forms.Button reselectBtn;
		private System.Windows.Forms.Button continueBtn;
		private System.Windows.Forms.CheckBox calculateLineHeight;
		private System.Windows.Forms.TextBox lineHeight;
		private System.Windows.Forms.TextBox printTimeout;
		private System.Windows.Forms.Label printTimeoutLabel;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.Container components = null;

		/// <summary>
		/// Leaves only the designer state: the printer list is empty, neither radio button is
		/// checked and both margin boxes are blank.
		/// </summary>
		public WindowsPrinterParameters()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public WindowsPrinterParameters(ServerAgentConfig config)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			WindowsPrinterConfig printerConfig = config.PrinterConfig as WindowsPrinterConfig;
			// A blank or all-space name is set to null on the caller's config object, so the
			// matching loop below treats it as no printer chosen.
			if ((printerConfig != null) && (printerConfig.PrinterName != null) &&
				(printerConfig.PrinterName.Trim().Length == 0))
			{
				printerConfig.PrinterName = null;
			}
			
			int usedPrinterIndex = -1;
			// Matching ignores case and outer spaces, so a configured " HP Laser " selects "hp
			// laser". If several printers match, the last one wins.
			foreach (string printer in PrinterSettings.InstalledPrinters)
			{
				int validIndex = installedPrinters.Items.Add(printer);
				if ((printerConfig != null) && (printerConfig.PrinterName != null) &&
					(printer.Trim().ToLower() == printerConfig.PrinterName.Trim().ToLower()))
				{
					usedPrinterIndex = validIndex;
				}
			}
			// With no installed printers, a specific printer cannot be chosen at all.
			selectPrinter.Enabled = (installedPrinters.Items.Count > 0);
			if (usedPrinterIndex >= 0)
			{	// Specific printer selected
				installedPrinters.SelectedIndex = usedPrinterIndex;
				useDefault.Checked = false;
				selectPrinter.Checked = true;
				installedPrinters.Enabled = true;
				installedPrintersPlus.Enabled = true;
				installedPrinterMinus.Enabled = true;
			}
			else if (installedPrinters.Items.Count > 0)
			{	// Printer configured that is not selectable or no printer selected; use default printer
				// The configured name was not found, so the default printer is used. The first
				// entry is still preselected so the list holds a valid index if the user switches
				// to a specific printer.
				useDefault.Checked = true;
				installedPrinters.SelectedIndex = 0;
			}
			else
			{	// No printers available
				useDefault.Checked = true;
				selectPrinter.Checked = false;
				selectPrinter.Enabled = false;
				installedPrinters.Enabled = false;
				installedPrintersPlus.Enabled = false;
				installedPrinterMinus.Enabled = false;
			}

			if (printerConfig != null)
			{
				topMargin.Text = Convert.ToString(printerConfig.MarginTop);
				leftMargin.Text = Convert.ToString(printerConfig.MarginLeft);
				// A LineHeight of zero or less means automatic. For example, 0 checks the box,
				// disables the field and shows 17 only as a placeholder.
				calculateLineHeight.Checked = (printerConfig.LineHeight <= 0);
				lineHeight.Enabled = (printerConfig.LineHeight > 0);
				if (lineHeight.Enabled)
				{
					lineHeight.Text = Convert.ToString(printerConfig.LineHeight);
				}
				else
				{
					lineHeight.Text = "17";
				}
				printTimeout.Text = printerConfig.PrintTimeout.ToString();
			}
			else
			{
				// With no config, the line height and timeout keep their designer text, "17" and
				// "20".
				topMargin.Text = "25";
				leftMargin.Text = "25";
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.useDefault = new System.Windows.Forms.RadioButton();
			this.selectPrinter = new System.Windows.Forms.RadioButton();
			this.installedPrinters = new System.Windows.Forms.ComboBox();
			this.installedPrinterMinus = new System.Windows.Forms.Button();
			this.installedPrintersPlus = new System.Windows.Forms.Button();
			this.leftMarginLabel = new System.Windows.Forms.Label();
			this.topMarginLabel = new System.Windows.Forms.Label();
			this.topMargin = new System.Windows.Forms.TextBox();
			this.leftMargin = new System.Windows.Forms.TextBox();
			this.reselectBtn = new System.Windows.Forms.Button();
			this.continueBtn = new System.Windows.Forms.Button();
			this.calculateLineHeight = new System.Windows.Forms.CheckBox();
			this.lineHeight = new System.Windows.Forms.TextBox();
			this.printTimeout = new System.Windows.Forms.TextBox();
			this.printTimeoutLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// useDefault
			// 
			this.useDefault.Location = new System.Drawing.Point(16, 16);
			this.useDefault.Name = "useDefault";
			this.useDefault.Size = new System.Drawing.Size(240, 24);
			this.useDefault.TabIndex = 0;
			this.useDefault.Text = "Use default Windows printer";
			this.useDefault.CheckedChanged += new System.EventHandler(this.useDefault_CheckedChanged);
			// 
			// selectPrinter
			// 
			this.selectPrinter.Location = new System.Drawing.Point(16, 40);
			this.selectPrinter.Name = "selectPrinter";
			this.selectPrinter.Size = new System.Drawing.Size(240, 24);
			this.selectPrinter.TabIndex = 1;
			this.selectPrinter.Text = "Use the following Windows printer";
			this.selectPrinter.CheckedChanged += new System.EventHandler(this.selectPrinter_CheckedChanged);
			// 
			// installedPrinters
			// 
			this.installedPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.installedPrinters.Enabled = false;
			this.installedPrinters.Location = new System.Drawing.Point(40, 64);
			this.installedPrinters.Name = "installedPrinters";
			this.installedPrinters.Size = new System.Drawing.Size(312, 21);
			this.installedPrinters.TabIndex = 2;
			this.installedPrinters.Validating += new System.ComponentModel.CancelEventHandler(this.installedPrinters_Validating);
			// 
			// installedPrinterMinus
			// 
			this.installedPrinterMinus.Enabled = false;
			this.installedPrinterMinus.Location = new System.Drawing.Point(112, 88);
			this.installedPrinterMinus.Name = "installedPrinterMinus";
			this.installedPrinterMinus.Size = new System.Drawing.Size(64, 23);
			this.installedPrinterMinus.TabIndex = 4;
			this.installedPrinterMinus.Text = "Previous";
			this.installedPrinterMinus.Click += new System.EventHandler(this.installedPrinterMinus_Click);
			// 
			// installedPrintersPlus
			// 
			this.installedPrintersPlus.Enabled = false;
			this.installedPrintersPlus.Location = new System.Drawing.Point(40, 88);
			this.installedPrintersPlus.Name = "installedPrintersPlus";
			this.installedPrintersPlus.Size = new System.Drawing.Size(64, 23);
			this.installedPrintersPlus.TabIndex = 3;
			this.installedPrintersPlus.Text = "Next";
			this.installedPrintersPlus.Click += new System.EventHandler(this.installedPrintersPlus_Click);
			// 
			// leftMarginLabel
			// 
			this.leftMarginLabel.Location = new System.Drawing.Point(184, 123);
			this.leftMarginLabel.Name = "leftMarginLabel";
			this.leftMarginLabel.Size = new System.Drawing.Size(100, 23);
			this.leftMarginLabel.TabIndex = 7;
			this.leftMarginLabel.Text = "Left margin (mm):";
			// 
			// topMarginLabel
			// 
			this.topMarginLabel.Location = new System.Drawing.Point(13, 123);
			this.topMarginLabel.Name = "topMarginLabel";
			this.topMarginLabel.Size = new System.Drawing.Size(96, 23);
			this.topMarginLabel.TabIndex = 5;
			this.topMarginLabel.Text = "Top margin (mm):";
			// 
			// topMargin
			// 
			this.topMargin.Location = new System.Drawing.Point(128, 120);
			this.topMargin.Name = "topMargin";
			this.topMargin.Size = new System.Drawing.Size(48, 20);
			this.topMargin.TabIndex = 6;
			this.topMargin.Validating += new System.ComponentModel.CancelEventHandler(this.topMargin_Validating);
			// 
			// leftMargin
			// 
			this.leftMargin.Location = new System.Drawing.Point(296, 120);
			this.leftMargin.Name = "leftMargin";
			this.leftMargin.Size = new System.Drawing.Size(48, 20);
			this.leftMargin.TabIndex = 8;
			this.leftMargin.Validating += new System.ComponentModel.CancelEventHandler(this.leftMargin_Validating);
			// 
			// reselectBtn
			// 
			this.reselectBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.reselectBtn.Location = new System.Drawing.Point(187, 210);
			this.reselectBtn.Name = "reselectBtn";
			this.reselectBtn.Size = new System.Drawing.Size(75, 23);
			this.reselectBtn.TabIndex = 14;
			this.reselectBtn.Text = "Reselect";
			this.reselectBtn.Click += new System.EventHandler(this.reselectBtn_Click);
			// 
			// continueBtn
			// 
			this.continueBtn.Location = new System.Drawing.Point(91, 210);
			this.continueBtn.Name = "continueBtn";
			this.continueBtn.Size = new System.Drawing.Size(75, 23);
			this.continueBtn.TabIndex = 13;
			this.continueBtn.Text = "Continue";
			this.continueBtn.Click += new System.EventHandler(this.continueBtn_Click);
			// 
			// calculateLineHeight
			// 
			this.calculateLineHeight.Checked = true;
			this.calculateLineHeight.CheckState = System.Windows.Forms.CheckState.Checked;
			this.calculateLineHeight.Location = new System.Drawing.Point(16, 142);
			this.calculateLineHeight.Name = "calculateLineHeight";
			this.calculateLineHeight.Size = new System.Drawing.Size(200, 24);
			this.calculateLineHeight.TabIndex = 9;
			this.calculateLineHeight.Text = "Automatically calculate line height";
			this.calculateLineHeight.CheckedChanged += new System.EventHandler(this.calculateLineHeight_CheckedChanged);
			// 
			// lineHeight
			// 
			this.lineHeight.Enabled = false;
			this.lineHeight.Location = new System.Drawing.Point(216, 144);
			this.lineHeight.Name = "lineHeight";
			this.lineHeight.Size = new System.Drawing.Size(48, 20);
			this.lineHeight.TabIndex = 10;
			this.lineHeight.Text = "17";
			this.lineHeight.Validating += new System.ComponentModel.CancelEventHandler(this.lineHeight_Validating);
			// 
			// printTimeout
			// 
			this.printTimeout.Location = new System.Drawing.Point(216, 168);
			this.printTimeout.Name = "printTimeout";
			this.printTimeout.Size = new System.Drawing.Size(48, 20);
			this.printTimeout.TabIndex = 12;
			this.printTimeout.Text = "20";
			this.printTimeout.Validating += new System.ComponentModel.CancelEventHandler(this.printTimeout_Validating);
			// 
			// printTimeoutLabel
			// 
			this.printTimeoutLabel.Location = new System.Drawing.Point(13, 171);
			this.printTimeoutLabel.Name = "printTimeoutLabel";
			this.printTimeoutLabel.Size = new System.Drawing.Size(149, 23);
			this.printTimeoutLabel.TabIndex = 11;
			this.printTimeoutLabel.Text = "Print timeout (seconds):";
			// 
			// WindowsPrinterParameters
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 243);
			this.Controls.Add(this.printTimeout);
			this.Controls.Add(this.printTimeoutLabel);
			this.Controls.Add(this.lineHeight);
			this.Controls.Add(this.leftMargin);
			this.Controls.Add(this.topMargin);
			this.Controls.Add(this.calculateLineHeight);
			this.Controls.Add(this.reselectBtn);
			this.Controls.Add(this.continueBtn);
			this.Controls.Add(this.topMarginLabel);
			this.Controls.Add(this.leftMarginLabel);
			this.Controls.Add(this.installedPrinterMinus);
			this.Controls.Add(this.installedPrintersPlus);
			this.Controls.Add(this.installedPrinters);
			this.Controls.Add(this.selectPrinter);
			this.Controls.Add(this.useDefault);
			this.Name = "WindowsPrinterParameters";
			this.Validating += new System.ComponentModel.CancelEventHandler(this.WindowsPrinterParameters_Validating);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Replaces config.PrinterConfig with a new object rather than updating the old one.
		/// float.Parse and int.Parse use the current culture and throw on text that is not a
		/// number.
		/// </summary>
		public void SetValues(ServerAgentConfig config)
		{
			WindowsPrinterConfig printerConfig = new WindowsPrinterConfig();

			printerConfig.MarginTop = float.Parse(topMargin.Text);
			printerConfig.MarginLeft = float.Parse(leftMargin.Text);
			if (useDefault.Checked)
			{
				printerConfig.PrinterName = null;
			}
			else
			{
				// Needs SelectedIndex to be 0 or more, or indexing throws. The constructor sets it
				// whenever the list has entries.
				printerConfig.PrinterName = (installedPrinters.Items[installedPrinters.SelectedIndex] as string);
			}
			if (calculateLineHeight.Checked == false)
			{
				printerConfig.LineHeight = float.Parse(lineHeight.Text);
			}
			else
			{
				// Storing 0 marks automatic line height, which the constructor reads back through
				// its <= 0 check.
				printerConfig.LineHeight = 0;
			}
			printerConfig.PrintTimeout = int.Parse(printTimeout.Text);
			config.PrinterConfig = printerConfig;
		}

		private void installedPrintersPlus_Click(object sender, EventArgs e)
		{
			ControlPlus(this.installedPrinters);		
		}

		private void installedPrinterMinus_Click(object sender, EventArgs e)
		{
			ControlMinus(this.installedPrinters);
		}

		/// <summary>
		/// Only checks that the text parses; the value is discarded and any float, even a negative
		/// one, passes.
		/// </summary>
		private void topMargin_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				float topMarg = float.Parse(topMargin.Text);
			}
			catch
			{
				e.Cancel = true;
				topMargin.Focus();
			}
		}

		private void leftMargin_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				float leftMarg = float.Parse(leftMargin.Text);
			}
			catch
			{
				e.Cancel = true;
				leftMargin.Focus();
			}
		}

		private void installedPrinters_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (installedPrinters.SelectedIndex < 0)
			{
				e.Cancel = true;
				installedPrinters.Focus();
			}
		}

		private void lineHeight_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				float lineSpace = float.Parse(lineHeight.Text);
			}
			catch
			{
				e.Cancel = true;
				lineHeight.Focus();
			}
		}

		/// <summary>
		/// The timeout must be an integer of 5 or more. "4" and "7.5" are rejected, "5" passes.
		/// </summary>
		private void printTimeout_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				int timeoutVal = int.Parse(printTimeout.Text);
				if (timeoutVal < 5)
				{
					e.Cancel = true;
					printTimeout.Focus();
				}
			}
			catch
			{
				e.Cancel = true;
				printTimeout.Focus();
			}
		}

		/// <summary>
		/// The two radio handlers set each other. Checking one unchecks the other, which fires its
		/// handler; that handler writes back the same value, so no further change event fires and
		/// the loop stops.
		/// </summary>
		private void useDefault_CheckedChanged(object sender, System.EventArgs e)
		{
			selectPrinter.Checked = !useDefault.Checked;
			installedPrinters.Enabled = selectPrinter.Checked;
			installedPrintersPlus.Enabled = selectPrinter.Checked;
			installedPrinterMinus.Enabled = selectPrinter.Checked;
		}

		private void selectPrinter_CheckedChanged(object sender, System.EventArgs e)
		{
			useDefault.Checked = !selectPrinter.Checked;
			installedPrinters.Enabled = selectPrinter.Checked;
			installedPrintersPlus.Enabled = selectPrinter.Checked;
			installedPrinterMinus.Enabled = selectPrinter.Checked;
		}

		/// <summary>
		/// Validate runs validation for the active control. Setting DialogResult on a modal form
		/// closes it, so a failed check keeps the dialog open.
		/// </summary>
		private void continueBtn_Click(object sender, System.EventArgs e)
		{
			if (this.Validate())
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// The button's DialogResult is already Cancel in the designer; this sets the same value.
		/// </summary>
		private void reselectBtn_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void calculateLineHeight_CheckedChanged(object sender, System.EventArgs e)
		{
			lineHeight.Enabled = (calculateLineHeight.Checked == false);
		}

		/// <summary>
		/// The selection check runs at form level rather than in the field handlers, so focus is
		/// not locked onto a text box.
		/// </summary>
		private void WindowsPrinterParameters_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			/* the check to validate the printer, if selected, is done here so that control will not lock onto the text boxes in the form as new events will always validate last ones touched. */
			if (selectPrinter.Checked && (installedPrinters.SelectedIndex < 0))
			{
				e.Cancel = true;
				installedPrinters.Focus();
			}
		}
	}
}
