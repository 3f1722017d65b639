/*
 * Image button: shows MouseOffImage, MouseOverImage while the mouse is over it, MouseClickImage
 * while pressed and MouseDisableImage when disabled, and raises Click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CMControl.Controls
{
	/// <summary>
	/// Image button that swaps its BackgroundImage to follow the mouse and the enabled state. Each
	/// mouse and enabled-state override sets the isOver and isDown flags, then calls ShowImage.
	/// ShowImage picks one of the four images and repaints, and OnPaint draws that image with a 3D
	/// border that is sunken while pressed.
	/// </summary>
	public class CMBitmapButton : Control
	{
		private Image mouseClickImage = null;
		private Image mouseDisableImage = null;
		private Image mouseOffImage = null;
		private Image mouseOverImage = null;
		private bool isOver = false;
		private bool isDown = false;

		public CMBitmapButton()
		{
			// SupportsTransparentBackColor must be set before the Transparent BackColor below,
			// which WinForms otherwise rejects; the double-buffer styles keep the image swap from
			// flickering.
			this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.BackColor = Color.Transparent;
			this.BackgroundImageLayout = ImageLayout.Stretch;
			this.Cursor = Cursors.Hand;
		}

		public Image MouseClickImage
		{
			get { return mouseClickImage; }
			set { mouseClickImage = value; }
		}

		public Image MouseDisableImage
		{
			get { return mouseDisableImage; }
			set { mouseDisableImage = value; }
		}

		public Image MouseOffImage
		{
			get { return mouseOffImage; }
			set { mouseOffImage = value; }
		}

		public Image MouseOverImage
		{
			get { return mouseOverImage; }
			set { mouseOverImage = value; }
		}

		/// <summary>
		/// Priority is disabled, then pressed, then hovered, then off: an enabled button under a
		/// held left button shows MouseClickImage. A null pick keeps the previous BackgroundImage
		/// on screen.
		/// </summary>
		private void ShowImage()
		{
			Image image = mouseOffImage;
			if (!this.Enabled) image = mouseDisableImage;
			else if (isDown) image = mouseClickImage;
			else if (isOver) image = mouseOverImage;

			if (image != null) this.BackgroundImage = image;
			this.Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// Clears the pressed state so a button disabled mid-click does not come back sunken.
			isDown = false;
			ShowImage();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			isOver = true;
			ShowImage();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			isOver = false;
			// Dragging off the button while it is held drops the pressed image and the sunken
			// frame.
			isDown = false;
			ShowImage();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				isDown = true;
				ShowImage();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			isDown = false;
			ShowImage();
		}

		// The frame keeps the button visible where its images are blank placeholders.
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, isDown ? Border3DStyle.Sunken : Border3DStyle.Raised);
		}
	}
}
