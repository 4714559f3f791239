// STAND-IN for the native FlyCapture2 C++ library (Point Grey's camera SDK) underneath FlyCapture2Managed's
// wrapper, which cannot be had here. It holds only the native types and the NativeMethods functions that FlyCapture2Managed's files use:
// structs with the sizes that Translate.cs reads and writes at raw offsets, enums that are cast 1:1 to and from the
// managed enums of the same name (so they need no members of their own), and the image, statistics and dialog objects
// of the simulated camera in stubs/FlyCapture2/SimulatedCamera.cs.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mgd = FlyCapture2Managed;

namespace FlyCapture2
{
	internal enum ByteOrder { }
	internal enum OSType { }
	internal enum ImageFileFormat { }
	internal enum ColorProcessingAlgorithm { }
	internal enum BusSpeed { }
	internal enum Mode { }
	internal enum BayerTileFormat { }
	internal enum PixelFormat { }
	internal enum VideoMode { }
	internal enum FrameRate { }
	internal enum PropertyType { }
	internal enum InterfaceType { }
	internal enum BandwidthAllocation { }
	internal enum GrabMode { }
	internal enum ErrorType { }

	[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct FC2Version { }
	[StructLayout(LayoutKind.Sequential, Size = 2584)] internal struct SystemInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct JPG2Option { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct JPEGOption { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct TIFFOption { internal enum CompressionMethod { } }
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PGMOption { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PPMOption { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PNGOption { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct AVIOption { }
	[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct EmbeddedImageInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 2)] internal struct EmbeddedImageInfoProperty { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LUTData { }
	[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct ImageMetadata { }
	[StructLayout(LayoutKind.Sequential, Size = 3608)] internal struct CameraInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 552)] internal struct ConfigROM { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct TimeStamp { }
	[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Format7PacketInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct Format7Info { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct Format7ImageSettings { }
	[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct StrobeControl { }
	[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct StrobeInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct TriggerMode { }
	[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct TriggerModeInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct Property { }
	[StructLayout(LayoutKind.Sequential, Size = 1052)] internal struct PropertyInfo { }
	[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct FC2Config { }

	internal struct BusManager { }

	internal struct AVIRecorder { }

	internal struct CameraSelectionDlg { }

	/// <summary>A connected camera: what the control dialog shows of it.</summary>
	internal struct Camera
	{
		public uint serialNumber;
		public bool connected;
	}

	/// <summary>An image buffer: rows of stride bytes in pixelFormat (a FlyCapture2Managed.PixelFormat value).</summary>
	internal unsafe struct Image
	{
		public byte* pData;
		public uint rows, cols, stride, dataSize;
		public PixelFormat pixelFormat;
	}

	/// <summary>Statistics of one image, per channel (Grey, Red, Green, Blue, Hue, Saturation, Lightness).</summary>
	internal unsafe struct ImageStatistics
	{
		internal enum StatisticsChannel { }

		public const int Channels = 7, Bins = 360;
		public fixed uint rangeMin[Channels], rangeMax[Channels], pixelValueMin[Channels], pixelValueMax[Channels], numPixelValues[Channels];
		public fixed float mean[Channels];
		public fixed int histogram[Channels * Bins];
	}

	/// <summary>The camera control dialog: a window titled after the camera it is connected to.</summary>
	internal struct CameraControlDlg
	{
		public IntPtr form;
	}

	internal static unsafe class NativeMethods
	{
		public static void* @new(uint size)
		{
			var p = (byte*)Marshal.AllocHGlobal((int)size);
			for (uint i = 0; i < size; i++)
				p[i] = 0;
			return p;
		}

		public static void delete(void* p)
		{
			Marshal.FreeHGlobal(new IntPtr(p));
		}

		public static void _AsgError(Error* t, Error* that)
		{
			*t = *that;
		}

		public static void _DtorError(Error* t)
		{
		}

		public static uint _utilDetermineBitsPerPixel(PixelFormat format)
		{
			switch ((Mgd.PixelFormat)format)
			{
				case Mgd.PixelFormat.PixelFormatMono8:
				case Mgd.PixelFormat.PixelFormatRaw8: return 8;
				case Mgd.PixelFormat.PixelFormatMono12:
				case Mgd.PixelFormat.PixelFormatRaw12:
				case Mgd.PixelFormat.PixelFormat411Yuv8: return 12;
				case Mgd.PixelFormat.PixelFormatMono16:
				case Mgd.PixelFormat.PixelFormatSignedMono16:
				case Mgd.PixelFormat.PixelFormatRaw16:
				case Mgd.PixelFormat.PixelFormat422Yuv8: return 16;
				case Mgd.PixelFormat.PixelFormat444Yuv8:
				case Mgd.PixelFormat.PixelFormatRgb8:
				case Mgd.PixelFormat.PixelFormatBgr: return 24;
				case Mgd.PixelFormat.PixelFormatRgbu:
				case Mgd.PixelFormat.PixelFormatBgru: return 32;
				case Mgd.PixelFormat.PixelFormatRgb16:
				case Mgd.PixelFormat.PixelFormatSignedRgb16: return 48;
				default: return 0;
			}
		}

		/// <summary>The simulated camera hands out ready-made colour (no Bayer tiles), so no demosaicing is needed.</summary>
		public static ColorProcessingAlgorithm _libGetDefaultColorProcessing()
		{
			return (ColorProcessingAlgorithm)Mgd.ColorProcessingAlgorithm.NoColorProcessing;
		}

		/// <summary>Convert's only target format.</summary>
		public static PixelFormat _libGetDefaultOutputPixelFormat()
		{
			return (PixelFormat)Mgd.PixelFormat.PixelFormatBgr;
		}

		private static Form ControlForm(CameraControlDlg* dlg)
		{
			if (dlg->form == IntPtr.Zero)
				dlg->form = GCHandle.ToIntPtr(GCHandle.Alloc(new Form { Text = "Camera Control: not connected", Width = 320, Height = 120 }));
			return (Form)GCHandle.FromIntPtr(dlg->form).Target;
		}

		public static void _CameraControlDlgConnect(CameraControlDlg* dlg, Camera* camera)
		{
			ControlForm(dlg).Text = camera->connected ? "Camera Control: Flea " + camera->serialNumber : "Camera Control: not connected";
		}

		public static void _CameraControlDlgDisconnect(CameraControlDlg* dlg)
		{
			ControlForm(dlg).Text = "Camera Control: not connected";
		}

		public static void _CameraControlDlgShow(CameraControlDlg* dlg)
		{
			ControlForm(dlg).Show();
		}

		public static void _CameraControlDlgHide(CameraControlDlg* dlg)
		{
			ControlForm(dlg).Hide();
		}

		public static bool _CameraControlDlgIsVisible(CameraControlDlg* dlg)
		{
			return ControlForm(dlg).Visible;
		}

		public static void _DtorCameraControlDlg(CameraControlDlg* dlg)
		{
			if (dlg->form == IntPtr.Zero)
				return;
			var handle = GCHandle.FromIntPtr(dlg->form);
			((Form)handle.Target).Dispose();
			handle.Free();
			dlg->form = IntPtr.Zero;
		}

		public static void _DtorCameraSelectionDlg(CameraSelectionDlg* dlg)
		{
		}
	}
}
