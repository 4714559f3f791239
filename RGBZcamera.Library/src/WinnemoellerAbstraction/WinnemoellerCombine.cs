/*
 * Combines a smoothed colour image with an edge image into one toon-style frame in a single shader
 * pass. Init links one fragment shader and maps pin inSmooth to uniform srcSmooth on unit 0 and
 * inEdges to srcEdges on unit 1. Draw, which runs after Init, renders into a new frame.
 */
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
    /// <summary>
    /// 	Composes a 'Toon'-like image from a combination of colour and edge (black lines)
    /// 	images.
    /// </summary>
    internal class WinnemoellerCombine : FboNode
    {

        public WinnemoellerCombine()
        {
            AddInputPins("inSmooth", "inEdges");
            AddOutputPin("out");
        }

        public override void Init()
        {
            programID = Utils.LinkShaders(
                Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.WinnemoellerCombine.frag"));
            textureMap = new List<TextureBinding>{
                    new TextureBinding {Pin = "inSmooth", Uniform = "srcSmooth", Unit = 0}, 
                    new TextureBinding {Pin = "inEdges", Uniform = "srcEdges", Unit = 1}
                };
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // The new frame is sized from inSmooth alone, so the edge frame's size is not checked
            // here.
            TextureFrame outFrame = TextureFrame.CreateToMatch(inputs["inSmooth"]);
            outFrame.Alloc();
            Draw(inputs, outFrame);
            return outFrame;
        }
    }
}
