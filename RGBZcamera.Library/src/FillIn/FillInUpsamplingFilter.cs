/*
 * Runs one fragment shader over a low-resolution and a high-resolution texture and writes the
 * result into a new texture sized like the high-resolution input. The constructor sets the uniform
 * defaults and the pins, Init links the shader and binds the two textures to units 0 and 1, and
 * Draw allocates the output before rendering into it.
 */
using System.Collections.Generic;
using VideoLib.OpenGL;
using System.ComponentModel;

namespace RGBZcamera.Library.FillIn
{
    public class FillInUpsamplingFilter : FboNode
    {
        [UniformAttribute, Description("Upsampling factor.")]
        public int Factor { get; set; }

        [UniformAttribute, DefaultValue(0), Description("The offset of the sample in the high-resolution image.")]
        public int SampleOffset { get; set; }

        public FillInUpsamplingFilter()
            : base()
        {
            this.Factor = 2;
            this.SampleOffset = 0;

            this.AddInputPins("lores", "hires");
            this.AddOutputPin("out");
        }

        public override void Init()
        {
            this.programID = Utils.LinkShaders(new int[] {
				Utils.CreateShaderFromResource("FillIn.Shaders.FillInUpsamplingFilter.frag")});
            this.textureMap = new List<TextureBinding>()
			{
				new TextureBinding() { Name="lores", Unit=0 },  
				new TextureBinding() { Name="hires", Unit=1 },  
			};
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // The output is created to match hires, not lores, so the result comes out at the
            // larger resolution.
            TextureFrame output = TextureFrame.CreateToMatch(inputs["hires"]);
            output.Alloc();

            this.Draw(inputs, output.Texture);

            return output;

        }

    }
}
