/*
 * Draws a button as a centred image on an offscreen bitmap the size of the control, then copies
 * that bitmap to the screen in one step. Mouse down sets the pushed flag and mouse up clears it,
 * and each forces a repaint. While pushed, the image shifts one pixel down and right over a
 * light-gray fill and gets a black outline. The top-left pixel of the image is treated as
 * transparent, so the image's own background does not show.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    class ImageButton : UserControl
    {
        private Image image_;

        #region fields
        bool bPushed_;			// Is the button currently down ??
        /// <summary>
        /// Made at the first paint, and made again at a paint after the control is resized.
        /// </summary>
        private Bitmap m_bmpOffscreen_;

        #endregion
        public ImageButton()
        {
            InitialiseComponent(24, 24);
        }

        public ImageButton(int width, int height)
        {
            InitialiseComponent(width, height);
        }

        /// <summary>
        /// Frees the cached offscreen bitmap; the Image assigned from outside is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_bmpOffscreen_ != null)
                m_bmpOffscreen_.Dispose();
            base.Dispose(disposing);
        }

        //* Initialise the class *//
        private void InitialiseComponent(int width, int height)
        {
            bPushed_ = false;
            Size = new Size(width, height);
        }

        private Color BackgroundImageColor(Image image)
        {
            Bitmap bmp = null;
            try
            {
                bmp = new Bitmap(image);
                // Copies the image into a bitmap only to read its top-left pixel, which OnPaint
                // uses as the colour to make transparent.
                return bmp.GetPixel(0, 0);
            }
            finally
            {
                bmp.Dispose();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {             // Draw (or redraw) the control

            // Recreating the buffer on a size change keeps it exactly the size of the client area.
            if (m_bmpOffscreen_ != null && m_bmpOffscreen_.Size != ClientSize)
            {
                m_bmpOffscreen_.Dispose();
                m_bmpOffscreen_ = null;
            }
            if (m_bmpOffscreen_ == null)
                m_bmpOffscreen_ = new Bitmap(ClientSize.Width, ClientSize.Height);

            Graphics offG = Graphics.FromImage(m_bmpOffscreen_);
            offG.Clear(BackColor);

            //* Fill the control as if it had a transparent background *//
            Brush brBackground;
            // While the button is up, filling with the parent's BackColor makes the control blend
            // with its container; light gray marks the pushed state.
            if (!bPushed_)
                brBackground = new SolidBrush(Parent.BackColor);
            else
                brBackground = new SolidBrush(Color.LightGray);

            // The fill and outline are drawn only when there is no image, or when both the width
            // and the height differ from the client area. A 24x16 image on a 24x24 control matches
            // in width, so this block is skipped and the BackColor from Clear remains.
            if (image_ == null || (ClientRectangle.Height != image_.Height && ClientRectangle.Width != image_.Width))
            {
                offG.FillRectangle(brBackground, ClientRectangle);

                //* Draw in the outline *//
                Rectangle rtOut = ClientRectangle;
                // DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps the
                // right and bottom edges inside the control.
                rtOut.Width--;
                rtOut.Height--;
                using (Pen pen = new Pen(Parent.BackColor))
                    offG.DrawRectangle(pen, rtOut);
            }
            brBackground.Dispose();

            //* Draw the image in the available space *//
            if (image_ != null)
            {
                // Centres the image: a 16-pixel image on a 24-pixel control starts at (24-16)/2 =
                // 4, and a larger image gets a negative offset and is clipped.
                int xPos = (Width - image_.Width) / 2;
                int yPos = (Height - image_.Height) / 2;
                Rectangle dstRect;
                if (!bPushed_)
                {
                    dstRect = new Rectangle(xPos, yPos, image_.Width, image_.Height);
                }
                else
                {
                    dstRect = new Rectangle(xPos + 1, yPos + 1, image_.Width, image_.Height);
                }
                ImageAttributes imageAttr = new ImageAttributes();
                imageAttr.SetColorKey(BackgroundImageColor(image_), BackgroundImageColor(image_));
                offG.DrawImage(image_, dstRect, 0, 0, image_.Width, image_.Height, GraphicsUnit.Pixel, imageAttr);
                imageAttr.Dispose();
            }

            //* Draw in the outline *//
            if (bPushed_)
            {
                Rectangle rtOut = ClientRectangle;
                rtOut.Width--;
                rtOut.Height--;
                offG.DrawRectangle(Pens.Black, rtOut);
            }

            e.Graphics.DrawImage(m_bmpOffscreen_, 0, 0);
            offG.Dispose();

            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            bPushed_ = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            bPushed_ = false;
            Invalidate();
        }

        public Image Image
        {
            get { return image_; }
            set { image_ = value; }
        }
    }
}
