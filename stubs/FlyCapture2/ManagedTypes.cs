// STAND-IN: the managed data classes of FlyCapture2Managed (Point Grey's FlyCapture2 .NET wrapper) that are missing from
// the FlyCapture2Managed folder, with the fields that Translate.cs and VideoLib.FlyCapture read and write. They are classes because Translate.ToMgd fills the
// instance it is handed.
namespace FlyCapture2Managed
{
	/// <summary>
	/// Field-only data classes with no methods or checks, holding camera, image, file-option,
	/// strobe, trigger and configuration values; EmbeddedImageInfo creates each of its property
	/// objects at construction, so its fields start out non-null and can be filled in place, and
	/// CameraProperty is given its type when it is constructed.
	/// </summary>
	public class FC2Version
	{
		public uint major;
		public uint minor;
		public uint type;
		public uint build;
	}

	public class SystemInfo
	{
		public OSType osType;
		public string osDescription;
		public ByteOrder byteOrder;
		public uint systemMemorySize;
		public string cpuDescription;
		public uint numCpuCores;
		public string driverList;
		public string libraryList;
		public string gpuDescription;
		public uint screenWidth;
		public uint screenHeight;
	}

	public class Jpg2Option
	{
		public uint quality;
	}

	public class JpegOption
	{
		public bool progressive;
		public uint quality;
	}

	public class TiffOption
	{
		public enum CompressionMethod { None = 1, PackBits, Deflate, AdobeDeflate, Ccittfax3, Ccittfax4, Lzw, Jpeg }

		public CompressionMethod compression;
	}

	public class PgmOption
	{
		public bool binaryFile;
	}

	public class PpmOption
	{
		public bool binaryFile;
	}

	public class PngOption
	{
		public bool interlaced;
		public uint compressionLevel;
	}

	public class EmbeddedImageInfo
	{
		public EmbeddedImageInfoProperty timestamp = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty gain = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty shutter = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty brightness = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty exposure = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty whiteBalance = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty frameCounter = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty strobePattern = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty GPIOPinState = new EmbeddedImageInfoProperty();
		public EmbeddedImageInfoProperty ROIPosition = new EmbeddedImageInfoProperty();
	}

	public class EmbeddedImageInfoProperty
	{
		public bool available;
		public bool onOff;
	}

	public class LutData
	{
		public bool supported;
		public bool enabled;
		public uint numBanks;
		public uint numChannels;
		public uint inputBitDepth;
		public uint outputBitDepth;
		public uint numEntries;
	}

	public class ImageMetadata
	{
		public uint embeddedTimeStamp;
		public uint embeddedGain;
		public uint embeddedShutter;
		public uint embeddedBrightness;
		public uint embeddedExposure;
		public uint embeddedWhiteBalance;
		public uint embeddedFrameCounter;
		public uint embeddedStrobePattern;
		public uint embeddedGPIOPinState;
		public uint embeddedROIPosition;
	}

	public class CameraInfo
	{
		public uint serialNumber;
		public InterfaceType interfaceType;
		public bool isColorCamera;
		public string modelName;
		public string vendorName;
		public string sensorInfo;
		public string sensorResolution;
		public string driverName;
		public string firmwareVersion;
		public string firmwareBuildTime;
		public uint iidcVersion;
		public BusSpeed maximumBusSpeed;
		public BayerTileFormat bayerTileFormat;
	}

	public class ConfigROM
	{
		public uint nodeVendorId;
		public uint chipIdHi;
		public uint chipIdLo;
		public uint unitSpecId;
		public uint unitSWVer;
		public uint unitSubSWVer;
		public uint vendorUniqueInfo0;
		public uint vendorUniqueInfo1;
		public uint vendorUniqueInfo2;
		public uint vendorUniqueInfo3;
		public string keyword;
	}

	public class TimeStamp
	{
		public long seconds;
		public uint microSeconds;
		public uint cycleSeconds;
		public uint cycleCount;
		public uint cycleOffset;
	}

	public class Format7PacketInfo
	{
		public uint recommendedBytesPerPacket;
		public uint maxBytesPerPacket;
		public uint unitBytesPerPacket;
	}

	public class Format7Info
	{
		public Mode mode;
		public uint maxWidth;
		public uint maxHeight;
		public uint offsetHStepSize;
		public uint offsetVStepSize;
		public uint imageHStepSize;
		public uint imageVStepSize;
		public uint pixelFormatBitField;
		public uint packetSize;
		public uint minPacketSize;
		public uint maxPacketSize;
		public float percentage;
	}

	public class Format7ImageSettings
	{
		public Mode mode;
		public uint offsetX;
		public uint offsetY;
		public uint width;
		public uint height;
		public PixelFormat pixelFormat;
	}

	public class StrobeControl
	{
		public uint source;
		public bool onOff;
		public uint polarity;
		public float delay;
		public float duration;
	}

	public class StrobeInfo
	{
		public uint source;
		public bool present;
		public bool readOutSupported;
		public bool onOffSupported;
		public bool polaritySupported;
		public float minValue;
		public float maxValue;
	}

	public class TriggerMode
	{
		public bool onOff;
		public uint polarity;
		public uint source;
		public uint mode;
		public uint parameter;
	}

	public class TriggerModeInfo
	{
		public bool present;
		public bool readOutSupported;
		public bool onOffSupported;
		public bool polaritySupported;
		public bool valueReadable;
		public uint sourceMask;
		public bool softwareTriggerSupported;
		public uint modeMask;
	}

	public class CameraProperty
	{
		public CameraProperty(PropertyType type)
		{
			this.type = type;
		}

		public PropertyType type;
		public bool present;
		public bool absControl;
		public bool onePush;
		public bool onOff;
		public bool autoManualMode;
		public uint valueA;
		public uint valueB;
		public float absValue;
	}

	public class CameraPropertyInfo
	{
		public PropertyType type;
		public bool present;
		public bool autoSupported;
		public bool manualSupported;
		public bool onOffSupported;
		public bool onePushSupported;
		public bool absValSupported;
		public bool readOutSupported;
		public uint min;
		public uint max;
		public float absMin;
		public float absMax;
		public string units;
		public string unitAbbr;
	}

	public class FC2Config
	{
		public uint numBuffers;
		public uint numImageNotifications;
		public int grabTimeout;
		public GrabMode grabMode;
		public BusSpeed isochBusSpeed;
		public BusSpeed asyncBusSpeed;
		public BandwidthAllocation bandwidthAllocation;
	}

	public class AviOption
	{
		public float frameRate;
	}

	public class ManagedPGRGuid
	{
		public uint value0;
		public uint value1;
		public uint value2;
		public uint value3;
	}
}
