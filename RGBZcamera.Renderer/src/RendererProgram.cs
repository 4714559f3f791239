/*
 * Builds and runs a single frame-processing graph that turns colour and depth recordings into
 * stylised renderings, and hosts the Windows Forms entry point around it. Start either processes
 * raw recordings through undistortion, depth clean-up, reprojection onto the colour camera,
 * fill-in, optical flow and spatio-temporal filtering, or reads frames that an earlier run cached
 * to disk. Both paths feed a nine-way SwitchFilter whose numbered output pairs drive the
 * renderers, and all of them share one display control. The whole graph is wired before the
 * scheduler is set up and started, and Start then blocks until the workers finish. Main installs
 * handlers that show any unhandled exception and then close the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Filters;
using VideoLib.OpenGL;
using VideoLib.OpenGL.OpticalFlow;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using VideoLib.Sources;
using RGBZcamera.Library;
using RGBZcamera.Library.FillIn;
using RGBZcamera.Library.AbstractedLines;
using RGBZcamera.Library.Hatching;
using RGBZcamera.Library.XToon;
using RGBZcamera.Library.WinnemoellerAbstraction;
using PixelFormat = VideoLib.Frames.PixelFormat;
using VideoDisplay = VideoLib.OpenGL.VideoDisplay;

namespace RGBZcamera.Renderer
{
	/// <summary>
	/// Static holder for the one graph and scheduler that Start builds, plus the form reference the
	/// exception handlers use to shut the application down.
	/// </summary>
	static class RendererProgram
	{
		/// <summary>
		/// Set to Topology.MainInstance by Start; the form's node list is filled from its Nodes
		/// after all connections are made.
		/// </summary>
		public static Topology topology;
	    /// <summary>
	    /// Created once per Start call; it is given the topology, so nodes must be connected before
	    /// Setup runs.
	    /// </summary>
	    public static Scheduler scheduler;
        /// <summary>
        /// Assigned only in Main. Inside Start the parameter of the same name shadows it, so Start
        /// uses whatever form it is passed.
        /// </summary>
        private static RendererForm form;

		/// <summary>
		/// Wires the graph and then runs it on the calling thread. UI updates go through
		/// form.BeginInvoke, and the call only returns after scheduler.Join does. ToCache and
		/// FromCache choose between building the full processing chain and reading cached frames.
		/// </summary>
		public static void Start(RendererForm form, RendererSettings settings)
		{
			// The graph is built on the shared main topology, so every Connect call below adds to
			// the same global instance.
			topology = Topology.MainInstance;
            // Three work queues are handed to the scheduler, the shared one with 4 workers as in
            // StartWorkers(4). Profiling is switched on for every run.
            scheduler = new ModularScheduler(topology, new OpenGLWorkQueue(), new StatusWorkQueue(), new SharedWorkQueue(4))
            {
                Profiling = true
            };

            // Default settings
		    bool enableFillIn = true;
            // These are local constants, not settings, so fill-in and spatio-temporal filtering
            // are always enabled unless this code changes.
            bool enableSpatioTemporalFilter = true;

            // When caching or saving, the sources are told not to loop, so each numbered frame is
            // read once rather than coming round again and being written a second time under the
            // same file name.
            if (settings.ToCache || settings.SaveRenderings)
                settings.Loop = false;

            var config = settings.Config;

            // These pins are filled by whichever branch runs below, and the switch and renderers
            // read them afterwards. flowFilter stays null on the cache-reading path.
            OutputPin videoFrames = null;
            OutputPin depthFrames = null;
            OutputPin smoothedVideoFrames = null;
            OpticalFlowFilter flowFilter = null;

            // The full processing chain runs when writing a cache, or when not reading one. If
            // ToCache and FromCache are both set, the chain is rebuilt and its results are written
            // out again.
            if (settings.ToCache || !settings.FromCache)
            {
                // Setup depth input
                var depthSource = new RawSource(config.Depth.Files)
                {
                    FPS = 15,
                    FirstNumber = config.Depth.FirstFrame,
                    LastNumber = config.Depth.LastFrame,
                    Loop = settings.Loop
                };

                // The colour source type follows the file pattern's extension, compared without
                // regard to case, so ".RAW" also selects RawSource. Any other extension is treated
                // as an image sequence.
                INode videoSource;
                if (config.Video.Files.ToLower().EndsWith(".raw"))
                {
                    videoSource = new RawSource(config.Video.Files)
                    {
                        FPS = 15,
                        FirstNumber = config.Video.FirstFrame,
                        LastNumber = config.Video.LastFrame,
                        Loop = settings.Loop
                    };
                }
                else
                {
                    videoSource = new ImageSequenceSource(config.Video.Files)
                    {
                        FPS = 15,
                        FirstNumber = config.Video.FirstFrame,
                        LastNumber = config.Video.LastFrame,
                        Loop = settings.Loop
                    };
                }

                // Connect chains its arguments in order and returns the last node, as the later
                // uses of OutputPins["out"] show. Here the video is uploaded to a texture and
                // undistorted with the colour intrinsics.
                var undistortedVideo = topology.Connect(
                    videoSource,
                    new TextureInput(),
                    new UndistortFilter
                    {
                        Parameters = config.Video.IntrParams
                    });
                // This branch off the undistorted video ends in a texture output and goes no
                // further.
                topology.Connect(undistortedVideo, new TextureOutput(PixelFormat.RGB24));

                // The factor stays 1.0 (values unchanged) unless the config names a Kinect2
                // sensor. A missing setting falls back to Kinect.
                float scaleFactor = 1.0f;
                // For Kinect2 every channel is multiplied by the same factor, e.g. a depth sample
                // of 100 becomes 1310.72.
                if ((RGBZcamera.Library.Config.SensorType)config.ReadSetting("General", "SensorType", RGBZcamera.Library.Config.SensorType.Kinect) == RGBZcamera.Library.Config.SensorType.Kinect2)
                {
                    // Rescale Kinect 2 to match the Kinect depth range.
                    scaleFactor = 13.1072f;
                }

                // Depth is uploaded into single-channel 32-bit float textures, then scaled and
                // passed through three MedianFillIn nodes in a row, each working on the previous
                // one's output. It then goes through PixelSearchReplace and is finally undistorted
                // with the depth intrinsics.
                var undistortedDepth = topology.Connect(
                    depthSource,
                    new TextureInput
                    {
                        InternalFormat = PixelInternalFormat.R32f
                    },
                    new LinearTransform
                    {
                        // Transform the input (relative values) to absolute depth values
                        Factor = new Vector4(scaleFactor, scaleFactor, scaleFactor, scaleFactor)
                    },
                    new MedianFillIn(),
                    new MedianFillIn(),
                    new MedianFillIn(),
                    new PixelSearchReplace(),
                    new UndistortFilter
                    {
                        Parameters = config.Depth.IntrParams
                    });
                
                // This half-precision preview is used only by the debug displays.
                var depthPreview = topology.Connect(undistortedDepth, new TextureOutput(PixelFormat.Grey | PixelFormat.Half));

                // Create a combined filter that converts depth images to 3D points and aligns these with the colour pixels.
                var pointCloud = new DistanceImageToPointCloud
                {
                    Intrinsics = config.Depth.IntrParams
                };
                // Only MapType is read from the Reprojection section for the point-cloud node; the
                // other keys in that section go to the reprojection node below.
                config.ReadSettings(pointCloud, "Reprojection", "MapType");

                // The depth camera is the source and the colour camera the target, so the points
                // are moved into the colour camera's view.
                var reprojection = new ReprojectionNode
                {
                    SourceExtrinsics = config.Depth.ExtrParams,
                    SourceIntrinsics = config.Depth.IntrParams,
                    TargetExtrinsics = config.Video.ExtrParams,
                    TargetIntrinsics = config.Video.IntrParams
                };
                // Values read here override the node's defaults because they come after the object
                // initializer.
                config.ReadSettings(reprojection, "Reprojection", "CropNear", "CropFar", "CleanupMode", 
                                                                    "NormalThreshold", "SobelThreshold");

                // Colour enters through the named pin, while depth first passes through the
                // point-cloud conversion before reaching pointsIn.
                topology.Connect(undistortedVideo, reprojection["colourIn"]);
                topology.Connect(undistortedDepth, pointCloud, reprojection["pointsIn"]);

                // From here on videoFrames and depthFrames refer to the reprojected pair.
                // depthFrames is reassigned twice more as each later stage wraps it.
                videoFrames = reprojection.OutputPins["colourOut"];
                depthFrames = reprojection.OutputPins["pointsOut"];

                // Regularise the projected colour frames
                smoothedVideoFrames = topology.Connect(
                    videoFrames,
                    new BilateralFilter
                    {
                        SpatialSigma = 3,
                        RangeSigma = 0.1f
                    }).OutputPins["out"];


                // Add depth fill-in.
                var fillIn = new MultiResolutionFillIn
                {
                    Enabled = enableFillIn
                };
                // The initializer sets only Enabled. Factor, Levels and the sigmas come from the
                // FillIn section or stay at the node's defaults.
                config.ReadSettings(fillIn, "FillIn", "Factor", "Levels", "RangeSigma", "SpatialSigma");
                topology.Connect(smoothedVideoFrames, fillIn["colour"]);
                topology.Connect(depthFrames, fillIn["points"]);
                // depthFrames now points at the filled-in points, so the spatio-temporal stage
                // sees the filled-in depth.
                depthFrames = fillIn.OutputPins["out"];

                // Add optical flow
                flowFilter = new OpticalFlowFilter
                {
                    CoarseLevel = 6,
                    Alpha = 8.0f,
                    Iterations = 40
                };
                // The initializer values (CoarseLevel 6, Alpha 8, Iterations 40) are overridden by
                // any matching keys in the Flow section.
                config.ReadSettings(flowFilter, "Flow", "Iterations", "JacobiIterations", "FineLevel", "CoarseLevel", "LevelOffset", "Alpha", "Beta");

                // in0 gets the stream delayed by one frame and in1 the current frame, so flow is
                // computed between consecutive frames. DuplicateFirst gives the first frame a
                // predecessor to pair with.
                var delayedVideo = topology.Connect(videoFrames, new DelayFilter(1){DuplicateFirst=true});
                topology.Connect(delayedVideo, flowFilter["in0"]);
                topology.Connect(videoFrames, flowFilter["in1"]);

                // Apply spatio-temporal filter
                var spatioTemporal = new SpatioTemporalFilter
                {
                    Enabled = enableSpatioTemporalFilter
                };
                // All five sigma and weight values come from the STF section or stay at the node's
                // defaults.
                config.ReadSettings(spatioTemporal, "STF", "SpatialSigma", "ColourSigma", "DistanceSigma", "FalloffWeight", "FlowSigma");

                // The filter takes the current smoothed colour, the same colour delayed by one
                // frame, the flow and the filled-in depth. The previous-frame input uses its own
                // DelayFilter, separate from the one that feeds the flow filter.
                topology.Connect(smoothedVideoFrames, spatioTemporal["currentVideo"]);
                topology.Connect(smoothedVideoFrames, new DelayFilter(1){DuplicateFirst=true}, spatioTemporal["previousVideo"]);
                topology.Connect(flowFilter, spatioTemporal["flow"]);
                topology.Connect(depthFrames, spatioTemporal["distance"]);

                // This is the final processed depth stream, used by the cache, the switch and the
                // debug views.
                depthFrames = spatioTemporal.OutputPins["out"];

                // Add debug outputs if desired
                if (settings.DisplayDebugOutputs)
                {
                    // The sync node has five numbered input and output pins, each outN matching
                    // inN, and these feed five labelled debug displays.
                    var sync = new SyncFilter(5);

                    // Add individual processing steps to the displays.
                    topology.Connect(sync["out0"], new VideoDisplay(form.videoControl1, "Video input"));
                    // Each display gets a fixed form control, so these five controls are taken up
                    // whenever debug outputs are on.
                    topology.Connect(sync["out1"], new VideoDisplay(form.videoControl2, "Distance input"));
                    topology.Connect(sync["out2"], new VideoDisplay(form.videoControl3, "Cropped video"));
                    topology.Connect(sync["out3"], new VideoDisplay(form.videoControl4, "Reprojected distance"));
                    topology.Connect(sync["out4"], new VideoDisplay(form.videoControl5, "Filtered distance"));

                    // The five debug inputs tap the raw video, the depth preview, the two
                    // reprojection outputs and the final depth. The tapped textures are converted
                    // to half-precision RGBA first.
                    topology.Connect(videoSource, sync["in0"]);
                    topology.Connect(depthPreview, sync["in1"]);
                    topology.Connect(reprojection["colourOut"], new TextureOutput { TargetFormat = PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha }, sync["in2"]);
                    topology.Connect(reprojection["pointsOut"], new TextureOutput { TargetFormat = PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha }, sync["in3"]);
                    topology.Connect(depthFrames, new TextureOutput { TargetFormat = PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha }, sync["in4"]);
                }
                else
                {
                    // Also connect the depth frames to a preview texture so we can see the output
                    topology.Connect(depthFrames, new TextureOutput());
                }

                // Cached frames go under OutputDir\processed. {0:D4} pads the frame number to four
                // digits, so frame 7 becomes video-0007.raw.
                if (settings.ToCache)
                {
                    // Colour is stored as 8-bit RGBA and is read back later into Rgba8 textures.
                    topology.Connect(
                        videoFrames,
                        new TextureOutput
                        {
                            TargetFormat = PixelFormat.RGBA32
                        },
                        new RawSink(Path.Combine(config.OutputDir, "processed\\video-{0:D4}.raw")));
                    // Processed depth is stored as half-precision RGBA and is read back later into
                    // Rgba32f textures.
                    topology.Connect(
                        depthFrames,
                        new TextureOutput
                        {
                            TargetFormat = PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha
                        },
                        new RawSink(Path.Combine(config.OutputDir, "processed\\depth-{0:D4}.raw")));
                }
            }
            else
            {
                // The file patterns must match the ones the caching branch writes. The video and
                // depth ranges come from their own First/LastFrame settings, just as they do for
                // the raw recordings.
                var videoSource = new RawSource(Path.Combine(config.OutputDir, "processed\\video-{0:D4}.raw"))
                {
                    FPS = 15,
                    FirstNumber = config.Video.FirstFrame,
                    LastNumber = config.Video.LastFrame,
                    Loop = settings.Loop
                };
                var depthSource = new RawSource(Path.Combine(config.OutputDir, "processed\\depth-{0:D4}.raw"))
                {
                    FPS = 15,
                    FirstNumber = config.Depth.FirstFrame,
                    LastNumber = config.Depth.LastFrame,
                    Loop = settings.Loop
                };

                // ClampToEdge is set on both cached textures, and the internal formats match what
                // each cached file was written with.
                videoFrames = topology.Connect(videoSource, new TextureInput
                {
                    InternalFormat = PixelInternalFormat.Rgba8,
                    Wrap = TextureWrapMode.ClampToEdge
                }).OutputPins["out"];
                // Cached depth replaces the whole chain above, so flowFilter stays null in this
                // branch.
                depthFrames = topology.Connect(depthSource, new TextureInput
                {
                    InternalFormat = PixelInternalFormat.Rgba32f,
                    Wrap = TextureWrapMode.ClampToEdge
                }).OutputPins["out"];
            }

            // The switch always has nine numbered outputs. A flow channel exists only when flow
            // was computed live, and then the flow filter is connected to it.
            SwitchFilter sw = null;
            if (settings.FromCache && !settings.ToCache)
                sw = new SwitchFilter(9, "colour", "points");
            else
            {
                sw = new SwitchFilter(9, "colour", "flow", "points");
                topology.Connect(flowFilter, sw["flowIn"]);
            }

            // Each numbered output pair, colourOutN and pointsOutN, feeds one rendering branch
            // below, N = 0 to 8.
            topology.Connect(videoFrames, sw["colourIn"]);
            topology.Connect(depthFrames, sw["pointsIn"]);

            // The switch starts at index 2, the output pair wired to the abstracted-lines branch.
            // The form receives the switch so it can change the selection.
            sw.SelectedOutput = 2;
            form.StyleSelector = sw;

            //
            // Add outputs
            //
            {
                // MeshRenderer output
                // Built only when it is connected: Topology.Join waits for every node that exists.
                var videoDisplay = settings.DisplayRenderings ? new VideoDisplay(form.videoControl6) : null;
                {
                    // The mesh renderer uses only the points from output 0, rendered at 640x480
                    // from a fixed eye and look-at point.
                    var meshRenderer = new MeshRenderer
                    {
                        Size = new System.Drawing.Size(640, 480),
                        Eye = new Vector3(-0.2f, 0.2f, 0),
                        LookAt = new Vector3(0.1f, 0.0f, 1.0f)
                    };

                    // The connection is made whether or not the result is shown or saved, so the
                    // renderer is part of the graph either way.
                    var meshOut = topology.Connect(
                        sw["pointsOut0"],
                        meshRenderer,
                        new TextureOutput());

                    // Every branch below displays into this same control (videoControl6).
                    if (settings.DisplayRenderings)
                        topology.Connect(meshOut, videoDisplay);

                    // Unlike the other renderings, mesh frames are saved under OutputDir, not
                    // ResultsDir.
                    if (settings.SaveRenderings)
                        topology.Connect(meshOut, new ImageSequenceSink(Path.Combine(config.OutputDir, "mesh\\{0:D4}-mesh.png")));

                    // ToonRenderer output
                    {
                        // Colour and depth come from output pair 1, and the renderer uses
                        // colour-tone output.
                        var toonRenderer = new ToneRendererNode
                        {
                            ToneOutput = ToneOutput.ColorTone
                        };

                        topology.Connect(sw["colourOut1"], toonRenderer["colour"]);
                        topology.Connect(sw["pointsOut1"], toonRenderer["depth"]);

                        // Display and save each get their own texture output. The display copy is
                        // half-precision, while the saved copy uses the default format.
                        if (settings.DisplayRenderings)
                            topology.Connect(toonRenderer, new TextureOutput(PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha), videoDisplay);

                        if (settings.SaveRenderings)
                            topology.Connect(toonRenderer, new TextureOutput(), new ImageSequenceSink(Path.Combine(config.ResultsDir, "diffuse\\diffuse-{0:D4}.png")));
                    }

                    // Abstracted lines output
                    {
                        // Every abstraction parameter comes from the Abstraction section or stays
                        // at the node's default.
                        var abstraction = new AbstractedLinesFilter();
                        config.ReadSettings(abstraction, "Abstraction", "LightDirection", "IsPosition", "Ambient", "Diffuse", "Specular", "Shininess", 
                                                                        "ToonStep", "Sigma", "LineWidth", "NumSteps", "Beta", "RidgesD", "RidgesS", "Valleys",
                                                                        "BlendMode", "BlendFactor", "Saturation");

                        // Pair 2's colour is bilateral-smoothed again before it reaches the
                        // abstraction, separately from the smoothing in the processing chain.
                        topology.Connect(sw["colourOut2"], new BilateralFilter
                        {
                            SpatialSigma = 3,
                            RangeSigma = 0.1f
                        }, abstraction["colour"]);
                        topology.Connect(sw["pointsOut2"], abstraction["points"]);

                        // One texture output is shared by the display and the saved image
                        // sequence.
                        var abstractionOut = topology.Connect(abstraction, new TextureOutput());

                        if (settings.DisplayRenderings)
                            topology.Connect(abstractionOut, videoDisplay);

                        if (settings.SaveRenderings)
                            topology.Connect(abstractionOut, new ImageSequenceSink(Path.Combine(config.ResultsDir, "abstraction\\abstracted-{0:D4}.png")));
                    }

                    // Relighting output
                    {
                        // Shared background-plane settings are read from General and then the
                        // relighting parameters from Relighting. The hatching and matte nodes also
                        // read the General values.
                        var relighter = new Relighter();
                        config.ReadSettings(relighter, "General", "BackgroundPlane", "PlaneThreshold");
                        config.ReadSettings(relighter, "Relighting", "LightingCoefficients", "EnvironmentMap", "ScaleAlbedo", "Rotation", "OutputMatte");

                        topology.Connect(sw["colourOut3"], relighter["colour"]);
                        topology.Connect(sw["pointsOut3"], relighter["points"]);

                        // Display and save use the same texture.
                        var relightingTexture = topology.Connect(relighter, new TextureOutput());

                        if (settings.DisplayRenderings)
                            topology.Connect(relightingTexture, videoDisplay);

                        // EnvironmentMap is read when the graph is built, after ReadSettings, so
                        // the saved file names begin with the configured map's value.
                        if (settings.SaveRenderings)
                            topology.Connect(relightingTexture, new ImageSequenceSink(Path.Combine(config.ResultsDir, "relighting\\" + relighter.EnvironmentMap + "-{0:D4}.png")));
                    }

                    // XToon style shading.
                    {
                        // Set defaults
                        var xtoon = new XToonShader
                        {
                            AttributeMap = AttributeMapType.ColorIntensity,
                            Look = Look.YellowHighlight | Look.SilhouetteSmoothingOn,
                            SequenceNumberDelta = config.Video.FirstFrame - config.Depth.FirstFrame
                        };

                        // Load configuration settings from file
                        config.ReadSettings(xtoon, "XToon", "AttributeMap", "Look", "DepthRange", "LightDirection", "IsPosition", "Diffuse", 
                                                            "Specular", "Shininess");

                        // XToon takes only depth, from pair 4. SequenceNumberDelta is the video
                        // first frame minus the depth first frame, e.g. 10 and 4 give 6.
                        var xtoonTexture = topology.Connect(sw["pointsOut4"], xtoon, new TextureOutput());

                        // Render image
                        if (settings.DisplayRenderings)
                            topology.Connect(xtoonTexture, videoDisplay);

                        // Save image
                        if (settings.SaveRenderings)
                            topology.Connect(xtoonTexture, new ImageSequenceSink(
                                Path.Combine(config.ResultsDir, "xtoon\\Highlights-SilhouetteSmoothing-{0:D4}.png")));
                    }

                    // Hatching filter
                    {
                        // Set defaults
                        var hatchingFilter = new HatchingFilter();

                        // Read from file
                        config.ReadSettings(hatchingFilter, "General", "BackgroundPlane", "PlaneThreshold");
                        // Background-plane settings come from General and the stroke parameters
                        // from Strokes.
                        config.ReadSettings(hatchingFilter, "Strokes", "AddThreshold", "DeleteThreshold", "CoverageSize", "SpriteSize",
                                            "TargetCoverage", "BlackOrWhite", "Attenuation", "LightDirection", "JitterPosition", "JitterRotation", 
                                            "OrientByColour", "SmoothOrientation");

                        // The hatching filter also needs flow, and where that flow comes from
                        // depends on which input path was built.
                        topology.Connect(sw["colourOut5"], hatchingFilter["colour"]);
                        topology.Connect(sw["pointsOut5"], hatchingFilter["points"]);

                        // When frames come only from the cache, no flow exists yet. A separate
                        // flow filter is therefore built here from pair 5's colour, using the same
                        // defaults, Flow settings and one-frame delay as the processing chain.
                        if (settings.FromCache && !settings.ToCache)
                        {
                            flowFilter = new OpticalFlowFilter
                            {
                                CoarseLevel = 6,
                                Alpha = 8.0f,
                                Iterations = 40
                            };

                            config.ReadSettings(flowFilter, "Flow", "Iterations", "JacobiIterations", "FineLevel", "CoarseLevel", "LevelOffset", "Alpha", "Beta");

                            // The delayed copy goes to in0 and the current frame to in1, matching
                            // the ordering in the processing chain.
                            var dupOut = topology.Connect(sw["colourOut5"], new DelayFilter(1)
                            {
                                DuplicateFirst = true
                            });
                            topology.Connect(dupOut, flowFilter["in0"]);
                            topology.Connect(sw["colourOut5"], flowFilter["in1"]);
                            topology.Connect(flowFilter, hatchingFilter["flow"]);
                        }
                        else
                        {
                            // Otherwise flow arrives through the switch's flow channel, output 5.
                            topology.Connect(sw["flowOut5"], hatchingFilter["flow"]);
                        }

                        // Actually create the node
                        var hatchingTexture = topology.Connect(hatchingFilter, new TextureOutput());

                        // As with the other branches, display and save are each optional and share
                        // one texture.
                        if (settings.DisplayRenderings)
                            topology.Connect(hatchingTexture, videoDisplay);

                        if (settings.SaveRenderings)
                            topology.Connect(hatchingTexture, new ImageSequenceSink(Path.Combine(config.ResultsDir, "strokes\\strokes-{0:D4}.png")));
                    }

                    // Winnemoeller
                    {
                        // Set default abstraction values
                        var winnemoellerAbstraction = new WinnemoellerAbstraction();

                        // Load abstraction values from file
                        config.ReadSettings(winnemoellerAbstraction, "Winnemoeller", "SigmaR", "SigmaD", "N_E", "N_B", "Saturation",
                                            "SigmaE", "Q", "LambdaDelta", "OmegaDelta", "LambdaPhi", "OmegaPhi", "PhiE", "Tau");

                        // Setup the filter
                        var winnemoellerTexture = topology.Connect(sw["colourOut6"], winnemoellerAbstraction, new TextureOutput());

                        //Render
                        if (settings.DisplayRenderings)
                            topology.Connect(winnemoellerTexture, videoDisplay);
                        
                        //Save
                        if (settings.SaveRenderings)
                            topology.Connect(winnemoellerTexture, new ImageSequenceSink(Path.Combine(config.ResultsDir, "winnemoeller\\winnemoeller-{0:D4}.png")));
                    }

                    // Background Segmentation
                    {
                        // Set default matte values
                        var matte = new BackgroundSubtraction();

                        // Load matte options from file
                        config.ReadSettings(matte, "General", "BackgroundPlane", "PlaneThreshold");

                        // Matte
                        topology.Connect(sw["colourOut7"], matte["colour"]);
                        // The background subtraction node takes colour and points from pair 7 and
                        // reads only the General plane settings.
                        topology.Connect(sw["pointsOut7"], matte["points"]);

                        // ShowMatte is checked once while the graph is built, and it is not loaded
                        // from the config here. Exactly one of the two sinks below is attached:
                        // foreground images when it is false, matte images when it is true.
                        var mattedTexture = topology.Connect(matte, new TextureOutput());

                        // Show image
                        if (settings.DisplayRenderings)
                            topology.Connect(mattedTexture, videoDisplay);

                        // Save alpha
                        if (settings.SaveRenderings && !matte.ShowMatte)
                            topology.Connect(mattedTexture,
                                new ImageSequenceSink(Path.Combine(config.ResultsDir, "background-segmentation\\foreground-{0:D4}.png")));

                        // Save matte
                        if (settings.SaveRenderings && matte.ShowMatte)
                            topology.Connect(mattedTexture,
                                new ImageSequenceSink(Path.Combine(config.ResultsDir, "background-segmentation\\matte-{0:D4}.png")));
                    }

                    // Stereo
                    {
                        // Set default stereo values
                        var stereo = new StereoWarper
                        {
                            SourceExtrinsics = config.Depth.ExtrParams,
                            SourceIntrinsics = config.Depth.IntrParams,
                            TargetExtrinsics = config.Video.ExtrParams,
                            TargetIntrinsics = config.Video.IntrParams
                        };

                        // Load stereo values from file
                        config.ReadSettings(stereo, "General", "SensorType");
                        // The sensor type comes from General, and the eye separation and screen
                        // distance from Stereo.
                        config.ReadSettings(stereo, "Stereo", "InterOcularDistance", "ScreenDistance");

                        // The warper is set up with the same source/target camera parameters as
                        // the reprojection node and takes pair 8 as its input.
                        topology.Connect(sw["colourOut8"], stereo["colourIn"]);
                        topology.Connect(sw["pointsOut8"], stereo["pointsIn"]);

                        // The left and right views are separate named output pins, each converted
                        // to a texture before use.
                        var outputLeft = stereo.OutputPins["colourOutL"];
                        var outputRight = stereo.OutputPins["colourOutR"];

                        // Both view textures go into the full-colour anaglyph, which is what the
                        // shared control displays.
                        var filter = new AnaglyphFilter(AnaglyphMethod.Colour);
                        var left = topology.Connect(outputLeft, new TextureOutput());
                        var right = topology.Connect(outputRight, new TextureOutput());

                        // The left and right textures also feed the optional per-eye image sinks,
                        // so saving produces two files per frame and no anaglyph.
                        topology.Connect(left, filter["inL"]);
                        topology.Connect(right, filter["inR"]);

                        if (settings.DisplayRenderings)
                            topology.Connect(filter, videoDisplay);

                        if (settings.SaveRenderings)
                        {
                            // The L and R file patterns share the four-digit frame numbering used
                            // by the other sinks.
                            topology.Connect(left, new ImageSequenceSink(Path.Combine(config.ResultsDir, "stereo\\stereo-L-{0:D4}.png")));
                            topology.Connect(right, new ImageSequenceSink(Path.Combine(config.ResultsDir, "stereo\\stereo-R-{0:D4}.png")));
                        }
                    }

                    // The node list is filled on the UI thread through BeginInvoke, because Start
                    // runs away from the form. Nodes are sorted by Name before being added.
                    form.BeginInvoke((Action) delegate
                    {
                        form.nodeComboBox.Items.Clear();
                        form.nodeComboBox.Items.AddRange(RendererProgram.topology.Nodes.OrderBy(x => x.Name).ToArray());

                        form.SelectStyleNode();
                    });

                    // A background thread is used so this endless loop does not keep the process
                    // alive once the form closes.
                    var workThread = new Thread(ForceGC)
                    {
                        IsBackground = true
                    };
                    workThread.Start();

                    // The order matters: Setup runs after all connections, the workers then start,
                    // and Join blocks Start until the scheduler finishes.
                    scheduler.Setup();
                    scheduler.StartWorkers(4);
                    scheduler.Join();
                }
            }
		}

        /// <summary>
        /// Windows Forms needs the STA thread model on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Before any other OpenTK use: the native backend, which GLControl needs.
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The AppDomain handler is registered first so exceptions raised on non-UI threads,
            // such as scheduler workers, are also reported.
            RegisterUnhandledExceptionEventHandler();

            // This must run before any form is created. It sends UI-thread exceptions to
            // Application_ThreadException instead of the default dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            // The static form field is set here, before the message loop starts; the exception
            // handlers close the application through it.
            Application.Run(form = new RendererForm());
        }

        /// <summary>
        /// Runs forever, forcing a full collection every two seconds. It is started on a background
        /// thread by Start.
        /// </summary>
        public static void ForceGC()
        {
            while (true)
            {
                GC.Collect();
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Demands the ControlAppDomain permission from callers before the handler is attached to
        /// the current domain.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
        public static void RegisterUnhandledExceptionEventHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_UnhandledException);

        }

        /// <summary>
        /// Shows the exception's type, message and full text, marked as coming from
        /// Application.ThreadException. It then closes the form through BeginInvoke, which shuts
        /// down the Application.Run loop.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            Exception ex = args.Exception;

            MessageBox.Show(string.Format("{0}: {1}\n\n{2}\n\n(Application.ThreadException)", ex.GetType().Name, ex.Message, ex), 
                string.Format("Error: {0}", ex.GetType()), MessageBoxButtons.OK, MessageBoxIcon.Error);
            form.BeginInvoke((Action)delegate
            {
                form.Close();
            });
        }

        /// <summary>
        /// Handles exceptions from any thread in the domain, tagged AppDomain.UnhandledException.
        /// The ExceptionObject is cast to Exception, and the form is closed the same way as in the
        /// thread handler.
        /// </summary>
        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;

            MessageBox.Show(string.Format("{0}: {1}\n\n{2}\n\n(AppDomain.UnhandledException)", ex.GetType().Name, ex.Message, ex), 
                string.Format("Error: {0}", ex.GetType()), MessageBoxButtons.OK, MessageBoxIcon.Error);
            form.BeginInvoke((Action)delegate
            {
                form.Close();
            });
        }
	}
}
