// STAND-IN for the parts of FlyCapture2Managed (Point Grey's FlyCapture2 .NET wrapper) that the FlyCapture2Managed folder lacks: the other halves
// of its partial classes, with the members that VideoLib.FlyCapture and FlyCapture2Managed call. They simulate one Flea, a colour IEEE-1394 camera on
// a bus of its own. It offers the IIDC video modes from 160x120 to 1600x1200 at the frame rates that fit the 1394a
// isochronous bandwidth, delivers each frame at its frame rate in the mode's pixel format, and draws a pattern of
// colour ramps that moves with every frame. Gain and Gamma set by hand change the pixel values.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using FlyCapture2;

namespace FlyCapture2Managed
{
	public partial class ManagedImageStatistics
	{
		public unsafe void GetRange(StatisticsChannel channel, ref uint rangeMin, ref uint rangeMax)
		{
			rangeMin = m_pImageStats->rangeMin[(int)channel];
			rangeMax = m_pImageStats->rangeMax[(int)channel];
		}

		public unsafe void GetPixelValueRange(StatisticsChannel channel, ref uint pixelValueMin, ref uint pixelValueMax)
		{
			pixelValueMin = m_pImageStats->pixelValueMin[(int)channel];
			pixelValueMax = m_pImageStats->pixelValueMax[(int)channel];
		}

		public unsafe void GetNumPixelValues(StatisticsChannel channel, ref uint numPixelValues)
		{
			numPixelValues = m_pImageStats->numPixelValues[(int)channel];
		}

		public unsafe void GetMean(StatisticsChannel channel, ref float mean)
		{
			mean = m_pImageStats->mean[(int)channel];
		}

		public unsafe void GetHistogram(StatisticsChannel channel, int[] histogram)
		{
			for (int i = 0; i < histogram.Length && i <= m_pImageStats->rangeMax[(int)channel]; i++)
				histogram[i] = m_pImageStats->histogram[(int)channel * ImageStatistics.Bins + i];
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (m_pImageStats != null)
				NativeMethods.delete(m_pImageStats);
			m_pImageStats = null;
		}
	}

	public partial class ManagedImage
	{
		public unsafe ManagedImage()
		{
			m_pImage = (Image*)NativeMethods.@new((uint)sizeof(Image));
		}

		internal unsafe ManagedImage(Image* pImage)
			: this()
		{
			SetDimensions(pImage->rows, pImage->cols, pImage->stride, (PixelFormat)pImage->pixelFormat);
			for (uint i = 0; i < pImage->rows * pImage->stride; i++)
				m_pImage->pData[i] = pImage->pData[i];
		}

		~ManagedImage()
		{
			Dispose(false);
		}

		public unsafe byte* data => m_pImage->pData;

		public unsafe uint rows => m_pImage->rows;

		public unsafe uint cols => m_pImage->cols;

		public unsafe uint stride => m_pImage->stride;

		public unsafe PixelFormat pixelFormat => (PixelFormat)m_pImage->pixelFormat;

		internal unsafe void SetDimensions(uint rows, uint cols, uint stride, PixelFormat format)
		{
			if (rows * stride > m_pImage->dataSize)
			{
				if (m_pImage->pData != null)
					NativeMethods.delete(m_pImage->pData);
				m_pImage->pData = (byte*)NativeMethods.@new(rows * stride);
				m_pImage->dataSize = rows * stride;
			}
			m_pImage->rows = rows;
			m_pImage->cols = cols;
			m_pImage->stride = stride;
			m_pImage->pixelFormat = (FlyCapture2.PixelFormat)format;
		}

