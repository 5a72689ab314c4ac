/*
 * Collects a digit-only value in a labelled text box, with a warning image that ValidateControl
 * shows when the text is outside the field's length range or contains a non-digit. Label, default
 * text and maximum length come from the InputField. Each text change calls the supplied delegate,
 * and the constructor calls it once more at the end. GetResultData returns the raw text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal class NumericText : DataControl
    {
        private InputValidationDelegate numericValidationHandler_;   

        /// <summary>
        /// Replaced by the constructor's field and cleared in Dispose; ValidateControl reads its
        /// length limits.
        /// </summary>
        protected InputField field_ = new InputField();

        private Panel panelControl_;
        private Label labelControl_;
        protected TextBox txtControl_;
        protected ImageButton error_ = new ImageButton(17, 17);

        public NumericText(InputField field, InputValidationDelegate handler, Font dataFont)
        {
            InitialiseComponent(dataFont);

            // The delegate and field are stored before the default text is set, because setting
            // Text raises TextChanged, which calls the delegate.
            this.numericValidationHandler_ = handler;
            this.field_ = field;

            this.labelControl_.Text = this.field_.Label;
            this.txtControl_.Text = this.field_.DefaultValue;
            // MaxLength limits only typing, so a default longer than MaxFieldLength stays in the
            // box and fails ValidateControl.
            this.txtControl_.MaxLength = this.field_.MaxFieldLength;
            
            // Called directly as well, because an empty default does not change the text and so
            // raises no TextChanged.
            this.numericValidationHandler_();
            
        }

        public override int GetPreferredWidth()
        {
            // Also sets the control's own width to the panel's 150 pixels.
            this.Width = panelControl_.Width;
            return panelControl_.Width;
        }

        public override void Initialise(int width)
        {
            this.Width = width;
            this.Height = panelControl_.Height;
        }

        public override bool ValidateControl()
        {
            bool result = false;  

            // The length must fall within the field's limits and every character must be a digit.
            // With limits 4 and 6, "12345" passes, while "123" and "12a45" fail. An empty box
            // passes only when MinFieldLength is 0.
            if ((txtControl_.TextLength >= field_.MinFieldLength) && (txtControl_.TextLength <= field_.MaxFieldLength))
            {
                Regex regex = new Regex(@"^\d*$");

                if (regex.IsMatch(txtControl_.Text))
                {
                    result = true;
                }
            }

            if (result)
            {
                error_.Visible = false;
            }
            else
            {
                error_.Visible = true;
            }

            return result;
        }

        public override ArrayList GetResultData()
        {
            ArrayList result = new ArrayList();
            result.Add(txtControl_.Text);

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            this.field_ = null;

            base.Dispose(disposing);
        }        

        private void InitialiseComponent(Font dataFont)
        {
            this.Font = dataFont;
            this.panelControl_ = new Panel();
            this.panelControl_.Font = dataFont;

            this.labelControl_ = new Label();
            this.labelControl_.Font = dataFont;
            this.labelControl_.UseCompatibleTextRendering = true;

            this.txtControl_ = new TextBox();
            this.txtControl_.Font = dataFont;

            this.error_.Font = dataFont;
          
            this.error_.Image = ImageCollection.ValidationWarning;
            // The warning image sits just right of the 125-pixel-wide text box, level with its
            // top.
            this.error_.Location = new Point(128, 16);
            this.error_.TabStop = false; 
         
            this.panelControl_.Controls.Add(this.txtControl_);            
            this.panelControl_.Controls.Add(this.error_);            
            this.panelControl_.Controls.Add(this.labelControl_);

            this.panelControl_.Location = new Point(0, 0);
            this.panelControl_.Size = new Size(150, 38);
            this.panelControl_.TabStop = false; 

            this.labelControl_.Location = new Point(0, 0);
            this.labelControl_.Size = new Size(125, 16);
            this.labelControl_.Text = "Value";            
            this.labelControl_.TabStop = false;

            this.txtControl_.Location = new Point(0, 16);
            this.txtControl_.Size = new Size(125, 16);
            this.txtControl_.TextChanged += new EventHandler(txtControl_TextChanged);
      
            this.Controls.Add(this.panelControl_);          
        }

        private void txtControl_TextChanged(object sender, EventArgs e)
        {
            numericValidationHandler_();
        }
    }
}
