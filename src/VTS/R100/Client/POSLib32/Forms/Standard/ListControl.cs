/*
 * Shows a dialog's items as a fixed column of clickable labels, paged so that each page starts on
 * the last item of the page before. firstIndex_ and lastIndex_ bound the visible page as item
 * indexes. currentIndex_ holds the selected item's index, and it can lie off the visible page
 * after the arrow buttons page away from it. The constructor finds the page that holds the default
 * item and builds the labels. Initialise must follow it, because the arrow buttons go into the
 * panel the constructor builds and are placed by the control's height. Keys, label clicks and
 * arrow clicks all end in ItemSelection, which highlights a label and records its item index as
 * the result.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Galsabex.Payments.VTS.R100.Common;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    /// <summary>
    /// A paged list of selectable items for a list dialog.
    /// </summary>
    internal class ListControl : DataControl
    {
        #region Private Members

        private ImageButton    upArrow_    = new ImageButton();
        private ImageButton    downArrow_  = new ImageButton();

        private POSListDialog  dialog_;
        private ValidationDelegate listHandler_;
        private ArrayList      currentItems_;
        private ButtonClickDelegate clickHandler_;
        /// <summary>
        /// Rows per page, at least 2; the step from one page to the next is this count minus one.
        /// </summary>
        private int            defaultItemCount_;
        private int            firstIndex_;

        /// <summary>
        /// An item index, not a row on the page; ItemSelection turns a row into an item index by
        /// adding firstIndex_.
        /// </summary>
        private int            currentIndex_   = 1;
        /// <summary>
        /// Stays -1 while the dialog has no items; otherwise it is the last item index on the
        /// visible page, clamped to the final item.
        /// </summary>
        private int            lastIndex_      = -1;
        /// <summary>
        /// The selected item's index as text, taken from the label's Tag; it is null until an item
        /// is selected and is kept when ItemSelection(-1) clears the highlight.
        /// </summary>
        private string         resultData_;
        private System.Windows.Forms.Panel panelList_;

        #endregion Private Members
		
        #region Constructors

        public ListControl( POSListDialog dialog, ValidationDelegate handler, int defaultItemCount, ButtonClickDelegate clickHandler, Font dataFont )
        {
            dialog_             = dialog;
            listHandler_        = handler;
            clickHandler_       = clickHandler;

            // Fewer than two rows fall back to 4 rows, since pages overlap by one item.
            if ( defaultItemCount > 1 )
            {
                defaultItemCount_   = defaultItemCount;
            }
            else
            {
                defaultItemCount_   = 4;
            }

            currentItems_ = new ArrayList( defaultItemCount_ );

            currentIndex_ = dialog_.DefaultIndex;

            if ( dialog.Items.Count > 0 )
            {
                firstIndex_ = lastIndex_ = 0;

                // DefaultIndex is range-checked only when there are items; outside 0 to Count-1 it
                // becomes 0.
                if ( currentIndex_ >= dialog.Items.Count || currentIndex_ < 0 )
                {
                    currentIndex_ = 0;
                }

                GetIndexes();
            }
			
            InitialiseComponent( dataFont );

            // This is the row of the selection on the page; with no items Count is 0, so no value
            // passes both tests and nothing is highlighted.
            int index = currentIndex_ - firstIndex_;
            if ( index < dialog.Items.Count && index >= 0 )
            {
                ItemSelection( index );
            }
			
            // Called after the initial selection, so resultData_ already holds the default item's
            // index when the delegate runs.
            listHandler_( true );
        }
        #endregion Constructors		
		
        #region Overrides

        public override int GetPreferredWidth()
        {
            return Width;
        }

        /// <summary>
        /// Arrows are added only when there are at least as many items as rows; with fewer, every
        /// item fits on the first page. AddImages reads this.Height, so this must run after the
        /// constructor has sized the control.
        /// </summary>
        public override void Initialise( int width )
        {
            if ( dialog_.Items.Count >= defaultItemCount_ )
            {
                AddImages();
                ArrowVisibility();
            }
			
            Width = width;
        }

        /// <summary>
        /// The list always holds exactly one entry, resultData_, which is null if no item was ever
        /// selected.
        /// </summary>
        public override System.Collections.ArrayList GetResultData()
        {
            ArrayList resultValues = new ArrayList();
			
            resultValues.Add( resultData_ );

            return resultValues;
        }
		
        public override bool ValidateControl()
        {
            return false;
        }
        #endregion Overrides
		
        #region Private Methods

        private void AddImages()
        {
            // Up
            upArrow_.Image = ImageCollection.UpArrow;
            upArrow_.Location = new Point( 185, 0 );
            upArrow_.Click += new System.EventHandler( upArrow_Click );
            panelList_.Controls.Add( upArrow_ );

            // Down
            downArrow_.Image = ImageCollection.DownArrow;
            // The down arrow sits one row pitch (25 pixels) above the bottom edge of the control.
            downArrow_.Location = new Point( 185, this.Height - 25 );
            downArrow_.Click += new System.EventHandler( downArrow_Click );
            panelList_.Controls.Add( downArrow_ );
        }

        private void InitialiseComponent( Font dataFont )
        {		
            Font = dataFont;

            panelList_ = new System.Windows.Forms.Panel();
            panelList_.Font = dataFont;
            panelList_.TabStop = false;

            // Do Control Layout
            int yPos = 0;
            // Rows are 24 pixels high on a 25-pixel pitch, so yPos ends as 25 times the row count,
            // e.g. 100 for 4 rows, and sizes both the panel and the control.
            for ( int i = 0; i < defaultItemCount_; i++ )
            {
                // Add the Clickable Label...
                ClickableLabel cl = new ClickableLabel( dataFont );
                cl.TabStop = false;
                cl.BackColor = SystemColors.Control;
                cl.BorderStyle = BorderStyle.FixedSingle;
                cl.Location = new Point( 20, yPos );
                cl.Size = new Size( 150, 24 );		
                cl.LabelClick += new System.EventHandler( label_LabelClick );
                cl.DoubleClick += new System.EventHandler( label_DoubleClick );
                yPos += 25;

                currentItems_.Add( cl );
            }

            foreach( ClickableLabel cl in currentItems_ )
            {
                panelList_.Controls.Add( cl );
            }

            AssignLabels( firstIndex_ );
			
            // Both arrows start visible; ArrowVisibility in Initialise hides the ones with no page
            // to go to.
            upArrow_.Visible = true;
            upArrow_.Font = dataFont;
            upArrow_.TabStop = false;
            downArrow_.Visible = true;
            downArrow_.Font = dataFont;
            downArrow_.TabStop = false;
			
            panelList_.Location = new Point( 12, 0 );
            panelList_.Size = new Size( 220, yPos );
            this.Controls.Add( panelList_ );

            this.Size = new Size( 225, yPos );
            this.TabStop = true;
			
            // Add event handlers...
            this.GotFocus += new EventHandler( ListControl_Enter );
            this.LostFocus += new EventHandler( ListControl_Leave );
        }

        /// <summary>
        /// Up and Down are claimed as input keys so that OnKeyDown receives them, instead of
        /// Windows Forms using them to move focus.
        /// </summary>
        protected override bool IsInputKey( Keys keyData )
        {
            bool inKey = true;
            switch( keyData )
            {
                case Keys.Up : 
                    break;
                case Keys.Down : 
                    break;
                default :
                    inKey = base.IsInputKey( keyData );
                    break;
            }

            return inKey;
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            // Up and Down move from the selected item, so the page holding it is shown again first
            // if the arrow buttons paged away from it.
            if ( ( e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ) && dialog_.Items.Count > 0 )
            {
                while ( currentIndex_ < firstIndex_ )
                {
                    upArrow_Click( null, null );
                }
                while ( currentIndex_ > lastIndex_ )
                {
                    downArrow_Click( null, null );
                }
            }

            switch( e.KeyCode )
            {
                case Keys.Up :
                    if( currentIndex_ > 0 )
                    {
                        // Example with 4 rows: on page 3–6 with item 3 selected, Up pages back to
                        // 0–3 and selects row 3-0-1 = 2, which is item 2.
                        if ( currentIndex_ == firstIndex_ )
                        {
                            upArrow_Click( null, null );
                        }
                        ItemSelection( currentIndex_ - firstIndex_ - 1 );
                    }
                    e.Handled = true;
                    break;
                case Keys.Down : 
                    if( currentIndex_ < dialog_.Items.Count - 1 )
                    {
                        if ( currentIndex_ == lastIndex_ )
                        {
                            // Example with 4 rows: item 3 on page 0–3 moves to page 3–6, then row
                            // 3-3+1 = 1 is selected, which is item 4.
                            downArrow_Click( null, null );
                        }
                        ItemSelection( currentIndex_ - firstIndex_ + 1 );
                    }
                    e.Handled = true;
                    break;
            }
            base.OnKeyDown( e );
        }

        protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
        {
            base.OnPaint( e );
        }

        /// <summary>
        /// Walks the pages from 0 in steps of defaultItemCount_ - 1 until one holds currentIndex_.
        /// For example, 4 rows and index 5 try 0–3, then stop on 3–6; with 5 items lastIndex_ is
        /// then clamped to 4. It needs firstIndex_ and lastIndex_ both 0 on entry and currentIndex_
        /// within the items.
        /// </summary>
        private void GetIndexes()
        {
            bool searching = true;

            while( searching )
            {
                firstIndex_ = lastIndex_;
                lastIndex_ = lastIndex_ + ( defaultItemCount_ - 1 );

                if ( currentIndex_ <= lastIndex_ && currentIndex_ >= firstIndex_ )
                    searching = false;
            }

            if ( lastIndex_ >= dialog_.Items.Count ) 
            {
                lastIndex_ = dialog_.Items.Count - 1;
            }
        }

        /// <summary>
        /// Takes a row on the current page, not an item index, and the row must be below the row
        /// count. Every label is reset first. A value of -1 leaves all labels unhighlighted, while
        /// currentIndex_ and resultData_ keep the previous selection.
        /// </summary>
        private void ItemSelection( int currentSelectedItem )
        {
            foreach( ClickableLabel cl in currentItems_ )
            {
                cl.BackColor = SystemColors.Control;
                cl.ForeColor = Color.Black;
            }

            if ( currentSelectedItem >= 0 )
            {
                ClickableLabel cl = (ClickableLabel)currentItems_[currentSelectedItem];
                cl.BackColor = SystemColors.Highlight;
                cl.ForeColor = Color.White;
                cl.Invalidate();
                currentIndex_ = firstIndex_ + currentSelectedItem;
                resultData_ = cl.Tag.ToString();
            }
        }

        private void ArrowVisibility()
        {
            // Check first (up)
            if ( firstIndex_ <= 0 )
            {
                upArrow_.Visible = false;
            }
            else
            {
                upArrow_.Visible = true;
            }

            // Check last (down)
            if ( lastIndex_ >= dialog_.Items.Count - 1 )
            {
                downArrow_.Visible = false;
            }
            else
            {
                downArrow_.Visible = true;
            }
        }

        /// <summary>
        /// Each label shows the item at its position on the page and keeps that item index in Tag,
        /// which label clicks and ItemSelection read back. Labels past the final item are hidden,
        /// but their text and Tag are left as they were.
        /// </summary>
        private void AssignLabels( int currentPos )
        {
            foreach ( ClickableLabel cl in currentItems_ )
            {
                if ( currentPos < dialog_.Items.Count )
                {
                    cl.Text = dialog_.Items[ currentPos ].ToString();
                    cl.Visible = true;
                    cl.Tag = currentPos;
                }
                else
                {
                    cl.Visible = false;
                }
                cl.Invalidate();
                currentPos ++;
            }
        }
		
        /// <summary>
        /// Moves back one page by making the current first item the new last one; OnKeyDown also
        /// calls it directly with null arguments. The selection is highlighted again only if
        /// currentIndex_ falls on the new page.
        /// </summary>
        private void upArrow_Click( object sender, EventArgs e )
        {
            lastIndex_ = firstIndex_;
            firstIndex_ = firstIndex_ - ( defaultItemCount_ - 1 );					

            AssignLabels( firstIndex_ );
            ArrowVisibility();
			
            // Set item selection
            if ( currentIndex_ >= firstIndex_ && currentIndex_ <= lastIndex_ )
            {
                ItemSelection( currentIndex_ - firstIndex_ );	

            }
            else
            {
                ItemSelection( -1 );
            }
        }

        private void downArrow_Click( object sender, EventArgs e )
        {
            // The new page starts on the old last item, so one item stays in view. lastIndex_ is
            // then clamped to the final item; for example, 5 items and 4 rows turn page 0–3 into
            // 3–4.
            firstIndex_ = lastIndex_;
            lastIndex_ = firstIndex_ + ( defaultItemCount_ - 1 );

            if ( lastIndex_ >= dialog_.Items.Count ) 
            {
                lastIndex_ = dialog_.Items.Count - 1;
            }

            AssignLabels( firstIndex_ );
            ArrowVisibility();
			
            // Set item selection
            if ( currentIndex_ >= firstIndex_ && currentIndex_ <= lastIndex_ )
            {
                ItemSelection( currentIndex_- firstIndex_ );
            }
            else
            {
                ItemSelection( -1 );
            }
        }
		
        private void label_LabelClick( object sender, EventArgs e )
        {
            ClickableLabel cl = (ClickableLabel)sender;
            // Tag holds the item index set by AssignLabels, so the row is recovered by subtracting
            // firstIndex_.
            currentIndex_ = (int)cl.Tag;
            ItemSelection( currentIndex_ - firstIndex_ );
        }

        private void label_DoubleClick( object sender, EventArgs e )
        {
            clickHandler_.Invoke( "#OK" );
        }

        private void ListControl_Enter( object sender, EventArgs e )
        {
            // Focus changes only force a repaint.
            Invalidate();
        }
		
        private void ListControl_Leave( object sender, EventArgs e )
        {
            Invalidate();
        }
        #endregion Private Methods
    }
}
