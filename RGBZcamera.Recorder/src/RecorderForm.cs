/*
 * Hosts the recorder window and the capture pipeline behind it. Preview or Record starts
 * RecorderProgram.Start on a new thread. Start reads the Settings object edited in the property
 * grid and connects a Kinect source, or the Flea camera and the SR4000, on the shared Topology to on-screen displays and, when
 * recording, to per-stream file sinks in a new timestamped folder. Start then blocks in
 * scheduler.Join until the Stop button, on another thread, calls Stop, which halts the scheduler
 * and clears the topology; only then does Start dispose the source. RecorderProgram's static
 * fields carry the form, scheduler and topology between these threads, and two type converters
 * supply drop-down values for the property grid.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using RGBZcamera.Library.Config;
using VideoLib;
using VideoLib.Filters;
using VideoLib.FlyCapture;
using VideoLib.Frames;
using VideoLib.LibAv;
using VideoLib.OpenNI;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using VideoLib.Sources;
using VideoLib.SR4000;

namespace RGBZcamera.Recorder
{
    #region RecorderForm

    public partial class RecorderForm : Form
    {
        // Default settings
        protected Settings settings = new Settings();

        /// <summary>
        /// Initializes the form components and the capture settings.
        /// </summary>
        public RecorderForm()
        {
            // Initialize components
            InitializeComponent();

            // Store captured files in the data directory, if found
            DirectoryInfo dataDirectory = ConfigReader.FindDataDirectory(".");
            // When no data directory is found, the path set by the Settings constructor stays in
            // place.
            if (dataDirectory != null)
            {
                settings.CapturePath = Path.Combine(dataDirectory.FullName, "captured");
            }

            // Assigned after the path is adjusted so the grid shows the final value; from here on
            // the grid edits this same instance, which Start reads when a run begins.
            propertyGrid.SelectedObject = settings; // sets default values in the UI
        }

        /// <summary>
        /// Initializes the video sources and starts the optimization scheduler.
        /// </summary>
        private void StartVideo(bool record)
        {
            // Runs on the worker thread made by the button handlers and does not return until the
            // run ends, because Start blocks in scheduler.Join.
            try
            {
                RecorderProgram.Start(this, settings, record);
            }
            catch (Exception ex)
            {
                // Any failure while building or running the graph, including an unsupported video
                // source, ends here and closes the whole application rather than returning to the
                // idle form.
                MessageBox.Show(
                    String.Format("{0}: {1}\n\n{2}\n\n(DataDisplay.StartVideo)", ex.GetType().Name, ex.Message, ex),
                    String.Format("Error: {0}", ex.GetType()),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                RecorderProgram.started.Set(); // a Stop waiting for this run goes ahead
                Application.Exit();
            }
        }

        /// <summary>
        /// Stops the optimization scheduler and releases it.
        /// </summary>
        private void StopVideo()
        {
            // Returns once the scheduler is told to stop; the thread blocked in Start is what then
            // disposes the Kinect source.
            RecorderProgram.Stop(this);

            // Update GUI from main thread (for accessing form elements)
            BeginInvoke(new Action(() =>
            {
                // This runs on the thread made by stopButton_Click, so the buttons are re-enabled
                // through BeginInvoke because Windows Forms controls may only be changed on the
                // thread that created them.
                previewButton.Enabled = true;
                recordButton.Enabled = true;
            }));
        }

        /// <summary>
        /// Occurs when the preview button is clicked, which will start the program without saving output.
        /// </summary>
        private void previewButton_Click(object sender, EventArgs e)
        {
            // The buttons are switched before the thread starts so that a second click cannot
            // launch a second, overlapping run.
            previewButton.Enabled = false;
            recordButton.Enabled = false;
            stopButton.Enabled = true;

            // A separate thread keeps the form responsive, since StartVideo blocks for the whole
            // run.
            new Thread(() =>
            {
                StartVideo(false);
            }).Start();
        }

        /// <summary>
        /// Occurs when the record button is clicked, which will start the program now.
        /// </summary>
        private void recordButton_Click(object sender, EventArgs e)
        {
            // Same button sequence as Preview; the only difference is the record flag passed to
            // Start.
            previewButton.Enabled = false;
            recordButton.Enabled = false;
            stopButton.Enabled = true;

            new Thread(() =>
            {
                StartVideo(true);
            }).Start();
        }

        /// <summary>
        /// Occurs when the stop button is clicked, which will stop
        /// the program and trigger finishing up outputs if needed.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            // Disabled at once so Stop is requested only once; Preview and Record come back only
            // after StopVideo has finished stopping.
            stopButton.Enabled = false;

            // Stopping runs off the UI thread so the form is not held while the scheduler winds
            // down.
            new Thread(() =>
            {
                StopVideo();
            }).Start();
        }
    }

    /// <summary>
    /// Start lower-cases the member name and uses it as the file extension, so RAW yields ".raw"
    /// and chooses the raw sink, while the others become image-sequence extensions; renaming a
    /// member changes the written file names.
    /// </summary>
    public enum ImageFormat
    {
        BMP,
        PNG,
        RAW,
        TIF
    }

    /// <summary>
    /// FleaSR4000 captures video from a Point Grey Flea camera and depth from a SwissRanger SR4000.
    /// </summary>
    public enum VideoSource
    {
        FleaSR4000,
        Kinect
    }

    /// <summary>
    /// Edited directly by the PropertyGrid: Category groups the rows, Description fills the help
    /// pane, and DefaultValue only decides which values the grid shows as changed and what Reset
    /// restores, so real initial values have to be set in the constructor.
    /// </summary>
    public class Settings
    {
        // Capture configuration

        [Category("Capture Settings"),
        DefaultValue(false),
        Description("Write frames to disk asynchronously.")]
        public bool CaptureAsync { get; set; }

        /// <summary>
        /// Passed to every sink as BufferFrames.
        /// </summary>
        [Category("Capture Settings"),
        DefaultValue(false),
        Description("Buffer frames in memory to reduce chances of de-sync.")]
        public bool CaptureBuffered { get; set; }

        /// <summary>
        /// When false, Start connects no display at all, so neither preview nor recording shows
        /// video.
        /// </summary>
        [Category("Capture Settings"),
        DefaultValue(true),
        Description("Display the captured videos while recording.")]
        public bool CaptureDisplay { get; set; }

        /// <summary>
        /// RAW frames are written by RawSink as they arrive; any other format is converted to a
        /// colour pixel format and written through ImageSequenceSink.
        /// </summary>
        [Category("Capture Settings"),
        DefaultValue(ImageFormat.RAW),
        Description("Frames will be captured and stored using this image format.")]
        public ImageFormat CaptureFormat { get; set; }

        /// <summary>
        /// Used as the parent folder; each recording creates its own timestamped subfolder beneath
        /// it.
        /// </summary>
        [Category("Capture Settings"),
        Description("Path for storing captured data.")]
        public string CapturePath { get; set; }

        /// <summary>
        /// Carries no DefaultValue attribute, so the grid always treats it as changed.
        /// </summary>
        [Category("Capture Settings"),
        Description("Source(s) of the video streams.")]
        public VideoSource CaptureSource { get; set; }

        // Microsoft Kinect

        [Category("Microsoft Kinect"),
        DefaultValue(Streams.Image | Streams.Depth),
        Description("Which video streams to capture from the Kinect.")]
        public Streams Streams { get; set; }

        /// <summary>
        /// The modes below combine a resolution flag with a frame-rate flag; Start copies them onto
        /// the KinectSource unchanged.
        /// </summary>
        [Category("Microsoft Kinect"),
        DefaultValue(ImageModes.RESOLUTION_320X240 | ImageModes.FRAMERATE_30HZ),
        Description("Resolution and frame rate of the Kinect's image stream.")]
        public ImageModes ImageMode { get; set; }

        /// <summary>
        /// Applies only when Streams includes IR; the default stream set leaves it unused.
        /// </summary>
        [Category("Microsoft Kinect"),
        DefaultValue(IRModes.RESOLUTION_320X240 | IRModes.FRAMERATE_30HZ),
        Description("Resolution and frame rate of the Kinect's infrared stream.")]
        public IRModes IRMode { get; set; }

        /// <summary>
        /// The depth stream is previewed and saved after scaling by 65536/10000.
        /// </summary>
        [Category("Microsoft Kinect"),
        DefaultValue(DepthModes.RESOLUTION_320X240 | DepthModes.FRAMERATE_30HZ),
        Description("Resolution and frame rate of the Kinect's depth stream.")]
        public DepthModes DepthMode { get; set; }

        /// <summary>
        /// Passed to KinectSource alongside the modes.
        /// </summary>
        [Category("Microsoft Kinect"),
        DefaultValue(SyncMode.Hardware),
        Description("Synchronisation mode for multiple image streams.")]
        public SyncMode SyncMode { get; set; }

        // Point Grey Flea

        [Category("Point Grey Flea"),
        DefaultValue(Framerates._15),
        TypeConverter(typeof(FramerateConverter)),
        Description("Frame rate of the Flea's video stream.")]
        public Framerates Framerate { get; set; }

        [Category("Point Grey Flea"),
        DefaultValue(640),
        TypeConverter(typeof(ResolutionConverter)),
        Description("Width of the Flea's video stream (the height is three quarters of it).")]
        public int Width { get; set; }

        /// <summary>
        /// These assignments, not the DefaultValue attributes, are what a new Settings actually
        /// holds.
        /// </summary>
        public Settings()
        {
            // Capture defaults
            CaptureAsync = true;
            // The two Async flags differ on purpose only if they differ in the attributes; the
            // value set here is what each run reads.
            CaptureBuffered = false;
            CaptureDisplay = true;
            CaptureFormat = ImageFormat.RAW;
            CapturePath = @"C:\data\captured\";
            CaptureSource = VideoSource.Kinect;

            // Kinect defaults
            Streams = Streams.Image | Streams.Depth;
            // Each stream defaults to 320x240 at 30 Hz.
            ImageMode = ImageModes.RESOLUTION_320X240 | ImageModes.FRAMERATE_30HZ;
            IRMode = IRModes.RESOLUTION_320X240 | IRModes.FRAMERATE_30HZ;
            DepthMode = DepthModes.RESOLUTION_320X240 | DepthModes.FRAMERATE_30HZ;
            SyncMode = SyncMode.Hardware;

            // Flea defaults
            Framerate = Framerates._15;
            Width = 640;
        }

        /// <summary>
        /// Save current settings to a text file.
        /// </summary>
        /// <param name="filename">File to write to</param>
        internal void SaveToFile(string filename)
        {
            // File.CreateText overwrites an existing file with the same name.
            using (TextWriter file = File.CreateText(filename))
            {
                file.WriteLine("Capture Settings");
                file.WriteLine("----------------------------------------");

                // Date and time come from two separate DateTime.Now reads, so they can straddle
                // midnight by a moment.
                file.WriteLine("Date             : " + DateTime.Now.ToString("yyyy-MM-dd"));
                file.WriteLine("Time             : " + DateTime.Now.ToString("HH:mm:ss"));
                file.WriteLine("Asynchronous     : " + CaptureAsync);
                file.WriteLine("Buffered         : " + CaptureBuffered);
                file.WriteLine("Display          : " + CaptureDisplay);
                file.WriteLine("Format           : " + CaptureFormat);
                file.WriteLine("Path             : " + CapturePath);
                file.WriteLine("Source           : " + CaptureSource);
                file.WriteLine();

                // The Kinect section is written only for the Kinect source, and within it a mode
                // line appears only for streams whose flag is set in Streams.
                if (CaptureSource == VideoSource.Kinect)
                {
                    file.WriteLine("Microsoft Kinect");
                    file.WriteLine("----------------------------------------");
                    file.WriteLine("Streams          : " + Streams);
                    // Flag test: with Streams = Image | Depth, this and the Depth test pass and
                    // the IR test fails, so the IR mode is not written.
                    if ((Streams & Streams.Image) == Streams.Image)
                    {
                        file.WriteLine("Image Mode       : " + ImageMode);
                    }
                    if ((Streams & Streams.IR) == Streams.IR)
                    {
                        file.WriteLine("IR Mode          : " + IRMode);
                    }
                    if ((Streams & Streams.Depth) == Streams.Depth)
                    {
                        file.WriteLine("Depth Mode       : " + DepthMode);
                    }
                    file.WriteLine("Sync Mode        : " + SyncMode);
                    file.WriteLine();
                }
                else
                {
                    file.WriteLine("Point Grey Flea");
                    file.WriteLine("----------------------------------------");
                    file.WriteLine("Frame Rate       : " + Framerate);
                    file.WriteLine("Width            : " + Width);
                    file.WriteLine();
                }
            }
        }
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    class RecorderProgram
    {
        /// <summary>
        /// Static so that Start, Stop and the exception handlers, which run on different threads,
        /// see the same form, scheduler and topology.
        /// </summary>
        private static RecorderForm dataDisplay;
        private static Scheduler scheduler;
        private static Topology topology;
        /// <summary>
        /// Set by Start once its workers run, or by StartVideo when Start fails; Stop waits for it,
        /// so a Stop clicked right after Preview or Record stops that run and not the one before.
        /// </summary>
        internal static readonly AutoResetEvent started = new AutoResetEvent(false);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Main is marked STAThread because Windows Forms needs a single-threaded apartment on
            // the UI thread.
            // OpenTK must pick its native backend before the form creates its GL video controls.
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // As in the renderer: errors on any thread are shown, then the form is closed.
            RegisterUnhandledExceptionEventHandler();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            Application.Run(dataDisplay = new RecorderForm());
        }

        /// <summary>
        /// Create the processing graph and start both source and scheduler.
        /// </summary>
        /// <param name="form">Data display form (for sending preview streams)</param>
        /// <param name="settings">Video settings</param>
        /// <param name="record">Whether or not to save output</param>
        public static void Start(RecorderForm form, Settings settings, bool record)
        {
            // Kept for the exception handlers, which close this form.
            dataDisplay = form;

            // Prepare connection topology
            topology = Topology.MainInstance;

            // Create local scheduling policy
            scheduler = new SimpleDequeScheduler(topology) { Profiling = true };

            // Get the input data source
            KinectSource kinectSource = null;
            FlyCaptureSource fleaSource = null;
            SwissRanger4000Source swissrangerSource = null;

            // Unknown sources throw here before anything is connected, so nothing is left
            // half-built in the topology.
            switch (settings.CaptureSource)
            {
                case VideoSource.Kinect:
                    // The Kinect modes are copied from the settings once, when the run starts;
                    // grid edits made during a run do not reach the source.
                    kinectSource = new KinectSource(settings.Streams)
                    {
                        ImageMode = settings.ImageMode,
                        IRMode = settings.IRMode,
                        DepthMode = settings.DepthMode,
                        SyncMode = settings.SyncMode
                    };
                    break;
                case VideoSource.FleaSR4000:
                    // Like the Kinect modes, the Flea's frame rate and width are copied once.
                    fleaSource = new FlyCaptureSource()
                    {
                        Framerate = settings.Framerate,
                        Width = settings.Width
                    };
                    swissrangerSource = new SwissRanger4000Source() { ConfidenceMap = true };
                    break;
                default:
                    throw new ArgumentException("Unknown video source.");
            }

            // Show preview of video

            if (settings.CaptureDisplay)
            {
                // Image and IR both go to the large panel; with several streams they draw into the
                // same control.
                switch (settings.CaptureSource)
                {
                    case VideoSource.Kinect:
                        // Depth uses the large panel only when it is the sole stream; otherwise it
                        // goes to a side panel next to the image.
                        if ((settings.Streams & Streams.Image) == Streams.Image)
                        {
                            topology.Connect(
                                kinectSource["image"],
                                new VideoDisplay(dataDisplay.videoPanel4, "Video")
                                );
                        }
                        if ((settings.Streams & Streams.IR) == Streams.IR)
                        {
                            // IR is rescaled before display with the same constants used for
                            // recorded IR image sequences.
                            topology.Connect(
                                kinectSource["ir"],
                                new ConvertFilter() { ScaleFactor = 2000.0f, Offset = -0.1f },
                                new VideoDisplay(dataDisplay.videoPanel4, "IR")
                                );
                        }
                        if ((settings.Streams & Streams.Depth) == Streams.Depth)
                        {
                            if (settings.Streams == Streams.Depth)
                            {
                                topology.Connect(
                                    kinectSource["depth"],
                                    new ConvertFilter() { ScaleFactor = 65536.0f / 10000.0f }, // convert to Int16, 0 - 10m depth; merge with color map
                                    new VideoDisplay(dataDisplay.videoPanel4, "Depth")
                                );
                            }
                            else
                            {
                                topology.Connect(
                                    kinectSource["depth"],
                                    new ConvertFilter() { ScaleFactor = 65536.0f / 10000.0f }, // convert to Int16, 0 - 10m depth; merge with color map
                                    new VideoDisplay(dataDisplay.videoPanel2, "Depth")
                                );
                            }
                        }
                        break;
                    case VideoSource.FleaSR4000:
                        // The Flea's video goes to the large panel, the SR4000's images to the
                        // side panels from top to bottom.
                        topology.Connect(
                            fleaSource["out"],
                            new VideoDisplay(dataDisplay.videoPanel4, "Video")
                            );
                        topology.Connect(
                            swissrangerSource["depth"],
                            new VideoDisplay(dataDisplay.videoPanel2, "Depth")
                            );
                        topology.Connect(
                            swissrangerSource["amplitude"],
                            new VideoDisplay(dataDisplay.videoPanel1, "Amplitude")
                            );
                        topology.Connect(
                            swissrangerSource["confidence"],
                            new VideoDisplay(dataDisplay.videoPanel3, "Confidence")
                            );
                        break;
                }
            }

            // Show output preview / start recording

            string filePath;
            // Holds the lower-cased CaptureFormat name, used both as the file extension and to
            // choose between raw and image-sequence sinks.
            string imageFormat;

            // Preview runs skip everything below that touches the disk.
            if (record)
            {
                // Create output folder (add timestamp to name)
                filePath = Path.Combine(settings.CapturePath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                // The folder name uses dashes in the time part because colons are not allowed in
                // Windows paths; CreateDirectory also creates a missing CapturePath.
                Directory.CreateDirectory(filePath);

                // Save capture settings to folder
                settings.SaveToFile(Path.Combine(filePath, "_settings.txt"));

                // For example ImageFormat.PNG gives "png" and file names such as "depth-0012.png".
                imageFormat = settings.CaptureFormat.ToString().ToLower();

                switch (settings.CaptureSource)
                {
                    case VideoSource.Kinect:
                        // The pattern fills {0} with an integer in D4 format, so 7 becomes
                        // video-0007.raw and 12345 stays video-12345.raw.
                        if (imageFormat == "raw")
                        {
                            if ((settings.Streams & Streams.Image) == Streams.Image)
                            {
                                topology.Connect(
                                    kinectSource["image"],
                                    new RawSink(filePath + "\\video-{0:D4}." + imageFormat)
                                    { Async = settings.CaptureAsync, BufferFrames = settings.CaptureBuffered }
                                    );
                            }
                            if ((settings.Streams & Streams.IR) == Streams.IR)
                            {
                                topology.Connect(
                                    kinectSource["ir"],
                                    new RawSink(filePath + "\\ir-{0:D4}." + imageFormat)
                                    { Async = settings.CaptureAsync, BufferFrames = settings.CaptureBuffered }
                                    );
                            }
                            if ((settings.Streams & Streams.Depth) == Streams.Depth)
                            {
                                topology.Connect(
                                    kinectSource["depth"],
                                    new RawSink(filePath + "\\depth-{0:D4}." + imageFormat)
                                    { Async = settings.CaptureAsync, BufferFrames = settings.CaptureBuffered }
                                    );
                            }
                        }
                        else
                        {
                            // Image frames go through LibAvConvert to BGRA (which GDI+ can save) before being written.
                            if ((settings.Streams & Streams.Image) == Streams.Image)
                            {
                                topology.Connect(
                                    kinectSource["image"],
                                    new LibAvConvert(PixelFormat.BGRA32),
                                    new ImageSequenceSink(Path.Combine(filePath, "video-{0:D4}." + imageFormat))
                                    );
                            }
                            if ((settings.Streams & Streams.IR) == Streams.IR)
                            {
                                // IR and depth go through ConvertFilter to BGRA with the same
                                // scaling as their previews.
                                topology.Connect(
                                    kinectSource["ir"],
                                    new ConvertFilter(PixelFormat.BGRA32) { ScaleFactor = 2000.0f, Offset = -0.1f },
                                    new ImageSequenceSink(Path.Combine(filePath, "ir-{0:D4}." + imageFormat))
                                    );
                            }
                            if ((settings.Streams & Streams.Depth) == Streams.Depth)
                            {
                                // Depth scaling: 65536/10000 = 6.5536, so an input of 10000 maps
                                // to 65536, spreading the 0–10 m range over the 16-bit span.
                                topology.Connect(
                                    kinectSource["depth"],
                                    new ConvertFilter(PixelFormat.BGRA32) { ScaleFactor = 65536.0f / 10000.0f },
                                    new ImageSequenceSink(Path.Combine(filePath, "depth-{0:D4}." + imageFormat))
                                    );
                            }
                        }
                        break;
                    case VideoSource.FleaSR4000:
                        // The Flea's BGR video is written like the Kinect's image, the SR4000's
                        // 16-bit images (already spread over the 16-bit span) like its depth.
                        if (imageFormat == "raw")
                        {
                            topology.Connect(
                                fleaSource["out"],
                                new RawSink(Path.Combine(filePath, "video-{0:D4}." + imageFormat))
                                { Async = settings.CaptureAsync, BufferFrames = settings.CaptureBuffered }
                                );
                            foreach (string stream in new[] { "depth", "amplitude", "confidence" })
                            {
                                topology.Connect(
                                    swissrangerSource[stream],
                                    new RawSink(Path.Combine(filePath, stream + "-{0:D4}." + imageFormat))
                                    { Async = settings.CaptureAsync, BufferFrames = settings.CaptureBuffered }
                                    );
                            }
                        }
                        else
                        {
                            topology.Connect(
                                fleaSource["out"],
                                new LibAvConvert(PixelFormat.BGRA32),
                                new ImageSequenceSink(Path.Combine(filePath, "video-{0:D4}." + imageFormat))
                                );
                            foreach (string stream in new[] { "depth", "amplitude", "confidence" })
                            {
                                topology.Connect(
                                    swissrangerSource[stream],
                                    new ConvertFilter(PixelFormat.BGRA32),
                                    new ImageSequenceSink(Path.Combine(filePath, stream + "-{0:D4}." + imageFormat))
                                    );
                            }
                        }
                        break;
                }
            }

            // Start source and scheduler

            scheduler.Setup();
            // Graph building must be finished before this point, since the displays and sinks are
            // all connected before the workers start.
            scheduler.StartWorkers(4);
            started.Set();
            // Blocks this worker thread until Stop calls scheduler.Stop from another thread.
            scheduler.Join();

            // Reached only after Join returns, so the source is released after the scheduler
            // stops.
            if (kinectSource != null)
            {
                kinectSource.Dispose();
                kinectSource = null;
            }
            if (fleaSource != null)
            {
                fleaSource.Dispose();
                swissrangerSource.Dispose();
            }
        }

        /// <summary>
        /// Stop the scheduler and source.
        /// </summary>
        /// <param name="form">Data display form (for updating user interface)</param>
        public static void Stop(RecorderForm form)
        {
            // Waits until Start has built and started this run, then returns without waiting for the
            // source; disposal happens on the thread still inside Start.
            started.WaitOne();
            scheduler.Stop(); // Stop optimization scheduler
            // Start always takes the same Topology.MainInstance and adds to it, so clearing here
            // keeps one run's connections out of the next run.
            topology.Clear(); // Clear connection topology
        }

        /// <summary>
        /// Register and print any unhandled application errors.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        public static void RegisterUnhandledExceptionEventHandler()
        {
            // Catch non-thread errors
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_UnhandledException);
        }

        /// <summary>
        /// Handler for main application thread errors.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            // Shows the exception and then closes the form through BeginInvoke, so closing happens
            // on the UI thread.
            Exception ex = args.Exception;
            MessageBox.Show
            (
                String.Format("{0}: {1}\n\n{2}\n\n(Application.ThreadException)", ex.GetType().Name, ex.Message, ex),
                String.Format("Error: {0}", ex.GetType()),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            dataDisplay.BeginInvoke(new Action(() =>
            {
                dataDisplay.Close();
            }));
        }

        /// <summary>
        /// Handler for other (non-main) thread errors.
        /// </summary>
        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is typed as object, so this cast assumes the thrown value is an
            // Exception.
            Exception ex = (Exception) args.ExceptionObject;
            MessageBox.Show
            (
                String.Format("{0}: {1}\n\n{2}\n\n(AppDomain.UnhandledException)", ex.GetType().Name, ex.Message, ex),
                String.Format("Error: {0}", ex.GetType()),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            // Can fire on any thread, hence BeginInvoke to close the form on the UI thread.
            dataDisplay.BeginInvoke(new Action(() =>
            {
                dataDisplay.Close();
            }));
        }
    }
    #endregion

    #region Converters

    /// <summary>
    /// Turns Framerates values into readable grid text and back by reshaping the enum names.
    /// </summary>
    public class FramerateConverter : EnumConverter
    {
        public FramerateConverter(Type type)
            : base(type)
        {
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((destinationType == typeof(String)) && (value is Framerates) && ((Framerates)value != Framerates.None))
            {
                Framerates v = (Framerates)value;
                // Worked example: "_7_5" loses its leading underscore to become "7_5", then "7.5",
                // giving "7.5 fps".
                return v.ToString().Substring(1).Replace('_', '.') + " fps";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(String))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string v = (value as String);
            // None keeps its name ("None"), since it is no number of frames a second.
            if (!v.EndsWith(" fps")) return base.ConvertFrom(context, culture, value);
            // Reverses ConvertTo: "7.5 fps" drops its last four characters to "7.5", becomes
            // "7_5", gains an underscore to give "_7_5", and EnumConverter parses that name.
            string name = "_" + v.Substring(0, v.Length - 4).Replace('.', '_');
            return base.ConvertFrom(context, culture, name);
        }

        /// <summary>
        /// Returning true turns the grid entry into a drop-down filled from GetStandardValues.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Only these five values appear in the drop-down; other Framerates members can still
            // be set in code.
            Framerates[] framerates = new Framerates[]{
                Framerates.None,
                Framerates._1_875,
                Framerates._3_75,
                Framerates._7_5,
                Framerates._15
            };
            return new StandardValuesCollection(framerates);
        }
    }

    /// <summary>
    /// Gives integer properties a drop-down of common widths while Int32Converter still parses
    /// typed text.
    /// </summary>
    public class ResolutionConverter : Int32Converter
    {
        /// <summary>
        /// GetStandardValuesExclusive is not overridden and so keeps its false default, which lets
        /// a user type a value not in the list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The list is offered as-is, in ascending order.
            int[] resolutions = new int[] { 160, 320, 640, 800, 1024 };
            return new StandardValuesCollection(resolutions);
        }
    }

    #endregion
}
