/*
 * Wraps the first camera on the bus as a pipeline Node with one output pin named "out". Callers
 * set the public capture settings first, then call Init, which connects, applies those settings
 * and starts capture. After that, each Process call pulls one image, turns it into a Grey8 or
 * BGR24 BitmapFrame stamped with SequenceNumber, and pushes it. Dispose stops and disconnects the
 * camera through CleanUp.
 */
using System;
using System.Text;
using VideoLib.Frames;
using FlyCapture2Managed;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace VideoLib.FlyCapture
{
	/// <summary>
	/// Init casts this straight to the library's FrameRate, so the numeric value is what reaches
	/// the camera: _1_875 passes 0 and _15 passes 3. None (-1) skips setting video mode and frame
	/// rate.
	/// </summary>
	public enum Framerates
	{
		None = -1,
		_1_875,
		_3_75,
		_7_5,
		_15,
		_30,
		_60,
		_120,
		_240
	}

	public class FlyCaptureSource : Node
	{
		/// <summary>
		/// Null until Init connects it, and set back to null by CleanUp; Process needs it non-null.
		/// </summary>
		protected ManagedCamera Camera;

		/// <summary>
		/// Stamped on each pushed frame, then incremented once per Process call.
		/// </summary>
		public int SequenceNumber { get; protected set; }

		/// <summary>
		/// Only the width is stored; the height comes from VideoMode(width, format) as Width / 4 *
		/// 3, so 640 gives 480. The width and CaptureFormat pair must match an entry in VideoMode's
		/// table, or Init throws InvalidVideoModeException.
		/// </summary>
		public int Width { get; set; }
		public Framerates Framerate { get; set; }
		public Formats CaptureFormat { get; set; }
		public bool Strobe { get; set; }
		public bool AutoExposure { get; set; }
		public float Exposure { get; set; }
		public bool AutoGain { get; set; }
		public float Gain { get; set; }
		public float Gamma { get; set; }
		public bool AutoSaturation { get; set; }
		public float Saturation { get; set; }
		public bool AutoShutter { get; set; }
		public float Shutter { get; set; }
		public bool AutoWhiteBalance { get; set; }
		/// <summary>
		/// Sent to the camera as valueB, while WhiteBalanceRed goes as valueA; both are cast to
		/// uint.
		/// </summary>
		public int WhiteBalanceBlue { get; set; }
		public int WhiteBalanceRed { get; set; }

		public FlyCaptureSource()
		{
			Width = 640;
			Framerate = Framerates._15;
			CaptureFormat = Formats.Yuv422;
			Strobe = false;
			Gamma = 1f;
			AutoExposure = true;
			Exposure = 0f;
			AutoGain = true;
			Gain = 0f;
			AutoSaturation = true;
			Saturation = 100f;
			AutoShutter = true;
			Shutter = 30f;
			AutoWhiteBalance = true;
			WhiteBalanceBlue = 512;
			WhiteBalanceRed = 512;
			SequenceNumber = 0;
			base.AddOutputPin("out");

		}

		/// <summary>
		/// Settings are read only here, so changes made after Init do not reach the camera. Only
		/// camera index 0 is used.
		/// </summary>
		public override void Init()
		{
			var manager = new ManagedBusManager();
			var numCams = manager.GetNumOfCameras();

			if (numCams == 0)
				throw new CameraNotFoundException();

			var guid = manager.GetCameraFromIndex(0);

			Camera = new ManagedCamera();

			Camera.Connect(guid);

			// Apply the camera properties
			Camera.SetProperty(new CameraProperty(PropertyType.AutoExposure) { onOff = true, autoManualMode = AutoExposure, absControl = true, absValue = Exposure });
			// Each Auto flag goes into autoManualMode and the matching float into absValue with
			// absControl on; Gamma always uses manual mode.
			Camera.SetProperty(new CameraProperty(PropertyType.Gain) { onOff = true, autoManualMode = AutoGain, absControl = true, absValue = Gain });
			Camera.SetProperty(new CameraProperty(PropertyType.Gamma) { onOff = true, autoManualMode = false, absControl = true, absValue = Gamma });
			Camera.SetProperty(new CameraProperty(PropertyType.Saturation) { onOff = true, autoManualMode = AutoSaturation, absControl = true, absValue = Saturation });
			Camera.SetProperty(new CameraProperty(PropertyType.Shutter) { onOff = true, autoManualMode = AutoShutter, absControl = true, absValue = Shutter });
			Camera.SetProperty(new CameraProperty(PropertyType.WhiteBalance) { onOff = true, autoManualMode = AutoWhiteBalance, valueA = (uint)WhiteBalanceRed, valueB = (uint)WhiteBalanceBlue });
			Camera.SetProperty(new CameraProperty(PropertyType.FrameRate) { onOff = true, autoManualMode = false });

			// Set the video mode and frame rate
			if (Framerate != Framerates.None)
				Camera.SetVideoModeAndFrameRate(new VideoMode(Width, CaptureFormat), (FrameRate)Framerate);

			Camera.SetTriggerMode(new TriggerMode() { onOff = false });
			Camera.SetStrobe(new StrobeControl() { onOff = Strobe, polarity = 1, source = 0 });

			// Start capturing images
			Camera.StartCapture();
		}

		/// <summary>
		/// Called once per frame after Init. Mono8 images are wrapped as Grey8 without conversion;
		/// any other pixel format is converted to BGR first and sent as BGR24.
		/// </summary>
		public override unsafe void Process()
		{
			using (var rawImage = new ManagedImage())
			{
				Camera.RetrieveBuffer(rawImage);

				BitmapFrame outFrame = null;

				// raw frame it gives us is already in Y8 format, but sometimes it does not convert on its own
				if (rawImage.pixelFormat == FlyCapture2Managed.PixelFormat.PixelFormatMono8)
				{
					// since it's already in MONO8 we don't need to convert it; the frame copies the data
					// before the image is disposed
					outFrame = new BitmapFrame(new IntPtr(rawImage.data), (int)rawImage.cols, (int)rawImage.stride, (int)rawImage.rows, VideoLib.Frames.PixelFormat.Grey8);
					outFrame.SequenceNumber = SequenceNumber;
					rawImage.Dispose();
				}
				else
				{
					using (var convertedImage = new ManagedImage())
					{
						rawImage.Convert(FlyCapture2Managed.PixelFormat.PixelFormatBgr, convertedImage);
						rawImage.Dispose();
						// not totally sure if we're ok with the conversion to BGR
						// may want to have options
						outFrame = new BitmapFrame(new IntPtr(convertedImage.data), (int)convertedImage.cols, (int)convertedImage.stride, (int)convertedImage.rows, VideoLib.Frames.PixelFormat.BGR24);
						outFrame.SequenceNumber = SequenceNumber;
						convertedImage.Dispose();
					}
				}

				PushFrame(outFrame);
			}

			SequenceNumber++;
		}

		/// <summary>
		/// Finished, Stopped and Ready are left as they are; any other status becomes Ready.
		/// </summary>
		protected override void UpdateStatusImpl()
		{
			if (this.Status == NodeStatus.Finished)
				return;
			else if (this.Status == NodeStatus.Stopped)
				return;
			else if (this.Status == NodeStatus.Ready)
				return;
			else
				this.Status = NodeStatus.Ready;
		}

		/// <summary>
		/// The null check makes this a no-op before Init or on a second call.
		/// </summary>
		protected void CleanUp()
		{
			if (Camera != null)
			{
				Camera.StopCapture();
				Camera.Disconnect();
				Camera = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			CleanUp();

			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Base type for CameraNotFoundException and InvalidVideoModeException, so callers can catch
	/// every camera error with one handler.
	/// </summary>
	[Serializable]
	public class FlyCaptureException : Exception
	{
		public FlyCaptureException()
		{
		}

		public FlyCaptureException(string message)
			: base(message)
		{
		}

		public FlyCaptureException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected FlyCaptureException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
