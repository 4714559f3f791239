/*
 * Node that warps an "image" texture by a "flow" texture with a fragment shader and returns a
 * texture shaped like the image. Direction and magnitude start as source interpolation and 1.0 and
 * can be changed between draws. Init links the shader and binds image to unit 0 and flow to unit 1
 * before the base Init runs.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VideoLib.OpenGL.OpticalFlow {
    public class FlowWarper: FboNode {
        [Uniform]
        [Description("The direction of the warping process.")]
        public WarpDirection WarpDirection { get; set; }

        [Description("The magnitude of the warp; one means warp from source to target.")]
        [Uniform]
        [DefaultValue(1.0f)]
        public float Magnitude { get; set; }

        public FlowWarper()
        {
            WarpDirection = WarpDirection.SourceInterpolate;
            // Matches the DefaultValue attribute, so a property grid treats 1.0 as unchanged.
            Magnitude = 1.0f;

            AddInputPins("image", "flow");
            AddOutputPin("out");
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(Utils.CreateShaderFromResource("OpticalFlow.Shaders.FlowWarper.frag"));
            textureMap = new List<TextureBinding> {
                new TextureBinding() { Name = "image", Unit = 0 },
                new TextureBinding() { Name = "flow", Unit = 1 }
            };
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // No size assertion is made here; the output simply copies size, format, filters and
            // wrap from "image".
            var result = TextureFrame.CreateToMatch(inputs["image"]);
            result.Alloc();
            Draw(inputs, result);
            return result;
        }
    }
}
