/*
 * Shows the dialog display settings of a ServerAgentConfig for editing and writes them back. The
 * config constructor loads scaling, touchscreen, focus and the two positions into the controls,
 * and SetValues copies the same five values back into a config. The position lists hold the enum
 * values added in InitializeComponent, and the Next and Previous buttons step through them using
 * BaseForm. Try and Continue set their DialogResult only when Validate succeeds; Cancel gets its
 * result from the button's own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;


namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Edits how the dialogs are shown: scaling, touchscreen, force focus and position. Try
	/// returns Retry so the values can be seen at work, Continue returns OK.
	/// </summary>
	internal class DialogParameters : BaseForm
	{
		private System.Windows.Forms.Label scalingLabel;
		private System.Windows.Forms.TextBox scaling;
		private System.Windows.Forms.CheckBox touchscreen;
		private System.Windows.Forms.CheckBox forceFocus;
		private System.Windows.Forms.Label xPosLabel;
		/// <summary>
		/// Its items are the boxed HorizontalLocation values themselves, so SelectedItem casts
		/// straight back to the enum.
		/// </summary>
		private System.Windows.Forms.ComboBox xPos;
		private System.Windows.Forms.Button xPosNext;
		private System.Windows.Forms.Button xPosPrevious;
		private System.Windows.Forms.Label yPosLabel;
		private System.Windows.Forms.ComboBox yPos;
		private System.Windows.Forms.Button yPosNext;
		private System.Windows.Forms.Button yPosPrevious;
		private System.Windows.Forms.Button tryBtn;
		private System.Windows.Forms.Button continueBtn;
		private System.Windows.Forms.Button cancelBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DialogParameters()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public DialogParameters(ServerAgentConfig config)
		{
			InitializeComponent();

			// Written in the current culture, the same culture that double.Parse reads it with in
			// validation and in SetValues.
			scaling.Text = Convert.ToString(config.DialogScalingFactor);
			touchscreen.Checked = config.DialogUseTouchscreen;
			forceFocus.Checked = config.DialogForceFocus;
			xPos.SelectedItem = config.DialogDefaultXPos;
			yPos.SelectedItem = config.DialogDefaultYPos;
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
			this.scalingLabel = new System.Windows.Forms.Label();
			this.scaling = new System.Windows.Forms.TextBox();
			this.touchscreen = new System.Windows.Forms.CheckBox();
			this.forceFocus = new System.Windows.Forms.CheckBox();
			this.xPosLabel = new System.Windows.Forms.Label();
			this.xPos = new System.Windows.Forms.ComboBox();
			this.xPosNext = new System.Windows.Forms.Button();
			this.xPosPrevious = new System.Windows.Forms.Button();
			this.yPosLabel = new System.Windows.Forms.Label();
			this.yPos = new System.Windows.Forms.ComboBox();
			this.yPosNext = new System.Windows.Forms.Button();
			this.yPosPrevious = new System.Windows.Forms.Button();
			this.tryBtn = new System.Windows.Forms.Button();
			this.continueBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// scalingLabel
			// 
			this.scalingLabel.Location = new System.Drawing.Point(8, 16);
			this.scalingLabel.Name = "scalingLabel";
			this.scalingLabel.Size = new System.Drawing.Size(160, 23);
			this.scalingLabel.TabIndex = 0;
			this.scalingLabel.Text = "Dialog scaling factor:";
			// 
			// scaling
			// 
			this.scaling.Location = new System.Drawing.Point(176, 13);
			this.scaling.Name = "scaling";
			this.scaling.Size = new System.Drawing.Size(64, 20);
			this.scaling.TabIndex = 1;
			this.scaling.Validating += new System.ComponentModel.CancelEventHandler(this.scaling_Validating);
			// 
			// touchscreen
			// 
			this.touchscreen.Location = new System.Drawing.Point(8, 40);
			this.touchscreen.Name = "touchscreen";
			this.touchscreen.Size = new System.Drawing.Size(264, 24);
			this.touchscreen.TabIndex = 2;
			this.touchscreen.Text = "Use touchscreen";
			// 
			// forceFocus
			// 
			this.forceFocus.Location = new System.Drawing.Point(8, 64);
			this.forceFocus.Name = "forceFocus";
			this.forceFocus.Size = new System.Drawing.Size(264, 24);
			this.forceFocus.TabIndex = 3;
			this.forceFocus.Text = "Keep the focus on the dialogs";
			// 
			// xPosLabel
			// 
			this.xPosLabel.Location = new System.Drawing.Point(8, 99);
			this.xPosLabel.Name = "xPosLabel";
			this.xPosLabel.Size = new System.Drawing.Size(120, 23);
			this.xPosLabel.TabIndex = 4;
			this.xPosLabel.Text = "Horizontal position:";
			// 
			// xPos
			// 
			this.xPos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xPos.Items.AddRange(new object[] {
				HorizontalLocation.Left,
				HorizontalLocation.Center,
				HorizontalLocation.Right,
				HorizontalLocation.Default});
			this.xPos.Location = new System.Drawing.Point(128, 96);
			this.xPos.Name = "xPos";
			this.xPos.Size = new System.Drawing.Size(88, 21);
			this.xPos.TabIndex = 5;
			// 
			// xPosNext
			// 
			this.xPosNext.Location = new System.Drawing.Point(224, 95);
			this.xPosNext.Name = "xPosNext";
			this.xPosNext.Size = new System.Drawing.Size(64, 23);
			this.xPosNext.TabIndex = 6;
			this.xPosNext.Text = "Next";
			this.xPosNext.Click += new System.EventHandler(this.xPosNext_Click);
			// 
			// xPosPrevious
			// 
			this.xPosPrevious.Location = new System.Drawing.Point(296, 95);
			this.xPosPrevious.Name = "xPosPrevious";
			this.xPosPrevious.Size = new System.Drawing.Size(64, 23);
			this.xPosPrevious.TabIndex = 7;
			this.xPosPrevious.Text = "Previous";
			this.xPosPrevious.Click += new System.EventHandler(this.xPosPrevious_Click);
			// 
			// yPosLabel
			// 
			this.yPosLabel.Location = new System.Drawing.Point(8, 131);
			this.yPosLabel.Name = "yPosLabel";
			this.yPosLabel.Size = new System.Drawing.Size(120, 23);
			this.yPosLabel.TabIndex = 8;
			this.yPosLabel.Text = "Vertical position:";
			// 
			// yPos
			// 
			this.yPos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yPos.Items.AddRange(new object[] {
				VerticalLocation.Top,
				VerticalLocation.Center,
				VerticalLocation.Bottom,
				VerticalLocation.Default});
			this.yPos.Location = new System.Drawing.Point(128, 128);
			this.yPos.Name = "yPos";
			this.yPos.Size = new System.Drawing.Size(88, 21);
			this.yPos.TabIndex = 9;
			// 
			// yPosNext
			// 
			this.yPosNext.Location = new System.Drawing.Point(224, 127);
			this.yPosNext.Name = "yPosNext";
			this.yPosNext.Size = new System.Drawing.Size(64, 23);
			this.yPosNext.TabIndex = 10;
			this.yPosNext.Text = "Next";
			this.yPosNext.Click += new System.EventHandler(this.yPosNext_Click);
			// 
			// yPosPrevious
			// 
			this.yPosPrevious.Location = new System.Drawing.Point(296, 127);
			this.yPosPrevious.Name = "yPosPrevious";
			this.yPosPrevious.Size = new System.Drawing.Size(64, 23);
			this.yPosPrevious.TabIndex = 11;
			this.yPosPrevious.Text = "Previous";
			this.yPosPrevious.Click += new System.EventHandler(this.yPosPrevious_Click);
			// 
			// tryBtn
			// 
			this.tryBtn.Location = new System.Drawing.Point(40, 168);
			this.tryBtn.Name = "tryBtn";
			this.tryBtn.TabIndex = 12;
			this.tryBtn.Text = "Try";
			this.tryBtn.Click += new System.EventHandler(this.tryBtn_Click);
			// 
			// continueBtn
			// 
			this.continueBtn.Location = new System.Drawing.Point(144, 168);
			this.continueBtn.Name = "continueBtn";
			this.continueBtn.TabIndex = 13;
			this.continueBtn.Text = "Continue";
			this.continueBtn.Click += new System.EventHandler(this.continueBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(248, 168);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 14;
			this.cancelBtn.Text = "Cancel";
			// 
			// DialogParameters
			// 
			this.AcceptButton = this.continueBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(370, 200);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.continueBtn);
			this.Controls.Add(this.tryBtn);
			this.Controls.Add(this.yPosPrevious);
			this.Controls.Add(this.yPosNext);
			this.Controls.Add(this.yPos);
			this.Controls.Add(this.yPosLabel);
			this.Controls.Add(this.xPosPrevious);
			this.Controls.Add(this.xPosNext);
			this.Controls.Add(this.xPos);
			this.Controls.Add(this.xPosLabel);
			this.Controls.Add(this.forceFocus);
			this.Controls.Add(this.touchscreen);
			this.Controls.Add(this.scaling);
			this.Controls.Add(this.scalingLabel);
			this.Name = "DialogParameters";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Copies the form's values into config. The scaling text must have passed validation.
		/// </summary>
		public void SetValues(ServerAgentConfig config)
		{
			config.DialogScalingFactor = double.Parse(scaling.Text);
			config.DialogUseTouchscreen = touchscreen.Checked;
			config.DialogForceFocus = forceFocus.Checked;
			// With no item selected, SelectedItem is null and this unboxing cast throws.
			config.DialogDefaultXPos = (HorizontalLocation)xPos.SelectedItem;
			config.DialogDefaultYPos = (VerticalLocation)yPos.SelectedItem;
		}

		/// <summary>
		/// Retry tells the wizard to apply the values and show this form again with them.
		/// </summary>
		private void tryBtn_Click(object sender, System.EventArgs e)
		{
			// Validate raises Validating on the control being validated; if scaling_Validating
			// cancels, DialogResult stays unset and the form stays open.
			if (this.Validate())
			{
				DialogResult = DialogResult.Retry;
			}
		}

		private void continueBtn_Click(object sender, System.EventArgs e)
		{
			if (this.Validate())
			{
				DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Next and Previous move the selection one item and stop at the ends of the list.
		/// </summary>
		private void xPosNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(xPos);
		}

		private void xPosPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(xPos);
		}

		private void yPosNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(yPos);
		}

		private void yPosPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(yPos);
		}

		/// <summary>
		/// The scaling factor must be a number above zero; otherwise the focus stays in the box.
		/// </summary>
		private void scaling_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Values of zero or below are refused, for example "0" or "-1.5"; "0.75" passes.
				if (double.Parse(scaling.Text) <= 0)
				{
					e.Cancel = true;
					scaling.Focus();
				}
			}
			catch
			{
				// Text that double.Parse cannot read, such as empty text or letters, is refused
				// the same way.
				e.Cancel = true;
				scaling.Focus();
			}
		}

	}
}
