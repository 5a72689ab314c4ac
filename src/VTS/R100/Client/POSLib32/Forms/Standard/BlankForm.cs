/*
 * Dialog form that stacks a prompt, an optional data control and a button control from top to
 * bottom, and sizes its client area to fit them. Initialise must run before Result is read,
 * because Result reads the button control that Initialise creates. The data control, when
 * ContentControl.CreateDataControl returns one, is wired to the button control through two
 * delegates, one for its validity and one for clicking. Result builds a new POSDialogResult on
 * every read.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    /// <summary>
    /// The basic dialog form. Used when no other dialog type is identified.
    /// </summary>
    internal class BlankForm : System.Windows.Forms.Form, IPOSForm
	{
		private PromptControl prompt_ = null;
		private DataControl data_ = null;
		private ButtonControl button_ = null;

        private int xOffset_ = 10;
        private int yOffset_ = 10;

		private int currentTop_ = 0;
		private int clientWidth_ = 0;

		private IconType icon_;

		private POSDialogResult dialogResult_ = new POSDialogResult();

		public BlankForm()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

            Font = FontCollection.StandardFont;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}

        public void Initialise(POSDialog dialog)
        {
            this.TabStop = false;

			this.Text = dialog.Title;

            prompt_ = new PromptControl(dialog, FontCollection.PromptFont);
            prompt_.TabStop = false;

            this.Controls.Add(prompt_);
			// Create the Button Control
			button_ = new ButtonControl(dialog, this, FontCollection.StandardFont);

            // Create the Data Control
			data_ = ContentControl.CreateDataControl(dialog, new ValidationDelegate(button_.SetValidStatus), new ButtonClickDelegate(button_.ClickButton), FontCollection.StandardFont);

			// CreateDataControl may return null for a dialog with no data entry; every later use
			// of data_ checks for that.
			if (data_ != null)
			{
				// Add the Data Control to the form
				this.Controls.Add(data_);
			}

			// Add the Button Control to the form
			this.Controls.Add(button_);

            // Ascertain the width of the client area for the form
			int width = DialogManager.MinimumWidth;

            // The shared width is the largest of the minimum width and each control's preferred
            // width. All three controls are then initialised with this same width, so their edges
            // line up.
            if (width < prompt_.GetPreferredWidth())
            {
                width = prompt_.GetPreferredWidth();
            }

            if ((data_ != null) && (width < data_.GetPreferredWidth()))
            {
                width = data_.GetPreferredWidth();
            }

			if (width < button_.GetPreferredWidth())
			{
				width = button_.GetPreferredWidth();
			}

			// The client width adds a margin of xOffset_ on both sides; e.g. a width of 300 with
			// the default offset of 10 gives 320.
			clientWidth_ = width + (2 * xOffset_);

            prompt_.Initialise(width);
            prompt_.Location = new System.Drawing.Point(xOffset_, yOffset_);
            // currentTop_ tracks the next free y position. The prompt sits one offset below the
            // top and is followed by one offset of gap, so a 40-pixel prompt with offsets of 10
            // puts the next control at 60.
            currentTop_ = prompt_.Height + (2*yOffset_);

			if (data_ != null)
			{
				data_.Initialise(width);

				data_.Location = new Point(xOffset_, currentTop_);

				currentTop_ += data_.Height + yOffset_;
			}

			// Sort out the button
			button_.Initialise(width);

			button_.Location = new Point(xOffset_, currentTop_);

			currentTop_ += button_.Height + yOffset_;

			// The last currentTop_ already includes the bottom margin under the button, so it
			// serves directly as the client height.
			ClientSize = new Size(clientWidth_, currentTop_);
        }

        private void Clear()
		{
			foreach (Control aControl in Controls)
			{
				aControl.Dispose();
			}

			Controls.Clear();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BlankForm
			// 
            this.AutoScaleMode = AutoScaleMode.None;

            this.ClientSize = new Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BlankForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "No Title";
			this.TopMost = true;
			
            this.ResumeLayout(false);
		}
		#endregion

		public POSDialogResult Result
		{
			get
			{
				dialogResult_ = new POSDialogResult();

				dialogResult_.ResultCode = button_.ResultCode;

				// Only an "#OK" result carries the data control's data; any other result code
				// leaves ResultData at the POSDialogResult default.
				if ((dialogResult_.ResultCode == "#OK") && (data_ != null))
				{
					dialogResult_.ResultData = data_.GetResultData();
				}

				return dialogResult_;
			}
		}

        /// <summary>
        /// LeftOffset and TopOffset only affect the layout if they are set before Initialise, which
        /// reads them to place and size the controls.
        /// </summary>
        public int LeftOffset
        {
            get
            {
                return xOffset_;
            }

            set
            {
                xOffset_ = value;
            }
        }

        public int TopOffset
        {
            get
            {
                return yOffset_;
            }

            set
            {
                yOffset_ = value;
            }
        }

		public IconType IconType
		{
			get
			{
				return icon_;
			}

			set
			{
				icon_ = value;
			}
		}
	}
}
