/*
 * Joint bilateral filter node that runs a fragment shader over two input textures, "edges" and
 * "values", and returns a new texture shaped like "values". Init links the shader and maps "edges"
 * to texture unit 0 and "values" to unit 1 before the base Init runs, so it must be called before
 * Draw.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VideoLib.OpenGL {
    public class JointBilateralFilter: FboNode {
        [Description("Standard deviation for spatial filtering.")]
        [Uniform]
        public float SpatialSigma { get; set; }

        [Uniform]
        [Description("Standard deviation for range filtering.")]
        public float RangeSigma { get; set; }

        public JointBilateralFilter()
        {
            // Defaults that apply until a caller sets the properties.
            SpatialSigma = 4;
            RangeSigma = 0.1f;

            AddInputPins("edges", "values");
            AddOutputPin("out");
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(Utils.CreateShaderFromResource("Shaders.JointBilateralFilter.frag"));
            textureMap = new List<TextureBinding> {
                new TextureBinding() { Name = "edges", Unit = 0 },
                new TextureBinding() { Name = "values", Unit = 1 }
            };
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // The inputs are checked against FrameProps.Size before any output texture is created.
            AssertFrameProperties(inputs, FrameProps.Size);

            // The output copies size, sequence number, format, filters and wrap modes from
            // "values", not "edges", and is allocated before the base Draw writes into it.
            var result = TextureFrame.CreateToMatch(inputs["values"]);
            result.Alloc();
            Draw(inputs, result);
            return result;
        }
    }
}
