// STAND-IN for MESA Imaging's libMesaSR (the SwissRanger SR_* C API that VideoLib.SR4000 was linked against), which
// cannot be had here. It simulates one SR4000 on USB: 176x144 distance, amplitude and confidence images of a striped
// plane that tilts and moves back and forth in front of the camera, computed for each frame and paced by the
// integration time. Only the members that VideoLib.SR4000 calls are here.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using VideoLib.SR4000;

/// <summary>Camera handle (SRCAM). Its address is a GCHandle to the simulated device.</summary>
internal struct CMesaDevice
{
}

/// <summary>Win32 window handle type.</summary>
public struct HWND__
{
}

/// <summary>One image of the list that SR_GetImageList hands out.</summary>
internal unsafe struct ImgEntry
{
	public ImageType imgType;
	public DataType dataType;
	public void* data;
	public ushort width;
	public ushort height;
}

internal static unsafe class NativeMethods
{
	private const uint SerialNumber = 4000001;

	private static Device opened;

	public static void* @new(uint size)
	{
		return Marshal.AllocHGlobal((int)size).ToPointer();
	}

	public static void delete(void* p)
	{
		Marshal.FreeHGlobal(new IntPtr(p));
	}

	public static int SR_OpenUSB(CMesaDevice** cam, uint serialNumber)
	{
		if (opened != null || (serialNumber != 0 && serialNumber != SerialNumber))
			return 0;
		opened = new Device();
		*cam = (CMesaDevice*)GCHandle.ToIntPtr(GCHandle.Alloc(opened)).ToPointer();
		return 1;
	}

	public static int SR_OpenDlg(CMesaDevice** cam, int mode, HWND__* parent)
	{
		// One camera is attached, so the selection dialog has only one choice.
		return SR_OpenUSB(cam, 0);
	}

	public static int SR_Close(CMesaDevice* cam)
	{
		var handle = GCHandle.FromIntPtr(new IntPtr(cam));
		if (handle.Target != opened)
			return 1;
		opened.Free();
		opened = null;
		handle.Free();
		return 0;
	}

	public static int SR_Acquire(CMesaDevice* cam)
	{
		return Get(cam).Acquire();
	}

	public static int SR_SetMode(CMesaDevice* cam, int mode)
	{
		Get(cam).Mode = (AcquireMode)mode;
		return 0;
	}

	public static int SR_SetAutoExposure(CMesaDevice* cam, byte minIntTime, byte maxIntTime, byte percentOverPos, byte desiredPos)
	{
		var dev = Get(cam);
		dev.AEMin = minIntTime;
		dev.AEMax = maxIntTime;
		dev.AEPercentOverPos = percentOverPos;
		dev.AEDesiredPos = desiredPos;
		return 0;
	}

	public static int SR_SetIntegrationTime(CMesaDevice* cam, byte intTime)
	{
		Get(cam).IntegrationTime = intTime;
		return 0;
	}

	public static void SR_SetTimeout(CMesaDevice* cam, int ms)
	{
		Get(cam).Timeout = ms;
	}

	public static uint SR_GetCols(CMesaDevice* cam)
	{
		Get(cam);
		return Device.Cols;
	}

	public static uint SR_GetRows(CMesaDevice* cam)
	{
		Get(cam);
		return Device.Rows;
	}

	/// <summary>Hands out the images of the last acquisition: distance, amplitude and, in ConfMap mode, confidence.</summary>
	public static int SR_GetImageList(CMesaDevice* cam, ImgEntry** imgEntryArray)
	{
		var dev = Get(cam);
		*imgEntryArray = dev.Entries;
		return (dev.Mode & AcquireMode.ConfMap) != 0 ? 3 : 2;
	}

	/// <summary>Turns the last distance image into X/Y/Z in metres (Z along the optical axis); pitches are in bytes.</summary>
	public static int SR_CoordTrfFlt(CMesaDevice* cam, float* x, float* y, float* z, int pitchX, int pitchY, int pitchZ)
	{
		var dev = Get(cam);
		var distance = (ushort*)dev.Entries[0].data;
		for (int v = 0, i = 0; v < Device.Rows; v++)
			for (int u = 0; u < Device.Cols; u++, i++)
			{
				double rx = (u + 0.5 - Device.Cols / 2) / Device.Focal, ry = (v + 0.5 - Device.Rows / 2) / Device.Focal;
				double d = distance[i] * Device.Range / 65535.0 / Math.Sqrt(rx * rx + ry * ry + 1);
				*(float*)((byte*)x + i * pitchX) = (float)(d * rx);
				*(float*)((byte*)y + i * pitchY) = (float)(d * ry);
				*(float*)((byte*)z + i * pitchZ) = (float)d;
			}
		return 0;
	}

