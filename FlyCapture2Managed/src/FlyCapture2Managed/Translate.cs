/*
 * Converts data between the managed wrapper types and the native FC2 types. Enums cross over by
 * plain numeric casts. Each struct is copied field by field at fixed byte offsets through pointer
 * arithmetic: ToMgd reads native memory and assigns the matching members of mgd, and ToNative
 * writes mgd's members into native memory the caller supplies. The hard-coded offsets must match
 * the native struct layout exactly, so a change on either side needs the numbers here updated too.
 * Strings are read as zero-terminated byte arrays and written through CopyString, which caps them
 * at UnitsLength bytes. Defining DEBUG keeps this file's Debug.Assert calls compiled.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FC2 = FlyCapture2;

namespace FlyCapture2Managed
{
	/// <summary>
	/// Static conversion helpers. ToMgd and ToNative overloads are chosen by the pointer and
	/// managed parameter types, so each native struct has at most one reader and one writer here.
	/// </summary>
	internal sealed class Translate : IDisposable
	{	
		/// <summary>
		/// Being private, the constructor stops code outside this class from creating an instance;
		/// every conversion is called statically.
		/// </summary>
		private Translate()
		{
		}

		#region Conversion Functions
		/// <summary>
		/// Each translate pair is a direct enum cast, so both enums must use the same numeric
		/// values for the same meaning. C# does not check enum casts: a native value with no named
		/// managed member, for example 7, comes through unchanged as (ByteOrder)7 rather than
		/// failing.
		/// </summary>
		unsafe internal static ByteOrder translate( FC2.ByteOrder byteOrder )
		{
			return (ByteOrder)byteOrder;
		}

		unsafe internal static FC2.ByteOrder translate( ByteOrder byteOrder )
		{
			return (FC2.ByteOrder)byteOrder;
		}

		unsafe internal static OSType translate( FC2.OSType osType )
		{
			return (OSType)osType;
		}

		unsafe internal static FC2.OSType translate( OSType osType )
		{
			return (FC2.OSType)osType;
		}

		/// <summary>
		/// Nested enums such as ImageStatistics.StatisticsChannel convert the same way; only the
		/// numeric value crosses, so the order of members on both sides must agree.
		/// </summary>
		unsafe internal static FC2.ImageStatistics.StatisticsChannel translate( StatisticsChannel channel )
		{
			return (FC2.ImageStatistics.StatisticsChannel)channel;
		}

		unsafe internal static StatisticsChannel translate( FC2.ImageStatistics.StatisticsChannel channel )
		{
			return (StatisticsChannel)channel;
		}

		unsafe internal static FC2.TIFFOption.CompressionMethod translate( TiffOption.CompressionMethod method )
		{
			return (FC2.TIFFOption.CompressionMethod)method;
		}

		unsafe internal static TiffOption.CompressionMethod translate( FC2.TIFFOption.CompressionMethod method )
		{
			return (TiffOption.CompressionMethod)method;
		}

		unsafe internal static FC2.ImageFileFormat translate( ImageFileFormat fileFmt )
		{
			return (FC2.ImageFileFormat)fileFmt;
		}

		unsafe internal static ImageFileFormat translate( FC2.ImageFileFormat fileFmt )
		{
			return (ImageFileFormat)fileFmt;
		}

		unsafe internal static FC2.ColorProcessingAlgorithm translate( ColorProcessingAlgorithm algorithm )
		{
			return (FC2.ColorProcessingAlgorithm)algorithm;
		}

		unsafe internal static ColorProcessingAlgorithm translate( FC2.ColorProcessingAlgorithm algorithm )
		{
			return (ColorProcessingAlgorithm)algorithm;
		}

		unsafe internal static FC2.BusSpeed translate( BusSpeed busSpeed )
		{
			return (FC2.BusSpeed)busSpeed;
		}

		unsafe internal static BusSpeed translate( FC2.BusSpeed busSpeed )
		{
			return (BusSpeed)busSpeed;
		}

		unsafe internal static FC2.Mode translate( Mode mode )
		{
			return (FC2.Mode)mode;
		}

		unsafe internal static Mode translate( FC2.Mode mode )
		{
			return (Mode)mode;
		}

		unsafe internal static FC2.BayerTileFormat translate( BayerTileFormat bayerFormat )
		{
			return (FC2.BayerTileFormat)bayerFormat;
		}

		unsafe internal static BayerTileFormat translate( FC2.BayerTileFormat bayerFormat )
		{
			return (BayerTileFormat)bayerFormat;
		}

		/// <summary>
		/// As with every translate overload, a combined or unknown value is carried over bit for
		/// bit, with no check or mapping.
		/// </summary>
		unsafe internal static FC2.PixelFormat translate( PixelFormat pixelFormat )
		{
			return (FC2.PixelFormat)pixelFormat;
		}

		unsafe internal static PixelFormat translate( FC2.PixelFormat pixelFormat )
		{
			return (PixelFormat)pixelFormat;
		}

		unsafe internal static FC2.VideoMode translate( VideoMode videoMode )
		{
			return (FC2.VideoMode)videoMode;
		}

		unsafe internal static VideoMode translate( FC2.VideoMode videoMode )
		{
			return (VideoMode)videoMode;
		}

		unsafe internal static FC2.FrameRate translate( FrameRate frmRate )
		{
			return (FC2.FrameRate)frmRate;
		}

		unsafe internal static FrameRate translate( FC2.FrameRate frmRate )
		{
			return (FrameRate)frmRate;
		}

		unsafe internal static FC2.PropertyType translate( PropertyType propertyType )
		{
			return (FC2.PropertyType)propertyType;
		}

		unsafe internal static PropertyType translate( FC2.PropertyType propertyType )
		{
			return (PropertyType)propertyType;
		}

		unsafe internal static FC2.InterfaceType translate( InterfaceType interfaceType )
		{
			return (FC2.InterfaceType)interfaceType;
		}

		unsafe internal static InterfaceType translate( FC2.InterfaceType interfaceType )
		{
			return (InterfaceType)interfaceType;
		}

		unsafe internal static FC2.BandwidthAllocation translate( BandwidthAllocation bandwidthAllocation )
		{
			return (FC2.BandwidthAllocation)bandwidthAllocation;
		}

		unsafe internal static BandwidthAllocation translate( FC2.BandwidthAllocation bandwidthAllocation )
		{
			return (BandwidthAllocation)bandwidthAllocation;
		}

		unsafe internal static FC2.GrabMode translate( GrabMode grabMode )
		{
			return (FC2.GrabMode)grabMode;
		}

		unsafe internal static GrabMode translate( FC2.GrabMode grabMode )
		{
			return (GrabMode)grabMode;
		}

		/// <summary>
		/// Error codes are cast like any other enum, so a native code missing from the managed
		/// ErrorType still arrives as its raw number.
		/// </summary>
		unsafe internal static FC2.ErrorType translate( ErrorType errorType )
		{
			return (FC2.ErrorType)errorType;
		}

		unsafe internal static ErrorType translate( FC2.ErrorType errorType )
		{
			return (ErrorType)errorType;
		}

		#endregion

		#region ToMgd structs

		/// <summary>
		/// Four consecutive 4-byte ints at offsets 0, 4, 8 and 12. Each is read as int and cast to
		/// uint, which keeps the bit pattern in the default unchecked context: a native 0xFFFFFFFF
		/// read as -1 becomes 4294967295.
		/// </summary>
		unsafe internal static void ToMgd( FC2.FC2Version* pNative, FC2Version mgd )
		{
			mgd.major			= (uint)(*(int*)((byte*)pNative + 0));
			mgd.minor			= (uint)(*(int*)((byte*)pNative + 4));
			mgd.type			= (uint)(*(int*)((byte*)pNative + 8));
			mgd.build			= (uint)(*(int*)((byte*)pNative + 12));
		}

		/// <summary>
		/// Strings are fixed 512-byte inline buffers, which sets the spacing of the offsets:
		/// osDescription starts at 4, so it ends at 516, where byteOrder begins. The next string
		/// starts at 524 and ends at 1036, where numCpuCores is. new string(sbyte*) stops at the
		/// first zero byte, so the rest of each buffer is ignored.
		/// </summary>
		unsafe internal static void ToMgd( FC2.SystemInfo* pNative, SystemInfo mgd )
		{
			mgd.osType = (OSType)(*(int*)((byte*)pNative + 0));
			mgd.osDescription = new string((sbyte*)((byte*)pNative + 4));
			mgd.byteOrder = (ByteOrder)(*(int*)((byte*)pNative + 516));
			mgd.systemMemorySize = (uint)(*(int*)((byte*)pNative + 520));
			mgd.cpuDescription = new string((sbyte*)((byte*)pNative + 524));
			mgd.numCpuCores = (uint)(*(int*)((byte*)pNative + 1036));
			mgd.driverList = new string((sbyte*)((byte*)pNative + 1040));
			mgd.libraryList = new string((sbyte*)((byte*)pNative + 1552));
			mgd.gpuDescription = new string((sbyte*)((byte*)pNative + 2064));
			mgd.screenWidth = (uint)(*(int*)((byte*)pNative + 2576));
			mgd.screenHeight = (uint)(*(int*)((byte*)pNative + 2580));
		}

		unsafe internal static void ToMgd( FC2.JPG2Option* pNative, Jpg2Option mgd )
		{
			Debug.Assert(false);
		}

		unsafe internal static void ToMgd( FC2.JPEGOption* pNative, JpegOption mgd )
		{
			Debug.Assert(false);
		}

		unsafe internal static void ToMgd( FC2.TIFFOption* pNative, TiffOption mgd )
		{
			Debug.Assert(false);
		}

		unsafe internal static void ToMgd( FC2.PGMOption* pNative, PgmOption mgd )
		{
			Debug.Assert(false);
		}

		unsafe internal static void ToMgd( FC2.PPMOption* pNative, PpmOption mgd )
		{
			Debug.Assert(false);
		}

		unsafe internal static void ToMgd( FC2.PNGOption* pNative, PngOption mgd )
		{
			Debug.Assert(false);
		}

		/// <summary>
		/// Ten properties, each stored as a pair of one-byte bools: available at 2k and onOff at
		/// 2k+1 for the k-th property, counting from 0. frameCounter is k = 6, so it uses bytes 12
		/// and 13. Each pair has the same layout that the EmbeddedImageInfoProperty overload reads.
		/// </summary>
		unsafe internal static void ToMgd( FC2.EmbeddedImageInfo* pNative, EmbeddedImageInfo mgd )
		{
			mgd.timestamp.available = (*(bool*)((byte*)pNative + 0));
			mgd.timestamp.onOff = (*(bool*)((byte*)pNative + 1));
			mgd.gain.available = (*(bool*)((byte*)pNative + 2));
			mgd.gain.onOff = (*(bool*)((byte*)pNative + 3));
			mgd.shutter.available = (*(bool*)((byte*)pNative + 4));
			mgd.shutter.onOff = (*(bool*)((byte*)pNative + 5));
			mgd.brightness.available = (*(bool*)((byte*)pNative + 6));
			mgd.brightness.onOff = (*(bool*)((byte*)pNative + 7));
			mgd.exposure.available = (*(bool*)((byte*)pNative + 8));
			mgd.exposure.onOff = (*(bool*)((byte*)pNative + 9));
			mgd.whiteBalance.available = (*(bool*)((byte*)pNative + 10));
			mgd.whiteBalance.onOff = (*(bool*)((byte*)pNative + 11));
			mgd.frameCounter.available = (*(bool*)((byte*)pNative + 12));
			mgd.frameCounter.onOff = (*(bool*)((byte*)pNative + 13));
			mgd.strobePattern.available = (*(bool*)((byte*)pNative + 14));
			mgd.strobePattern.onOff = (*(bool*)((byte*)pNative + 15));
			mgd.GPIOPinState.available = (*(bool*)((byte*)pNative + 16));
			mgd.GPIOPinState.onOff = (*(bool*)((byte*)pNative + 17));
			mgd.ROIPosition.available = (*(bool*)((byte*)pNative + 18));
			mgd.ROIPosition.onOff = (*(bool*)((byte*)pNative + 19));
		}

		/// <summary>
		/// Two one-byte bools with no padding between them; this is the same pair that the
		/// EmbeddedImageInfo overload reads once per property.
		/// </summary>
		unsafe internal static void ToMgd( FC2.EmbeddedImageInfoProperty* pNative, EmbeddedImageInfoProperty mgd )
		{
			mgd.available = (*(bool*)((byte*)pNative + 0));
			mgd.onOff = (*(bool*)((byte*)pNative + 1));
		}

		/// <summary>
		/// Two one-byte bools take bytes 0 and 1. Bytes 2 and 3 are alignment padding, so the first
		/// int is at 4 and the ints follow every 4 bytes up to 20.
		/// </summary>
		unsafe internal static void ToMgd( FC2.LUTData* pNative, LutData mgd )
		{
			mgd.supported = (*(bool*)((byte*)pNative + 0));
			mgd.enabled = (*(bool*)((byte*)pNative + 1));
			mgd.numBanks = (uint)(*(int*)((byte*)pNative + 4));
			mgd.numChannels = (uint)(*(int*)((byte*)pNative + 8));
			mgd.inputBitDepth = (uint)(*(int*)((byte*)pNative + 12));
			mgd.outputBitDepth = (uint)(*(int*)((byte*)pNative + 16));
			mgd.numEntries = (uint)(*(int*)((byte*)pNative + 20));
		}

		/// <summary>
		/// Ten 4-byte values back to back, from offset 0 to 36, each cast from int to uint.
		/// </summary>
		unsafe internal static void ToMgd( FC2.ImageMetadata* pNative, ImageMetadata mgd )
		{
			mgd.embeddedTimeStamp = (uint)(*(int*)((byte*)pNative + 0));
			mgd.embeddedGain = (uint)(*(int*)((byte*)pNative + 4));
			mgd.embeddedShutter = (uint)(*(int*)((byte*)pNative + 8));
			mgd.embeddedBrightness = (uint)(*(int*)((byte*)pNative + 12));
			mgd.embeddedExposure = (uint)(*(int*)((byte*)pNative + 16));
			mgd.embeddedWhiteBalance = (uint)(*(int*)((byte*)pNative + 20));
			mgd.embeddedFrameCounter = (uint)(*(int*)((byte*)pNative + 24));
			mgd.embeddedStrobePattern = (uint)(*(int*)((byte*)pNative + 28));
			mgd.embeddedGPIOPinState = (uint)(*(int*)((byte*)pNative + 32));
			mgd.embeddedROIPosition = (uint)(*(int*)((byte*)pNative + 36));
		}

		/// <summary>
		/// isColorCamera is a single byte at 8, so the first string buffer starts at the unaligned
		/// offset 9. Seven 512-byte strings follow: 9, 521, and so on to 3081. The last one ends at
		/// 3593, and the next int is rounded up to the 4-byte boundary at 3596.
		/// </summary>
		unsafe internal static void ToMgd( FC2.CameraInfo* pNative, CameraInfo mgd )
		{
			mgd.serialNumber = (uint)(*(int*)((byte*)pNative + 0));
			mgd.interfaceType = (InterfaceType)(*(int*)((byte*)pNative + 4));
			mgd.isColorCamera = (*(bool*)((byte*)pNative + 8));
			mgd.modelName = new string((sbyte*)((byte*)pNative + 9));
			mgd.vendorName = new string((sbyte*)((byte*)pNative + 521));
			mgd.sensorInfo = new string((sbyte*)((byte*)pNative + 1033));
			mgd.sensorResolution = new string((sbyte*)((byte*)pNative + 1545));
			mgd.driverName = new string((sbyte*)((byte*)pNative + 2057));
			mgd.firmwareVersion = new string((sbyte*)((byte*)pNative + 2569));
			mgd.firmwareBuildTime = new string((sbyte*)((byte*)pNative + 3081));
			mgd.iidcVersion = (uint)(*(int*)((byte*)pNative + 3596));
			mgd.maximumBusSpeed = (BusSpeed)(*(int*)((byte*)pNative + 3600));
			mgd.bayerTileFormat = (BayerTileFormat)(*(int*)((byte*)pNative + 3604));
		}

		/// <summary>
		/// Ten 4-byte ints fill offsets 0 to 39, and the keyword string starts right after them at
		/// 40.
		/// </summary>
		unsafe internal static void ToMgd( FC2.ConfigROM* pNative, ConfigROM mgd )
		{
			mgd.nodeVendorId = (uint)(*(int*)((byte*)pNative + 0));
			mgd.chipIdHi = (uint)(*(int*)((byte*)pNative + 4));
			mgd.chipIdLo = (uint)(*(int*)((byte*)pNative + 8));
			mgd.unitSpecId = (uint)(*(int*)((byte*)pNative + 12));
			mgd.unitSWVer = (uint)(*(int*)((byte*)pNative + 16));
			mgd.unitSubSWVer = (uint)(*(int*)((byte*)pNative + 20));
			mgd.vendorUniqueInfo0 = (uint)(*(int*)((byte*)pNative + 24));
			mgd.vendorUniqueInfo1 = (uint)(*(int*)((byte*)pNative + 28));
			mgd.vendorUniqueInfo2 = (uint)(*(int*)((byte*)pNative + 32));
			mgd.vendorUniqueInfo3 = (uint)(*(int*)((byte*)pNative + 36));
			mgd.keyword = new string((sbyte*)((byte*)pNative + 40));
		}

		/// <summary>
		/// seconds is an 8-byte long read as signed at offset 0. The four 4-byte fields after it
		/// begin at 8 and are cast to uint.
		/// </summary>
		unsafe internal static void ToMgd( FC2.TimeStamp* pNative, TimeStamp mgd )
		{
			mgd.seconds = (*(long*)((byte*)pNative + 0));
			mgd.microSeconds = (uint)(*(int*)((byte*)pNative + 8));
			mgd.cycleSeconds = (uint)(*(int*)((byte*)pNative + 12));
			mgd.cycleCount = (uint)(*(int*)((byte*)pNative + 16));
			mgd.cycleOffset = (uint)(*(int*)((byte*)pNative + 20));
		}

		unsafe internal static void ToMgd( FC2.Format7PacketInfo* pNative, Format7PacketInfo mgd )
		{
			mgd.recommendedBytesPerPacket = (uint)(*(int*)((byte*)pNative + 0));
			mgd.maxBytesPerPacket = (uint)(*(int*)((byte*)pNative + 4));
			mgd.unitBytesPerPacket = (uint)(*(int*)((byte*)pNative + 8));
		}

		/// <summary>
		/// Eleven ints at 0 to 40, then percentage as a 4-byte float at 44. The float is read by
		/// reinterpreting the bytes, not by converting from an int.
		/// </summary>
		unsafe internal static void ToMgd( FC2.Format7Info* pNative, Format7Info mgd )
		{
			mgd.mode = (Mode)(*(int*)((byte*)pNative + 0));
			mgd.maxWidth = (uint)(*(int*)((byte*)pNative + 4));
			mgd.maxHeight = (uint)(*(int*)((byte*)pNative + 8));
			mgd.offsetHStepSize = (uint)(*(int*)((byte*)pNative + 12));
			mgd.offsetVStepSize = (uint)(*(int*)((byte*)pNative + 16));
			mgd.imageHStepSize = (uint)(*(int*)((byte*)pNative + 20));
			mgd.imageVStepSize = (uint)(*(int*)((byte*)pNative + 24));
			mgd.pixelFormatBitField = (uint)(*(int*)((byte*)pNative + 28));
			mgd.packetSize = (uint)(*(int*)((byte*)pNative + 32));
			mgd.minPacketSize = (uint)(*(int*)((byte*)pNative + 36));
			mgd.maxPacketSize = (uint)(*(int*)((byte*)pNative + 40));
			mgd.percentage = (*(float*)((byte*)pNative + 44));
		}

		/// <summary>
		/// mode and pixelFormat are read as ints and cast to their enums, so unknown values pass
		/// through unchanged.
		/// </summary>
		unsafe internal static void ToMgd( FC2.Format7ImageSettings* pNative, Format7ImageSettings mgd )
		{
			mgd.mode = (Mode)(*(int*)((byte*)pNative + 0));
			mgd.offsetX = (uint)(*(int*)((byte*)pNative + 4));
			mgd.offsetY = (uint)(*(int*)((byte*)pNative + 8));
			mgd.width = (uint)(*(int*)((byte*)pNative + 12));
			mgd.height = (uint)(*(int*)((byte*)pNative + 16));
			mgd.pixelFormat = (PixelFormat)(*(int*)((byte*)pNative + 20));
		}

		/// <summary>
		/// onOff is one byte at 4. Bytes 5 to 7 are padding, so polarity sits at the aligned offset
		/// 8 and the two floats follow at 12 and 16.
		/// </summary>
		unsafe internal static void ToMgd( FC2.StrobeControl* pNative, StrobeControl mgd )
		{
			mgd.source = (uint)(*(int*)((byte*)pNative + 0));
			mgd.onOff = (*(bool*)((byte*)pNative + 4));
			mgd.polarity = (uint)(*(int*)((byte*)pNative + 8));
			mgd.delay = (*(float*)((byte*)pNative + 12));
			mgd.duration = (*(float*)((byte*)pNative + 16));
		}

		/// <summary>
		/// Four one-byte bools fill 4 to 7 exactly, so no padding comes before the floats at 8 and
		/// 12.
		/// </summary>
		unsafe internal static void ToMgd( FC2.StrobeInfo* pNative, StrobeInfo mgd )
		{
			mgd.source = (uint)(*(int*)((byte*)pNative + 0));
			mgd.present = (*(bool*)((byte*)pNative + 4));
			mgd.readOutSupported = (*(bool*)((byte*)pNative + 5));
			mgd.onOffSupported = (*(bool*)((byte*)pNative + 6));
			mgd.polaritySupported = (*(bool*)((byte*)pNative + 7));
			mgd.minValue = (*(float*)((byte*)pNative + 8));
			mgd.maxValue = (*(float*)((byte*)pNative + 12));
		}

		/// <summary>
		/// The leading bool at 0 is followed by 3 padding bytes, which puts the first int at 4.
		/// </summary>
		unsafe internal static void ToMgd( FC2.TriggerMode* pNative, TriggerMode mgd )
		{
			mgd.onOff = (*(bool*)((byte*)pNative + 0));
			mgd.polarity = (uint)(*(int*)((byte*)pNative + 4));
			mgd.source = (uint)(*(int*)((byte*)pNative + 8));
			mgd.mode = (uint)(*(int*)((byte*)pNative + 12));
			mgd.parameter = (uint)(*(int*)((byte*)pNative + 16));
		}

		/// <summary>
		/// Five bools fill 0 to 4, and padding puts sourceMask at 8. softwareTriggerSupported is
		/// another lone bool at 12, padded so that modeMask lands at 16.
		/// </summary>
		unsafe internal static void ToMgd( FC2.TriggerModeInfo* pNative, TriggerModeInfo mgd )
		{
			mgd.present = (*(bool*)((byte*)pNative + 0));
			mgd.readOutSupported = (*(bool*)((byte*)pNative + 1));
			mgd.onOffSupported = (*(bool*)((byte*)pNative + 2));
			mgd.polaritySupported = (*(bool*)((byte*)pNative + 3));
			mgd.valueReadable = (*(bool*)((byte*)pNative + 4));
			mgd.sourceMask = (uint)(*(int*)((byte*)pNative + 8));
			mgd.softwareTriggerSupported = (*(bool*)((byte*)pNative + 12));
			mgd.modeMask = (uint)(*(int*)((byte*)pNative + 16));
		}

		/// <summary>
		/// type is at 0, then five bools fill bytes 4 to 8. Bytes 9 to 11 are padding, so valueA
		/// starts at 12 and absValue, a float, sits at 20.
		/// </summary>
		unsafe internal static void ToMgd( FC2.Property* pNative, CameraProperty mgd )
		{
			mgd.type = (PropertyType)(*(int*)((byte*)pNative + 0));
			mgd.present = (*(bool*)((byte*)pNative + 4));
			mgd.absControl = (*(bool*)((byte*)pNative + 5));
			mgd.onePush = (*(bool*)((byte*)pNative + 6));
			mgd.onOff = (*(bool*)((byte*)pNative + 7));
			mgd.autoManualMode = (*(bool*)((byte*)pNative + 8));
			mgd.valueA = (uint)(*(int*)((byte*)pNative + 12));
			mgd.valueB = (uint)(*(int*)((byte*)pNative + 16));
			mgd.absValue = (*(float*)((byte*)pNative + 20));
		}

		/// <summary>
		/// Seven bools fill 4 to 10, and min is aligned to 12. The units buffer runs from 28 to 539
		/// and unitAbbr starts at 540, the same 512-byte spacing that UnitsLength gives the writer.
		/// </summary>
		unsafe internal static void ToMgd( FC2.PropertyInfo* pNative, CameraPropertyInfo mgd )
		{
			mgd.type = (PropertyType)(*(int*)((byte*)pNative + 0));
			mgd.present = (*(bool*)((byte*)pNative + 4));
			mgd.autoSupported = (*(bool*)((byte*)pNative + 5));
			mgd.manualSupported = (*(bool*)((byte*)pNative + 6));
			mgd.onOffSupported = (*(bool*)((byte*)pNative + 7));
			mgd.onePushSupported = (*(bool*)((byte*)pNative + 8));
			mgd.absValSupported = (*(bool*)((byte*)pNative + 9));
			mgd.readOutSupported = (*(bool*)((byte*)pNative + 10));
			mgd.min = (uint)(*(int*)((byte*)pNative + 12));
			mgd.max = (uint)(*(int*)((byte*)pNative + 16));
			mgd.absMin = (*(float*)((byte*)pNative + 20));
			mgd.absMax = (*(float*)((byte*)pNative + 24));
			mgd.units = new string((sbyte*)((byte*)pNative + 28));
			mgd.unitAbbr = new string((sbyte*)((byte*)pNative + 540));
		}

		/// <summary>
		/// grabTimeout is the one int here kept signed instead of cast to uint, so a negative
		/// native value stays negative.
		/// </summary>
		unsafe internal static void ToMgd( FC2.FC2Config* pNative, FC2Config mgd )
		{
			mgd.numBuffers = (uint)(*(int*)((byte*)pNative + 0));
			mgd.numImageNotifications = (uint)(*(int*)((byte*)pNative + 4));
			mgd.grabTimeout = (*(int*)((byte*)pNative + 8));
			mgd.grabMode = (GrabMode)(*(int*)((byte*)pNative + 12));
			mgd.isochBusSpeed = (BusSpeed)(*(int*)((byte*)pNative + 16));
			mgd.asyncBusSpeed = (BusSpeed)(*(int*)((byte*)pNative + 20));
			mgd.bandwidthAllocation = (BandwidthAllocation)(*(int*)((byte*)pNative + 24));
		}

		#endregion

		#region ToNative structs

		/// <summary>
		/// Each ToNative writes only the offsets it lists into memory the caller owns. Padding
		/// bytes and any fields not listed keep whatever the buffer held before, so the caller
		/// decides how the buffer starts out.
		/// </summary>
		unsafe internal static void ToNative( AviOption mgd, FC2.AVIOption* pNative )
		{
			*(float*)((byte*)pNative + 0) = mgd.frameRate;
		}

		/// <summary>
		/// quality is cast from uint to int by bit pattern, so values above int.MaxValue are stored
		/// as negative ints with the same bits.
		/// </summary>
		unsafe internal static void ToNative( Jpg2Option mgd, FC2.JPG2Option* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.quality);
		}

		/// <summary>
		/// progressive is one byte at 0, and quality is written at the aligned offset 4, which
		/// leaves bytes 1 to 3 untouched.
		/// </summary>
		unsafe internal static void ToNative( JpegOption mgd, FC2.JPEGOption* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.progressive;
			*(int*)((byte*)pNative + 4) = (int)(mgd.quality);
		}

		/// <summary>
		/// The compression enum is stored as its numeric value in a 4-byte int.
		/// </summary>
		unsafe internal static void ToNative( TiffOption mgd, FC2.TIFFOption* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.compression);
		}

		/// <summary>
		/// A single bool at offset 0 is the only byte this overload writes.
		/// </summary>
		unsafe internal static void ToNative( PgmOption mgd, FC2.PGMOption* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.binaryFile;
		}

		/// <summary>
		/// This is laid out exactly like the PGM option: one bool at offset 0.
		/// </summary>
		unsafe internal static void ToNative( PpmOption mgd, FC2.PPMOption* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.binaryFile;
		}

		/// <summary>
		/// interlaced is one byte at 0, and compressionLevel is written as an int at 4.
		/// </summary>
		unsafe internal static void ToNative( PngOption mgd, FC2.PNGOption* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.interlaced;
			*(int*)((byte*)pNative + 4) = (int)(mgd.compressionLevel);
		}

		/// <summary>
		/// This mirrors the matching ToMgd overload byte for byte, with available at 2k and onOff
		/// at 2k+1, so a value read and then written back keeps every pair's position.
		/// </summary>
		unsafe internal static void ToNative( EmbeddedImageInfo mgd, FC2.EmbeddedImageInfo* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.timestamp.available;
			*(bool*)((byte*)pNative + 1) = mgd.timestamp.onOff;
			*(bool*)((byte*)pNative + 2) = mgd.gain.available;
			*(bool*)((byte*)pNative + 3) = mgd.gain.onOff;
			*(bool*)((byte*)pNative + 4) = mgd.shutter.available;
			*(bool*)((byte*)pNative + 5) = mgd.shutter.onOff;
			*(bool*)((byte*)pNative + 6) = mgd.brightness.available;
			*(bool*)((byte*)pNative + 7) = mgd.brightness.onOff;
			*(bool*)((byte*)pNative + 8) = mgd.exposure.available;
			*(bool*)((byte*)pNative + 9) = mgd.exposure.onOff;
			*(bool*)((byte*)pNative + 10) = mgd.whiteBalance.available;
			*(bool*)((byte*)pNative + 11) = mgd.whiteBalance.onOff;
			*(bool*)((byte*)pNative + 12) = mgd.frameCounter.available;
			*(bool*)((byte*)pNative + 13) = mgd.frameCounter.onOff;
			*(bool*)((byte*)pNative + 14) = mgd.strobePattern.available;
			*(bool*)((byte*)pNative + 15) = mgd.strobePattern.onOff;
			*(bool*)((byte*)pNative + 16) = mgd.GPIOPinState.available;
			*(bool*)((byte*)pNative + 17) = mgd.GPIOPinState.onOff;
			*(bool*)((byte*)pNative + 18) = mgd.ROIPosition.available;
			*(bool*)((byte*)pNative + 19) = mgd.ROIPosition.onOff;
		}

		/// <summary>
		/// Writes the two-byte pair that makes up each entry of EmbeddedImageInfo.
		/// </summary>
		unsafe internal static void ToNative( EmbeddedImageInfoProperty mgd, FC2.EmbeddedImageInfoProperty* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.available;
			*(bool*)((byte*)pNative + 1) = mgd.onOff;
		}

		/// <summary>
		/// Bytes 2 and 3 are skipped, matching the padding that ToMgd ignores.
		/// </summary>
		unsafe internal static void ToNative( LutData mgd, FC2.LUTData* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.supported;
			*(bool*)((byte*)pNative + 1) = mgd.enabled;
			*(int*)((byte*)pNative + 4) = (int)(mgd.numBanks);
			*(int*)((byte*)pNative + 8) = (int)(mgd.numChannels);
			*(int*)((byte*)pNative + 12) = (int)(mgd.inputBitDepth);
			*(int*)((byte*)pNative + 16) = (int)(mgd.outputBitDepth);
			*(int*)((byte*)pNative + 20) = (int)(mgd.numEntries);
		}

		/// <summary>
		/// Ten uint fields written as ints to offsets 0 through 36.
		/// </summary>
		unsafe internal static void ToNative( ImageMetadata mgd, FC2.ImageMetadata* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.embeddedTimeStamp);
			*(int*)((byte*)pNative + 4) = (int)(mgd.embeddedGain);
			*(int*)((byte*)pNative + 8) = (int)(mgd.embeddedShutter);
			*(int*)((byte*)pNative + 12) = (int)(mgd.embeddedBrightness);
			*(int*)((byte*)pNative + 16) = (int)(mgd.embeddedExposure);
			*(int*)((byte*)pNative + 20) = (int)(mgd.embeddedWhiteBalance);
			*(int*)((byte*)pNative + 24) = (int)(mgd.embeddedFrameCounter);
			*(int*)((byte*)pNative + 28) = (int)(mgd.embeddedStrobePattern);
			*(int*)((byte*)pNative + 32) = (int)(mgd.embeddedGPIOPinState);
			*(int*)((byte*)pNative + 36) = (int)(mgd.embeddedROIPosition);
		}

		unsafe internal static void ToNative( CameraInfo mgd, FC2.CameraInfo* pNative )
		{
			Debug.Assert(false);
			*(bool*)((byte*)pNative + 8) = mgd.isColorCamera;
		}

		unsafe internal static void ToNative( ConfigROM mgd, FC2.ConfigROM* pNative )
		{
			Debug.Assert(false);
			*(int*)((byte*)pNative + 8) = (int)(mgd.chipIdLo);
		}

		/// <summary>
		/// seconds is written as a full 8-byte long, and the uint fields follow as 4-byte ints from
		/// offset 8.
		/// </summary>
		unsafe internal static void ToNative( TimeStamp mgd, FC2.TimeStamp* pNative )
		{
			*(long*)((byte*)pNative + 0) = mgd.seconds;
			*(int*)((byte*)pNative + 8) = (int)(mgd.microSeconds);
			*(int*)((byte*)pNative + 12) = (int)(mgd.cycleSeconds);
			*(int*)((byte*)pNative + 16) = (int)(mgd.cycleCount);
			*(int*)((byte*)pNative + 20) = (int)(mgd.cycleOffset);
		}

		/// <summary>
		/// Three consecutive 4-byte ints at 0, 4 and 8.
		/// </summary>
		unsafe internal static void ToNative( Format7PacketInfo mgd, FC2.Format7PacketInfo* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.recommendedBytesPerPacket);
			*(int*)((byte*)pNative + 4) = (int)(mgd.maxBytesPerPacket);
			*(int*)((byte*)pNative + 8) = (int)(mgd.unitBytesPerPacket);
		}

		/// <summary>
		/// The same offsets as the matching ToMgd. percentage is written as raw float bytes at 44.
		/// </summary>
		unsafe internal static void ToNative( Format7Info mgd, FC2.Format7Info* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.mode);
			*(int*)((byte*)pNative + 4) = (int)(mgd.maxWidth);
			*(int*)((byte*)pNative + 8) = (int)(mgd.maxHeight);
			*(int*)((byte*)pNative + 12) = (int)(mgd.offsetHStepSize);
			*(int*)((byte*)pNative + 16) = (int)(mgd.offsetVStepSize);
			*(int*)((byte*)pNative + 20) = (int)(mgd.imageHStepSize);
			*(int*)((byte*)pNative + 24) = (int)(mgd.imageVStepSize);
			*(int*)((byte*)pNative + 28) = (int)(mgd.pixelFormatBitField);
			*(int*)((byte*)pNative + 32) = (int)(mgd.packetSize);
			*(int*)((byte*)pNative + 36) = (int)(mgd.minPacketSize);
			*(int*)((byte*)pNative + 40) = (int)(mgd.maxPacketSize);
			*(float*)((byte*)pNative + 44) = mgd.percentage;
		}

		/// <summary>
		/// The enums mode and pixelFormat are stored by numeric value at 0 and 20.
		/// </summary>
		unsafe internal static void ToNative( Format7ImageSettings mgd, FC2.Format7ImageSettings* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.mode);
			*(int*)((byte*)pNative + 4) = (int)(mgd.offsetX);
			*(int*)((byte*)pNative + 8) = (int)(mgd.offsetY);
			*(int*)((byte*)pNative + 12) = (int)(mgd.width);
			*(int*)((byte*)pNative + 16) = (int)(mgd.height);
			*(int*)((byte*)pNative + 20) = (int)(mgd.pixelFormat);
		}

		/// <summary>
		/// bytes 5 to 7 are left as they were. Only offset 4 receives the bool.
		/// </summary>
		unsafe internal static void ToNative( StrobeControl mgd, FC2.StrobeControl* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.source);
			*(bool*)((byte*)pNative + 4) = mgd.onOff;
			*(int*)((byte*)pNative + 8) = (int)(mgd.polarity);
			*(float*)((byte*)pNative + 12) = mgd.delay;
			*(float*)((byte*)pNative + 16) = mgd.duration;
		}

		/// <summary>
		/// The four bools at 4 to 7 are packed, then the two floats follow at 8 and 12.
		/// </summary>
		unsafe internal static void ToNative( StrobeInfo mgd, FC2.StrobeInfo* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.source);
			*(bool*)((byte*)pNative + 4) = mgd.present;
			*(bool*)((byte*)pNative + 5) = mgd.readOutSupported;
			*(bool*)((byte*)pNative + 6) = mgd.onOffSupported;
			*(bool*)((byte*)pNative + 7) = mgd.polaritySupported;
			*(float*)((byte*)pNative + 8) = mgd.minValue;
			*(float*)((byte*)pNative + 12) = mgd.maxValue;
		}

		/// <summary>
		/// The bool at 0 is written, the padding at 1 to 3 is skipped, and the ints follow at 4.
		/// </summary>
		unsafe internal static void ToNative( TriggerMode mgd, FC2.TriggerMode* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.onOff;
			*(int*)((byte*)pNative + 4) = (int)(mgd.polarity);
			*(int*)((byte*)pNative + 8) = (int)(mgd.source);
			*(int*)((byte*)pNative + 12) = (int)(mgd.mode);
			*(int*)((byte*)pNative + 16) = (int)(mgd.parameter);
		}

		/// <summary>
		/// Padding bytes 5 to 7 and 13 to 15 are not written.
		/// </summary>
		unsafe internal static void ToNative( TriggerModeInfo mgd, FC2.TriggerModeInfo* pNative )
		{
			*(bool*)((byte*)pNative + 0) = mgd.present;
			*(bool*)((byte*)pNative + 1) = mgd.readOutSupported;
			*(bool*)((byte*)pNative + 2) = mgd.onOffSupported;
			*(bool*)((byte*)pNative + 3) = mgd.polaritySupported;
			*(bool*)((byte*)pNative + 4) = mgd.valueReadable;
			*(int*)((byte*)pNative + 8) = (int)(mgd.sourceMask);
			*(bool*)((byte*)pNative + 12) = mgd.softwareTriggerSupported;
			*(int*)((byte*)pNative + 16) = (int)(mgd.modeMask);
		}

		/// <summary>
		/// autoManualMode is the last bool, at 8. valueA is written at the aligned offset 12.
		/// </summary>
		unsafe internal static void ToNative( CameraProperty mgd, FC2.Property* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.type);
			*(bool*)((byte*)pNative + 4) = mgd.present;
			*(bool*)((byte*)pNative + 5) = mgd.absControl;
			*(bool*)((byte*)pNative + 6) = mgd.onePush;
			*(bool*)((byte*)pNative + 7) = mgd.onOff;
			*(bool*)((byte*)pNative + 8) = mgd.autoManualMode;
			*(int*)((byte*)pNative + 12) = (int)(mgd.valueA);
			*(int*)((byte*)pNative + 16) = (int)(mgd.valueB);
			*(float*)((byte*)pNative + 20) = mgd.absValue;
		}

		/// <summary>
		/// The numeric fields use the same offsets as the matching ToMgd. The two strings are
		/// handled separately below.
		/// </summary>
		unsafe internal static void ToNative( CameraPropertyInfo mgd, FC2.PropertyInfo* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.type);
			*(bool*)((byte*)pNative + 4) = mgd.present;
			*(bool*)((byte*)pNative + 5) = mgd.autoSupported;
			*(bool*)((byte*)pNative + 6) = mgd.manualSupported;
			*(bool*)((byte*)pNative + 7) = mgd.onOffSupported;
			*(bool*)((byte*)pNative + 8) = mgd.onePushSupported;
			*(bool*)((byte*)pNative + 9) = mgd.absValSupported;
			*(bool*)((byte*)pNative + 10) = mgd.readOutSupported;
			*(int*)((byte*)pNative + 12) = (int)(mgd.min);
			*(int*)((byte*)pNative + 16) = (int)(mgd.max);
			*(float*)((byte*)pNative + 20) = mgd.absMin;
			*(float*)((byte*)pNative + 24) = mgd.absMax;
			// StringToHGlobalAnsi makes a zero-terminated ANSI copy in unmanaged memory, which
			// CopyString can walk byte by byte. That memory must be released with FreeHGlobal.
			sbyte* units = (sbyte*)(Marshal.StringToHGlobalAnsi(mgd.units).ToPointer());
			sbyte* unitAbbr = (sbyte*)(Marshal.StringToHGlobalAnsi(mgd.unitAbbr).ToPointer());
			// Each string is copied into its inline 512-byte buffer at 28 or 540. Text longer than
			// 511 bytes is cut off: a 600-byte string keeps bytes 0 to 510, and byte 511 becomes
			// the terminator.
			CopyString((sbyte*)((byte*)pNative + 28), UnitsLength, units);
			CopyString((sbyte*)((byte*)pNative + 540), UnitsLength, unitAbbr);
			// The two frees must follow both copies, because CopyString reads from these buffers.
			Marshal.FreeHGlobal(new IntPtr(units));
			Marshal.FreeHGlobal(new IntPtr(unitAbbr));
		}

		unsafe internal static void ToNative( FC2Config mgd, FC2.FC2Config* pNative )
		{
			*(int*)((byte*)pNative + 0) = (int)(mgd.numBuffers);
			*(int*)((byte*)pNative + 4) = (int)(mgd.numImageNotifications);
			*(int*)((byte*)pNative + 8) = mgd.grabTimeout;
			*(int*)((byte*)pNative + 12) = (int)(mgd.grabMode);
			*(int*)((byte*)pNative + 16) = (int)(mgd.isochBusSpeed);
			*(int*)((byte*)pNative + 20) = (int)(mgd.asyncBusSpeed);
			*(int*)((byte*)pNative + 24) = (int)(mgd.bandwidthAllocation);
		}

		/// <summary>
		/// The capacity of each inline string buffer in the native property info. It matches the
		/// 512-byte gap between the units offset (28) and the unitAbbr offset (540).
		/// </summary>
		private const int UnitsLength = 512;

		/// <summary>
		/// Copies a zero-terminated byte string into dest, writing at most size bytes counting the
		/// terminator, so dest must hold at least size bytes and size must be at least 1. A null
		/// source gives an empty string. Bytes after the written terminator are not cleared.
		/// </summary>
		unsafe private static void CopyString( sbyte* dest, int size, sbyte* source )
		{
			// i is declared outside the loop because, once the loop ends, it marks where the
			// terminator goes.
			int i = 0;
			if ( source != null )
			{
				// The loop stops at the source's own zero or at size - 1, which leaves one byte
				// for the terminator. For example, with size 512 and source "dB", it copies 'd'
				// and 'B' and stops with i = 2.
				for ( ; i < size - 1 && source[i] != 0; i++ )
					dest[i] = source[i];
			}
			// This always runs, even for a null or empty source, so dest is zero-terminated in
			// every case. In the "dB" example it writes dest[2] = 0.
			dest[i] = 0;
		}

		#endregion

		#region Dispose

		protected void Dispose( bool disposing )
		{
		}

		public void Dispose()
		{
			// Dispose of the managed and unmanaged resources
			Dispose( true );
			// Tell the GC that the Finalize process no longer needs
			// to be run for this object.
			GC.SuppressFinalize( this );
		}
		#endregion
	}
}
