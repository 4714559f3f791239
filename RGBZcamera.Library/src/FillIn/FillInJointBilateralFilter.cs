/*
 * Runs a joint filter shader over three input textures (colour, points and rawpoints) and writes a
 * new frame shaped like points. Every property marked Uniform is handed to the shader: the two
 * sigmas, a recompute flag and several debug and overlay switches. The constructor declares the
 * pins, and Init maps each of them to a texture unit before calling base initialisation. Draw
 * checks that the inputs agree in size, then allocates the output and renders into it.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

using System.Collections.Generic;
using System.ComponentModel;

using VideoLib;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.FillIn
{
    public class FillInJointBilateralFilter : FboNode
    {
        [Description("Standard deviation for spatial filtering.")]
        [Uniform]
        public float SpatialSigma { get; set; }

        [Description("Standard deviation for range filtering.")]
        [Uniform]
        public float RangeSigma { get; set; }

        [Description("Recompute points filled in lower levels.")]
        [Uniform]
        public bool RecomputePoints { get; set; }

        [Uniform]
        public bool OnOff { get; set; }
        [Uniform]
        public bool Debug { get; set; }
        [Uniform]
        public bool OverlayColour { get; set; }
        [Uniform]
        public bool OverlayWeights { get; set; }

        /// <summary>
        /// These bindings name the shader uniform explicitly because the property name differs from
        /// it: weightScale, weightPoint and, below, threshMap.
        /// </summary>
        [Uniform("weightScale")]
        public float OverlayWeightsScale { get; set; }

        [Uniform("weightPoint")]
        public Vector2 OverlayWeightsPoint { get; set; }

        [DisplayName("Threshold Z")]
        [Uniform("threshMap")]
        public bool UseThresholdDistanceMapAsImage { get; set; }

        public FillInJointBilateralFilter()
        {
            SpatialSigma = 4.0f;
            RangeSigma = 0.1f;
            RecomputePoints = true;
            OnOff = true;
            Debug = false;
            OverlayColour = false;
            OverlayWeights = false;

            OverlayWeightsScale = 1.0f;

            UseThresholdDistanceMapAsImage = false;

            // These pin names have to match the Name entries of textureMap in Init, which bind
            // them to units 0, 1 and 2.
            AddInputPins("colour", "points", "rawpoints");
            AddOutputPin("out");
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(
                    Utils.CreateShaderFromResource("FillIn.Shaders.FillInJointBilateralFilter.frag")
                );

            // Set up mapping from input pins and frames to texture units and uniform samplers.
            textureMap = new List<TextureBinding>()
            {
                new TextureBinding() {Name = "colour", Unit = 0 },
                new TextureBinding() {Name = "points", Unit = 1 },
                new TextureBinding() {Name = "rawpoints", Unit = 2 }
            };

            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // All three inputs must share one size, because the output is cloned from points alone
            // and the shader samples the others at the same coordinates.
            AssertFrameProperties(inputs, FrameProps.Size);
            // Create target frame by cloning input.
            TextureFrame target = TextureFrame.CreateToMatch(inputs["points"]);

            // Alloc has to run before Draw, which renders into target.Texture.
            target.Alloc();

            Draw(inputs, target.Texture);           //The real stuff

            return target;
        }
    }
}
