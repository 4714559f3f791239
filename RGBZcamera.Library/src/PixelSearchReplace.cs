/*
 * Applies a single fragment shader to one input texture and returns a new texture of the same
 * size. Init links the shader and binds pin "in" to uniform inputTex on unit 0. Draw checks the
 * frame size, allocates the output and renders into it.
 */
using System.Collections.Generic;
using OpenTK;
using VideoLib.OpenGL;
using VideoLib;
using System.Drawing;

namespace RGBZcamera.Library
{
    public class PixelSearchReplace : FboNode
    {
        public PixelSearchReplace()
            : base()
        {
            this.AddDefaultPins();
        }

        public override void Init()
        {
            this.programID = Utils.LinkShaders(new int[] {
				Utils.CreateShaderFromResource("Shaders.PixelSearchReplace.frag")});
            this.textureMap = new List<TextureBinding>()
			{
				new TextureBinding() { Pin="in", Uniform="inputTex", Unit=0 },  
			};
            base.Init();
        }


        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            AssertFrameProperties(inputs, FrameProps.Size);

            TextureFrame output = TextureFrame.CreateToMatch(inputs["in"]);
            output.Alloc();

            this.Draw(inputs, output.Texture);

            return output;

        }

    }
}
