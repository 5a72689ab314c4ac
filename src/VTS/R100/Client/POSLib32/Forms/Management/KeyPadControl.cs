/*
 * Builds a 3-by-4 keypad of buttons on a panel painted in the parent form's colour and forwards
 * each press to an ITextController: digits go to AddText, "<<" to DeleteChar and "ABC" to
 * ExecuteKeyboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management
{
    /// <summary>Background surface for buttons to show up against</summary>
	internal class KeyPadControl : UserControl
    {
        /// <summary>Paint brush with parent colour</summary>
        private Brush brush_;
        /// <summary>Where to send the messages</summary>
        private ITextController textController_;

        /// <summary>Constructor</summary>
        public KeyPadControl(ITextController controller, Form parent, bool allowFullKeyboard)
        {
            // The colour is read once here, so later changes to the parent's BackColor are not
            // painted.
            brush_ = new SolidBrush(parent.BackColor);
            textController_ = controller;

            this.InitializeComponent();

            string[] buttonText = new string[12] {"7", "8", "9", "4", "5", "6", "1", "2", "3", "0", "ABC", "<<"};

            for (int i = 0; i < 12; i++)
            {
                Button btn = new Button();
                // Row is i / 3 and column i % 3 on a 32-pixel pitch with a 2-pixel margin; for i =
                // 10 ("ABC") this gives Top 98, Left 34.
                btn.Top = (i / 3) * 32 + 2;
                btn.Left = (i % 3) * 32 + 2;
                btn.Width = 30;
                btn.Height = 30;
                btn.Text = buttonText[i];
                btn.Font =  Payments.VTS.R100.Client.POSLib32.Forms.Standard.FontCollection.StandardFont;
                // When the full keyboard is not allowed, the ABC button is still shown but cannot
                // be clicked.
                if (btn.Text == "ABC" && !(allowFullKeyboard))
                {
                    btn.Enabled = false;
                }
                btn.Click += new EventHandler(this.btn_Click);
                btn.TabStop = false;

                this.Controls.Add(btn);
            }

            this.TabStop = false;
            // Four rows and three columns of 32 pixels, plus 4 pixels of margin: 132 high and 100
            // wide.
            this.Height = 32 * 4 + 4;
            this.Width = 32 * 3 + 4;
		}

        /// <summary>Release the brush with the control</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                brush_.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Initialise the component</summary>
        private void InitializeComponent()
        {
            Paint += new PaintEventHandler(OnPaint);
        }

        /// <summary>Paint the background</summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.FillRectangle(brush_, new Rectangle(0, 0, this.Width, this.Height));
        }

        /// <summary>Button clicks on keypad</summary>
        private void btn_Click(object sender, EventArgs e)
        {
            // The action is chosen from the button text, so these comparisons must match the texts
            // set up in the constructor.
            if (((Button)sender).Text == "<<")
            {
                textController_.DeleteChar();
            }
            else if (((Button)sender).Text == "ABC")
            {
                textController_.ExecuteKeyboard();
            }
            else
            {
                textController_.AddText(((Button)sender).Text);
            }
        }
	}
}
