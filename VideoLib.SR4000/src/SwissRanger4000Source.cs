/*
 * Wraps an SR4000 range camera as a source node. Init opens a camera over USB and forces every
 * setting onto it. Each Process call re-sends settings only when a property setter has marked them
 * dirty, then acquires, walks the native image list and pushes 16-bit depth, amplitude and
 * confidence frames on named pins. When Coordinates is set, it also pushes a float X/Y/Z frame.
 * The camera handle in _srcam is shared by every method: null means closed, the open methods close
 * first, and both dispose paths end in Close.
 */
using System;
using System.Threading;

using VideoLib;
using VideoLib.Frames;

namespace VideoLib.SR4000
{
    public class SwissRanger4000Source : Node
    {
        #region Fields

        /// <summary>
        /// Null while no camera is open. Otherwise it points to a pointer-sized block that the open
        /// call fills, and every native call receives the dereferenced value, so it must never be
        /// dereferenced while null.
        /// </summary>
        private unsafe CMesaDevice** _srcam;
        private int _sequenceNumber;
        /// <summary>
        /// Set by every camera-setting setter and cleared only by ApplySettings once all values
        /// have been sent, so a Process call with unchanged settings makes no configuration calls.
        /// </summary>
        private bool _dirty;
        private AcquireMode _acquireMode;
        private float _integrationTime;
        private int _timeout;
        private bool _autoExposure;
        private float _aeMinIntegrationTime;
        private float _aeMaxIntegrationTime;
        private byte _aePercentOverPos;
        private byte _aeDesiredPos;

        #endregion Fields

        #region Constructors

        public SwissRanger4000Source()
        {
            unsafe
            {
                _srcam = null;
            }
            // If a setter or AddOutputPins throws, the finally block disposes the base node. It
            // calls the base directly because no camera is open yet, so Close would have nothing
            // to release.
            bool createSuccessful = false;
            try
            {
                SequenceNumber = 0;
                // These setters only store values and mark them dirty. Nothing reaches the camera
                // until Init opens it and calls ApplySettings. The default mode works out to 2048
                // | 16 | 1 = 2065.
                AcquireMode = AcquireMode.DenoiseAnf |
                              AcquireMode.ConvGray |
                              AcquireMode.CorFixPtrn;
                AutoExposure = true;
                IntegrationTime = 3.0f;
                Coordinates = false;
                Timeout = 1000; //ms
                // Bounds are given as raw camera settings and stored in milliseconds: raw 1 gives
                // 0.3 + 0.1 = 0.4 ms and raw 150 gives 15.3 ms. ApplySettings turns them back into
                // 1 and 150 with TimeFromMs.
                AEMinIntegrationTime = TimeToMs(1);
                AEMaxIntegrationTime = TimeToMs(150);
                AEPercentOverPos = 5;
                AEDesiredPos = 70;

                // These names must match the strings Process passes to PushFrame.
                AddOutputPins(new[] { "depth", "amplitude", "confidence", "coords" });

                createSuccessful = true;
            }
            finally
            {
                if (!createSuccessful)
                    base.Dispose(true);
            }
        }


        #endregion Constructors

        #region Private Methods

        private void OnDispose()
        {
            FinalDispose();
        }

        private void FinalDispose()
        {
            Close();
        }

        #endregion Private Methods

        #region Protected Methods

        public override void Init()
        {
            // The camera must be open first, because ApplySettings throws while _srcam is null.
            // Forcing the apply sends every setting to the new device, even if an earlier apply
            // had already cleared _dirty.
            OpenUSB();
            ApplySettings(force: true);
        }

        protected override void UpdateStatusImpl()
        {
            // Running, Ready, Finished and Stopped are left as they are; only other statuses reach
            // the base implementation.
            if (Status == NodeStatus.Running) return;
            if (Status == NodeStatus.Ready)
                return;
            if (Status == NodeStatus.Finished)
                return;
            if (Status == NodeStatus.Stopped)
                return;
            base.UpdateStatusImpl();
        }

