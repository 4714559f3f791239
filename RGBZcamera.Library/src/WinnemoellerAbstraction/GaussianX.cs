/*
 * Renders the GaussianX fragment shader as an OpenGL node: the texture on the "in" pin is bound to
 * the shader's "src" sampler on unit 0, and the result is drawn into a newly allocated texture
 * that matches the input.
 */
using System.Collections.Generic;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
    class GaussianX : FboNode {
        [Uniform]
        public float Sigma { get; set; }

        public GaussianX()
            : base() {
            Sigma = 1;
            this.AddDefaultPins();
        }

        public override void Init() {
            programID = Utils.LinkShaders(new int[] { Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.GaussianX.frag") });
            // programID and textureMap are both set before base.Init is called.
            textureMap = new List<TextureBinding>{new TextureBinding{Pin="in",Uniform="src",Unit=0}};
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs) {
            TextureFrame tex = TextureFrame.CreateToMatch(inputs["in"]);
            tex.Alloc();
            // The new texture goes to the caller, who must release it with RefDec, as
            // WinnemoellerAbstraction does after each pass.
            Draw(inputs,tex);
            return tex;
        }
    }
}
