/*
 * Maps this library's width, height and format triple to the FlyCapture2 video mode enumeration
 * through a static table. The table is filled once in the static constructor. The implicit
 * conversion scans that table for an exact triple match and throws InvalidVideoModeException when
 * none exists. The query methods list the formats or widths of the other entries. VideoModeUtils
 * uses the table to ask a camera which modes it supports.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoLib.FlyCapture
{
	public class VideoMode
	{
		public int Width;
		public int Height;
		public Formats Format;

		/// <summary>
		/// Holds 23 entries, keyed by the library enum. Lookups in the other direction are linear
		/// scans over the values.
		/// </summary>
		protected static Dictionary<FlyCapture2Managed.VideoMode, VideoMode> modeMap;

		public VideoMode(int width, int height, Formats format)
		{
			Width = width;
			Height = height;
			Format = format;
		}

		public VideoMode(int width, Formats format)
		{
			Width = width;
			// Integer division happens before the multiply: 640 gives 160 * 3 = 480, and 1002
			// gives 250 * 3 = 750.
			Height = width / 4 * 3;
			Format = format;
		}

		public IEnumerable<Formats> GetOtherFormats()
		{
			// Example: for 640x480 Yuv422 this yields Yuv411, Rgb, Grey8 and Grey16, in dictionary
			// enumeration order.
			return from x in modeMap where x.Value.Width == Width && x.Value.Height == Height && x.Value.Format != Format select x.Value.Format;
		}

		public IEnumerable<int> GetOtherResolutions()
		{
			// Only widths are returned, without heights. Example: for 640x480 Yuv422 this yields
			// 320, 800, 1024, 1280 and 1600.
			return from x in modeMap where x.Value.Format == Format && (x.Value.Width != Width || x.Value.Height != Height) select x.Value.Width;
		}

		/// <summary>
		/// Returns the table's value collection itself rather than a separate list.
		/// </summary>
		public static IEnumerable<VideoMode> GetAllVideoModes()
		{
			return modeMap.Values;
		}

		public static implicit operator FlyCapture2Managed.VideoMode(VideoMode videoMode)
		{
			// Width, height and format must all be equal. A mode built from VideoMode(640,
			// Formats.Yuv444) finds nothing, because Yuv444 appears only at 160x120.
			var modes = from x in modeMap where x.Value.Width == videoMode.Width && x.Value.Height == videoMode.Height && x.Value.Format == videoMode.Format select x;
			if (modes.Count() == 0)
				throw new InvalidVideoModeException(videoMode);
			return modes.First().Key;
		}
		/// <summary>
		/// Runs before the first use of the type, so modeMap is filled before any query or
		/// conversion reads it.
		/// </summary>
		static VideoMode()
		{
			modeMap = new Dictionary<FlyCapture2Managed.VideoMode, VideoMode>();
			modeMap[FlyCapture2Managed.VideoMode.VideoMode160x120Yuv444] = new VideoMode(160, 120, Formats.Yuv444);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode320x240Yuv422] = new VideoMode(320, 240, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode640x480Yuv411] = new VideoMode(640, 480, Formats.Yuv411);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode640x480Yuv422] = new VideoMode(640, 480, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode640x480Rgb] = new VideoMode(640, 480, Formats.Rgb);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode640x480Y8] = new VideoMode(640, 480, Formats.Grey8);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode640x480Y16] = new VideoMode(640, 480, Formats.Grey16);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode800x600Yuv422] = new VideoMode(800, 600, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode800x600Rgb] = new VideoMode(800, 600, Formats.Rgb);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode800x600Y8] = new VideoMode(800, 600, Formats.Grey8);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode800x600Y16] = new VideoMode(800, 600, Formats.Grey16);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1024x768Yuv422] = new VideoMode(1024, 768, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1024x768Rgb] = new VideoMode(1024, 768, Formats.Rgb);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1024x768Y8] = new VideoMode(1024, 768, Formats.Grey8);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1024x768Y16] = new VideoMode(1024, 768, Formats.Grey16);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1280x960Yuv422] = new VideoMode(1280, 960, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1280x960Rgb] = new VideoMode(1280, 960, Formats.Rgb);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1280x960Y8] = new VideoMode(1280, 960, Formats.Grey8);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1280x960Y16] = new VideoMode(1280, 960, Formats.Grey16);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1600x1200Yuv422] = new VideoMode(1600, 1200, Formats.Yuv422);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1600x1200Rgb] = new VideoMode(1600, 1200, Formats.Rgb);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1600x1200Y8] = new VideoMode(1600, 1200, Formats.Grey8);
			modeMap[FlyCapture2Managed.VideoMode.VideoMode1600x1200Y16] = new VideoMode(1600, 1200, Formats.Grey16);
		}
	}
}
