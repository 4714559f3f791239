using System;
using VideoLib.Utils;
using VideoLib.Frames;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// A node that can display frames in a Windows form, using OpenGL.
    /// </summary>
    public class VideoDisplay : Node
    {
        /// <summary>
        /// Gets the generated caption for this node.
        /// </summary>
        /// <value>The name of the node, and its caption.</value>
        public override string Name
        {
            get
            {
                return string.Format("{0}({1})", base.Name, Caption);
            }
        }

		[Browsable(false)]
		public VideoControl VideoControl { get; set; }

        [Description("Caption of the displayed video.")]
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the frame-rate counter.
        /// The frame-rate is counter only measures the framerate achieved by the node, not considering the display frame-rate.
        /// </summary>
        /// <value>The frame-rate counter.</value>
		protected FrameRateCounter fps = new FrameRateCounter(0.5, 1.0);

        /// <summary>
        /// Gets or set whether the display rate.
        /// </summary>
        /// <value><c>true</c> if the display frame-rate is to be limit to 25 fps; otherwise, <c>false</c> to display at framerates up to the monitor refresh rate.</value>
        [Description("Limits the display rate to 25 fps, to avoid processing bottleneck.")]
        [DefaultValue(true)]
        public bool LimitDisplayRate { get; set; }

        /// <summary>
        /// Gets or set whether the aspect ratio is preserved.
        /// </summary>
        /// <value><c>true</c> when the aspect ratio is to be preserved; otherwise, <c>false</c> to always stretch the video to fit the entire control.</value>

        [DefaultValue(true)]
        [Description("Indicates whether the aspect ratio of the input is preserved.")]
        public bool PreserveAspectRatio
        {
            get { return VideoControl?.PreserveAspectRatio ?? true; }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.PreserveAspectRatio = value;
                }
            }
        }

        [DefaultValue(1.0f)]
        [Description("The zoom level applied to the display.")]
        public float Zoom
        {
            get { return VideoControl?.Zoom ?? 1.0f; }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.Zoom = value;
                }
            }
        }

        [Description("The background colour behind and surrounding the video.")]
        public Color Background
        {
            get { return VideoControl?.Background ?? Color.FromKnownColor(KnownColor.Control); }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.Background = value;
                }
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to show the caption and a framerate counter.")]
        public bool ShowCaption
        {
            get { return VideoControl?.ShowCaption ?? false; }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.ShowCaption = value;
                }
            }
        }

        [DefaultValue(true)]
        [Description("Enables linear interpolation of the displayed texture.")]
        public bool LinearInterpolation
        {
            get
            {
                return VideoControl?.LinearInterpolation ?? true;
            }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.LinearInterpolation = value;
                }
            }
        }

        [Description("Colour channel(s) to display.")]
        [DefaultValue(DisplayOptions.RGBA)]
        public DisplayOptions Display
        {
            get
            {
                return VideoControl?.Display ?? DisplayOptions.RGBA;
            }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.Display = value;
                }
            }
        }

        [DefaultValue(1.0f)]
        [Description("Pixel values are scaled with this factor.")]
        public float Factor
        {
            get
            {
                return VideoControl?.Factor ?? 1.0f;
            }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.Factor = value;
                }
            }
        }

        [DefaultValue(0.0f)]
        [Description("The offset applied to pixel values after scaling (pixel values are 0..1).")]
        public float Offset
        {
            get
            {
                return VideoControl?.Offset ?? 0.0f;
            }
            set
            {
                if (this.VideoControl != null)
                {
                    VideoControl.Offset = value;
                }
            }
        }

		private long nextFrame;

		public VideoDisplay(VideoControl control)
		{
			LimitDisplayRate = true;

			this.VideoControl = control;
			this.VideoControl.Disposed += ControlDisposed;

			AddInputPin("in");
		}

		public VideoDisplay(VideoControl control, string caption)
			: this(control)
		{
			Caption = caption;
		}

		private void ControlDisposed(object sender, EventArgs e)
		{
			this.VideoControl = null;

			Status = NodeStatus.Stopped;
		}

        /// <summary>
        /// Renders a frame.
        /// </summary>
        public override void Process()
        {
            if (VideoControl == null)
            {
                return;
            }

            var frame = GetInputPin("in").GetFrame();

            fps.NewFrame();

            if (frame is EndOfStreamFrame)
            {
                Status = NodeStatus.Finished;
                return;
            }
            else
            {
                if (!LimitDisplayRate || Stopwatch.GetTimestamp() >= nextFrame)
                {
                    var caption = string.Format("Frame: {0}\nFPS: {1:0.0}", frame.SequenceNumber, fps.FPS);
                    if (!string.IsNullOrEmpty(Caption))
                    {
                        caption = Caption + "\n" + caption;
                    }

                    VideoControl.Draw(frame, caption);

                    if (LimitDisplayRate)
                    {
                        nextFrame = Stopwatch.GetTimestamp() + Stopwatch.Frequency / 25;
                    }
                }
            }

            var rc = frame as IRefCountedFrame;
            if (rc != null)
            {
                rc.RefDec();
            }
        }
    }
}
