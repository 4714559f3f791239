/*
 * Wraps an OpenNI context as a pipeline node that captures image, depth and IR maps and pushes
 * them as BitmapFrame objects on named output pins. The constructor picks the streams and adds one
 * pin per chosen stream. Init creates the context and one generator per chosen stream, each with
 * its resolution and rate. Each Process call waits for new data, may skip frames until the depth
 * and image or IR timestamps line up, then pushes one frame per stream. Init must run before
 * Process, and Dispose releases the context.
 */
using VideoLib.Frames;
using OpenNI;

namespace VideoLib.OpenNI
{
    public class KinectSource : Node, System.IDisposable
    {
        /// <summary>
        /// Timestamp of the last image or IR frame accepted by the DropFrames matching in Process;
        /// a later frame must be newer than this to be considered.
        /// </summary>
        long lastFrameTimestamp;
        Context context;
        DepthGenerator depth;
        ImageGenerator image;
        IRGenerator ir;

        /// <summary>
        /// Stamped on every frame pushed in one Process call, so frames from the same call share a
        /// number.
        /// </summary>
        public int SequenceNumber { get; protected set; }
        public Streams Streams { get; protected set; }

        /// <summary>
        /// Each Capture property tests its own flag in Streams, so ImageAndDepth makes both
        /// CaptureImage and CaptureDepth true.
        /// </summary>
        public bool CaptureImage
        {
            get { return (Streams & Streams.Image) == Streams.Image; }
        }
        public bool CaptureDepth
        {
            get { return (Streams & Streams.Depth) == Streams.Depth; }
        }
        public bool CaptureIR
        {
            get { return (Streams & Streams.IR) == Streams.IR; }
        }

        public ImageModes ImageMode { get; set; }
        public DepthModes DepthMode { get; set; }
        public IRModes IRMode { get; set; }

        public SyncMode SyncMode { get; set; }

        public KinectSource()
            : this(Streams.ImageAndDepth)
        { }

        public KinectSource(Streams streams)
        {
            // Defaults are 640x480 at 30 fps for every stream, with DropFrames syncing. Init reads
            // the modes, so changes must be made before Init runs.
            ImageMode = ImageModes.VGA_30fps;
            DepthMode = DepthModes.VGA_30fps;
            IRMode = IRModes.VGA_30fps;
            SyncMode = SyncMode.DropFrames;
            SequenceNumber = 0;
            Streams = streams;

            // Pin names here must match the names Process passes to PushFrame.
            if (CaptureImage)
            {
                AddOutputPin("image");
            }
            if (CaptureDepth)
            {
                AddOutputPin("depth");
            }
            if (CaptureIR)
            {
                AddOutputPin("ir");
            }
        }

        public override void Process()
        {
            // The loop repeats only in DropFrames mode with depth plus image or IR; every other
            // setup leaves after a single wait.
            while (true)
            {
                // WaitAnd and Hardware wait until all generators have new data, while WaitAny and
                // DropFrames return as soon as any one has.
                if (SyncMode == SyncMode.WaitAnd || SyncMode == SyncMode.Hardware)
                {
                    context.WaitAndUpdateAll();
                }
                else
                {
                    context.WaitAnyUpdateAll();
                }

                if (SyncMode != SyncMode.DropFrames || !CaptureDepth || (!CaptureImage && !CaptureIR))
                {
                    break;
                }

                if (depth == null)
                {
                    throw new System.Exception("Depth generator not initialised.");
                }
                long timestamp = 0;
                float fps = 0;
                double diff;

                if (CaptureImage)
                {
                    if (image == null)
                    {
                        throw new System.Exception("Image generator not initialised.");
                    }
                    // A frame no newer than the last accepted one restarts the wait. When both
                    // image and IR are captured, the IR timestamp and rate replace the image ones.
                    if (image.Timestamp <= lastFrameTimestamp) continue;
                    timestamp = image.Timestamp;
                    fps = image.MapOutputMode.FPS;
                }
                if (CaptureIR)
                {
                    if (ir == null)
                    {
                        throw new System.Exception("IR generator not initialised.");
                    }
                    if (ir.Timestamp <= lastFrameTimestamp) continue;
                    timestamp = ir.Timestamp;
                    fps = ir.MapOutputMode.FPS;
                }

                // A 15 fps rate is replaced by 20/3, which widens the tolerance below from 0.5/15
                // ≈ 0.033 s to 0.075 s.
                if (fps == 15) fps = 20f / 3f;

                // OpenNI timestamps count microseconds, so dividing by 1e6 gives seconds. At 30
                // fps, an image at 1,010,000 and depth at 1,000,000 give 0.01 s, within 0.5/30 ≈
                // 0.0167 s, so the pair is accepted. A 20,000 gap is rejected, and the loop waits
                // again.
                diff = (timestamp - depth.Timestamp) / 1e6;
                if (System.Math.Abs(diff) <= 0.5 / fps)
                {
                    lastFrameTimestamp = timestamp;
                    break;
                }
            }

            if (CaptureImage)
            {
                if (image == null)
                {
                    throw new System.Exception("Image generator not initialised.");
                }
                ImageMetaData imageMetaData = image.GetMetaData();

                // Passes the generator's current map buffer. The row stride is 3 bytes per RGB24
                // pixel, for example 1920 bytes for a 640-wide map.
                BitmapFrame imageFrame = new BitmapFrame(
                    image.ImageMapPtr,
                    imageMetaData.XRes,
                    3 * imageMetaData.XRes,
                    imageMetaData.YRes,
                    VideoLib.Frames.PixelFormat.RGB24)
                {
                    SequenceNumber = SequenceNumber
                };

                PushFrame("image", imageFrame);
            }

            if (CaptureDepth)
            {
                if (depth == null)
                {
                    throw new System.Exception("Depth generator not initialised.");
                }
                DepthMetaData depthMetaData = depth.GetMetaData();

                // Depth and IR maps use 2 bytes per pixel, so a 640-wide map has a 1280-byte
                // stride.
                BitmapFrame depthFrame = new BitmapFrame(
                    depth.DepthMapPtr,
                    depthMetaData.XRes,
                    2 * depthMetaData.XRes,
                    depthMetaData.YRes,
                    VideoLib.Frames.PixelFormat.Grey16)
                {
                    SequenceNumber = SequenceNumber
                };

                PushFrame("depth", depthFrame);
            }

            if (CaptureIR)
            {
                if (ir == null)
                {
                    throw new System.Exception("IR generator not initialised.");
                }
                IRMetaData irMetaData = ir.GetMetaData();

                BitmapFrame irFrame = new BitmapFrame(
                    ir.IRMapPtr,
                    irMetaData.XRes,
                    2 * irMetaData.XRes,
                    irMetaData.YRes,
                    VideoLib.Frames.PixelFormat.Grey16)
                {
                    SequenceNumber = SequenceNumber
                };

                PushFrame("ir", irFrame);
            }

            // Bumped only after every pin has been pushed, so the next call's frames get a new
            // number.
            SequenceNumber++;
        }