		/// <summary>Converts to BGR, 3 bytes a pixel (YUV by ITU-R BT.601).</summary>
		public unsafe void Convert(PixelFormat format, ManagedImage destination)
		{
			// This stub converts only to PixelFormatBgr and throws for any other target, unlike
			// FlyCapture2, whose Convert can also produce other pixel formats.
			if (format != PixelFormat.PixelFormatBgr)
				throw new NotSupportedException("The simulated FlyCapture2 library converts to PixelFormatBgr only.");
			destination.SetDimensions(rows, cols, cols * 3, format);
			for (uint y = 0; y < rows; y++)
			{
				byte* src = data + y * stride, dst = destination.data + y * destination.stride;
				for (uint x = 0; x < cols; x++)
				{
					int r, g, b, luma = -1, u = 0, v = 0;
					switch (pixelFormat)
					{
						case PixelFormat.PixelFormatMono8: r = g = b = src[x]; break;
						case PixelFormat.PixelFormatMono16: r = g = b = src[2 * x + 1]; break;
						case PixelFormat.PixelFormatRgb8: r = src[3 * x]; g = src[3 * x + 1]; b = src[3 * x + 2]; break;
						case PixelFormat.PixelFormatBgr: b = src[3 * x]; g = src[3 * x + 1]; r = src[3 * x + 2]; break;
						case PixelFormat.PixelFormat444Yuv8: u = src[3 * x]; luma = src[3 * x + 1]; v = src[3 * x + 2]; goto default;
						case PixelFormat.PixelFormat422Yuv8: u = src[x / 2 * 4]; luma = src[x / 2 * 4 + 1 + x % 2 * 2]; v = src[x / 2 * 4 + 2]; goto default;
						case PixelFormat.PixelFormat411Yuv8: u = src[x / 4 * 6]; luma = src[x / 4 * 6 + 1 + x % 4 + x % 4 / 2]; v = src[x / 4 * 6 + 3]; goto default;
						default:
							if (luma < 0)
								throw new NotSupportedException("Cannot convert from " + pixelFormat + ".");
							r = Clamp(luma + 1.402 * (v - 128));
							g = Clamp(luma - 0.344 * (u - 128) - 0.714 * (v - 128));
							b = Clamp(luma + 1.772 * (u - 128));
							break;
					}
					dst[3 * x] = (byte)b;
					dst[3 * x + 1] = (byte)g;
					dst[3 * x + 2] = (byte)r;
				}
			}
		}

		internal static int Clamp(double value)
		{
			return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (!IsNativeImageValid())
				return;
			if (m_pImage->pData != null)
				NativeMethods.delete(m_pImage->pData);
			NativeMethods.delete(m_pImage);
			m_pImage = null;
		}
	}

	public partial class ManagedAVIRecorder
	{
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public partial class ManagedBusManager
	{
		/// <summary>The one camera on the bus: Point Grey's IEEE OUI and the serial number.</summary>
		internal const uint VendorId = 0x00B09D01, SerialNumber = 7090123;

		public unsafe ManagedBusManager()
		{
			m_pBusMgr = (BusManager*)NativeMethods.@new(1);
		}

		public uint GetNumOfCameras()
		{
			// The count is fixed at one in this stub, unlike FlyCapture2, which counts the cameras
			// it finds on the bus.
			return 1;
		}

		public unsafe ManagedPGRGuid GetCameraFromIndex(uint index)
		{
			if (index >= GetNumOfCameras())
				throw new ArgumentOutOfRangeException("index", "No camera with this index is on the bus.");
			var guid = new PGRGuid { value0 = VendorId, value1 = SerialNumber };
			var result = new ManagedPGRGuid();
			convertToManagedGuid(&guid, result);
			return result;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (m_pBusMgr != null)
				NativeMethods.delete(m_pBusMgr);
			m_pBusMgr = null;
		}
	}

	public partial class ManagedCamera
	{
		private VideoMode videoMode = VideoMode.VideoMode640x480Yuv422;
		private FrameRate frameRate = FrameRate.FrameRate15;
		private bool capturing;
		private long frameIndex;
		private readonly Stopwatch clock = new Stopwatch();
		private float gain, gamma = 1f;

		public unsafe ManagedCamera()
		{
			m_pNativeCam = (Camera*)NativeMethods.@new((uint)sizeof(Camera));
		}

