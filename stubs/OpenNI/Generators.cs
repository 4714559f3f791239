// STAND-IN for the OpenNI 1.x .NET wrapper's generators and map types (only the members VideoLib.OpenNI's KinectSource calls),
// simulating one Kinect. Every frame is computed from its timestamp: a wall 2.5 m away behind a box 1.2 m away that
// moves left and right, seen in colour (RGB, 3 bytes a pixel), as depth (16-bit millimetres) and as IR (16-bit).
using System;
using System.Runtime.InteropServices;

namespace OpenNI
{
    public struct MapOutputMode
    {
        public int XRes { get; set; }
        public int YRes { get; set; }
        public int FPS { get; set; }
    }

    public class MapMetaData
    {
        public int XRes { get; internal set; }
        public int YRes { get; internal set; }
    }

    public class ImageMetaData : MapMetaData { }
    public class DepthMetaData : MapMetaData { }
    public class IRMetaData : MapMetaData { }

    public abstract class MapGenerator
    {
        MapOutputMode mode;
        readonly int bytesPerPixel;
        protected IntPtr map = IntPtr.Zero;

        protected MapGenerator(Context context, int bytesPerPixel)
        {
            this.bytesPerPixel = bytesPerPixel;
            context.generators.Add(this);
        }

        /// <summary>
        /// Time (µs since StartGeneratingAll) of the frame in the map; 0 before the first update.
        /// </summary>
        public long Timestamp { get; private set; }

        public MapOutputMode MapOutputMode
        {
            get { return mode; }
            set
            {
                if (value.XRes <= 0 || value.YRes <= 0 || value.FPS <= 0)
                    throw new ArgumentException(string.Format("Unsupported map output mode {0}x{1} at {2} fps.", value.XRes, value.YRes, value.FPS));
                Free();
                mode = value;
                map = Marshal.AllocHGlobal(mode.XRes * mode.YRes * bytesPerPixel);
                Timestamp = 0;
            }
        }

        long Period
        {
            get { return 1000000L / mode.FPS; }
        }

        internal long NextTimestamp
        {
            get { return (Timestamp / Period + 1) * Period; }
        }

        /// <summary>
        /// Takes the latest frame due at time now (µs), if it is newer than the one in the map.
        /// </summary>
        internal void Update(long now)
        {
            long timestamp = now / Period * Period;
            if (timestamp <= Timestamp || map == IntPtr.Zero)
                return;
            Timestamp = timestamp;
            unsafe
            {
                Fill((byte*)map, mode.XRes, mode.YRes, BoxLeft(timestamp / 1e6));
            }
        }

        internal void Free()
        {
            if (map != IntPtr.Zero)
                Marshal.FreeHGlobal(map);
            map = IntPtr.Zero;
        }

        protected T MetaData<T>() where T : MapMetaData, new()
        {
            return new T() { XRes = mode.XRes, YRes = mode.YRes };
        }

        // The box is a quarter of the width wide and spans the middle half of the height; its left edge (as a
        // fraction of the width) swings over 0.05 ... 0.7 once every four seconds.
        static double BoxLeft(double seconds)
        {
            return 0.375 + 0.325 * Math.Sin(seconds * Math.PI / 2);
        }

        protected static bool InBox(int x, int y, int width, int height, double boxLeft)
        {
            double u = (double)x / width, v = (double)y / height;
            return u >= boxLeft && u < boxLeft + 0.25 && v >= 0.25 && v < 0.75;
        }

        protected static ushort DepthAt(int x, int y, int width, int height, double boxLeft)
        {
            return (ushort)(InBox(x, y, width, height, boxLeft) ? 1200 : 2500);
        }

        protected abstract unsafe void Fill(byte* map, int width, int height, double boxLeft);
    }

    public class ImageGenerator : MapGenerator
    {
        public ImageGenerator(Context context) : base(context, 3) { }

        public IntPtr ImageMapPtr
        {
            get { return map; }
        }

        public ImageMetaData GetMetaData()
        {
            return MetaData<ImageMetaData>();
        }

        // RGB: a red box in front of a wall shaded red to the right and green downwards.
        protected override unsafe void Fill(byte* map, int width, int height, double boxLeft)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++, map += 3)
                {
                    bool box = InBox(x, y, width, height, boxLeft);
                    map[0] = box ? (byte)220 : (byte)(255 * x / width);
                    map[1] = box ? (byte)40 : (byte)(255 * y / height);
                    map[2] = box ? (byte)30 : (byte)128;
                }
        }
    }

    public class DepthGenerator : MapGenerator
    {
        public DepthGenerator(Context context) : base(context, 2) { }

        public IntPtr DepthMapPtr
        {
            get { return map; }
        }

        public DepthMetaData GetMetaData()
        {
            return MetaData<DepthMetaData>();
        }

        // Depth in millimetres.
        protected override unsafe void Fill(byte* map, int width, int height, double boxLeft)
        {
            ushort* depth = (ushort*)map;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    *depth++ = DepthAt(x, y, width, height, boxLeft);
        }
    }

    public class IRGenerator : MapGenerator
    {
        public IRGenerator(Context context) : base(context, 2) { }

        public IntPtr IRMapPtr
        {
            get { return map; }
        }

        public IRMetaData GetMetaData()
        {
            return MetaData<IRMetaData>();
        }

        // Reflected projector light: falls off with the square of the depth, over a speckle pattern.
        protected override unsafe void Fill(byte* map, int width, int height, double boxLeft)
        {
            ushort* ir = (ushort*)map;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    double metres = DepthAt(x, y, width, height, boxLeft) / 1000.0;
                    double speckle = ((x * 7 + y * 13) % 5) / 4.0;
                    *ir++ = (ushort)(30 * (0.5 + 0.5 * speckle) / (metres * metres));
                }
        }
    }
}
