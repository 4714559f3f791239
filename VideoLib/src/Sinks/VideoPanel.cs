/*
 * Shows video frames drawn into an off-screen bitmap and sizes itself to match them. Draw may run
 * on another thread: it copies the frame and caption into the buffer under a lock, then queues the
 * resize and repaint on the UI thread with BeginInvoke. OnPaint draws the buffer on top of a
 * film-strip sketch when in design mode, or on top of a waiting notice until the first frame
 * arrives.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VideoLib.Frames;

namespace VideoLib.Sinks
{
	/// <summary>
	/// A panel displaying video frames!
	/// </summary>
	public class VideoPanel : UserControl, IVideoControl
	{
		/// <summary>
		/// Holds the latest frame plus its caption; it is replaced when the frame size changes.
		/// </summary>
		private Bitmap backBuffer;
		// Locked while the buffer is drawn or replaced; the buffer itself can't be, as it is swapped.
		private readonly object bufferLock = new object();
		private bool gotImage = false;
		//the actual size of the image
		private Size videoSize;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Created is still false here, so VideoSize only stores the 240x180 size from
		/// InitializeComponent and queues no resize.
		/// </summary>
		public VideoPanel()
		{
			InitializeComponent();

			// These styles together make painting happen off-screen in WM_PAINT only, repaint on
			// every resize and keep the panel from taking focus.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.ResizeRedraw, true);

			VideoSize = new Size(Width,Height);
			backBuffer = new Bitmap(Width, Height);
		}

		protected bool InDesignMode
		{
			get
			{
				if (DesignMode) return true;
				return ParentForm != null && ParentForm.Site != null;
			}
		}

		public Size VideoSize
		{
			get { return videoSize; }
			// The resize is queued with BeginInvoke and skipped before the handle exists, so
			// setting the size never touches the control from a foreign thread.
			set 
			{ 
				if (videoSize != value)
				{
					videoSize = value;
					// could be called by the thread which owns the source if source owns the sink
					if (!Disposing && Created)
						BeginInvoke(new Action(() =>
						{
							// Pinning minimum and maximum to the same size keeps the AutoSize
							// layout from changing the panel away from the video size.
							Size = videoSize;
							MinimumSize = videoSize;
							MaximumSize = videoSize;
						}));
				}
			}
		}

		public void Draw(Frame frame, string caption)
		{
			// Only BitmapFrame is accepted; any other Frame type makes the cast throw
			// InvalidCastException.
			using (Bitmap bitmap = ((BitmapFrame)frame).Bitmap)
				Draw(bitmap, caption);
		}

		/// <summary>
		/// used to view a single frame
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="caption"></param>
		public void Draw(Bitmap bitmap, string caption)
		{
			gotImage = true;
			lock (bufferLock)
			{
				// For example, a 640x480 bitmap arriving while the buffer is 240x180 sets
				// VideoSize to 640x480 and allocates a matching buffer.
				if (backBuffer.Size != bitmap.Size)
				{
					VideoSize = bitmap.Size;
					backBuffer.Dispose();
					backBuffer = new Bitmap(bitmap.Width, bitmap.Height);
				}

				using (Graphics g = Graphics.FromImage(backBuffer))
				{
					g.Clear(BackColor);
					g.DrawImage(bitmap, 0, 0);
					g.DrawString(caption, Font, Brushes.LightGreen, 0, 0);
				}
			}

			if (!Disposing && Created)
				BeginInvoke(new Action(() => Refresh()));
		}
		/// <summary>
		/// Left empty so the background is not erased before OnPaint, which avoids flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) { }

		protected override void OnPaint(PaintEventArgs e)
		{
			if (InDesignMode)
			{
				// render something to show the user where the control is
				e.Graphics.Clear(BackColor);
				int S = 4;
				int x = 6;
				int holeSize = 10;	// size of the holes (looks like half a film strip)
				// fill with the 'film' color
				e.Graphics.FillRectangle(new SolidBrush(Color.Black), ClientRectangle);
				// render the holes of the halfs of the film strip:
				for (int y = S; y < Height; y += 2 * holeSize)
				{
					e.Graphics.FillRectangle(new SolidBrush(this.BackColor), x, y, holeSize, holeSize);
					e.Graphics.FillRectangle(new SolidBrush(this.BackColor), Width - x - holeSize, y, holeSize, holeSize);
				}
				// render the rectangles of the images of the film strip:
				int y1 = (int)(0.10 * Height + 0.5);
				// With Height 180, y1 is 18 and y2 is 162, giving three grey frames split by
				// 4-pixel gaps; with Width 240 each frame starts at x 22 and is 196 wide.
				int y2 = (int)(0.90 * Height + 0.5);
				e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), 2 * x + holeSize, 0, Width - 4 * x - 2 * holeSize, y1 - S / 2);
				e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), 2 * x + holeSize, y1 + S / 2, Width - 4 * x - 2 * holeSize, y2 - y1 - S);
				e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), 2 * x + holeSize, y2 + S / 2, Width - 4 * x - 2 * holeSize, Height - (y2 + S / 2));
				// render the text:
				Font font = new Font(Font.FontFamily, 16, FontStyle.Bold);
				string text = "Video" + Environment.NewLine + "Panel";
				StringFormat stringFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
				e.Graphics.DrawString(text, font, new SolidBrush(ForeColor), Width / 2, Height / 2, stringFormat);
			}
			else if (!gotImage)
			{
				e.Graphics.FillRectangle(new SolidBrush(Color.White), ClientRectangle);
				e.Graphics.DrawRectangle(new Pen(Color.Silver), 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
				Font font = new Font(Font.FontFamily, Font.Size, FontStyle.Italic);
				string text = "waiting for video …";
				StringFormat stringFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
				e.Graphics.DrawString(text, font, new SolidBrush(Color.DarkGray), Width / 2, Height / 2, stringFormat);
			}
			// The buffer is drawn after either branch above, so it is painted over the sketch or
			// the notice.
			if (backBuffer != null) lock (bufferLock) e.Graphics.DrawImageUnscaled(backBuffer, 0, 0);
		}
		protected override void Dispose(bool disposing) { if (disposing && (components != null)) components.Dispose(); base.Dispose(disposing); }
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// VideoPanel
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.MinimumSize = new System.Drawing.Size(240, 180);
			this.Name = "VideoPanel";
			this.Size = new System.Drawing.Size(240, 180);
			this.ResumeLayout(false);
		}
	}
}
