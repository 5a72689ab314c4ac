/*
 * Shows a POSTableDialog as a read-only grid: a details-view ListView inside a Panel, filled once
 * at construction from the dialog's headers and cells. CreateTable measures each cell's text to
 * size the columns, either to the widest entry per column or to each column's share of the average
 * widths, which OnResize then reapplies to the current width. Initialise and GetPreferredWidth let
 * the owning layout size the control; the table returns no result data and reports itself as not
 * valid.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    /// <summary>
    /// Summary description for TableControl.
    /// </summary>
    internal class TableControl : DataControl
    {
		private ListView listView_;

		private Panel panel_;

		/// <summary>
		/// Per-column share of the summed average widths, filled only when useMaxWidth_ is false;
		/// OnResize indexes it by column, so in that mode it must have one entry per column.
		/// </summary>
		private float[] averageWidthPercentages_ = new float[0];

		/// <summary>
		/// Selects the column sizing used in CreateTable and whether OnResize rescales the columns.
		/// </summary>
		private bool useMaxWidth_ = true;

        /// <summary>
        /// CTOR.
        /// </summary>
        public TableControl(POSTableDialog dialog, Font dataFont) 
        {
			this.InitialiseComponent(dataFont);
			this.CreateTable(dialog);
		}
        
		/// <summary>
		/// Takes the list view's height for the panel and this control, then stretches both to the
		/// given width; the panel's x offset works out to 0 because the panel is now exactly as
		/// wide as the control, e.g. 300/2 - 300/2.
		/// </summary>
		public override void Initialise(int width) 
		{
			this.Width = width;

			this.panel_.Size = this.listView_.Size;
			this.Height = this.panel_.Height;

			this.listView_.Width = width;
			this.panel_.Width = width;
			this.panel_.Location = new Point(width/2 - panel_.Width/2, 0);
		}

        public override bool ValidateControl() 
        {
			return false;
		}

		public override int GetPreferredWidth()
		{
			int totalWidth = 0;

			foreach(ColumnHeader columnHeader in this.listView_.Columns)
				totalWidth += columnHeader.Width;

			// Adds 10% to the summed column widths, truncated to int: columns of 100 and 150 give
			// 250 + 25 = 275.
			this.listView_.Width = totalWidth + (int)(totalWidth * 0.10);
			this.Width = this.listView_.Width;

			return this.listView_.Width;
		}

		public override ArrayList GetResultData() 
		{
			return null;
		}
    
		private void InitialiseComponent(Font dataFont) 
		{
			this.Font = dataFont;

			this.listView_ = new ListView();
			this.listView_.Font = dataFont;

			this.panel_ = new Panel();
			this.panel_.Font = dataFont;
			this.panel_.TabStop = false;

			this.listView_.Height = 100;
			this.listView_.Location = new Point(0, 0);
			this.listView_.View = View.Details;
			this.listView_.Visible = true;
			this.listView_.GridLines = true;
			this.listView_.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.listView_.FullRowSelect = true;

			this.panel_.Controls.Add(this.listView_);
			this.panel_.Size = new Size(340, 100);
			this.Controls.Add(this.panel_);

			this.TabStop = false;
		}

		private void CreateTable(POSTableDialog dialog) 
		{
			// This Graphics is used only to measure text and is disposed at the end of the method.
			Graphics gx = this.listView_.CreateGraphics();

			if(useMaxWidth_)
			{
				// Take the max width of each column, based on all column entries

				float[] dataWidths = new float[dialog.Headers.Count];

				for(int i = 0; i < dataWidths.Length; i++)
				{
					dataWidths[i] = 0;
				}

				this.listView_.Font = this.Font;

				int headerIndex = 0;

				ListViewItem listViewItem = null;

				// Cells arrive row by row: each cell fills column headerIndex, and after
				// Headers.Count cells the row is added and a new one starts, so trailing cells
				// that do not complete a row are not added.
				foreach(TableCellInfo cellInfo in dialog.Cells) 
				{
					string text = "?";
				
					if(cellInfo.Text != null)
						text = cellInfo.Text.Trim();

					// Size of text
					SizeF size = gx.MeasureString(text + "We", this.Font);

					// Appending two characters to the measured text pads each column; the column
					// keeps the largest rounded-up width seen so far.
					dataWidths[headerIndex] = (float)Math.Max(Math.Ceiling(size.Width), dataWidths[headerIndex]);

					if(listViewItem == null) 
					{
						// The first cell of a row becomes the item itself; turning off
						// UseItemStyleForSubItems lets each later cell keep its own colours.
						listViewItem = new ListViewItem(text);
						listViewItem.SubItems[0].BackColor = this.GetBackColor(cellInfo.Style);
						listViewItem.SubItems[0].ForeColor = this.GetForeColor(cellInfo.Style);
						listViewItem.UseItemStyleForSubItems = false;
					}
					else 
					{
						ListViewItem.ListViewSubItem listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, text);
						listViewSubItem.ForeColor = this.GetForeColor(cellInfo.Style);
						listViewSubItem.BackColor = this.GetBackColor(cellInfo.Style);
						listViewItem.SubItems.Add(listViewSubItem);
					}
				
					headerIndex++;

					if(headerIndex == dialog.Headers.Count) 
					{
						this.listView_.Items.Add(listViewItem);
						headerIndex = 0;
						listViewItem = null;
					}
				}

				headerIndex = 0;

				foreach(TableHeaderInfo headerInfo in dialog.Headers) 
				{
					string text = "?";
				
					if(headerInfo.Text != null)
						text = headerInfo.Text.Trim();

					// Columns are added after the rows, each with the widest measured width for
					// its position.
					this.listView_.Columns.Add(text, (int)dataWidths[headerIndex], HorizontalAlignment.Center);
					headerIndex++;
				}
			}
			else 
			{
				// Approx. column width percentages is average of text widths, based on all column entries

				float[] dataWidths = new float[dialog.Headers.Count];

				for(int k = 0; k < dataWidths.Length; k++)
				{
					dataWidths[k] = 0;
				}

				this.listView_.Font = this.Font;

				int j = 0;

				ListViewItem listViewItem = null;

				foreach(TableCellInfo cellInfo in dialog.Cells) 
				{
					string text = "?";
				
					if(cellInfo.Text != null)
						text = cellInfo.Text.Trim();

					// Size of text
					SizeF size = gx.MeasureString(text + "We", this.Font);

					// Widths are summed per column here and divided by the row count below to give
					// averages.
					dataWidths[j] += size.Width;

					if(listViewItem == null) 
					{
						listViewItem = new ListViewItem(text);
						listViewItem.SubItems[0].BackColor = this.GetBackColor(cellInfo.Style);
						listViewItem.SubItems[0].ForeColor = this.GetForeColor(cellInfo.Style);
						listViewItem.UseItemStyleForSubItems = false;
					}
					else 
					{
						ListViewItem.ListViewSubItem listViewSubItem = new ListViewItem.ListViewSubItem(listViewItem, text);
						listViewSubItem.ForeColor = this.GetForeColor(cellInfo.Style);
						listViewSubItem.BackColor = this.GetBackColor(cellInfo.Style);
						listViewItem.SubItems.Add(listViewSubItem);
					}
				
					j++;

					if(j == dialog.Headers.Count) 
					{
						this.listView_.Items.Add(listViewItem);
						j = 0;
						listViewItem = null;
					}
				}

				float totalWidth = 0;

				for(int k = 0; k < dataWidths.Length; k++)
				{
					dataWidths[k] = dataWidths[k] / this.listView_.Items.Count;
					totalWidth += dataWidths[k];
				}

				this.averageWidthPercentages_ = new float[dataWidths.Length];

				for(int k = 0; k < this.averageWidthPercentages_.Length; k++)
				{
					// Turns averages into fractions of their total: averages of 60 and 140 give
					// 0.3 and 0.7.
					this.averageWidthPercentages_[k] = dataWidths[k] / totalWidth;
				}

				int i = 0;

				// Uses the control's width at construction time; OnResize recomputes the widths
				// from the same fractions later.
				float controlWidth = this.Width;

				foreach(TableHeaderInfo headerInfo in dialog.Headers) 
				{
					string text = "?";
				
					if(headerInfo.Text != null)
						text = headerInfo.Text.Trim();

					this.listView_.Columns.Add(text, (int)(this.averageWidthPercentages_[i] * controlWidth), HorizontalAlignment.Center);
					i++;
				}
			}

			gx.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			if(!useMaxWidth_)
			{
				// Hack to approximately measure actual width of scrollbar	

				float scrollBarWidth = 42;

				foreach(Control control in listView_.Controls)
				{		
					if(control is VScrollBar)
					{
						// A found vertical scroll bar is counted as 1.5 times its width; otherwise
						// 42 pixels are assumed.
						scrollBarWidth = control.Width * 1.5f;
						break;
					}
				}


				float size = this.Width - scrollBarWidth;

				int k=0;
				foreach(ColumnHeader header in listView_.Columns)
				{	
					// With a width of 500 and a 16-pixel scroll bar, 500 - 24 = 476 is shared out,
					// so a 0.3 column gets 142.
					header.Width = (int)(this.averageWidthPercentages_[k] * size);
					k++;
				}
			}

			base.OnResize (e);
		}

		private Color GetBackColor(TableCellStyle style) 
		{
			// Styles not matched below are drawn on red.
			Color backColor = Color.Red;

			switch(style) 
			{
				case TableCellStyle.Alternate:
					backColor = Color.LemonChiffon;
					break;
				case TableCellStyle.Inverse:
					backColor = Color.Black;
					break;
				case TableCellStyle.Negative:
					backColor = Color.IndianRed;
					break;
				case TableCellStyle.Positive:
					backColor = Color.YellowGreen;
					break;
				case TableCellStyle.Normal:
					backColor = Color.White;
					break;
			}

			return backColor;
		}

		private Color GetForeColor(TableCellStyle style) 
		{
			Color foreColor = Color.Black;

			switch(style) 
			{
				case TableCellStyle.Alternate:
					foreColor = Color.Black;
					break;
				case TableCellStyle.Inverse:
					// Inverse is the only style with white text, matching its black background.
					foreColor = Color.White;
					break;
				case TableCellStyle.Negative:
					foreColor = Color.Black;
					break;
				case TableCellStyle.Positive:
					foreColor = Color.Black;
					break;
				case TableCellStyle.Normal:
					foreColor = Color.Black;
					break;
			}

			return foreColor;
		}
	}
}