		public unsafe void Connect(ManagedPGRGuid guid)
		{
			PGRGuid native;
			ManagedBusManager.convertToNativeGuid(guid, &native);
			if (native.value0 != ManagedBusManager.VendorId || native.value1 != ManagedBusManager.SerialNumber)
				throw new ArgumentException("No camera with this GUID is on the bus.", "guid");
			m_pNativeCam->serialNumber = native.value1;
			m_pNativeCam->connected = true;
		}

		public unsafe void Disconnect()
		{
			capturing = false;
			m_pNativeCam->connected = false;
		}

		private unsafe void CheckConnected()
		{
			if (m_pNativeCam == null || !m_pNativeCam->connected)
				throw new InvalidOperationException("The camera is not connected.");
		}

		/// <summary>Reads width, height and pixel format off the mode's name, e.g. VideoMode640x480Yuv422.</summary>
		private static bool Describe(VideoMode mode, out uint cols, out uint rows, out PixelFormat format)
		{
			var m = Regex.Match(mode.ToString(), @"^VideoMode(\d+)x(\d+)(\w+)$");
			cols = m.Success ? uint.Parse(m.Groups[1].Value) : 0;
			rows = m.Success ? uint.Parse(m.Groups[2].Value) : 0;
			switch (m.Groups[3].Value)
			{
				case "Yuv444": format = PixelFormat.PixelFormat444Yuv8; break;
				case "Yuv422": format = PixelFormat.PixelFormat422Yuv8; break;
				case "Yuv411": format = PixelFormat.PixelFormat411Yuv8; break;
				case "Rgb": format = PixelFormat.PixelFormatRgb8; break;
				case "Y8": format = PixelFormat.PixelFormatMono8; break;
				case "Y16": format = PixelFormat.PixelFormatMono16; break;
				default: format = 0; return false;
			}
			return true;
		}

		private static double FramesPerSecond(FrameRate frameRate)
		{
			return 1.875 * (1 << (int)frameRate);
		}

		/// <summary>A mode and rate are offered when a frame's bytes per second fit the 1394a bus: 4096 bytes each 125 us.</summary>
		public bool GetVideoModeAndFrameRateInfo(VideoMode videoMode, FrameRate frameRate)
		{
			uint cols, rows;
			PixelFormat format;
			return Describe(videoMode, out cols, out rows, out format) && frameRate >= FrameRate.FrameRate1_875 && frameRate <= FrameRate.FrameRate240
				&& cols * rows * ManagedImage.DetermineBitsPerPixel(format) / 8 * FramesPerSecond(frameRate) <= 4096 * 8000;
		}

		public void SetVideoModeAndFrameRate(VideoMode videoMode, FrameRate frameRate)
		{
			CheckConnected();
			if (!GetVideoModeAndFrameRateInfo(videoMode, frameRate))
				throw new ArgumentException(videoMode + " at " + frameRate + " is not supported by the camera.");
			this.videoMode = videoMode;
			this.frameRate = frameRate;
		}

		/// <summary>Gain (dB) and Gamma set by hand act on the image; the other properties are accepted.</summary>
		public void SetProperty(CameraProperty camProperty, bool bOverridePropertyActionValue)
		{
			CheckConnected();
			bool manual = camProperty.onOff && !camProperty.autoManualMode && camProperty.absControl;
			if (camProperty.type == PropertyType.Gain)
				gain = manual ? camProperty.absValue : 0f;
			else if (camProperty.type == PropertyType.Gamma)
				gamma = manual && camProperty.absValue > 0 ? camProperty.absValue : 1f;
		}

		public void WriteRegister(uint address, uint value, bool enforceRetrieveAfter)
		{
			// Only the connection is checked here and the register is not written, unlike
			// FlyCapture2, which writes the value to the camera.
			CheckConnected();
		}

