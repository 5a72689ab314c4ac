/*
 * Shows a dialog's items as a grid of clickable labels with one highlighted selection. Up to five
 * items go in one column, and more than five use two columns. The constructor clamps the dialog's
 * default index, builds the labels, selects the starting item and then calls the validation
 * delegate with true. Clicks and the Up and Down keys move the selection through ItemSelection,
 * which records the selected index as a string for GetResultData. A double-click passes "#OK" to
 * the button click delegate.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal class NonScrollingListControl : DataControl
    {
        private readonly POSListDialog dialog_;
        private readonly ValidationDelegate listHandler_;
        /// <summary>
        /// Holds one ClickableLabel per dialog item, in item order; a label's position in this list
        /// equals the index stored in its Tag.
        /// </summary>
        private readonly ArrayList currentItems_;
        private Panel panelList_;
        /// <summary>
        /// Index of the highlighted item, or -1 when the dialog has no items.
        /// </summary>
        private int currentIndex_;
        /// <summary>
        /// Index of the selected item as text, for example "2"; it stays null while nothing is
        /// selected.
        /// </summary>
        private string resultData_;
        private readonly ButtonClickDelegate clickHandler_;
        
        public NonScrollingListControl(POSListDialog dialog, ValidationDelegate handler, ButtonClickDelegate clickHandler, Font dataFont)
        {
            this.dialog_ = dialog;
            this.listHandler_ = handler;
            this.clickHandler_ = clickHandler;
            this.currentItems_ = new ArrayList(this.dialog_.Items.Count);
            this.currentIndex_ = this.dialog_.DefaultIndex;

            // An out-of-range default index falls back to the first item. With an empty list no
            // item is selected.
            if (dialog.Items.Count > 0)
            {
                if (this.currentIndex_ >= dialog.Items.Count || this.currentIndex_ < 0)
                {
                    this.currentIndex_ = 0;
                }
            }
            else
            {
                this.currentIndex_ = -1;
            }
            
            this.InitialiseComponent(dataFont);
            // ItemSelection indexes the labels, so the component must be built first; with -1 it
            // only resets the colours.
            this.ItemSelection(this.currentIndex_);
            this.listHandler_(true);
            
        }

        public override int GetPreferredWidth()
        {
            return this.Width;
        }

        public override void Initialise(int width)
        {
            this.Width = width;
        }

        public override bool ValidateControl()
        {
            return false;
        }

        public override ArrayList GetResultData()
        {
            ArrayList result = new ArrayList();
            result.Add(this.resultData_);

            return result;
        }  

        protected override bool IsInputKey(Keys keyData)
        {
            // Up and Down are reported as input keys so that they reach OnKeyDown instead of being
            // used for focus navigation; other keys keep the base behaviour.
            bool input = true;

            switch (keyData)
            {
                case Keys.Down:                
                case Keys.Up:
                    break;
                default:
                    input = base.IsInputKey(keyData);
                    break;
           }

            return input;
        }         

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:

                    // Movement stops at the first and last items and does not wrap.
                    if (this.currentIndex_ > 0)
                    {
                        this.ItemSelection(this.currentIndex_ - 1);
                    }
                    e.Handled = true;
                    break;
              
                case Keys.Down:

                    if (this.currentIndex_ < this.dialog_.Items.Count - 1)
                    {
                        this.ItemSelection(this.currentIndex_ + 1);
                    }
                   
                    e.Handled = true;
                    break;               
            }

            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void InitialiseComponent(Font dataFont)
        {
            this.Font = dataFont;
            this.panelList_ = new Panel();
            this.panelList_.Font = dataFont;
            this.panelList_.TabStop = false;

            // More than five items switch to two columns of labels 155 pixels apart. With five or
            // fewer, rowsPerColumn stays 7 and never triggers a column break.
            bool twoColumns = (dialog_.Items.Count > 5);
            int xPos = twoColumns ? 10 : 35;
            int yPos = 0;
            int panelHeight = 0;
            int rowsPerColumn = 7;

            if (twoColumns)
            {
                // Integer division plus one for an odd count gives the taller column's row count.
                // For 7 items, 7/2 = 3, plus 1 = 4 rows, so labels 1-4 fill the first column and
                // 5-7 the second.
                double rows = dialog_.Items.Count / 2;

                if (dialog_.Items.Count % 2 != 0)
                {
                    rows++;
                }
               

                rowsPerColumn = Convert.ToInt32(Math.Ceiling(rows));
             }

                    
            for (int i = 1; i <= dialog_.Items.Count; i++)
            {
                // panelHeight grows by 25 each time a label starts a row lower than any before;
                // four rows at y 0, 25, 50 and 75 give a height of 100.
                if (yPos >= panelHeight)
                {
                    panelHeight = yPos + 25;
                }

                ClickableLabel view = new ClickableLabel(dataFont);
                view.TabStop = false;
                view.BackColor = SystemColors.Control;
                view.BorderStyle = BorderStyle.FixedSingle;
                view.Location = new Point(xPos, yPos);
                view.Size = new Size(150, 24);
                view.LabelClick += new EventHandler(label_LabelClick);
                view.DoubleClick += new EventHandler(label_DoubleClick);
                
                currentItems_.Add(view);

                // After every rowsPerColumn-th label, the next one starts a new column at the top.
                if (i % rowsPerColumn == 0)
                {
                    xPos += 155;
                    yPos = 0;
                }
                else
                {
                    yPos += 25;
                }                
            }
            
            foreach (ClickableLabel item in currentItems_)
            {
                panelList_.Controls.Add(item);                
            }

            this.AssignLabels();            

            panelList_.Location = new Point(5, 0);
            panelList_.Size = new Size(twoColumns ? 330 : 220, panelHeight); 
            this.Controls.Add(this.panelList_);
            this.Size = new Size(twoColumns ? 335 : 225, panelHeight);
            this.TabStop = true;

            this.GotFocus += new EventHandler(NonScrollingListControl_Enter);
            this.LostFocus += new EventHandler(NonScrollingListControl_Leave);
        }  

        private void ItemSelection(int currentSelectedItem)
        {
            // All labels return to normal colours first, so only one stays highlighted.
            foreach (ClickableLabel item in currentItems_)
            {
                item.BackColor = SystemColors.Control;
                item.ForeColor = Color.Black;
            }            

            if (currentSelectedItem >= 0)
            {
                ClickableLabel selectedLabel = (ClickableLabel)currentItems_[currentSelectedItem];
                selectedLabel.BackColor = SystemColors.Highlight;
                selectedLabel.ForeColor = Color.White;
                selectedLabel.Invalidate();
                this.currentIndex_ = currentSelectedItem;
                // Tag holds the index set by AssignLabels, so the result is that index as a
                // string, not the item text.
                this.resultData_ = selectedLabel.Tag.ToString();
            }
        }

        private void AssignLabels()
        {
            int i = 0;

            foreach (ClickableLabel item in currentItems_)
            {
                // Each label shows its item's text and keeps its index as a boxed int in Tag,
                // which label_LabelClick casts back.
                item.Text = dialog_.Items[i].ToString();
                item.Visible = true;
                item.Tag = i;
                item.Invalidate();
                i++;
            }
        }

        private void label_LabelClick(object sender, EventArgs e)
        {
            ClickableLabel label = (ClickableLabel)sender;
            this.currentIndex_ = (int)label.Tag;
            this.ItemSelection(this.currentIndex_);
        }

        private void label_DoubleClick(object sender, EventArgs e)
        {       
            // Reports "#OK" through the click delegate; the selection itself changes only through
            // LabelClick and the arrow keys.
            this.clickHandler_("#OK");
        }

        private void NonScrollingListControl_Enter(object sender, EventArgs e)
        {
            // Repaints whenever focus is gained or lost.
            this.Invalidate();
        }

        private void NonScrollingListControl_Leave(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }
}