        public override unsafe void Process()
        {
            // Settings changed between frames are sent before the acquisition, so this frame
            // already uses them. If the camera is closed, this throws when settings are dirty;
            // otherwise Acquire throws.
            ApplySettings();
            Acquire();

            ImgEntry* images;
            // The native call sets images to an entry list and returns its length. The loop reads
            // only the first count entries.
            int count = NativeMethods.SR_GetImageList(*_srcam, &images);
            for (int i = 0; i < count; i++)
            {
                // Only distance, amplitude and confidence entries map to pins. Any other image
                // type, and any entry whose data is not 16-bit unsigned, is skipped.
                string pin = images[i].imgType == ImageType.Distance ? "depth"
                           : images[i].imgType == ImageType.Amplitude ? "amplitude"
                           : images[i].imgType == ImageType.ConfMap ? "confidence" : null;
                if (pin == null || images[i].dataType != DataType.UShort)
                    continue;
                // Rows are taken as tightly packed 16-bit pixels, so the stride is width * 2; for
                // example, a width of 176 gives 352 bytes.
                var frame = new BitmapFrame(new IntPtr(images[i].data), images[i].width, images[i].width * 2, images[i].height, PixelFormat.Grey16);
                frame.SequenceNumber = SequenceNumber;
                PushFrame(pin, frame);
            }

            // Coordinates is not a camera mode, so toggling it needs no ApplySettings. The frame
            // size comes from the camera via Width and Height.
            if (Coordinates)
            {
                var coords = new BitmapFrame(Width, Height, PixelFormat.FloatRGB);
                coords.SequenceNumber = SequenceNumber;
                // Pinning keeps the managed buffer still while native code writes into it.
                fixed (byte* data = coords.Data)
                {
                    var x = (float*)data;
                    // FloatRGB holds three 4-byte floats per pixel. The X, Y and Z pointers start
                    // one float apart, and each steps 12 bytes, so the results land interleaved as
                    // X,Y,Z for each pixel.
                    NativeMethods.SR_CoordTrfFlt(*_srcam, x, x + 1, x + 2, 12, 12, 12);
                }
                PushFrame("coords", coords);
            }

            // The counter rises once per Process call, so every frame from one acquisition carries
            // the same sequence number.
            SequenceNumber++;
        }

        protected unsafe void Acquire()
        {
            if (_srcam == null)
                throw new Exception("Cannot acquire images without an open camera.");

            NativeMethods.SR_Acquire(*_srcam);
        }

        protected unsafe void Close()
        {
            if (_srcam != null)
            {
                // The native result is kept, and the handle block is freed and nulled before the
                // result is checked. Even when closing fails and throws, the instance ends up
                // closed and a second Close does nothing.
                var result = NativeMethods.SR_Close(*_srcam);
                NativeMethods.delete((void*)_srcam);
                _srcam = null;
                switch (result)
                {
                    // Zero is success; each other code becomes an exception after the handle is
                    // already released.
                    case 0:
                        break;
                    case 1:
                        throw new Exception("Tried to close wrong device.");
                    case 2:
                        throw new Exception("Cannot release interface.");
                    case 3:
                        throw new Exception("Cannot close device.");
                    default:
                        throw new Exception("Unknown error when closing device.");
                }
            }
        }

        protected unsafe void OpenDialog(int mode, HWND__* parent)
        {
            // Any open camera is closed first. On a zero (failed) result the new block is freed
            // and nulled again, so a failed open leaves the node closed rather than holding a
            // half-filled handle.
            Close();
            _srcam = (CMesaDevice**)NativeMethods.@new((uint)IntPtr.Size);

            if (0 == NativeMethods.SR_OpenDlg(_srcam, mode, parent))
            {
                NativeMethods.delete((void*)_srcam);
                _srcam = null;
                throw new Exception(
                    "Could not connect to any SwissRanger SR4000 camera using the dialog.");
            }
        }

        protected void OpenUSB()
        {
            OpenUSB(0);
        }

