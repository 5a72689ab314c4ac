/*
 * Collects a date in three digit-only text boxes (day, month, four-digit year) under a caption,
 * with a warning image beside them that appears when validation fails. The constructor builds the
 * layout and can swap the on-screen order of day and month. It then fills the boxes from a
 * yyyyMMdd default. Every text change calls the supplied validation delegate, and once
 * ValidateControl returns true, GetResultData packs the boxes into one yyyyMMdd string. Key
 * presses are filtered so that only digits are entered, up to each box's MaxLength.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal class DateTimeControl : DataControl
    {
        /// <summary>
        /// Called with no arguments on every text change in any of the three boxes, including the
        /// changes DefaultDate makes during construction.
        /// </summary>
        private InputValidationDelegate handler_;        

        private Panel panelDate_;
        private Panel panel_;
        private Label labelDate_;
        private TextBox txtDate_;
        private TextBox txtMonth_;
        private TextBox txtYear_;
        private PanelBorderControl borderedPanel_ = new PanelBorderControl();
        private Panel panelDetails_;
        private Label lblMM_;
        private Label lblDD_;
        private Label lblYY_;
        /// <summary>
        /// Warning image that ValidateControl shows when the date is rejected and hides when it is
        /// accepted.
        /// </summary>
        private ImageButton error_ = new ImageButton(17, 17);

        public DateTimeControl(InputField field, InputValidationDelegate handler, bool dateMonthSwap, Font dataFont)
        {
            InitialiseComponent(dataFont);

            // Only the screen positions of the day and month boxes and their headings are swapped.
            // The values they hold, the validation and the result order are unchanged.
            if (dateMonthSwap)
            {
                Point temp = txtDate_.Location;

                txtDate_.Location = txtMonth_.Location;
                txtMonth_.Location = temp;

                temp = lblDD_.Location;
                lblDD_.Location = lblMM_.Location;
                lblMM_.Location = temp;
            }
            
            // The delegate must be assigned before DefaultDate runs, because setting the box texts
            // there raises TextChanged, and those handlers invoke handler_ and would fail on a
            // null delegate.
            this.handler_ = handler;
            this.labelDate_.Text = field.Label;

            DefaultDate(field.DefaultValue);
        }

        public override void Initialise(int width)
        {
            this.Width = width;
            // Centres panel_ horizontally in the given width. With width 300 and the panel's 143
            // pixels, the left edge is 150 - 71 = 79.
            this.panel_.Location = new Point((width / 2) - (this.panel_.Width / 2), panel_.Location.Y);
        }

        public override int GetPreferredWidth()
        {
            // Returns the panel width set in InitialiseComponent, 143 pixels: 126 for the warning
            // image's left edge plus 17 for its width.
            return panel_.Width;
        }

        public override bool ValidateControl()
        {
            bool result = false;

            // The checks run in the order day, month, year and stop at the first failure. Any
            // exception, including one from the parse below, yields false.
            try
            {
                result = ValidateDate();

                if (result)
                {
                    result = ValidateMonth();
                }

                if (result)
                {
                    result = ValidateYear();
                }

                if (result)
                {
                    // The day check allows up to 31 for every month, so the date is parsed as
                    // year/month/day to reject days the month does not have. For example,
                    // 2023/2/30 throws, and the catch turns that into false.
                    string test = txtYear_.Text.Trim() + "/" + txtMonth_.Text.Trim() + "/" + txtDate_.Text.Trim();
                    DateTime check = DateTime.Parse(test);
                }
            }
            catch
            {
                result = false;
            }

            // The warning image follows the latest result, so each call either shows or hides it.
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

            // Pads day and month to two digits and puts the year first, giving yyyyMMdd: day "5",
            // month "3" and year "2025" become "20250305". int.Parse throws on a non-numeric box,
            // so this is meant to follow a successful ValidateControl.
            result.Add(string.Format("{2}{1}{0}", int.Parse(txtDate_.Text).ToString("0#"), int.Parse(txtMonth_.Text).ToString("0#"), txtYear_.Text));

            return result;
        }

        private bool ValidateMonth()
        {
            int month;
            bool result = false;
            // Accepts one or two digits, and the numeric check then limits the month to 1..12. So
            // "0" and "13" fail, and an empty box fails the pattern.
            Regex regNumbers = new Regex(@"^\d{1,2}$");                      

            if (regNumbers.IsMatch(this.txtMonth_.Text))
            {
                try
                {
                    month = int.Parse(this.txtMonth_.Text.Trim());

                    if ((month > 0) && (month <= 12))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        private bool ValidateYear()
        {
            // The year needs exactly four digits; no range check is made on its value.
            Regex reg = new Regex(@"^\d{4}$");

            return reg.IsMatch(this.txtYear_.Text);
        }

        private bool ValidateDate()
        {
            int date;
            bool result = false;
            // Accepts one or two digits, then 1..31 whatever the month; the parse in
            // ValidateControl catches days a month lacks.
            Regex reg = new Regex(@"^\d{1,2}$");            

            if (reg.IsMatch(this.txtDate_.Text))
            {
                try
                {
                    date = int.Parse(this.txtDate_.Text.Trim());

                    if ((date > 0) && (date < 32))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        private void DefaultDate(string date)
        {
            // The pattern has no end anchor, so only the first eight characters must be digits.
            // They are read as yyyyMMdd, so "20251231" fills year 2025, month 12 and day 31. Any
            // other value leaves the boxes empty.
            Regex reg = new Regex(@"^\d{8}");
            int index = 0;

            if (reg.IsMatch(date))
            {
                this.txtYear_.Text = date.Substring(index, 4);
                index += 4;
                this.txtMonth_.Text = date.Substring(index, 2);
                index += 2;
                this.txtDate_.Text = date.Substring(index, 2);
            }
        }

        private void InitialiseComponent(Font dataFont)
        {
            // padding enlarges the 115 x 30 details panel to a 125 x 40 bordered panel. Twice the
            // padding is then added to the control height: 40 + 20 = 60.
            int padding = 10;

            this.Font = dataFont;
            this.panelDate_ = new Panel();
            this.panelDate_.Font = dataFont;
            this.panelDate_.TabStop = false;

            this.labelDate_ = new Label();
            this.labelDate_.Font = dataFont;
            this.labelDate_.UseCompatibleTextRendering = true;

            this.txtDate_ = new TextBox();
            this.txtDate_.Font = dataFont;

            this.txtMonth_ = new TextBox();
            this.txtMonth_.Font = dataFont;
            
            this.txtYear_ = new TextBox();
            this.txtYear_.Font = dataFont;

            this.panel_ = new Panel();
            this.panel_.Font = dataFont;
            this.panel_.TabStop = false;

            this.panelDetails_ = new Panel();
            this.panelDetails_.Font = dataFont;
            this.panelDetails_.TabStop = false;

            this.lblDD_ = new Label();
            this.lblDD_.Font = dataFont;
            this.lblDD_.UseCompatibleTextRendering = true;

            this.lblMM_ = new Label();
            this.lblMM_.Font = dataFont;
            this.lblMM_.UseCompatibleTextRendering = true;

            this.lblYY_ = new Label();
            this.lblYY_.Font = dataFont;
            this.lblYY_.UseCompatibleTextRendering = true;

            this.error_.Font = dataFont;

            this.error_.Image = ImageCollection.ValidationWarning;
                                    
            this.panelDetails_.Controls.Add(this.lblDD_);
            this.panelDetails_.Controls.Add(this.lblMM_);            
            this.panelDetails_.Controls.Add(this.lblYY_);
            this.panelDetails_.Controls.Add(this.txtDate_);
            this.panelDetails_.Controls.Add(this.txtMonth_);
            this.panelDetails_.Controls.Add(this.txtYear_);

            this.panelDetails_.Location = new Point(5, 5); 
            this.panelDetails_.Size = new Size(115, 30);

            this.panelDate_.Controls.Add(this.labelDate_);
          
            this.panelDate_.Location = new Point(0, 0); 
            this.panelDate_.Size = new Size(115, 16);          
         
            this.borderedPanel_.Controls.Add(this.panelDetails_);            
            this.borderedPanel_.Size = new Size(panelDetails_.Width + padding, panelDetails_.Height + padding);
            this.borderedPanel_.Location = new Point(0, 16);
            this.borderedPanel_.TabStop = true;

            // Places the 17-pixel warning image one pixel right of the bordered panel and centred
            // on it vertically: x = 125 + 1 = 126 and y = 40/2 - 17/2 + 16 = 28.
            this.error_.Location = new Point(borderedPanel_.Width + 1, (borderedPanel_.Height / 2) - (error_.Height / 2) + borderedPanel_.Location.Y);

            this.labelDate_.Location = new Point(0, 0); 
            this.labelDate_.Size = new Size(115, 16);
            this.labelDate_.Text = "Expiry Date";

            // These default positions place DD, MM and YYYY left to right; the constructor may
            // swap the DD and MM locations afterwards.
            this.lblDD_.Location = new Point(6, 0); 
            this.lblDD_.Size = new Size(24, 13);
            this.lblDD_.Text = "DD";

            this.txtDate_.Location = new Point(0, 13); 
            this.txtDate_.MaxLength = 2;            
            this.txtDate_.Size = new Size(32, 16);
            this.txtDate_.TextChanged += new EventHandler(txtDate_TextChanged);
            this.txtDate_.KeyPress += new KeyPressEventHandler(textBox_KeyPress);

            this.lblMM_.Location = new Point(44, 0); 
            this.lblMM_.Size = new Size(24, 13);
            this.lblMM_.Text = "MM";

            this.txtMonth_.Location = new Point(38, 13); 
            this.txtMonth_.MaxLength = 2;            
            this.txtMonth_.Size = new Size(32, 16);
            this.txtMonth_.TextChanged += new EventHandler(txtMonth_TextChanged);
            this.txtMonth_.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
            this.txtMonth_.BackColor = Color.White;

            this.lblYY_.Location = new Point(79, 0); 
            this.lblYY_.Size = new Size(32, 13);
            this.lblYY_.Text = "YYYY";

            this.txtYear_.Location = new Point(75, 13); 
            this.txtYear_.MaxLength = 4;            
            this.txtYear_.Size = new Size(40, 16);
            this.txtYear_.TextChanged += new EventHandler(txtYear_TextChanged);
            this.txtYear_.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
            this.txtYear_.BackColor = Color.White;
 
            this.panel_.Controls.Add(this.panelDate_);
            this.panel_.Controls.Add(this.borderedPanel_);
            this.panel_.Controls.Add(this.error_);
          
            this.Controls.Add(this.panel_);

            // Height and panel width depend on the sizes computed above, so they are set last:
            // height 40 + 20 = 60 and panel width 126 + 17 = 143.
            this.Height = borderedPanel_.Height + 2 * padding;
            this.panel_.Width = error_.Width + error_.Location.X;

            this.TabStop = true;
        }

        private void txtDate_TextChanged(object sender, EventArgs e)
        {
            handler_();
        }

        private void txtMonth_TextChanged(object sender, EventArgs e)
        {
            handler_();
        }

        private void txtYear_TextChanged(object sender, EventArgs e)
        {
            handler_();
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox source = (TextBox)sender;
            Regex reg = new Regex(@"^\d*$");

            // KeyChar is a single character, so the pattern accepts exactly one digit.
            if (reg.IsMatch(e.KeyChar.ToString()))
            {
                string input = source.Text;

                // The digit is inserted by hand when the box has room or when a selection will be
                // replaced. It takes the place of the selected text, and the caret moves just past
                // it. With "12" in a two-character box and nothing selected, the digit is dropped.
                if ((input.Length < source.MaxLength) || (source.SelectionLength > 0))
                {
                    int selectionStart = source.SelectionStart;
                    int selectionLength = source.SelectionLength;
                    string part1 = input.Substring(0, source.SelectionStart);
                    string part2 = input.Substring(selectionStart + selectionLength, source.Text.Length - (selectionStart + selectionLength));

                    source.Text = part1 + e.KeyChar.ToString() + part2;
                    source.SelectionStart = selectionStart + 1;
                }
            }

            // Marking the event handled stops the TextBox from inserting the character itself:
            // digits were already inserted above, and other keys are discarded. Only '.' and
            // backspace (char 8) keep the default TextBox handling.
            if (e.KeyChar != '.' && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }
    }
}
