/*
 * Builds a smaller texture by keeping one input pixel out of each Factor by Factor block, starting
 * at SampleOffset, with the sampling done by a fragment shader. Init links the shader and binds
 * the "in" pin to unit 0. Draw sizes the output from Factor and SampleOffset and copies the
 * input's format and filter settings. Factor and SampleOffset reach the shader as uniforms.
 */
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using VideoLib.Utils;
using System.ComponentModel;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Downsampling filter where only one pixel is taken per Factor x Factor block, without averaging.
    /// </summary>
    public class DownsamplingFilter : FboNode
    {
        [UniformAttribute]
        [Description("Downsampling factor.")]
        public int Factor { get; set; }

        [Description("The offset of the sample in the input image.")]
        [UniformAttribute]
        [DefaultValue(0)]
        public int SampleOffset { get; set; }

        public DownsamplingFilter()
        {
            Factor = 2;
            SampleOffset = 0;
            AddDefaultPins();
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(new int[] { Utils.CreateShaderFromResource("Shaders.DownsamplingFilter.frag") });
            textureMap = new List<TextureBinding> { new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 } };
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // Rounding-up division: a 641-pixel-wide input with Factor 2 and offset 0 gives (641 +
            // 1) / 2 = 321 columns, while offset 1 gives (640 + 1) / 2 = 320, so a partial last
            // block still yields a pixel.
            var width = (inputs["in"].Width - SampleOffset + Factor - 1) / Factor;
            var height = (inputs["in"].Height - SampleOffset + Factor - 1) / Factor;

            var outTexture = new TextureFrame(width, height)
            {
                SequenceNumber = inputs["in"].SequenceNumber,
                InternalFormat = inputs["in"].InternalFormat,
                MinFilter = inputs["in"].MinFilter,
                MagFilter = inputs["in"].MagFilter,
                WrapS = inputs["in"].WrapS,
                WrapT = inputs["in"].WrapT,
            };

            // The output texture needs storage before the base Draw renders into it.
            outTexture.Alloc();

            Draw(inputs, outTexture.Texture);

            return outTexture;
        }
    }
}