        protected unsafe void OpenUSB(uint serialNumber)
        {
            // Same sequence as OpenDialog: close, allocate the pointer-sized slot, open into it,
            // and undo the allocation when the result is zero.
            Close();
            _srcam = (CMesaDevice**)NativeMethods.@new((uint)IntPtr.Size);

            if (0 == NativeMethods.SR_OpenUSB(_srcam, serialNumber))
            {
                NativeMethods.delete((void*)_srcam);
                _srcam = null;
                throw new Exception(
                    "Could not connect to any SwissRanger SR4000 camera via USB.");
            }
        }

        protected void ApplySettings()
        {
            ApplySettings(force: false);
        }

        protected unsafe void ApplySettings(bool force)
        {
            // All settings are sent together, so one changed property re-sends the mode, exposure
            // and timeout.
            if (_dirty || force)
            {
                if (_srcam == null)
                    throw new Exception("Camera not initialised.");

                NativeMethods.SR_SetMode(*_srcam, (int)_acquireMode);

                // With auto exposure on, the millisecond bounds are turned into raw settings; for
                // example, 15.3 ms gives round(10 × 15.0) = 150. With it off, a fixed integration
                // time is sent instead; the default 3.0 ms gives round(10 × 2.7) = 27.
                if (AutoExposure)
                {
                    NativeMethods.SR_SetAutoExposure(*_srcam,
                                       TimeFromMs(AEMinIntegrationTime),
                                       TimeFromMs(AEMaxIntegrationTime),
                                       AEPercentOverPos,
                                       AEDesiredPos);
                }
                else
                {
                    NativeMethods.SR_SetAutoExposure(*_srcam,
                                       0xFF, 0, 0, 0);
                    NativeMethods.SR_SetIntegrationTime(*_srcam,
                                          TimeFromMs(_integrationTime));
                }

                NativeMethods.SR_SetTimeout(*_srcam, _timeout);

                // Reached only if none of the calls above throws, so a failed apply leaves _dirty
                // set and is retried on the next Process.
                _dirty = false;
            }
        }

        /// <summary>
        /// Both paths release the camera through Close. The finally blocks make sure base disposal
        /// still runs when Close throws on a bad result code.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    OnDispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    FinalDispose();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        #endregion Protected Methods

        #region Public Methods

        public void EnableMode(AcquireMode acquireMode)
        {
            // Both methods go through the AcquireMode property, so the change is marked dirty and
            // reaches the camera on the next ApplySettings.
            AcquireMode |= acquireMode;
        }

        public void DisableMode(AcquireMode acquireMode)
        {
            // With a combined value such as Triggered, every bit it contains is cleared, here both
            // trigger bits.
            AcquireMode &= (~acquireMode);
        }

        /// <summary>
        /// Converts milliseconds to a camera integration time setting.
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        public byte TimeFromMs(float milliseconds)
        {
            // Inverse of TimeToMs: raw = round(10 × (ms − 0.3)), clamped to 0..255. For example,
            // 3.0 ms gives 27, 0.1 ms gives −2 and so 0, and 30 ms gives 297 and so 255. The
            // usable range is therefore 0.3 ms to 25.8 ms.
            var rawFit = (float)(10.0 * (milliseconds - (double)0.3f));
            var clamped = Math.Max(0.0f, Math.Min(255.0f, rawFit));
            return (byte)Math.Round(clamped);
        }

        /// <summary>
        /// Converts a camera integration time setting to milliseconds.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public float TimeToMs(byte time)
        {
            // Each raw step is 0.1 ms above a 0.3 ms base; for example, raw 27 gives 3.0 ms.
            return (float)((double)0.3f + (double)0.1f * time);
        }

        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Returns −1 while no camera is open. Process uses this value, together with Height, to
        /// size the coordinate frame.
        /// </summary>
        public unsafe int Width
        {
            get
            {
                if (_srcam != null)
                    return (int)NativeMethods.SR_GetCols(*_srcam);
                return -1;
            }
        }