		public void SetGPIOPinDirection(uint pin, uint direction, bool readRegisterAfter)
		{
			// Only the connection is checked here, unlike FlyCapture2, which sets the pin's
			// direction on the camera.
			CheckConnected();
		}

		public void SetTriggerMode(TriggerMode triggerMode)
		{
			// Only the connection is checked here, unlike FlyCapture2, which sends the trigger
			// mode to the camera, so captured frames stay free-running.
			CheckConnected();
		}

		public void SetStrobe(StrobeControl strobeControl)
		{
			// Only the connection is checked here, unlike FlyCapture2, which sets the strobe
			// output on the camera.
			CheckConnected();
		}

		public void StartCapture()
		{
			CheckConnected();
			capturing = true;
			frameIndex = -1;
			clock.Restart();
		}

		public void StopCapture()
		{
			capturing = false;
		}

		/// <summary>Waits for the camera's next frame (frames not fetched in time are dropped) and fills the image with it.</summary>
		public unsafe void RetrieveBuffer(ManagedImage image)
		{
			if (!capturing)
				throw new InvalidOperationException("Capture has not been started.");
			double period = 1 / FramesPerSecond(frameRate);
			frameIndex = Math.Max(frameIndex + 1, (long)(clock.Elapsed.TotalSeconds / period));
			var wait = TimeSpan.FromSeconds((frameIndex + 1) * period) - clock.Elapsed;
			if (wait > TimeSpan.Zero)
				Thread.Sleep(wait);

			uint cols, rows;
			PixelFormat format;
			Describe(videoMode, out cols, out rows, out format);
			image.SetDimensions(rows, cols, cols * ManagedImage.DetermineBitsPerPixel(format) / 8, format);
			var curve = new byte[256];
			for (int i = 0; i < 256; i++)
				curve[i] = (byte)ManagedImage.Clamp(255 * Math.Pow(i / 255.0 * Math.Pow(10, gain / 20), 1 / gamma));
			int shift = (int)frameIndex * 4;
			for (uint y = 0; y < rows; y++)
			{
				byte* row = image.data + y * image.stride;
				for (uint x = 0; x < cols; x++)
				{
					int r = curve[(x * 256 / cols + shift) & 255], g = curve[(y * 256 / rows + shift / 2) & 255], b = curve[((x + y) * 128 / rows - shift) & 255];
					int luma = ManagedImage.Clamp(0.299 * r + 0.587 * g + 0.114 * b);
					byte u = (byte)ManagedImage.Clamp(128 - 0.169 * r - 0.331 * g + 0.5 * b), v = (byte)ManagedImage.Clamp(128 + 0.5 * r - 0.419 * g - 0.081 * b);
					switch (format)
					{
						case PixelFormat.PixelFormatMono8: row[x] = (byte)luma; break;
						case PixelFormat.PixelFormatMono16: row[2 * x] = (byte)luma; row[2 * x + 1] = (byte)luma; break;
						case PixelFormat.PixelFormatRgb8: row[3 * x] = (byte)r; row[3 * x + 1] = (byte)g; row[3 * x + 2] = (byte)b; break;
						case PixelFormat.PixelFormat444Yuv8: row[3 * x] = u; row[3 * x + 1] = (byte)luma; row[3 * x + 2] = v; break;
						case PixelFormat.PixelFormat422Yuv8:
							row[x / 2 * 4 + 1 + x % 2 * 2] = (byte)luma;
							if (x % 2 == 0) { row[x / 2 * 4] = u; row[x / 2 * 4 + 2] = v; }
							break;
						case PixelFormat.PixelFormat411Yuv8:
							row[x / 4 * 6 + 1 + x % 4 + x % 4 / 2] = (byte)luma;
							if (x % 4 == 0) { row[x / 4 * 6] = u; row[x / 4 * 6 + 3] = v; }
							break;
					}
				}
			}
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (m_pNativeCam != null)
				NativeMethods.delete(m_pNativeCam);
			m_pNativeCam = null;
		}
	}
}
