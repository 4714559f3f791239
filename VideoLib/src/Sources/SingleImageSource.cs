/*
 * Emits copies of one image again and again, with the image loaded at construction or by
 * LoadImageFromDisk. Frames are numbered from 0 after each Init. Each Process call sleeps to
 * approach FPS and then compares the frame count with the wall-clock time since the first frame.
 * When the count lags, it pushes one extra copy to catch up.
 */
using System;
using System.Linq;

using VideoLib.Frames;
using System.Drawing;

using System.Threading;

namespace VideoLib.Sources
{
	public class SingleImageSource : Node
	{
		/// <summary>
		/// Path to the image file.
		/// </summary>
		public string Filename { get; set; }

		/// <summary>
		/// Desired framerate
		/// </summary>
		public float FPS { get; set; }

		public override string Name
		{
			get { return string.Format("{0}({1})", base.Name, System.IO.Path.GetFileName(Filename)); }
		}

		private BitmapFrame ImageFrame;

		private int CurrentSequenceNumber;

		private DateTime FirstFrameTime;

		public SingleImageSource(string filename)
			: this()
		{
			this.Filename = filename;
			this.LoadImageFromDisk(this.Filename);
		}

		DateTime lastFrameTime = DateTime.Now;

		public SingleImageSource()
		{
			this.FPS = 25;

			this.CurrentSequenceNumber = 0;

			this.AddOutputPin("out");
		}

		public override void Init()
		{
			this.CurrentSequenceNumber = 0;
		}

		public void LoadImageFromDisk(string filename)
		{
			this.Filename = filename;

			// The frame copies the pixels, so the bitmap (and its file) can be released at once.
			using (Bitmap bitmap = new Bitmap(filename))
				ImageFrame = new BitmapFrame(bitmap);
		}


		public override void Process()
		{
			Frame outputFrame = null;

			// The reference time restarts whenever numbering restarts at 0, including after Init.
			if(CurrentSequenceNumber == 0) {
			   FirstFrameTime = DateTime.Now;
			}

			ImageFrame.copyTo( ref outputFrame );  

			outputFrame.SequenceNumber = this.CurrentSequenceNumber;
			this.PushFrame("out", outputFrame);

			// Throttle FPS for realistic video playback
			System.Threading.Thread.Sleep((int)Math.Max(0, 1000 / FPS - (DateTime.Now.Ticks - this.lastFrameTime.Ticks) / 10000.0));
			this.lastFrameTime = DateTime.Now;                                                                                     

			// Gives the number of frames due so far: after 2 s at 25 FPS, 20000000 ticks * 25 /
			// 1e7 = 50.
			int CorrectFrameNumber = (int)Math.Round((lastFrameTime.Ticks - FirstFrameTime.Ticks) * FPS / 10000000.0);

			// At most one extra frame is added per call, so a large backlog is caught up over
			// several calls.
			if (CurrentSequenceNumber < CorrectFrameNumber) {
				// add frame to reach framerate
				CurrentSequenceNumber++;
                        
				outputFrame=null;
				ImageFrame.copyTo( ref outputFrame );
				outputFrame.SequenceNumber = this.CurrentSequenceNumber;

				this.PushFrame("out", outputFrame);
				this.lastFrameTime = DateTime.Now;
			}

			CurrentSequenceNumber++;

		}
	}
}
