/*
 * Removes lens distortion from the "in" texture with a fragment shader and writes the result to a
 * texture matching the input. The non-public properties fc, cc, ac and kc are read from Parameters
 * and passed to the shader as uniforms. Parameters must be set before those uniforms are read, or
 * dereferencing it fails.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.ComponentModel;
using VideoLib.Vision;

namespace VideoLib.OpenGL
{
    public class UndistortFilter : FboNode
    {
        [Description("The intrinsic camera parameters used for undistortion.")]
        public IntrinsicParameters Parameters { get; set; }

        /// <summary>
        /// Focal lengths as one vector, recomputed from Parameters on every read.
        /// </summary>
        [Uniform]
        Vector2 fc
        {
            get { return new Vector2(Parameters.Fx, Parameters.Fy); }
        }

        [Uniform]
        Vector2 cc
        {
            get { return new Vector2(Parameters.Cx, Parameters.Cy); }
        }

        [Uniform]
        float ac
        {
            get { return Parameters.Alpha; }
        }

        [Uniform]
        float[] kc
        {
            // Passes the Parameters.K array itself, so whatever length it has is what the shader
            // gets.
            get { return Parameters.K; }
        }

        public UndistortFilter()
        {
            AddDefaultPins();
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(new int[] { Utils.CreateShaderFromResource("Shaders.UndistortFilter.frag") });
            textureMap = new List<TextureBinding> { new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 } };
            base.Init();
        }
        
        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // Output takes the input's size and settings, since undistortion keeps the image
            // dimensions.
            var outTexture = TextureFrame.CreateToMatch(inputs["in"]);

            outTexture.Alloc();

            Draw(inputs, outTexture.Texture);

            return outTexture;
        }
    }
}
