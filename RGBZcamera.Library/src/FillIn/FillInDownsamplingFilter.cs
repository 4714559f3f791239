/*
 * Shrinks an input texture by an integer factor on the GPU. Init links the downsampling fragment
 * shader and binds pin "in" to sampler inputTex on unit 0 before base initialisation. Draw works
 * out a smaller target size, copies the input's sequence number, format, filtering and wrap modes
 * onto a new frame, allocates it and renders into it through the base FboNode draw. Factor and
 * SampleOffset reach the shader as uniforms.
 */
using System.ComponentModel;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

using VideoLib.OpenGL;

namespace RGBZcamera.Library.FillIn
{
    public class FillInDownsamplingFilter : FboNode
    {
        [Description("Downsampling factor.")]
        [Uniform]
        public int Factor { get; set; }

        [Description("The offset of the sample in the input image.")]
        [DefaultValue(0)]
        [Uniform]
        public int SampleOffset { get; set; }

        public FillInDownsamplingFilter()
        {
            Factor = 2;
            SampleOffset = 0;

            AddDefaultPins();
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(
                    Utils.CreateShaderFromResource("FillIn.Shaders.FillInDownsamplingFilter.frag")
                );

            textureMap = new List<TextureBinding>()
            {
                new TextureBinding() {Pin = "in", Uniform = "inputTex", Unit = 0 }
            };

            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // Ceiling division of the extent left after skipping SampleOffset pixels: width 641,
            // offset 0, factor 2 gives (641 - 0 + 1) / 2 = 321, so a trailing odd column still
            // gets an output pixel.
            int iTargetWidth = (inputs["in"].Width - SampleOffset + Factor - 1) / Factor;
            int iTargetHeight = (inputs["in"].Height - SampleOffset + Factor - 1) / Factor;

            TextureFrame target = new TextureFrame(iTargetWidth,
                iTargetHeight)
            {
                SequenceNumber = inputs["in"].SequenceNumber,
                InternalFormat = inputs["in"].InternalFormat,
                MinFilter = inputs["in"].MinFilter,
                MagFilter = inputs["in"].MagFilter,
                WrapS = inputs["in"].WrapS,
                WrapT = inputs["in"].WrapT
            };
            // Storage must exist before the inherited Draw renders into target.Texture.
            target.Alloc();

            Draw(inputs, target.Texture);

            return target;
        }
    }
}
