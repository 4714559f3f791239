/*
 * Defining DEBUG here keeps every Debug.Assert call in this file compiled in, whatever the build
 * configuration. Managed wrapper classes each hold a raw pointer to a native object and pass calls
 * and that pointer through to NativeMethods. Objects move between the layers as pointers, GUIDs
 * are copied field by field, and camera image callbacks come back from native code and are wrapped
 * in ManagedImage before reaching user code. The dialog classes tear down their native object by
 * running its destructor and then freeing its memory. The enums give the managed side the numeric
 * codes that are cast to and from native values.
 */
#define DEBUG

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using FlyCapture2;

namespace FlyCapture2
{
	/// <summary>
	/// The struct has no managed fields, so Size = 12 alone fixes its footprint; it is only ever
	/// handled through pointers passed to the native assign and destroy calls.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct Error
	{
		public unsafe static void Assign(Error* t, Error* that)
		{
			NativeMethods._AsgError(t, that);
		}

		public unsafe static void Destroy(Error* t)
		{
			NativeMethods._DtorError(t);
		}
	}
}
namespace FlyCapture2Managed
{
	public partial class ManagedImageStatistics : IDisposable
	{
		private unsafe ImageStatistics* m_pImageStats;

		/// <summary>
		/// Fills every output by calling the five per-quantity getters one after another for the
		/// same channel; the histogram array is passed straight through, so the caller must
		/// allocate it before the call.
		/// </summary>
		public unsafe void GetStatistics(StatisticsChannel channel, ref uint rangeMin, ref uint rangeMax, ref uint pixelValueMin, ref uint pixelValueMax, ref uint numPixelValues, ref float mean, int[] histogram)
		{
			GetRange(channel, ref rangeMin, ref rangeMax);
			GetPixelValueRange(channel, ref pixelValueMin, ref pixelValueMax);
			GetNumPixelValues(channel, ref numPixelValues);
			GetMean(channel, ref mean);
			GetHistogram(channel, histogram);
		}

		/// <summary>
		/// Returns the stored pointer itself, so the result points at the same native object this
		/// instance holds rather than at a copy.
		/// </summary>
		internal unsafe ImageStatistics* GetNativeImageStatistics()
		{
			return m_pImageStats;
		}

