/*
 * Shows a dialog for the serial receipt printer settings and turns what the user enters into a
 * SerialPrinterConfig on a ServerAgentConfig. The constructor fills the controls from an existing
 * config, or from defaults if there is none. The model list drives the four command text boxes:
 * picking a preset fills them and locks them, and only the first entry, "Custom", leaves them
 * editable. Each command box checks itself as the user types and shows its warning picture. The
 * Continue button runs all the checks before closing with OK, and the caller then calls SetValues,
 * which checks the text again and throws ApplicationException on bad input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Galsabex.Payments.Core;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.AutoConfig.Forms
{
	/// <summary>
	/// Summary description for SerialPrinterParameters.
	/// </summary>
	internal class SerialPrinterParameters : BaseForm
	{
      private System.Windows.Forms.Label comPortLabel;
      private System.Windows.Forms.Label baudRateLabel;
      private System.Windows.Forms.Label parityLabel;
      private System.Windows.Forms.Label stopBitsLabel;
      private System.Windows.Forms.Label dataBitsLabel;
      private System.Windows.Forms.Label cutCommandLabel;
      private System.Windows.Forms.TextBox comPort;
      private System.Windows.Forms.ComboBox parity;
      private System.Windows.Forms.ComboBox stopBits;
      private System.Windows.Forms.ComboBox dataBits;
      private System.Windows.Forms.TextBox cutCommand;
      private System.Windows.Forms.Button continueBtn;
      private System.Windows.Forms.Button reselectBtn;
      private System.Windows.Forms.Button parityPrevious;
      private System.Windows.Forms.Button parityNext;
      private System.Windows.Forms.Button stopBitsPrevious;
      private System.Windows.Forms.Button stopBitsNext;
      private System.Windows.Forms.Button dataBitsPrevious;
      private System.Windows.Forms.Button dataBitsNext;
      private System.Windows.Forms.ComboBox baudRate;
      private System.Windows.Forms.Button baudRatePrevious;
      private System.Windows.Forms.Button baudRateNext;
      /// <summary>
      /// The four warning pictures start hidden; only the validation methods below show or hide
      /// them.
      /// </summary>
      private System.Windows.Forms.PictureBox cutCommandWarning;
      private System.Windows.Forms.PictureBox statusCommandWarning;
      private System.Windows.Forms.TextBox statusCommand;
      private System.Windows.Forms.Label statsuCommandLabel;
      private System.Windows.Forms.PictureBox statusCommandMasksWarning;
      private System.Windows.Forms.TextBox statusCommandMasks;
      private System.Windows.Forms.Label statusCommandMasksLable;
      private System.Windows.Forms.PictureBox statusCommandValuesWarning;
      private System.Windows.Forms.Label statusCommandValuesLable;
      private System.Windows.Forms.TextBox statusCommandValues;
      private System.Windows.Forms.CheckBox hardwareFlowControl;
      private System.Windows.Forms.Label printerModelLable;
      private System.Windows.Forms.ComboBox printerModel;
      private System.Windows.Forms.Button printerModelPrevious;
      private System.Windows.Forms.Button printerModelNext;
      /// <summary>
      /// Designer component container; Dispose frees it only when it is not null.
      /// </summary>
      private System.ComponentModel.Container components = null;

		//Constructor

		//No use of this constructor. Used for VS designer initialize.
		public SerialPrinterParameters()
		{
			InitializeComponent();

			LoadPrinterModels();
		}

		//Used for Edit process.
		public SerialPrinterParameters(ServerAgentConfig config)
		{
			InitializeComponent();

			LoadPrinterModels();

			// Set warning images.
			if (ImageCollection.ValidationWarning != null)
			{
				// Swaps in the shared warning image when one is available; otherwise the image
				// loaded from the form resources in InitializeComponent stays.
				this.cutCommandWarning.Image			= ImageCollection.ValidationWarning;
				this.statusCommandWarning.Image			= ImageCollection.ValidationWarning;
				this.statusCommandMasksWarning.Image	= ImageCollection.ValidationWarning;
				this.statusCommandValuesWarning.Image	= ImageCollection.ValidationWarning;
			}

			// Set the values.
			SerialPrinterConfig printerConfig = config.PrinterConfig as SerialPrinterConfig;
			// The cast gives null when the config holds no printer settings or a non-serial
			// printer type, and then the else branch loads defaults instead.
			if (printerConfig != null)
			{
				this.comPort.Text					= printerConfig.ComPort;
				this.baudRate.Text					= Convert.ToString(printerConfig.BaudRate);
				ControlAssign(baudRate, Convert.ToString(printerConfig.BaudRate));
				ControlAssign(parity, SerialPrinterConfig.GetParity(printerConfig.Parity));
				ControlAssign(stopBits, SerialPrinterConfig.GetStopBits(printerConfig.StopBits));
				ControlAssign(dataBits, SerialPrinterConfig.GetByteSize(printerConfig.ByteSize));
				this.hardwareFlowControl.Checked	= printerConfig.HardwareFlowControl;
				this.printerModel.SelectedIndex		= 0;

				// These stored strings are written after the model index is reset, so they are
				// what stays on screen while the model remains "Custom". If the search below
				// selects a preset, its SelectedIndexChanged handler overwrites them with that
				// preset's strings.
				this.cutCommand.Text				= printerConfig.CutCommand;
				this.statusCommand.Text				= printerConfig.StatusCommand;
				this.statusCommandMasks.Text		= printerConfig.StatusCommandResponseMasks;
				this.statusCommandValues.Text		= printerConfig.StatusCommandResponseValues;

				// A stored model name that no list entry matches leaves "Custom" selected, keeping
				// the stored command strings and the editable boxes.
				if (printerConfig.Model != "Custom")
				{
					for (int i = 0; i < this.printerModel.Items.Count; i++)
					{
						PrinterModel printerModel = this.printerModel.Items[i] as PrinterModel;
						if (printerModel != null)
						{
							if (printerModel.ModelName.Equals(printerConfig.Model))
							{
								this.printerModel.SelectedIndex = i;
								break;
							}
						}
					}
				}
			}
			else
			{
				// The baud rate comes from a fresh SerialPrinterConfig, and the other lists take
				// their first entry: "No" parity, "1" stop bit, "8" data bits and the "Custom"
				// model.
				ControlAssign(baudRate, Convert.ToString(new SerialPrinterConfig().BaudRate));
				this.parity.SelectedIndex			= 0;
				this.stopBits.SelectedIndex			= 0;
				this.dataBits.SelectedIndex			= 0;
				this.printerModel.SelectedIndex		= 0;
			}
		}

		// Clean any resources being used.
		protected override void Dispose(bool disposing)
		{
			// Only managed components are released on the disposing path; the base class then
			// disposes the form itself.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialPrinterParameters));
			this.comPortLabel = new System.Windows.Forms.Label();
			this.baudRateLabel = new System.Windows.Forms.Label();
			this.parityLabel = new System.Windows.Forms.Label();
			this.stopBitsLabel = new System.Windows.Forms.Label();
			this.dataBitsLabel = new System.Windows.Forms.Label();
			this.cutCommandLabel = new System.Windows.Forms.Label();
			this.comPort = new System.Windows.Forms.TextBox();
			this.parity = new System.Windows.Forms.ComboBox();
			this.stopBits = new System.Windows.Forms.ComboBox();
			this.dataBits = new System.Windows.Forms.ComboBox();
			this.cutCommand = new System.Windows.Forms.TextBox();
			this.continueBtn = new System.Windows.Forms.Button();
			this.reselectBtn = new System.Windows.Forms.Button();
			this.parityPrevious = new System.Windows.Forms.Button();
			this.parityNext = new System.Windows.Forms.Button();
			this.stopBitsPrevious = new System.Windows.Forms.Button();
			this.stopBitsNext = new System.Windows.Forms.Button();
			this.dataBitsPrevious = new System.Windows.Forms.Button();
			this.dataBitsNext = new System.Windows.Forms.Button();
			this.baudRate = new System.Windows.Forms.ComboBox();
			this.baudRatePrevious = new System.Windows.Forms.Button();
			this.baudRateNext = new System.Windows.Forms.Button();
			this.cutCommandWarning = new System.Windows.Forms.PictureBox();
			this.statusCommandWarning = new System.Windows.Forms.PictureBox();
			this.statusCommand = new System.Windows.Forms.TextBox();
			this.statsuCommandLabel = new System.Windows.Forms.Label();
			this.statusCommandMasksWarning = new System.Windows.Forms.PictureBox();
			this.statusCommandMasks = new System.Windows.Forms.TextBox();
			this.statusCommandMasksLable = new System.Windows.Forms.Label();
			this.statusCommandValuesWarning = new System.Windows.Forms.PictureBox();
			this.statusCommandValues = new System.Windows.Forms.TextBox();
			this.statusCommandValuesLable = new System.Windows.Forms.Label();
			this.hardwareFlowControl = new System.Windows.Forms.CheckBox();
			this.printerModelLable = new System.Windows.Forms.Label();
			this.printerModel = new System.Windows.Forms.ComboBox();
			this.printerModelPrevious = new System.Windows.Forms.Button();
			this.printerModelNext = new System.Windows.Forms.Button();

			((System.ComponentModel.ISupportInitialize)(this.cutCommandWarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusCommandWarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusCommandMasksWarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusCommandValuesWarning)).BeginInit();

			this.SuspendLayout();

			// comPortLabel

			this.comPortLabel.Location = new System.Drawing.Point(8, 8);
			this.comPortLabel.Name = "comPortLabel";
			this.comPortLabel.Size = new System.Drawing.Size(100, 23);
			this.comPortLabel.TabIndex = 0;
			this.comPortLabel.Text = "COM port:";

			// baudRateLabel

			this.baudRateLabel.Location = new System.Drawing.Point(8, 34);
			this.baudRateLabel.Name = "baudRateLabel";
			this.baudRateLabel.Size = new System.Drawing.Size(100, 23);
			this.baudRateLabel.TabIndex = 2;
			this.baudRateLabel.Text = "Baud rate:";

			// parityLabel

			this.parityLabel.Location = new System.Drawing.Point(8, 58);
			this.parityLabel.Name = "parityLabel";
			this.parityLabel.Size = new System.Drawing.Size(100, 23);
			this.parityLabel.TabIndex = 6;
			this.parityLabel.Text = "Parity:";

			// stopBitsLabel

			this.stopBitsLabel.Location = new System.Drawing.Point(8, 82);
			this.stopBitsLabel.Name = "stopBitsLabel";
			this.stopBitsLabel.Size = new System.Drawing.Size(100, 23);
			this.stopBitsLabel.TabIndex = 10;
			this.stopBitsLabel.Text = "Stop bits:";

			// dataBitsLabel

			this.dataBitsLabel.Location = new System.Drawing.Point(8, 106);
			this.dataBitsLabel.Name = "dataBitsLabel";
			this.dataBitsLabel.Size = new System.Drawing.Size(100, 23);
			this.dataBitsLabel.TabIndex = 14;
			this.dataBitsLabel.Text = "Data bits:";

            // cutCommandLabel

			this.cutCommandLabel.Location = new System.Drawing.Point(8, 216);
			this.cutCommandLabel.Name = "cutCommandLabel";
			this.cutCommandLabel.Size = new System.Drawing.Size(100, 23);
			this.cutCommandLabel.TabIndex = 23;
			this.cutCommandLabel.Text = "Cut command:";

			// comPort

			this.comPort.Location = new System.Drawing.Point(173, 5);
			this.comPort.Name = "comPort";
			this.comPort.Size = new System.Drawing.Size(80, 20);
			this.comPort.TabIndex = 1;
			this.comPort.Text = "COM1";
			this.comPort.TextChanged += new System.EventHandler(this.comPort_TextChanged);

			// parity

			this.parity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.parity.Items.AddRange(new object[] {
															 "No",
															 "Even",
															 "Odd",
															 "Mark",
															 "Space"});
			this.parity.Location = new System.Drawing.Point(173, 55);
			this.parity.Name = "parity";
			this.parity.Size = new System.Drawing.Size(80, 21);
			this.parity.TabIndex = 7;

			// stopBits

			this.stopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.stopBits.Items.AddRange(new object[] {
															   "1",
															   "1.5",
															   "2"});
			this.stopBits.Location = new System.Drawing.Point(173, 79);
			this.stopBits.Name = "stopBits";
			this.stopBits.Size = new System.Drawing.Size(80, 21);
			this.stopBits.TabIndex = 11;

			// dataBits

			this.dataBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataBits.Items.AddRange(new object[] {
															   "8",
															   "7",
															   "6",
															   "5"});
			this.dataBits.Location = new System.Drawing.Point(173, 103);
			this.dataBits.Name = "dataBits";
			this.dataBits.Size = new System.Drawing.Size(80, 21);
			this.dataBits.TabIndex = 15;

			// cutCommand

			this.cutCommand.Location = new System.Drawing.Point(173, 213);
			this.cutCommand.Name = "cutCommand";
			this.cutCommand.Size = new System.Drawing.Size(152, 20);
			this.cutCommand.TabIndex = 24;
			this.cutCommand.TextChanged += new System.EventHandler(this.cutCommand_TextChanged);

			// continueBtn

			this.continueBtn.Location = new System.Drawing.Point(127, 326);
			this.continueBtn.Name = "continueBtn";
			this.continueBtn.Size = new System.Drawing.Size(75, 23);
			this.continueBtn.TabIndex = 31;
			this.continueBtn.Text = "Continue";
			this.continueBtn.Click += new System.EventHandler(this.continueBtn_Click);

			// reselectBtn

			this.reselectBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.reselectBtn.Location = new System.Drawing.Point(223, 326);
			this.reselectBtn.Name = "reselectBtn";
			this.reselectBtn.Size = new System.Drawing.Size(75, 23);
			this.reselectBtn.TabIndex = 32;
			this.reselectBtn.Text = "Reselect";
			this.reselectBtn.Click += new System.EventHandler(this.reselectBtn_Click);

			// parityPrevious

			this.parityPrevious.Location = new System.Drawing.Point(331, 53);
			this.parityPrevious.Name = "parityPrevious";
			this.parityPrevious.Size = new System.Drawing.Size(64, 23);
			this.parityPrevious.TabIndex = 9;
			this.parityPrevious.Text = "Previous";
			this.parityPrevious.Click += new System.EventHandler(this.parityPrevious_Click);

			// parityNext

			this.parityNext.Location = new System.Drawing.Point(259, 53);
			this.parityNext.Name = "parityNext";
			this.parityNext.Size = new System.Drawing.Size(64, 23);
			this.parityNext.TabIndex = 8;
			this.parityNext.Text = "Next";
			this.parityNext.Click += new System.EventHandler(this.parityNext_Click);

			// stopBitsPrevious

			this.stopBitsPrevious.Location = new System.Drawing.Point(331, 77);
			this.stopBitsPrevious.Name = "stopBitsPrevious";
			this.stopBitsPrevious.Size = new System.Drawing.Size(64, 23);
			this.stopBitsPrevious.TabIndex = 13;
			this.stopBitsPrevious.Text = "Previous";
			this.stopBitsPrevious.Click += new System.EventHandler(this.stopBitsPrevious_Click);

			// stopBitsNext

			this.stopBitsNext.Location = new System.Drawing.Point(259, 77);
			this.stopBitsNext.Name = "stopBitsNext";
			this.stopBitsNext.Size = new System.Drawing.Size(64, 23);
			this.stopBitsNext.TabIndex = 12;
			this.stopBitsNext.Text = "Next";
			this.stopBitsNext.Click += new System.EventHandler(this.stopBitsNext_Click);

			// dataBitsPrevious

			this.dataBitsPrevious.Location = new System.Drawing.Point(331, 101);
			this.dataBitsPrevious.Name = "dataBitsPrevious";
			this.dataBitsPrevious.Size = new System.Drawing.Size(64, 23);
			this.dataBitsPrevious.TabIndex = 17;
			this.dataBitsPrevious.Text = "Previous";
			this.dataBitsPrevious.Click += new System.EventHandler(this.dataBitsPrevious_Click);

			// dataBitsNext

			this.dataBitsNext.Location = new System.Drawing.Point(259, 101);
			this.dataBitsNext.Name = "dataBitsNext";
			this.dataBitsNext.Size = new System.Drawing.Size(64, 23);
			this.dataBitsNext.TabIndex = 16;
			this.dataBitsNext.Text = "Next";
			this.dataBitsNext.Click += new System.EventHandler(this.dataBitsNext_Click);

			// baudRate

			this.baudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.baudRate.Items.AddRange(new object[] {
															   "75",
															   "110",
															   "134",
															   "150",
															   "300",
															   "600",
															   "1200",
															   "1800",
															   "2400",
															   "4800",
															   "7200",
															   "9600",
															   "14400",
															   "19200",
															   "38400",
															   "57600",
															   "115200",
															   "128000"});
			this.baudRate.Location = new System.Drawing.Point(173, 31);
			this.baudRate.Name = "baudRate";
			this.baudRate.Size = new System.Drawing.Size(80, 21);
			this.baudRate.TabIndex = 3;

			// baudRatePrevious

			this.baudRatePrevious.Location = new System.Drawing.Point(331, 29);
			this.baudRatePrevious.Name = "baudRatePrevious";
			this.baudRatePrevious.Size = new System.Drawing.Size(64, 23);
			this.baudRatePrevious.TabIndex = 5;
			this.baudRatePrevious.Text = "Previous";
			this.baudRatePrevious.Click += new System.EventHandler(this.baudRatePrevious_Click);

			// baudRateNext

			this.baudRateNext.Location = new System.Drawing.Point(259, 29);
			this.baudRateNext.Name = "baudRateNext";
			this.baudRateNext.Size = new System.Drawing.Size(64, 23);
			this.baudRateNext.TabIndex = 4;
			this.baudRateNext.Text = "Next";
			this.baudRateNext.Click += new System.EventHandler(this.baudRateNext_Click);

			// cutCommandWarning

			this.cutCommandWarning.Image = ((System.Drawing.Image)(resources.GetObject("cutCommandWarning.Image")));
			this.cutCommandWarning.Location = new System.Drawing.Point(333, 213);
			this.cutCommandWarning.Name = "cutCommandWarning";
			this.cutCommandWarning.Size = new System.Drawing.Size(56, 20);
			this.cutCommandWarning.TabIndex = 18;
			this.cutCommandWarning.TabStop = false;
			this.cutCommandWarning.Visible = false;

			// statusCommandWarning

			this.statusCommandWarning.Image = ((System.Drawing.Image)(resources.GetObject("statusCommandWarning.Image")));
			this.statusCommandWarning.Location = new System.Drawing.Point(333, 236);
			this.statusCommandWarning.Name = "statusCommandWarning";
			this.statusCommandWarning.Size = new System.Drawing.Size(56, 20);
			this.statusCommandWarning.TabIndex = 21;
			this.statusCommandWarning.TabStop = false;
			this.statusCommandWarning.Visible = false;

			// statusCommand

			this.statusCommand.Location = new System.Drawing.Point(173, 236);
			this.statusCommand.Name = "statusCommand";
			this.statusCommand.Size = new System.Drawing.Size(152, 20);
			this.statusCommand.TabIndex = 26;
			this.statusCommand.TextChanged += new System.EventHandler(this.statusCommand_TextChanged);

			// statsuCommandLabel

			this.statsuCommandLabel.Location = new System.Drawing.Point(8, 239);
			this.statsuCommandLabel.Name = "statsuCommandLabel";
			this.statsuCommandLabel.Size = new System.Drawing.Size(126, 23);
			this.statsuCommandLabel.TabIndex = 25;
			this.statsuCommandLabel.Text = "Status command:";

			// statusCommandMasksWarning

			this.statusCommandMasksWarning.Image = ((System.Drawing.Image)(resources.GetObject("statusCommandMasksWarning.Image")));
			this.statusCommandMasksWarning.Location = new System.Drawing.Point(333, 259);
			this.statusCommandMasksWarning.Name = "statusCommandMasksWarning";
			this.statusCommandMasksWarning.Size = new System.Drawing.Size(56, 20);
			this.statusCommandMasksWarning.TabIndex = 24;
			this.statusCommandMasksWarning.TabStop = false;
			this.statusCommandMasksWarning.Visible = false;

			// statusCommandMasks

			this.statusCommandMasks.Location = new System.Drawing.Point(173, 259);
			this.statusCommandMasks.Name = "statusCommandMasks";
			this.statusCommandMasks.Size = new System.Drawing.Size(152, 20);
			this.statusCommandMasks.TabIndex = 28;
			this.statusCommandMasks.TextChanged += new System.EventHandler(this.statusCommandMasks_TextChanged);

			// statusCommandMasksLable

			this.statusCommandMasksLable.Location = new System.Drawing.Point(8, 262);
			this.statusCommandMasksLable.Name = "statusCommandMasksLable";
			this.statusCommandMasksLable.Size = new System.Drawing.Size(159, 23);
			this.statusCommandMasksLable.TabIndex = 27;
			this.statusCommandMasksLable.Text = "Status command masks:";

			// statusCommandValuesWarning

			this.statusCommandValuesWarning.Image = ((System.Drawing.Image)(resources.GetObject("statusCommandValuesWarning.Image")));
			this.statusCommandValuesWarning.Location = new System.Drawing.Point(333, 282);
			this.statusCommandValuesWarning.Name = "statusCommandValuesWarning";
			this.statusCommandValuesWarning.Size = new System.Drawing.Size(56, 20);
			this.statusCommandValuesWarning.TabIndex = 27;
			this.statusCommandValuesWarning.TabStop = false;
			this.statusCommandValuesWarning.Visible = false;

			// statusCommandValues

			this.statusCommandValues.Location = new System.Drawing.Point(173, 282);
			this.statusCommandValues.Name = "statusCommandValues";
			this.statusCommandValues.Size = new System.Drawing.Size(152, 20);
			this.statusCommandValues.TabIndex = 30;
			this.statusCommandValues.TextChanged += new System.EventHandler(this.statusCommandValues_TextChanged);

			// statusCommandValuesLable

			this.statusCommandValuesLable.Location = new System.Drawing.Point(8, 285);
			this.statusCommandValuesLable.Name = "statusCommandValuesLable";
			this.statusCommandValuesLable.Size = new System.Drawing.Size(159, 23);
			this.statusCommandValuesLable.TabIndex = 29;
			this.statusCommandValuesLable.Text = "Status command values:";

			// hardwareFlowControl

			this.hardwareFlowControl.Location = new System.Drawing.Point(11, 128);
			this.hardwareFlowControl.Name = "hardwareFlowControl";
			this.hardwareFlowControl.Size = new System.Drawing.Size(200, 24);
			this.hardwareFlowControl.TabIndex = 18;
			this.hardwareFlowControl.Text = "Use hardware flow control";

			// printerModelLable

			this.printerModelLable.Location = new System.Drawing.Point(8, 155);
			this.printerModelLable.Name = "printerModelLable";
			this.printerModelLable.Size = new System.Drawing.Size(159, 23);
			this.printerModelLable.TabIndex = 19;
			this.printerModelLable.Text = "Printer model:";

			// printerModel
			this.printerModel.DropDownStyle = ComboBoxStyle.DropDownList;
			this.printerModel.Location = new System.Drawing.Point(173, 152);
			this.printerModel.Name = "printerModel";
			this.printerModel.Size = new System.Drawing.Size(224, 21);
			this.printerModel.TabIndex = 20;
			this.printerModel.SelectedIndexChanged += new System.EventHandler(this.printerModel_SelectedIndexChanged);

			// printerModelPrevious

			this.printerModelPrevious.Location = new System.Drawing.Point(245, 179);
			this.printerModelPrevious.Name = "printerModelPrevious";
			this.printerModelPrevious.Size = new System.Drawing.Size(64, 23);
			this.printerModelPrevious.TabIndex = 22;
			this.printerModelPrevious.Text = "Previous";
			this.printerModelPrevious.Click += new System.EventHandler(this.printerModelPrevious_Click);

			// printerModelNext

			this.printerModelNext.Location = new System.Drawing.Point(173, 179);
			this.printerModelNext.Name = "printerModelNext";
			this.printerModelNext.Size = new System.Drawing.Size(64, 23);
			this.printerModelNext.TabIndex = 21;
			this.printerModelNext.Text = "Next";
			this.printerModelNext.Click += new System.EventHandler(this.printerModelNext_Click);

			// SerialPrinterParameters
			this.AcceptButton	= this.continueBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.reselectBtn;
			this.ClientSize = new System.Drawing.Size(408, 361);

			this.Controls.Add(this.printerModelPrevious);
			this.Controls.Add(this.printerModelNext);
			this.Controls.Add(this.printerModel);
			this.Controls.Add(this.printerModelLable);
			this.Controls.Add(this.hardwareFlowControl);
			this.Controls.Add(this.statusCommandValuesWarning);
			this.Controls.Add(this.statusCommandValues);
			this.Controls.Add(this.statusCommandValuesLable);
			this.Controls.Add(this.statusCommandMasksWarning);
			this.Controls.Add(this.statusCommandMasks);
			this.Controls.Add(this.statusCommandMasksLable);
			this.Controls.Add(this.statusCommandWarning);
			this.Controls.Add(this.statusCommand);
			this.Controls.Add(this.statsuCommandLabel);
			this.Controls.Add(this.cutCommandWarning);
			this.Controls.Add(this.baudRatePrevious);
			this.Controls.Add(this.baudRateNext);
			this.Controls.Add(this.baudRate);
			this.Controls.Add(this.dataBitsPrevious);
			this.Controls.Add(this.dataBitsNext);
			this.Controls.Add(this.stopBitsPrevious);
			this.Controls.Add(this.stopBitsNext);
			this.Controls.Add(this.parityPrevious);
			this.Controls.Add(this.parityNext);
			this.Controls.Add(this.reselectBtn);
			this.Controls.Add(this.continueBtn);
			this.Controls.Add(this.cutCommand);
			this.Controls.Add(this.comPort);
			this.Controls.Add(this.dataBits);
			this.Controls.Add(this.stopBits);
			this.Controls.Add(this.parity);
			this.Controls.Add(this.cutCommandLabel);
			this.Controls.Add(this.dataBitsLabel);
			this.Controls.Add(this.stopBitsLabel);
			this.Controls.Add(this.parityLabel);
			this.Controls.Add(this.baudRateLabel);
			this.Controls.Add(this.comPortLabel);
			this.Name = "SerialPrinterParameters";

			((System.ComponentModel.ISupportInitialize)(this.cutCommandWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusCommandWarning)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusCommandMasksWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusCommandValuesWarning)).EndInit();

			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		// Used for creation process.
		public void SetValues(ServerAgentConfig config)
		{
			// Builds a new config object, so any setting not assigned here keeps
			// SerialPrinterConfig's default. config.PrinterConfig is replaced only on the last
			// line, so an exception thrown by any check leaves the caller's config unchanged.
			SerialPrinterConfig printerConfig = new SerialPrinterConfig();

			PrinterModel printerModel = this.printerModel.SelectedItem as PrinterModel;

			// COM port:
			if (comPort.Text != null)
			{
				// Surrounding spaces are removed, so " COM2 " is stored as "COM2".
				printerConfig.ComPort = comPort.Text.Trim();
			}

			// Baud rate.
			try
			{ 
				// Any parse failure, including empty text, is reported as one ApplicationException
				// with a readable message.
				printerConfig.BaudRate = int.Parse(baudRate.Text);
			}
			catch
			{
				throw new ApplicationException("Invalid baud rate.");
			}

			// Parity.
			printerConfig.Parity = SerialPrinterConfig.GetParity(parity.Text);

			// Stop bits.
			printerConfig.StopBits = SerialPrinterConfig.GetStopBits(stopBits.Text);

			// data bits.
			printerConfig.ByteSize = SerialPrinterConfig.GetByteSize(dataBits.Text);

			//hardware flow control
			printerConfig.HardwareFlowControl = hardwareFlowControl.Checked;

			//model
			printerConfig.Model = (printerModel == null) ? "Custom" : printerModel.ModelName;

			// cut command
			if (cutCommand.Text.Trim().Length%2 != 0)
			{
				// The cut command is checked even when it is empty, unlike the three status
				// fields. An odd length such as "1B6" (3 characters) is refused before parsing,
				// while "1B6D" (4) goes on to ByteArray.Parse.
				throw new ApplicationException("Invalid cut command.");
			}
			try
			{
				// The parse result is discarded. The call only proves the text can be parsed, and
				// the trimmed text is what gets stored.
				ByteArray.Parse(cutCommand.Text.Trim());
			}
			catch
			{
				throw new ApplicationException("Invalid cut command.");
			}
			printerConfig.CutCommand = cutCommand.Text.Trim();

			// status command
			if (statusCommand.Text.Trim().Length > 0)
			{
				// Each status field is checked only when it is not blank, and a blank one is
				// stored as an empty string. The rule that the three status fields come together
				// is enforced only by StatusCommandParametersValidation, not here.
				if (statusCommand.Text.Trim().Length%2 != 0)
				{
					throw new ApplicationException("Invalid status command.");
				}
				try
				{
					ByteArray.Parse(statusCommand.Text.Trim());
				}
				catch
				{
					throw new ApplicationException("Invalid status command.");
				}
			}
			printerConfig.StatusCommand = statusCommand.Text.Trim();

			// status command response masks
			if (statusCommandMasks.Text.Trim().Length > 0)
			{
				if (statusCommandMasks.Text.Trim().Length%2 != 0)
				{
					throw new ApplicationException("Invalid status command masks.");
				}
				try
				{
					ByteArray.Parse(statusCommandMasks.Text.Trim());
				}
				catch
				{
					throw new ApplicationException("Invalid status command masks.");
				}
			}
			printerConfig.StatusCommandResponseMasks = statusCommandMasks.Text.Trim();

			// status command response values
			if (statusCommandValues.Text.Trim().Length > 0)
			{
				if (statusCommandValues.Text.Trim().Length%2 != 0)
				{
					throw new ApplicationException("Invalid status command values.");
				}
				try
				{
					ByteArray.Parse(statusCommandValues.Text.Trim());
				}
				catch
				{
					throw new ApplicationException("Invalid status command values.");
				}
			}
			printerConfig.StatusCommandResponseValues = statusCommandValues.Text.Trim();

			// update config.
			config.PrinterConfig = printerConfig;
		}

		// Button Event processors.
		private void continueBtn_Click(object sender, System.EventArgs e)
		{
			// The && operator stops at the first failing check, so the later warnings are not
			// refreshed in that pass. DialogResult is set only when all five checks pass, which
			// closes the modal dialog; otherwise it stays open.
			if (CutCommandValidation()
				&& StatusCommandValidation()
				&& StatusCommandMasksValidation()
				&& StatusCommandValuesValidation()
				&& StatusCommandParametersValidation())
			{
				this.DialogResult = DialogResult.OK;
			}
		}
		private void reselectBtn_Click(object sender, System.EventArgs e)
		{
			// The button is also the form's CancelButton, so pressing Escape ends the dialog with
			// Cancel as well.
			this.DialogResult = DialogResult.Cancel;
		}
		private void parityNext_Click(object sender, System.EventArgs e)
		{
			// Each Next/Previous pair hands its combo box to ControlPlus or ControlMinus from the
			// base form.
			ControlPlus(parity);
		}
		private void parityPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(parity);
		}
		private void stopBitsNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(stopBits);
		}
		private void stopBitsPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(stopBits);
		}
		private void dataBitsNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(dataBits);
		}
		private void dataBitsPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(dataBits);
		}
		private void baudRateNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(baudRate);
		}
		private void baudRatePrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(baudRate);
		}
		private void printerModelNext_Click(object sender, System.EventArgs e)
		{
			ControlPlus(printerModel);
		}
		private void printerModelPrevious_Click(object sender, System.EventArgs e)
		{
			ControlMinus(printerModel);
		}

		// Text Changed Event processors.
		private void cutCommand_TextChanged(object sender, System.EventArgs e)
		{
			CutCommandValidation();
		}

		// Validation check.
		private bool CutCommandValidation()
		{
			// Same checks as SetValues, but the result goes into the warning picture instead of an
			// exception. Empty text still reaches ByteArray.Parse, and if that throws the warning
			// is shown.
			bool pass = true;

			try
			{
				if (cutCommand.Text.Trim().Length%2 != 0)
				{
					this.cutCommandWarning.Visible = true;
					pass = false;
				}
				else
				{
					// The warning is hidden before parsing and shown again in the catch, so it
					// ends up visible only when the text fails.
					this.cutCommandWarning.Visible = false;
					ByteArray.Parse(cutCommand.Text.Trim());
				}
			}
			catch
            {
                this.cutCommandWarning.Visible = true;
				pass = false;
			}

			return pass;
		}

		private void statusCommand_TextChanged(object sender, System.EventArgs e)
		{
			StatusCommandValidation();
		}

		// Validation check.
		private bool StatusCommandValidation()
		{
			bool pass = true;

			try
			{
				// The warning is hidden first, so clearing the field also clears an old warning.
				this.statusCommandWarning.Visible = false;

				if (statusCommand.Text.Trim().Length > 0)
				{
					if (statusCommand.Text.Trim().Length%2 != 0)
					{
                        this.statusCommandWarning.Visible = true;
						pass = false;
					}
					else
					{
                        this.statusCommandWarning.Visible = false;
						ByteArray.Parse(statusCommand.Text.Trim());
					}
				}
			}
			catch
			{
                this.statusCommandWarning.Visible = true;
				pass = false;
			}

			return pass;
		}

		private void statusCommandMasks_TextChanged(object sender, System.EventArgs e)
		{
			StatusCommandMasksValidation();
		}

		// Validation check.
		private bool StatusCommandMasksValidation()
		{
			bool pass = true;

			try
			{
                // Same pattern as StatusCommandValidation, applied to the masks box.
                this.statusCommandMasksWarning.Visible = false;

				if (statusCommandMasks.Text.Trim().Length > 0)
				{
					if (statusCommandMasks.Text.Trim().Length%2 != 0)
					{
						this.statusCommandMasksWarning.Visible = true;
						pass = false;
					}
					else
					{
						this.statusCommandMasksWarning.Visible = false;
						ByteArray.Parse(statusCommandMasks.Text.Trim());
					}
				}
			}
			catch
			{
				this.statusCommandMasksWarning.Visible = true;
				pass = false;
			}

			return pass;
		}

		private void statusCommandValues_TextChanged(object sender, System.EventArgs e)
		{
			StatusCommandValuesValidation();
		}

		// Validation check.
		private bool StatusCommandValuesValidation()
		{
			bool pass = true;

			try
			{
				// Same pattern as StatusCommandValidation, applied to the values box.
				this.statusCommandValuesWarning.Visible = false;

				if (statusCommandValues.Text.Trim().Length > 0)
				{
					if (statusCommandValues.Text.Trim().Length%2 != 0)
					{
						this.statusCommandValuesWarning.Visible = true;
						pass = false;
					}
					else
					{
						this.statusCommandValuesWarning.Visible = false;
						ByteArray.Parse(statusCommandValues.Text.Trim());
					}
				}
			}
			catch
			{
				this.statusCommandValuesWarning.Visible = true;
				pass = false;
			}

			return pass;
		}

		//Validation check.
		private bool StatusCommandParametersValidation()
		{
			// Cross-field rule: the status command, masks and values are either all blank or all
			// filled. It returns at the first missing group and marks the two fields that the
			// filled one lacks.
			bool pass = true;

            // Clears warnings that the per-field checks may have left, so only this method's
            // result shows afterwards.
            this.statusCommandWarning.Visible = false;
            this.statusCommandMasksWarning.Visible = false;
            this.statusCommandValuesWarning.Visible = false;

			if (statusCommand.Text.Trim().Length > 0
                || statusCommandMasks.Text.Trim().Length > 0
                || statusCommandValues.Text.Trim().Length > 0)
			{
				if (statusCommand.Text.Trim().Length > 0)
				{
					if (statusCommandMasks.Text.Trim().Length == 0
                        || statusCommandValues.Text.Trim().Length == 0)
					{
						this.statusCommandMasksWarning.Visible = true;
						this.statusCommandValuesWarning.Visible = true;
						pass = false;
						return pass;
					}
				}
                
				if (statusCommandMasks.Text.Trim().Length > 0)
				{
					if (statusCommand.Text.Trim().Length == 0
						|| statusCommandValues.Text.Trim().Length == 0)
					{
						this.statusCommandWarning.Visible = true;
						this.statusCommandValuesWarning.Visible = true;
						pass = false;
						return pass;
					}
				}

                if (statusCommandValues.Text.Trim().Length > 0)
                {
                    if (statusCommand.Text.Trim().Length == 0
                        || statusCommandMasks.Text.Trim().Length == 0)
                    {
                        this.statusCommandWarning.Visible = true;
                        this.statusCommandMasksWarning.Visible = true;
                        pass = false;
                        return pass;
                    }
                }

				// Masks and values must have the same trimmed length. For example, masks "08" with
				// values "00" passes, but masks "08" with values "0000" marks both fields.
				if (statusCommandMasks.Text.Trim().Length != statusCommandValues.Text.Trim().Length)
				{
					this.statusCommandMasksWarning.Visible = true;
					this.statusCommandValuesWarning.Visible = true;
					pass = false;
				}
			}

			return pass;
		}

		private void comPort_TextChanged(object sender, System.EventArgs e)
		{
			// Continue is disabled while the port box is blank or only spaces, so the dialog
			// cannot be accepted without a port name.
			continueBtn.Enabled = (comPort.Text != null) && (comPort.Text.Trim().Length > 0);
		}

		#region Printer Model
		/// <summary>
		/// A read-only preset of printer command strings, held as an item in the model combo box.
		/// </summary>
		private class PrinterModel
		{
			#region Instance Variables
			public readonly string				ModelName;
			public readonly string				CutCommand;
			public readonly string				StatusCommand;
			public readonly string				StatusCommandResponseMasks;
			public readonly string				StatusCommandResponseValues;
			#endregion

			#region Constructors
			public PrinterModel(string modelName, string cutCommand, string statusCommand, string statusCommandResponseMasks, string statusCommandResponseValues)
			{
				this.ModelName					= modelName;
				this.CutCommand				= cutCommand;
				this.StatusCommand			= statusCommand;
				this.StatusCommandResponseMasks		= statusCommandResponseMasks;
			
				this.StatusCommandResponseValues	= statusCommandResponseValues;
			}
			#endregion

			#region Overrides
			/// <summary>
			/// The combo box shows this text for the item, and the constructor matches the stored
			/// model against ModelName.
			/// </summary>
			public override string ToString()
			{
				return this.ModelName;
			}
			#endregion
		}
		#endregion
		private void LoadPrinterModels()
		{
			PrinterModel printerModel;

			// "Custom" must stay at index 0. The SelectedIndexChanged handler unlocks the command
			// boxes only for index 0, SetValues falls back to this name, and the constructor skips
			// the search for it. Its null status strings show as empty boxes.
			printerModel = new PrinterModel("Custom"
											, "0A0A0A0A0A1B6D"
											, null
											, null
											, null);
			this.printerModel.Items.Add(printerModel);

			printerModel = new PrinterModel("Epson TM-T88 (I, II, III)"
											, "0A0A0A0A0A1B6D"
											, "100401"
											, "08"
											, "00");
			this.printerModel.Items.Add(printerModel);

			printerModel = new PrinterModel("Epson TM-T60/TM-T80"
											, "0A0A0A0A0A1B6D"
											, "1B76"
											, "04"
											, "00");
			this.printerModel.Items.Add(printerModel);

			printerModel = new PrinterModel("Samsung SRP-350G (TM-T88 emulation)"
											, "0A0A0A0A0A1B6D"
											, "100401"
											, "08"
											, "00");
			this.printerModel.Items.Add(printerModel);

			// Moving from no selection to index 0 raises SelectedIndexChanged; the explicit call
			// below then fills the boxes again from the same preset.
			this.printerModel.SelectedIndex = 0;

			PopulatePrinterCommandValues();
		}
		private void PopulatePrinterCommandValues()
		{
			// The cast gives null when nothing is selected, and then the boxes keep their current
			// text.
			PrinterModel printerModel = this.printerModel.SelectedItem as PrinterModel;

			if (printerModel != null)
			{
				this.cutCommand.Text				= printerModel.CutCommand;
				this.statusCommand.Text				= printerModel.StatusCommand;
				this.statusCommandMasks.Text		= printerModel.StatusCommandResponseMasks;
				this.statusCommandValues.Text		= printerModel.StatusCommandResponseValues;
			}
		}
		private void printerModel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The boxes are filled first, so the preset's text is already in place whether they
			// are then locked or unlocked. Changing the text also runs each box's validator
			// through its TextChanged handler.
			PopulatePrinterCommandValues();
			
			// Index 0 is "Custom", the only entry whose command strings the user can edit; every
			// preset locks all four boxes.
			if(this.printerModel.SelectedIndex == 0)
			{
				this.cutCommand.Enabled				= true;
				this.statusCommand.Enabled			= true;
				this.statusCommandMasks.Enabled		= true;
				this.statusCommandValues.Enabled	= true;
			}
			else
			{
				this.cutCommand.Enabled				= false;
				this.statusCommand.Enabled			= false;
				this.statusCommandMasks.Enabled		= false;
				this.statusCommandValues.Enabled	= false;
			}
		}
	}
}
