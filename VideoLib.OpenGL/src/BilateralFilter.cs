/*
 * Runs a bilateral-filter fragment shader over the "in" texture and returns a newly allocated
 * texture matching that input. The SpatialSigma and RangeSigma properties are marked as uniforms
 * for the shader. Init links the shader and maps pins to samplers before base.Init. Draw then
 * fills the new output through the base Draw overload.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VideoLib.OpenGL
{
    public class BilateralFilter : FboNode
    {
        [Description("Standard deviation for spatial filtering."), Uniform]
        public float SpatialSigma { get; set; }

        [Uniform, Description("Standard deviation for range filtering.")]
        public float RangeSigma { get; set; }

        public BilateralFilter()
        {
            SpatialSigma = 4f;
            RangeSigma = 0.1f;
            AddDefaultPins();
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(new int[] { Utils.CreateShaderFromResource("Shaders.BilateralFilter.frag") });
            // Binds pin "in" to sampler "inputTex" on texture unit 0.
            textureMap = new List<TextureBinding>
            {
                new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 }
            };
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // The output copies the input's format, so the filter keeps its size.
            var output = TextureFrame.CreateToMatch(inputs["in"]);
            output.Alloc();

            Draw(inputs, output.Texture);
            return output;
        }
    }
}
