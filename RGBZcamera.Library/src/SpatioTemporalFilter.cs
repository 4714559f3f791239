/*
 * Smooths the distance stream over space and time, using the current and previous video, optical
 * flow and its own previous output. Process gathers the input frames and passes end-of-stream
 * frames on. It then either renders with the shader or forwards the distance frame unchanged when
 * disabled, pushes the result and keeps it as previousAverage. On the next frame, Draw binds that
 * kept result to unit 4 as previousDistance. Each kept result holds one reference, which is
 * released when the next frame replaces it.
 */
using System.ComponentModel;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using VideoLib;
using VideoLib.OpenGL;

namespace RGBZcamera.Library
{
    public class SpatioTemporalFilter : FboNode
    {
        /// <summary>
        /// The output of the last Process call, holding one reference until it is replaced. It is
        /// null before the first frame.
        /// </summary>
        private TextureFrame previousAverage;

        [Description("The spatial sigma prefers closeby pixels.")]
        [DefaultValue(5f)]
        [Uniform]
        public float SpatialSigma { get; set; }

        [Description("The flow sigma prefers history samples with small flow between frames.")]
        [DefaultValue(5f)]
        [Uniform]
        public float FlowSigma { get; set; }

        [Description("The colour sigma prefers pixels similar in colour.")]
        [DefaultValue(0.1f)]
        [Uniform]
        public float ColourSigma { get; set; }

        [Description("The distance sigma prefers pixels at a similar distance.")]
        [DefaultValue(0.1f)]
        [Uniform]
        public float DistanceSigma { get; set; }

        [Description("The fall-off weight prefers smoothed history data.")]
        [DefaultValue(0.9f)]
        [Uniform]
        public float FalloffWeight { get; set; }

        [DefaultValue(true)]
        public bool Enabled { get; set; }

        public SpatioTemporalFilter()
        {
            SpatialSigma = 5f;
            FlowSigma = 5f;

            ColourSigma = 0.1f;
            DistanceSigma = 0.1f;

            FalloffWeight = 0.9f;

            Enabled = true;

            AddInputPins("currentVideo", "previousVideo", "distance", "flow");
            AddOutputPin("out");
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(
                    Utils.CreateShaderFromResource("Shaders.SpatioTemporalFilter.frag")
                );

            // previousDistance has no pin; Draw binds it by hand to unit 4, so that unit number
            // has to stay in step with the Bind call there.
            textureMap = new List<TextureBinding>()
            {
                new TextureBinding(){ Name = "currentVideo", Unit = 0 },
                new TextureBinding(){ Name = "previousVideo", Unit = 1 },
                new TextureBinding(){ Pin = "flow", Uniform = "opticalFlow", Unit = 2 },

                new TextureBinding(){ Pin = "distance", Uniform = "currentDistance", Unit = 3 },
                new TextureBinding(){ Uniform = "previousDistance", Unit = 4 }
            };

            base.Init();
        }

        public override void Process()
        {
            Dictionary<string, VideoLib.Frames.Frame> inputs = GetInputFrames();

            // Pass on end-of-stream message if any of the inputs
            // are of the sort.
            if (PassOnEndOfStreamFrame(inputs))
                return;

            // Cast frames to correct type.
            Dictionary<string, TextureFrame> tInputs = CastFramesTo<TextureFrame>(inputs);

            // All four inputs must share one size, since the output is cloned from distance.
            AssertFrameProperties(tInputs, FrameProps.Size);

            TextureFrame result;
            if (Enabled)
                result = Draw(tInputs);
            else
            {
                // When disabled, the distance frame is pushed and also kept as history. The extra
                // reference balances the RefDec of all inputs at the end of Process and the later
                // RefDec when it is replaced.
                result = tInputs["distance"];
                result.RefInc();
            }

            // Send result to any connected output pins.
            PushFrame(result);

            // Retire the previous output such that signals do not accumulate
            // indefinitely and memory usage explodes.
            previousAverage?.RefDec();

            // Remember the result from this frames' computations so that it can
            // be used by the next frame.
            previousAverage = result;

            // Make sure to release references once done with frames.
            Utils.RefDec(tInputs);
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            TextureFrame target = TextureFrame.CreateToMatch(inputs["distance"]);
            // The wrap mode is set before Alloc so that the storage is created clamped.
            target.Wrap = TextureWrapMode.ClampToEdge;
            target.Alloc();

            if(previousAverage != null)
                previousAverage.Bind(TextureUnit.Texture4);

            float fOldWeightValue = 0.0f;
            // The uniform is read while Draw(inputs, target) runs, so the zero is swapped in only
            // around that call and the user's value is restored right after it.
            if (previousAverage == null)
            {
                // Skip temporal filtering in first frame.
                fOldWeightValue = FalloffWeight;
                FalloffWeight = 0.0f;
            }

            Draw(inputs, target);

            if (previousAverage == null)
                FalloffWeight = fOldWeightValue;

            return target;
        }
    }
}