        public unsafe int Height
        {
            get
            {
                if (_srcam != null)
                    return (int)NativeMethods.SR_GetRows(*_srcam);
                return -1;
            }
        }

        public int SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            protected set { _sequenceNumber = value; }
        }

        /// <summary>
        /// This and the following settings setters only store the value and set _dirty; the camera
        /// sees the change on the next Process.
        /// </summary>
        public AcquireMode AcquireMode
        {
            get
            {
                return _acquireMode;
            }
            set
            {
                _acquireMode = value;
                _dirty = true;
            }
        }

        public float IntegrationTime
        {
            get
            {
                return _integrationTime;
            }
            set
            {
                _integrationTime = value;
                _dirty = true;
            }
        }

        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
                _dirty = true;
            }
        }

        public bool AutoExposure
        {
            get
            {
                return _autoExposure;
            }
            set
            {
                _autoExposure = value;
                _dirty = true;
            }
        }

        public float AEMinIntegrationTime
        {
            get { return _aeMinIntegrationTime; }
            set
            {
                _aeMinIntegrationTime = value;
                _dirty = true;
            }
        }

        public float AEMaxIntegrationTime
        {
            get { return _aeMaxIntegrationTime; }
            set
            {
                _aeMaxIntegrationTime = value;
                _dirty = true;
            }
        }

        public byte AEPercentOverPos
        {
            get { return _aePercentOverPos; }
            set
            {
                _aePercentOverPos = value;
                _dirty = true;
            }
        }

        public byte AEDesiredPos
        {
            get { return _aeDesiredPos; }
            set
            {
                _aeDesiredPos = value;
                _dirty = true;
            }
        }

        public bool ConfidenceMap
        {
            get
            {
                // True whenever the ConfMap bit is set in the current mode.
                return 0 < (int)(AcquireMode & AcquireMode.ConfMap);
            }
            set
            {
                if (value)
                    EnableMode(AcquireMode.ConfMap);
                else
                    DisableMode(AcquireMode.ConfMap);
            }
        }

        /// <summary>
        /// An auto-property with no dirty marking, because Process reads it directly on each call.
        /// </summary>
        public bool Coordinates { get; set; }

        public bool Triggered
        {
            get
            {
                // Triggered combines the hardware and software trigger bits, so this reads true if
                // either is set, and setting it true sets both.
                return 0 < (int)(AcquireMode & AcquireMode.Triggered);
            }
            set
            {
                if (value)
                    EnableMode(AcquireMode.Triggered);
                else
                    DisableMode(AcquireMode.Triggered);
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// These bit values are sent to the camera unchanged as an int through SR_SetMode. Triggered is
    /// 512 | 1024 = 1536.
    /// </summary>
    [Flags]
    public enum AcquireMode
    {
        Reserved0 = 1 << 6,
        Triggered = HwTrigger | SwTrigger,
        Undefined = 0,
        MedianCross = 1 << 12,
        DenoiseAnf = 1 << 11,
        SwTrigger = 1 << 10,
        HwTrigger = 1 << 9,
        ConfMap = 1 << 8,
        Reserved1 = 1 << 7,
        SwAnf = 1 << 5,
        ConvGray = 1 << 4,
        ToggleFrq = 1 << 3,
        Median = 1 << 2,
        CorFixPtrn = 1 << 0
    }

    /// <summary>
    /// Compared with the type of each native image entry; Process uses only Distance, Amplitude and
    /// ConfMap.
    /// </summary>
    public enum ImageType
    {
        Last = 10,
        Undefined = 9,
        ConfMap = 8,
        SumDiff = 7,
        Tap3 = 6,
        Tap2 = 5,
        Tap1 = 4,
        Tap0 = 3,
        Intensity = 2,
        Amplitude = 1,
        Distance = 0
    }

    /// <summary>
    /// Process pushes only entries of type UShort.
    /// </summary>
    public enum DataType
    {
        Double = 8,
        Char = 2,
        Float = 7,
        Int = 6,
        UInt = 5,
        Short = 4,
        UShort = 3,
        UChae = 1,
        None = 0
    }
}
