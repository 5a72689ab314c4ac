using System;
using System.Drawing;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
	/// <summary>
	/// The top of a dialog: its icon, if any, then the prompt text with the summary text under it,
	/// both aligned as the prompt says and wrapped to the width given to Initialise.
	/// </summary>
	internal class PromptControl : ContentControl
	{
		/// <summary>
		/// A longer prompt is wrapped rather than widening the dialog past this.
		/// </summary>
		private const int MaximumTextWidth = 400;

		private const int Spacing = 6;

		private PictureBox icon_ = null;
		private Label text_;
		private Label summary_;

		public PromptControl(POSDialog dialog, Font font)
		{
			Font = font;
			TabStop = false;

			// Only the message and table dialogs carry an icon.
			IconType iconType = IconType.None;

			if (dialog is POSMessageDialog)
			{
				iconType = ((POSMessageDialog)dialog).IconType;
			}
			else if (dialog is POSTableDialog)
			{
				iconType = ((POSTableDialog)dialog).IconType;
			}

			Image image = GetIcon(iconType);

			if (image != null)
			{
				icon_ = new PictureBox();
				icon_.Image = image;
				icon_.Size = image.Size;
				icon_.Location = new Point(0, 0);
				icon_.TabStop = false;
				Controls.Add(icon_);
			}

			ContentAlignment alignment = GetAlignment(dialog.Prompt.Alignment);

			text_ = CreateLabel(dialog.Prompt.PromptText, alignment, font);
			summary_ = CreateLabel(dialog.Prompt.SummaryText, alignment, font);
		}

		public override int GetPreferredWidth()
		{
			int width = Math.Max(MeasureText(text_, MaximumTextWidth).Width, MeasureText(summary_, MaximumTextWidth).Width);

			return Math.Min(width, MaximumTextWidth) + IconSpace;
		}

		public override void Initialise(int width)
		{
			int textWidth = width - IconSpace;

			text_.Bounds = new Rectangle(IconSpace, 0, textWidth, MeasureText(text_, textWidth).Height);

			int height = text_.Height;

			if (summary_.Text.Length > 0)
			{
				summary_.Bounds = new Rectangle(IconSpace, height + Spacing, textWidth, MeasureText(summary_, textWidth).Height);
				height = summary_.Bottom;
			}
			else
			{
				summary_.Visible = false;
			}

			if ((icon_ != null) && (height < icon_.Height))
			{
				height = icon_.Height;
			}

			Size = new Size(width, height);
		}

		private int IconSpace
		{
			get
			{
				return (icon_ == null) ? 0 : icon_.Width + Spacing;
			}
		}

		private Label CreateLabel(string text, ContentAlignment alignment, Font font)
		{
			Label label = new Label();
			label.Font = font;
			label.UseCompatibleTextRendering = true;
			label.Text = (text == null) ? "" : text;
			label.TextAlign = alignment;
			label.TabStop = false;
			Controls.Add(label);

			return label;
		}

		/// <summary>
		/// The size of the label's text when wrapped to the given width, rounded up.
		/// </summary>
		private Size MeasureText(Label label, int width)
		{
			using (Graphics graphics = CreateGraphics())
			{
				SizeF size = graphics.MeasureString(label.Text, label.Font, width);

				return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}

		private static ContentAlignment GetAlignment(TextAlignment alignment)
		{
			switch (alignment)
			{
				case TextAlignment.AlignLeft:
					return ContentAlignment.TopLeft;
				case TextAlignment.AlignRight:
					return ContentAlignment.TopRight;
				default:
					return ContentAlignment.TopCenter;
			}
		}

		private static Image GetIcon(IconType iconType)
		{
			switch (iconType)
			{
				case IconType.Cross:
					return ImageCollection.Cross;
				case IconType.Exclamation:
					return ImageCollection.Exclamation;
				case IconType.Information:
					return ImageCollection.Information;
				case IconType.Question:
					return ImageCollection.Question;
				case IconType.Tick:
					return ImageCollection.Tick;
				default:
					return null;
			}
		}
	}
}
