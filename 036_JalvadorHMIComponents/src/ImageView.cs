/*
 * A scrollable panel that shows a bitmap centred inside a slightly larger frame with a drop
 * shadow, and reports the pixel colour under the mouse. Load puts the bitmap in an auto-sizing
 * inner picture box, builds a small translucent bitmap that the outer box stretches into the
 * shadow, sizes the outer box with a margin, and then centres it. UpdateSize does that centring,
 * and it runs again on every panel resize. Mouse moves and clicks on the inner box sample the
 * image and raise ColorWalk or ColorPick, but only when the event has a handler and the point lies
 * on a Bitmap image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Jalvador.HMIComponents
{
	public class ImageView : Panel
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public ImageView()
			: base()
		{
			SetStyle(ControlStyles.ContainerControl
					| ControlStyles.FixedWidth
					| ControlStyles.FixedHeight
					| ControlStyles.Selectable
					, true);

			// initialize the "view" picturebox.
			_view = new PictureBox();
			_view.Dock = DockStyle.None;
			// Load relies on this: right after Image is assigned, _view.Bounds already has the
			// image's pixel size.
			_view.SizeMode = PictureBoxSizeMode.AutoSize;	// EXPANDS the picturebox to the image upon Image assignment.

			// initialize the "shadow" picturebox in which we place a shadow around
			// the masked image.
			_shadow = new PictureBox();
			_shadow.Visible = false;
			_shadow.SizeMode = PictureBoxSizeMode.StretchImage;

			// create the GUI
			_view.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			Controls.Add(_shadow);
			// _view is a child of _shadow, so its Location is relative to the frame, and Load
			// places it at (6,6) inside it.
			_shadow.Controls.Add(_view);
			UpdateSize(this.Size);
			_view.Visible = true;

			AutoScroll = true;

			// initiaze for the mouse handling.
			_view.MouseMove += OnViewMouseMove;
			_view.MouseDown += OnViewMouseDown;
		}

		//======================================================
		public void Load(Bitmap image)
		{
			// for the transition
			_shadow.Visible = false;
			_view.Image = image;

			// get the image related data.
			Rectangle rect = _view.Bounds;
			// The shadow bitmap is a tenth of the image size and gets stretched to the frame, e.g.
			// a 400x300 image gives a 40x30 bitmap.
			int thumbWidth = rect.Width / 10;
			int thumbHeight = rect.Height / 10;

			// create the shadow bitmap
			if (rect.Width > Math.Max(16, _shadowFrameThickness) && rect.Height > Math.Max(16, _shadowFrameThickness))
			{
				using (Graphics gr = _shadow.CreateGraphics())
				{
					Bitmap bmp = new Bitmap(thumbWidth, thumbHeight, gr);
					using (Graphics hmsGr = Graphics.FromImage(bmp))
					{
						hmsGr.Clear(Color.Transparent);
						// Starting the fill at (1,1) leaves the top and left edge transparent, so
						// after stretching the dark area sits shifted down and right.
						hmsGr.FillRectangle(new SolidBrush(Color.FromArgb(128,0,0,0))
							, 1, 1, thumbWidth - 1, thumbHeight - 1);
						_shadow.Image = bmp;
					}
				}
			}
			else
			{
				_shadow.Image = null;
			}

			// resize the size of the _shadow, to include the shadow margin.
			Size bgSize = new Size(rect.Width + _shadowFrameThickness * 2 + _shadowFrameThickness / 2, rect.Height + _shadowFrameThickness * 2 + _shadowFrameThickness/2);

			// reset the location of the _view
			_view.Location = new Point(_shadowFrameThickness, _shadowFrameThickness);

			// change _shadow size and relocate it.
			_shadow.Size = bgSize;
			UpdateSize(Size);

			// restore the visibility
			_shadow.Visible = true;
		}
		//=========================================================
		protected override void OnSizeChanged(EventArgs e)
		{
			try
			{
				base.OnSizeChanged(e);
				UpdateSize(this.Size);
			}
			catch (Exception) { }
		}

		private void UpdateSize(Size newSize)
		{
			Size imgSize = _shadow.Size;
			// Centring example: a 500x400 panel and a 415x315 frame give (42,42); a panel smaller
			// than the frame gives 0, so the frame starts top-left and the rest is reached by
			// scrolling.
			Point loc = new Point((newSize.Width - imgSize.Width) / 2, (newSize.Height - imgSize.Height) / 2);
			if (loc.X < 0) loc.X = 0;
			if (loc.Y < 0) loc.Y = 0;

			// AutoScrollPosition is zero or negative while scrolled, so adding it keeps the frame
			// at the right place in the scrolled content.
			loc.X += AutoScrollPosition.X;
			loc.Y += AutoScrollPosition.Y;
			_shadow.Location = loc;
		}

		//=================================================== COLOR PICKER
		public event EventHandler<ColorPickerEventArgs> ColorPick;

		public event EventHandler<ColorPickerEventArgs> ColorWalk;

		public class ColorPickerEventArgs : EventArgs
		{
			public readonly Color Color;
			public ColorPickerEventArgs(Color c)
			{
				Color = c;
			}
		}

		//==================
		private bool GetColorFromImage(int mouseX, int mouseY, out Color color)
		{
			int x = mouseX;
			int y = mouseY;

			// The mouse coordinates are relative to _view, which has the image's exact size, so
			// they index pixels directly.
			if (_view.Image != null && x >= 0 && y >= 0 && x < _view.Image.Width && y < _view.Image.Height)
			{
				// Only Bitmap images are sampled; any other image, or a point outside it, yields
				// false and Transparent.
				Bitmap bmp = _view.Image as Bitmap;
				if (bmp != null)
				{
					color = bmp.GetPixel(x, y);
					return true;
				}
			}

			color = Color.Transparent;
			return false;
		}

		//================================================================
		private void OnViewMouseMove(object sender, MouseEventArgs e)
		{
			Color color;
			if (ColorWalk != null && GetColorFromImage(e.X, e.Y, out color))
				ColorWalk(this, new ColorPickerEventArgs(color));
		}

		private void OnViewMouseDown(object sender, MouseEventArgs e)
		{
			Color color;
			if (ColorPick != null && GetColorFromImage(e.X, e.Y, out color))
				ColorPick(this, new ColorPickerEventArgs(color));
		}

		//==================
		public Cursor ViewCursor
		{
			get { return _view.Cursor; }
			set { _view.Cursor = value; }
		}

		private PictureBox _view;
		private PictureBox _shadow;
		private const int _shadowFrameThickness = 6;
		private Color _lastColorWalk = Color.Black;
	}
}
