/*
 * Filters a single input texture with a bilateral shader, passing the spatial and range sigmas as
 * uniforms. The output has the input's size but always a 32-bit float RGBA format.
 */
using System.Collections.Generic;
using System.ComponentModel;

using OpenTK.Graphics.OpenGL;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.Hatching
{
    public class DepthBilateralNode : FboNode
    {
        [Description("Standard deviation for spatial filtering.")]
        [Uniform]
        public float SpatialSigma { get; set; }

        [Description("Standard deviation for range filtering.")]
        [Uniform]
        public float RangeSigma { get; set; }

        public DepthBilateralNode()
        {
            SpatialSigma = 4.0f;
            RangeSigma = 0.1f;
        
            AddDefaultPins();
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(
                    Utils.CreateShaderFromResource("Hatching.Shaders.DepthBilateral.frag")
                );

            // The single input pin is bound to sampler inputTex on texture unit 0.
            textureMap = new List<TextureBinding>()
            {
                new TextureBinding() {Pin = "in", Uniform = "inputTex", Unit = 0 }
            };

            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            TextureFrame target = TextureFrame.CreateToMatch(inputs["in"]);
            // The format is overridden after cloning and before Alloc, so the storage is created
            // as float whatever the input's format is.
            target.InternalFormat = PixelInternalFormat.Rgba32f;
            target.Alloc();

            Draw(inputs, target.Texture);

            return target;
        }
    }
}
