using System.Collections.Generic;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
    /// <summary>
    /// Bilateral filter pass along x in Lab colour, meant to be paired with SeparableBilateralY to
    /// form a separable 2D bilateral filter.
    /// </summary>
    class SeparableBilateralX : FboNode {
        /// <summary>
        /// Spatial standard deviation, in pixels.
        /// </summary>
        [Uniform]
        public float SigmaD { get; set; }

        /// <summary>
        /// Range standard deviation, in Lab units.
        /// </summary>
        [Uniform]
        public float SigmaR { get; set; }

        public SeparableBilateralX()
            : base() {
            SigmaD = 3;
            SigmaR = 4.25f;
            this.AddDefaultPins();
        }

        public override void Init() {
            programID = Utils.LinkShaders(new int[] { Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.SeparableBilateralX.frag") });
            textureMap = new List<TextureBinding>{new TextureBinding{Pin="in",Uniform="src",Unit=0}};
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs) {
            TextureFrame tex = TextureFrame.CreateToMatch(inputs["in"]);
            tex.Alloc();
            Draw(inputs,tex);
            return tex;
        }
    }
}
