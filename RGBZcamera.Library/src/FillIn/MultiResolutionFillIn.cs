using System.Collections.Generic;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.FillIn
{
    /// <summary>
    /// <c>MultiResolutionFillIn</c> implements the multi-resolution joint bilateral fill-in
    /// procedure discribed <a href="http://dl.acm.org/ft_gateway.cfm?id=2111777&amp;type=pdf">here</a>.
    /// </summary>
    public class MultiResolutionFillIn : Node, IOpenGLNode
    {
        #region Parameters

        /// <summary>
        /// The downsampling factor between each level.
        /// </summary>
        [DefaultValue(2)]
        [Description("Downsampling factor between levels.")]
        public int Factor { get; set; }

        /// <summary>
        /// The number of downsampling levels.
        /// </summary>
        [DefaultValue(3)]
        [Description("Number of levels used in fill-in procedure.")]
        public int Levels { get; set; }

        /// <summary>
        /// The spatial sigma of the joint-bilateral filtering procedure.
        /// </summary>
        [DefaultValue(10f)]
        [Description("Spatial extent of the joint-bilateral fill-in.")]
        public float SpatialSigma { get; set; }

        /// <summary>
        /// The range sigma of the joint-bilateral filtering procedure.
        /// </summary>
        [DefaultValue(0.05f)]
        [Description("The range sigma describes how similar colours should be.")]
        public float RangeSigma { get; set; }

        /// <summary>
        /// The fill-in procedure only attempts to fill in at coarser levels
        /// correctly. If we also recompute the sparsely downsampled image,
        /// we can fix holes that appear due to boundaries of float <see cref="Texture"/> holes
        /// when upsampled.
        /// </summary>
        [DefaultValue(true)]
        [Description("Recompute the sparsely-upsampled points to avoid artefacts.")]
        public bool RecomputePoints { get; set; }

        /// <summary>
        /// Disables or enables the multi-res fill-in.
        /// </summary>
        [DefaultValue(true)]
        [Description("Enables the multi-res fill-in procedure.")]
        public bool Enabled { get; set; }

        #endregion

        private FillInDownsamplingFilter downsampler;
        private FillInJointBilateralFilter bilfilter;
        private FillInUpsamplingFilter upsampler;

        public MultiResolutionFillIn()
        {
            // Downsampling and upsampling share this one Factor so the levels line up again on the
            // way back up.
            Factor = 2;
            // With Levels 3 and Factor 2, filling runs at full, half and quarter resolution; a
            // value of 1 or less fills at full resolution only.
            Levels = 3;
            SpatialSigma = 10f;
            RangeSigma = 0.05f;
            RecomputePoints = true;
            Enabled = true;

            // Inner nodes take no topology; this node drives them by calling Draw itself.
            downsampler = new FillInDownsamplingFilter { Topology = null };
            bilfilter = new FillInJointBilateralFilter { Topology = null };
            upsampler = new FillInUpsamplingFilter { Topology = null };

            AddInputPins("colour", "points");
            AddOutputPin("out");
        }

        public override void Init()
        {
            downsampler.Init();
            bilfilter.Init();
            upsampler.Init();
        }

        public override void Process()
        {
            Dictionary<string, Frame> frames = GetInputFrames();
            if (PassOnEndOfStreamFrame(frames)) return;

            Dictionary<string, TextureFrame> inFrames = CastFramesTo<TextureFrame>(frames);

            AssertFrameProperties(inFrames, FrameProps.Width | FrameProps.Height);

            if (Enabled)
            {
                // Update params
                downsampler.Factor = Factor;
                // Parameters are copied every frame so edits take effect on the next frame.
                upsampler.Factor = Factor;
                bilfilter.SpatialSigma = SpatialSigma;
                bilfilter.RangeSigma = RangeSigma;
                bilfilter.RecomputePoints = RecomputePoints;

                // Run the multires fillin
                var outFrame = RunLevel(inFrames["colour"], inFrames["points"], 0);
                PushFrame(outFrame);
                // Drops this node's reference after pushing; RunLevel has already released the
                // inputs.
                outFrame.RefDec();
            }
            else
            {
                // Just passthrough the input
                PushFrame(inFrames["points"]);
                // When disabled the input frames are released here, since no fill-in runs to
                // release them.
                inFrames.RefDec();
            }
        }

        /// <summary>
        /// Every call consumes one reference each on colour and points and returns a new frame the
        /// caller owns.
        /// </summary>
        private TextureFrame RunLevel(TextureFrame colour, TextureFrame points, int level)
        {
            // If we're at the bottom level, just run the regular fill-in procedure.
            if (level >= Levels - 1)
            {
                // The same frame is passed as both points and originalPoints and FillIn releases
                // both, so one extra reference is taken first.
                points.RefInc();
                return FillIn(colour, points, points);
            }
            // Low-resolution copies are new frames, owned and released by the deeper level.
            var pointsLowRes = downsampler.Draw(new Dictionary<string, TextureFrame> { { "in", points } });
            var colourLowRes = downsampler.Draw(new Dictionary<string, TextureFrame> { { "in", colour } });

            // Run the next level
            var processedLowRes = RunLevel(colourLowRes, pointsLowRes, level + 1);

            // Upsample the processed frame
            var upsampled = upsampler.Draw(new Dictionary<string, TextureFrame>{{"lores", processedLowRes}, {"hires", points}});
            // Both the lower-level result and the original points are used to upsample, so the
            // points are released only later, in FillIn.
            processedLowRes.RefDec();

            // Return the new frame
            return FillIn(colour, upsampled, points);
        }

        private TextureFrame FillIn(TextureFrame colour, TextureFrame points, TextureFrame originalPoints)
        {
            // Run the joint bilateral fill-in procedure
            TextureFrame outFrame = bilfilter.Draw(new Dictionary<string, TextureFrame> { { "colour", colour }, { "points", points }, { "rawpoints", originalPoints } });
            // Releases one reference per input; callers must have added one when the same frame
            // appears twice.
            colour.RefDec();
            points.RefDec();
            originalPoints.RefDec();
            return outFrame;
        }

        #region Debugging

        /// <summary>
        /// Reads only the alpha channel of level 0 as 8-bit luminance for inspection.
        /// </summary>
        private static BitmapFrame ReadDistanceMapFrame(TextureFrame points)
        {
            points.Bind();
            BitmapFrame frame = new BitmapFrame(points.Width, points.Height, VideoLib.Frames.PixelFormat.Grey8);
            // A 4-byte row alignment means widths that are not a multiple of 4 get padded rows.
            GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
            GL.GetTexImage(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Alpha, PixelType.UnsignedByte, frame.Data);
            points.Unbind();
            return frame;
        }
        #endregion
    }
}