	private static Device Get(CMesaDevice* cam)
	{
		var dev = cam == null ? null : GCHandle.FromIntPtr(new IntPtr(cam)).Target as Device;
		if (dev == null || dev != opened)
			throw new ArgumentException("Not an open SwissRanger camera.", "cam");
		return dev;
	}

	/// <summary>The simulated SR4000.</summary>
	private sealed class Device
	{
		public const int Cols = 176, Rows = 144;
		public const double Focal = 250.0;  // 10 mm lens over 40 um pixels
		public const double Range = 5.0;    // non-ambiguity range at 30 MHz: 0xFFFF

		public AcquireMode Mode = AcquireMode.DenoiseAnf | AcquireMode.ConvGray | AcquireMode.CorFixPtrn;
		public byte IntegrationTime = 27, AEMin = 0xFF, AEMax, AEPercentOverPos, AEDesiredPos;
		public int Timeout = 3000;
		public readonly ImgEntry* Entries;
		private readonly Stopwatch clock = Stopwatch.StartNew();

		public Device()
		{
			Entries = (ImgEntry*)Marshal.AllocHGlobal(3 * sizeof(ImgEntry)).ToPointer();
			var types = new[] { ImageType.Distance, ImageType.Amplitude, ImageType.ConfMap };
			for (int i = 0; i < 3; i++)
			{
				Entries[i].imgType = types[i];
				Entries[i].dataType = DataType.UShort;
				Entries[i].width = Cols;
				Entries[i].height = Rows;
				Entries[i].data = Marshal.AllocHGlobal(Cols * Rows * 2).ToPointer();
				for (int j = 0; j < Cols * Rows; j++)
					((ushort*)Entries[i].data)[j] = 0;
			}
		}

		public void Free()
		{
			for (int i = 0; i < 3; i++)
				Marshal.FreeHGlobal(new IntPtr(Entries[i].data));
			Marshal.FreeHGlobal(new IntPtr(Entries));
		}

		private static double Ms(byte time)
		{
			return 0.3 + 0.1 * time;
		}

		/// <summary>Takes one frame: four phase images of one integration time each, then read-out.</summary>
		public int Acquire()
		{
			double frameMs = 4 * Ms(IntegrationTime) + 7.0;
			if (frameMs > Timeout)
			{
				Thread.Sleep(Timeout);
				return -1;
			}
			Thread.Sleep(TimeSpan.FromMilliseconds(frameMs));

			double t = clock.Elapsed.TotalSeconds;
			double z0 = 1.5 + 0.5 * Math.Sin(t * Math.PI / 2), tilt = 0.3 * Math.Sin(t * Math.PI / 3);
			var distance = (ushort*)Entries[0].data;
			var amplitude = (ushort*)Entries[1].data;
			var confidence = (ushort*)Entries[2].data;
			var amplitudes = new double[Cols * Rows];
			for (int v = 0, i = 0; v < Rows; v++)
				for (int u = 0; u < Cols; u++, i++)
				{
					double rx = (u + 0.5 - Cols / 2) / Focal, ry = (v + 0.5 - Rows / 2) / Focal;
					// plane Z = z0 + tilt * X, hit along the ray (rx, ry, 1)
					double zz = z0 / (1 - tilt * rx), d = zz * Math.Sqrt(rx * rx + ry * ry + 1);
					double reflectivity = 0.55 + 0.45 * Math.Sin((zz * rx * 20 + t * 3) * Math.PI);
					double a = 9000.0 * reflectivity * Ms(IntegrationTime) / (d * d);
					if ((Mode & AcquireMode.ConvGray) != 0)
						a *= d * d / (1.5 * 1.5);
					amplitudes[i] = a;
					distance[i] = (ushort)Math.Min(65535.0, Math.Round(d / Range * 65535));
					amplitude[i] = (ushort)Math.Min(65535.0, Math.Round(a));
					confidence[i] = (ushort)(65535 * Math.Min(a, 65535) / (Math.Min(a, 65535) + 2000));
				}

			if (AEMin != 0xFF)
			{
				// auto exposure: AEPercentOverPos percent of the pixels should lie above AEDesiredPos percent of full scale
				Array.Sort(amplitudes);
				double above = amplitudes[(int)((amplitudes.Length - 1) * (1 - AEPercentOverPos / 100.0))];
				double want = Ms(IntegrationTime) * AEDesiredPos / 100.0 * 65535 / Math.Max(above, 1);
				IntegrationTime = (byte)Math.Max(AEMin, Math.Min(AEMax, Math.Round((want - 0.3) * 10)));
			}
			return 0;
		}
	}
}