		/// <summary>
		/// SuppressFinalize stops the finalizer from running a second cleanup after an explicit
		/// Dispose; the same pattern is used by every Dispose() below.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class ManagedImage : IDisposable
	{
		private unsafe Image* m_pImage;

		/// <summary>
		/// The cast keeps the numeric value, so the result depends on the managed PixelFormat
		/// values lining up with the native ones.
		/// </summary>
		public static uint DetermineBitsPerPixel(PixelFormat format)
		{
			return NativeMethods._utilDetermineBitsPerPixel((FlyCapture2.PixelFormat)format);
		}

		/// <summary>
		/// Any value the native call returns passes through the cast unchanged, even one that is
		/// not a declared ColorProcessingAlgorithm member.
		/// </summary>
		public static ColorProcessingAlgorithm defaultColorProcessingAlgorithm => (ColorProcessingAlgorithm)NativeMethods._libGetDefaultColorProcessing();

		public static PixelFormat defaultOutputPixelFormat => (PixelFormat)NativeMethods._libGetDefaultOutputPixelFormat();

		/// <summary>
		/// Gives public callers an untyped view of the same pointer that GetNativeImage returns
		/// typed for internal use.
		/// </summary>
		public unsafe void* GetRawNativeImagePointer()
		{
			return m_pImage;
		}

		/// <summary>
		/// A null pointer means this wrapper currently has no native image behind it.
		/// </summary>
		internal unsafe bool IsNativeImageValid()
		{
			return m_pImage != null;
		}

		internal unsafe Image* GetNativeImage()
		{
			return m_pImage;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class ManagedAVIRecorder : IDisposable
	{
		private unsafe AVIRecorder* m_pAVIRecorder;

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class ManagedBusManager : IDisposable
	{
		private unsafe BusManager* m_pBusMgr;

		/// <summary>
		/// Keeping the delegate in a field keeps it reachable; a delegate handed to native code as
		/// a function pointer must not be garbage collected while native code may still call it.
		/// </summary>
		private EnumCallback m_hCallbackDelegate;

		/// <summary>
		/// Copies the four 32-bit words in order; pgrGuid must point to 16 writable bytes.
		/// </summary>
		internal unsafe static void convertToNativeGuid(ManagedPGRGuid mgdPGRGuid, PGRGuid* pgrGuid)
		{
			pgrGuid->value0 = mgdPGRGuid.value0;
			pgrGuid->value1 = mgdPGRGuid.value1;
			pgrGuid->value2 = mgdPGRGuid.value2;
			pgrGuid->value3 = mgdPGRGuid.value3;
		}

		/// <summary>
		/// Writes into the passed object rather than returning a new one, so the caller sees the
		/// values only through that same reference.
		/// </summary>
		internal unsafe static void convertToManagedGuid(PGRGuid* pgrGuid, ManagedPGRGuid mgdPGRGuid)
		{
			mgdPGRGuid.value0 = pgrGuid->value0;
			mgdPGRGuid.value1 = pgrGuid->value1;
			mgdPGRGuid.value2 = pgrGuid->value2;
			mgdPGRGuid.value3 = pgrGuid->value3;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
namespace FlyCapture2
{
	/// <summary>
	/// Four uint fields of 4 bytes each give exactly the declared 16 bytes with no padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct PGRGuid
	{
		public uint value0;

		public uint value1;

		public uint value2;

		public uint value3;

		public unsafe static void Assign(PGRGuid* t, PGRGuid* that)
		{
			t->value0 = that->value0;
			t->value1 = that->value1;
			t->value2 = that->value2;
			t->value3 = that->value3;
		}
	}
}
namespace FlyCapture2Managed
{
	public partial class ManagedCamera : IDisposable
	{
		private unsafe Camera* m_pNativeCam;

		/// <summary>
		/// The user's handler, which OnNativeCallback invokes for each image.
		/// </summary>
		private ImageEventCallback m_externalDelegate;

		/// <summary>
		/// The delegate handed to native code, held here so it stays alive as long as this camera
		/// object.
		/// </summary>
		private ImageCallbackDelegate m_internalDelegate;

		/// <summary>
		/// Shorthand for the three-argument overload with enforceRetrieveAfter set to false.
		/// </summary>
		public void WriteRegister(uint address, uint value)
		{
			WriteRegister(address, value, enforceRetrieveAfter: false);
		}

		public void SetProperty(CameraProperty camProperty)
		{
			SetProperty(camProperty, bOverridePropertyActionValue: false);
		}

		public unsafe void SetGPIOPinDirection(uint pin, uint direction)
		{
			Debug.Assert(m_pNativeCam != null);
			SetGPIOPinDirection(pin, direction, readRegisterAfter: false);
		}

		internal unsafe Camera* GetNativeCamera()
		{
			Debug.Assert(m_pNativeCam != null);
			return m_pNativeCam;
		}

		/// <summary>
		/// Each native image gets a new ManagedImage wrapper and is forwarded on the thread that
		/// native code calls from; if no external delegate is set, invoking the null delegate
		/// throws NullReferenceException inside the callback.
		/// </summary>
		private unsafe void OnNativeCallback(Image* pImage, void* pCallbackData)
		{
			m_externalDelegate(new ManagedImage(pImage));
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
namespace FlyCapture2Managed.Gui
{
	public partial class CameraControlDialog : IDisposable
	{
		private unsafe CameraControlDlg* m_pCamControlGui;

		/// <summary>
		/// The destructor runs before the memory is freed; reversing these two calls would run the
		/// destructor on freed memory.
		/// </summary>
		private unsafe void DestroyDialog()
		{
			Debug.Assert(m_pCamControlGui != null);
			if (m_pCamControlGui != null)
			{
				NativeMethods._DtorCameraControlDlg(m_pCamControlGui);
				NativeMethods.delete(m_pCamControlGui);
			}
		}

		public unsafe void Connect(ManagedCamera camera)
		{
			Debug.Assert(m_pCamControlGui != null);
			NativeMethods._CameraControlDlgConnect(m_pCamControlGui, camera.GetNativeCamera());
		}

		public unsafe void Disconnect()
		{
			Debug.Assert(m_pCamControlGui != null);
			NativeMethods._CameraControlDlgDisconnect(m_pCamControlGui);
		}

		public unsafe void Show()
		{
			Debug.Assert(m_pCamControlGui != null);
			NativeMethods._CameraControlDlgShow(m_pCamControlGui);
		}

		public unsafe void Hide()
		{
			Debug.Assert(m_pCamControlGui != null);
			NativeMethods._CameraControlDlgHide(m_pCamControlGui);
		}

		public unsafe bool IsVisible()
		{
			Debug.Assert(m_pCamControlGui != null);
			return NativeMethods._CameraControlDlgIsVisible(m_pCamControlGui);
		}

		/// <summary>
		/// Native cleanup happens only when disposing is true; setting the pointer to null
		/// afterwards makes a second Dispose skip the destroy and delete calls.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				Debug.Assert(m_pCamControlGui != null);
				if (m_pCamControlGui != null)
				{
					NativeMethods._DtorCameraControlDlg(m_pCamControlGui);
					NativeMethods.delete(m_pCamControlGui);
					m_pCamControlGui = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class CameraSelectionDialog : IDisposable
	{
		private readonly ArrayList m_selectedGuids;

		private unsafe CameraSelectionDlg* m_pCamSelectionGui;

		private unsafe void DestroyDialog()
		{
			Debug.Assert(m_pCamSelectionGui != null);
			if (m_pCamSelectionGui != null)
			{
				NativeMethods._DtorCameraSelectionDlg(m_pCamSelectionGui);
				NativeMethods.delete(m_pCamSelectionGui);
			}
		}

		/// <summary>
		/// An empty list gives an empty array; an element that is not a ManagedPGRGuid makes
		/// ToArray throw InvalidCastException.
		/// </summary>
		public ManagedPGRGuid[] GetSelectedCameraGuids()
		{
			return (ManagedPGRGuid[])m_selectedGuids.ToArray(typeof(ManagedPGRGuid));
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				Debug.Assert(m_pCamSelectionGui != null);
				if (m_pCamSelectionGui != null)
				{
					NativeMethods._DtorCameraSelectionDlg(m_pCamSelectionGui);
					NativeMethods.delete(m_pCamSelectionGui);
					m_pCamSelectionGui = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
namespace FlyCapture2Managed
{
	/// <summary>
	/// The private constructor stops callers from creating instances, and Release and Dispose(bool)
	/// do no work.
	/// </summary>
	public class ManagedUtilities : IDisposable
	{
		private ManagedUtilities()
		{
		}

		private void Release()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	public enum BandwidthAllocation
	{
		Unspecified = 3,
		Unsupported = 2,
		On = 1,
		Off = 0
	}
	public enum BayerTileFormat
	{
		None = 0,
		BGGR = 4,
		GBRG = 3,
		GRBG = 2,
		RGGB = 1
	}
	/// <summary>
	/// Unknown = -1 lies outside the 0 to 8 range that the other speeds use.
	/// </summary>
	public enum BusSpeed
	{
		Unknown = -1,
		Any = 8,
		Fastest = 7,
		S3200 = 6,
		S1600 = 5,
		S800 = 4,
		S480 = 3,
		S400 = 2,
		S200 = 1,
		S100 = 0
	}
	public enum ByteOrder
	{
		BigEndian = 1,
		LittleEndian = 0
	}
	public enum ColorProcessingAlgorithm
	{
		Rigorous = 5,
		EdgeSensing = 4,
		HQLinear = 3,
		NearestNeighbor = 2,
		NoColorProcessing = 1,
		Default = 0
	}
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void EnumCallback(IntPtr parameter);
	/// <summary>
	/// Timeout = 18 is declared out of order, filling the gap between NotSupported = 17 and
	/// BusMasterFailed = 19.
	/// </summary>
	public enum ErrorType
	{
		BufferTooSmall = 40,
		ImageLibraryFailure = 39,
		ImageConversionFailed = 38,
		IsochBandwidthExceeded = 37,
		IsochSyncFailed = 36,
		IsochStopFailed = 35,
		IsochRetrieveBufferFailed = 34,
		IsochStartFailed = 33,
		IsochNotStarted = 32,
		IsochAlreadyStarted = 31,
		IsochFailed = 30,
		WriteRegisterFailed = 29,
		ReadRegisterFailed = 28,
		RegisterFailed = 27,
		PropertyNotPresent = 26,
		PropertyFailed = 25,
		TriggerFailed = 24,
		StrobeFailed = 23,
		IidcFailed = 22,
		LutFailed = 21,
		InvalidGeneration = 20,
		BusMasterFailed = 19,
		NotSupported = 17,
		NotInFormat7 = 16,
		InvalidMode = 15,
		InvalidPacketSize = 14,
		FailedGuid = 13,
		NotFound = 12,
		LowLevelFailure = 11,
		MemoryAllocationFailed = 10,
		InvalidBuManager = 9,
		InvalidSettings = 8,
		InvalidParameter = 7,
		NotInitialized = 6,
		InitFailed = 5,
		NotConnected = 4,
		FailedBusMasterConnection = 3,
		NotImplemented = 2,
		Failed = 1,
		Ok = 0,
		Undefined = -1,
		Timeout = 18
	}
	/// <summary>
	/// NumberOfFrameRates = 9 equals the count of the members valued 0 to 8.
	/// </summary>
	public enum FrameRate
	{
		NumberOfFrameRates = 9,
		FrameRateFormat7 = 8,
		FrameRate240 = 7,
		FrameRate120 = 6,
		FrameRate60 = 5,
		FrameRate30 = 4,
		FrameRate15 = 3,
		FrameRate7_5 = 2,
		FrameRate3_75 = 1,
		FrameRate1_875 = 0
	}
	public enum GrabMode
	{
		Unspecified = 2,
		BufferFrames = 1,
		DropFrames = 0
	}
	/// <summary>
	/// Both members are negative sentinels; any other timeout is a plain non-negative number cast
	/// to this type.
	/// </summary>
	public enum GrabTimeout
	{
		Unspecified = -2,
		Infinite = -1
	}
	/// <summary>
	/// The signature matches OnNativeCallback, which is what lets that method be marshalled as a
	/// Cdecl function pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void ImageCallbackDelegate(Image* image, void* data);
	public delegate void ImageEventCallback(ManagedImage image);
	public enum ImageFileFormat
	{
		Raw = 7,
		Png = 6,
		Tiff = 5,
		Jpeg2000 = 4,
		Jpeg = 3,
		Bmp = 2,
		Ppm = 1,
		Pgm = 0,
		/// <summary>
		/// The -1 value asks for the format to be taken from the file name's extension rather than
		/// naming a fixed format.
		/// </summary>
		FromFileExtension = -1
	}
	public enum InterfaceType
	{
		Unknown = 3,
		GigE = 2,
		Usb2 = 1,
		Ieee1394 = 0
	}
	public enum ManagedCallbackType
	{
		Removal = 2,
		Arrival = 1,
		BusReset = 0
	}
	public enum Mode
	{
		/// <summary>
		/// NumberOfModes = 32 equals the count of Mode0 through Mode31.
		/// </summary>
		NumberOfModes = 32,
		Mode31 = 31,
		Mode30 = 30,
		Mode29 = 29,
		Mode28 = 28,
		Mode27 = 27,
		Mode26 = 26,
		Mode25 = 25,
		Mode24 = 24,
		Mode23 = 23,
		Mode22 = 22,
		Mode21 = 21,
		Mode20 = 20,
		Mode19 = 19,
		Mode18 = 18,
		Mode17 = 17,
		Mode16 = 16,
		Mode15 = 15,
		Mode14 = 14,
		Mode13 = 13,
		Mode12 = 12,
		Mode11 = 11,
		Mode10 = 10,
		Mode9 = 9,
		Mode8 = 8,
		Mode7 = 7,
		Mode6 = 6,
		Mode5 = 5,
		Mode4 = 4,
		Mode3 = 3,
		Mode2 = 2,
		Mode1 = 1,
		Mode0 = 0
	}
	public enum OSType
	{
		UnknownOS = 5,
		Mac = 4,
		LinuxX64 = 3,
		LinuxX86 = 2,
		WindowsX64 = 1,
		WindowsX86 = 0
	}
	/// <summary>
	/// PixelFormatRgb and PixelFormatRgb8 share the value 134217728, so converting that value back
	/// to a name may give either one; PixelFormatMono8 is int.MinValue.
	/// </summary>
	public enum PixelFormat
	{
		NumberOfPixelFormats = 15,
		PixelFormatRgbu = 1073741826,
		PixelFormatRgb = 134217728,
		PixelFormatBgru = 1073741832,
		PixelFormatBgr = -2147483640,
		PixelFormatRaw12 = 524288,
		PixelFormatMono12 = 1048576,
		PixelFormatRaw16 = 2097152,
		PixelFormatRaw8 = 4194304,
		PixelFormatSignedRgb16 = 8388608,
		PixelFormatSignedMono16 = 16777216,
		PixelFormatRgb16 = 33554432,
		PixelFormatMono16 = 67108864,
		PixelFormatRgb8 = 134217728,
		PixelFormat444Yuv8 = 268435456,
		PixelFormat422Yuv8 = 536870912,
		PixelFormat411Yuv8 = 1073741824,
		PixelFormatMono8 = -2147483648
	}
	public enum PropertyType
	{
		Unspecified = 18,
		Temperature = 17,
		FrameRate = 16,
		Gain = 13,
		Shutter = 12,
		Tilt = 11,
		Pan = 10,
		Zoom = 9,
		Focus = 8,
		Iris = 7,
		Gamma = 6,
		Saturation = 5,
		Hue = 4,
		WhiteBalance = 3,
		Sharpness = 2,
		AutoExposure = 1,
		Brightness = 0,
		TriggerDelay = 15,
		TriggerMode = 14
	}
	public enum StatisticsChannel
	{
		/// <summary>
		/// NumberOfStatisticsChannels = 7 equals the count of the channels valued 0 to 6.
		/// </summary>
		NumberOfStatisticsChannels = 7,
		Lightness = 6,
		Saturation = 5,
		Hue = 4,
		Blue = 3,
		Green = 2,
		Red = 1,
		Grey = 0
	}
	public enum VideoMode
	{
		/// <summary>
		/// NumberOfVideoModes = 24 equals the count of the modes valued 0 to 23, VideoModeFormat7
		/// included.
		/// </summary>
		NumberOfVideoModes = 24,
		VideoModeFormat7 = 23,
		VideoMode1600x1200Y16 = 22,
		VideoMode1600x1200Y8 = 21,
		VideoMode1600x1200Rgb = 20,
		VideoMode1600x1200Yuv422 = 19,
		VideoMode1280x960Y16 = 18,
		VideoMode1280x960Y8 = 17,
		VideoMode1280x960Rgb = 16,
		VideoMode1280x960Yuv422 = 15,
		VideoMode1024x768Y16 = 14,
		VideoMode1024x768Y8 = 13,
		VideoMode1024x768Rgb = 12,
		VideoMode1024x768Yuv422 = 11,
		VideoMode800x600Y16 = 10,
		VideoMode800x600Y8 = 9,
		VideoMode800x600Rgb = 8,
		VideoMode800x600Yuv422 = 7,
		VideoMode640x480Y16 = 6,
		VideoMode640x480Y8 = 5,
		VideoMode640x480Rgb = 4,
		VideoMode640x480Yuv422 = 3,
		VideoMode640x480Yuv411 = 2,
		VideoMode320x240Yuv422 = 1,
		VideoMode160x120Yuv444 = 0
	}
}