        public override void Init()
        {
            // Each generator is created on this shared context and given a mode decoded from its
            // Modes bits. The mode enums share bit values with Modes, so the casts keep their
            // meaning. StartGeneratingAll comes last so that every generator is configured first.
            context = new Context();

            if (CaptureImage)
            {
                image = new ImageGenerator(context);
                MapOutputMode imageMode = new MapOutputMode();
                imageMode.XRes = GetWidth((Modes)ImageMode);
                imageMode.YRes = GetHeight((Modes)ImageMode);
                imageMode.FPS = GetFps((Modes)ImageMode);
                image.MapOutputMode = imageMode;
            }

            if (CaptureDepth)
            {
                depth = new DepthGenerator(context);
                MapOutputMode depthMode = new MapOutputMode();
                depthMode.XRes = GetWidth((Modes)DepthMode);
                depthMode.YRes = GetHeight((Modes)DepthMode);
                depthMode.FPS = GetFps((Modes)DepthMode);
                depth.MapOutputMode = depthMode;
            }

            if (CaptureIR)
            {
                ir = new IRGenerator(context);
                MapOutputMode irMode = new MapOutputMode();
                irMode.XRes = GetWidth((Modes)IRMode);
                irMode.YRes = GetHeight((Modes)IRMode);
                irMode.FPS = GetFps((Modes)IRMode);
                ir.MapOutputMode = irMode;
            }

            context.StartGeneratingAll();
        }

        /// <summary>
        /// Releasing the context and setting it to null makes a repeated call do nothing.
        /// </summary>
        protected void CleanUp()
        {
            if (context != null)
            {
                context.Release();
                context = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            CleanUp();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tests the resolution bits from smallest to largest and returns the first match, or 0
        /// when no resolution bit is set. For example, VGA_30fps has the VGA bit and yields 640.
        /// </summary>
        int GetWidth(Modes mode)
        {
            if ((mode & Modes.QVGA) == Modes.QVGA) return 320;
            if ((mode & Modes.VGA) == Modes.VGA) return 640;
            if ((mode & Modes.SXGA) == Modes.SXGA) return 1280;
            if ((mode & Modes.UXGA) == Modes.UXGA) return 1600;

            return 0;
        }

        int GetHeight(Modes mode)
        {
            if ((mode & Modes.QVGA) == Modes.QVGA) return 240;
            if ((mode & Modes.VGA) == Modes.VGA) return 480;
            if ((mode & Modes.SXGA) == Modes.SXGA) return 1024;
            if ((mode & Modes.UXGA) == Modes.UXGA) return 1200;

            return 0;
        }

        /// <summary>
        /// Uses the same first-match scheme for the rate bits: VGA_30fps yields 30, and a value
        /// with no rate bit yields 0.
        /// </summary>
        int GetFps(Modes mode)
        {
            if ((mode & Modes.Fps15) == Modes.Fps15) return 15;
            if ((mode & Modes.Fps25) == Modes.Fps25) return 25;
            if ((mode & Modes.Fps30) == Modes.Fps30) return 30;
            if ((mode & Modes.Fps60) == Modes.Fps60) return 60;

            return 0;
        }
    }
}
